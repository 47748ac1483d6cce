/*
 * Imitates the EnvDTE objects that the toolbox installers use, with remoting transparent proxies
 * that route each call by member name to a delegate. Calls pass from Dte's window list to the
 * window with the ToolboxWindow key, then to its ToolBox and ToolBoxTabs, and from there to one
 * proxy per tab and to that tab's items. Every proxy reads and writes the instance's Tabs, Calls
 * and BusyReads. Tests therefore seed tabs through the constructor and check these lists once the
 * installer returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using EnvDTE;
using EnvDTE80;

namespace Security.Tests
{
    /// <summary>
    /// A plain stand-in of Visual Studio's toolbox and windows: the EnvDTE interfaces that the
    /// toolbox installers call, each answered by member name.
    /// </summary>
    class ToolboxStandIn
    {
        /// <summary>
        /// The Windows proxy answers Item only for this exact string; any other key throws
        /// ArgumentException.
        /// </summary>
        public const string ToolboxWindow = "{B1E99781-AB81-11D0-B683-00AA00A3EE26}";

        public class Tab
        {
            public string Name;
            /// <summary>A new tab holds the pointer item, as in the IDE.</summary>
            public List<string> Items = new List<string> { "Pointer" };
        }

        public readonly List<Tab> Tabs = new List<Tab>();
        public readonly List<string> Calls = new List<string>();
        public readonly DTE Dte;
        /// <summary>How many reads of the window list the IDE rejects, as when it is busy.</summary>
        public int BusyReads;

        public ToolboxStandIn(params string[] tabs)
        {
            foreach (string name in tabs)
                Tabs.Add(new Tab { Name = name });
            Dte = Proxy<DTE>(DteMember);
        }

        object DteMember(string member, object[] args)
        {
            switch (member)
            {
                case "get_Windows":
                    // This is a post-decrement. With BusyReads = 1, the first read sees 1 and
                    // throws, leaving 0, and every later read sees 0 or less and succeeds.
                    if (BusyReads-- > 0) throw new InvalidOperationException("The IDE is busy");
                    return Proxy<Windows>((m, a) => m == "Item" && (string)a[0] == ToolboxWindow ? Window() : throw new ArgumentException("no window " + a[0]));
                case "get_Solution":
                    // Every Solution2 member call, getters included, is logged with its arguments
                    // joined by ', '. Only GetProjectTemplate returns a value.
                    return Proxy<Solution2>((m, a) =>
                    {
                        Calls.Add(m + "(" + string.Join(", ", a) + ")");
                        return m == "GetProjectTemplate" ? "template:" + a[0] : null;
                    });
                case "ExecuteCommand":
                    Calls.Add("ExecuteCommand(" + args[0] + ")");
                    return null;
            }
            // An unhandled member throws, and MemberProxy passes the exception back to the caller,
            // so reaching an unexpected member fails the installer's call.
            throw new NotSupportedException(member);
        }

        Window Window()
        {
            return Proxy<Window>((m, a) =>
            {
                // The ToolBox proxy answers every member with the tabs proxy, so reading its tab
                // collection leads to TabsMember.
                if (m == "get_Object") return Proxy<ToolBox>((m2, a2) => Proxy<ToolBoxTabs>(TabsMember));
                if (m == "get_DTE") return Dte;
                if (m == "set_Visible") { Calls.Add("Visible=" + a[0]); return null; }
                throw new NotSupportedException(m);
            });
        }

        object TabsMember(string member, object[] args)
        {
            switch (member)
            {
                case "Item":
                    Tab found = Tabs.FirstOrDefault(t => t.Name == (string)args[0]);
                    if (found == null) throw new ArgumentException("no tab " + args[0]);
                    return TabProxy(found);
                case "Add":
                    var tab = new Tab { Name = (string)args[0] };
                    Tabs.Add(tab);
                    return TabProxy(tab);
                case "GetEnumerator":
                    // ToList copies the proxies first. A tab's Delete, which removes the tab from
                    // Tabs, can then run inside the caller's foreach without invalidating the
                    // enumerator.
                    return Tabs.Select(TabProxy).ToList().GetEnumerator();
            }
            throw new NotSupportedException(member);
        }

        ToolBoxTab TabProxy(Tab tab)
        {
            return Proxy<ToolBoxTab>((m, a) =>
            {
                switch (m)
                {
                    case "get_Name": return tab.Name;
                    case "Delete": Tabs.Remove(tab); return null;
                    case "Activate": Calls.Add("Activate(" + tab.Name + ")"); return null;
                    case "get_ToolBoxItems":
                        return Proxy<ToolBoxItems>((m2, a2) =>
                        {
                            // Item returns a proxy whose members all return null, and Add appends
                            // 'first=second' to this tab's Items.
                            if (m2 == "Item") return Proxy<ToolBoxItem>((m3, a3) => null);
                            if (m2 == "Add") { tab.Items.Add(a2[0] + "=" + a2[1]); return null; }
                            throw new NotSupportedException(m2);
                        });
                }
                throw new NotSupportedException(m);
            });
        }

        static T Proxy<T>(Func<string, object[], object> member)
        {
            return (T)new MemberProxy(typeof(T), member).GetTransparentProxy();
        }

        class MemberProxy : RealProxy, IRemotingTypeInfo
        {
            readonly Func<string, object[], object> member;

            public MemberProxy(Type type, Func<string, object[], object> member) : base(type)
            {
                this.member = member;
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                try
                {
                    // Method names arrive as the runtime names them, so property reads come in as
                    // get_Name and writes as set_Visible. The delegate's result becomes the return
                    // value, with no out arguments.
                    return new ReturnMessage(member(call.MethodName, call.Args), null, 0, call.LogicalCallContext, call);
                }
                catch (Exception e)
                {
                    // Returning the exception inside the message makes the transparent proxy
                    // rethrow it at the call site.
                    return new ReturnMessage(e, call);
                }
            }

            public string TypeName { get; set; }

            /// <summary>The COM objects answer for each interface that the code casts them to.</summary>
            public bool CanCastTo(Type fromType, object o) => fromType.IsInterface;
        }
    }
}
