/*
 * Stand-in for h2reg.exe, the Help 2 registration utility that EllaRix runs beside itself (the real
 * one is an outside Windows program). It takes -R (register) or -U (remove) and "cmdfile=<ini>",
 * reads that ini and reports, entry by entry and section by section, what it would register or
 * remove. It touches no help system.
 */
using System;
using System.IO;

namespace H2Reg
{
    static class Program
    {
        static int Main(string[] args)
        {
            string mode = null, cmdfile = null;
            foreach (string arg in args)
            {
                if (arg.Equals("-R", StringComparison.OrdinalIgnoreCase)) mode = "register";
                else if (arg.Equals("-U", StringComparison.OrdinalIgnoreCase)) mode = "remove";
                else if (arg.StartsWith("cmdfile=", StringComparison.OrdinalIgnoreCase)) cmdfile = arg.Substring("cmdfile=".Length);
            }
            if (mode == null || cmdfile == null)
            {
                Console.WriteLine("usage: h2reg -R|-U \"cmdfile=<ini>\"");
                return 2;
            }
            if (!File.Exists(cmdfile))
            {
                Console.WriteLine("h2reg: cannot read " + cmdfile);
                return 1;
            }

            Console.WriteLine("h2reg: " + mode + " from " + cmdfile);
            string section = "";
            foreach (string raw in File.ReadAllLines(cmdfile))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else Console.WriteLine("h2reg: " + mode + " " + section + ": " + line);
            }
            return 0;
        }
    }
}
