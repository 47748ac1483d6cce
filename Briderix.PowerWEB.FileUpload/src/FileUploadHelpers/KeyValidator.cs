/*
 * Checks licence keys by recomputing a short check code from a key's text and comparing it with
 * the code the key carries. GetKey and GetMachineKey both run a table-driven CRC-32 pass ten
 * times, feeding each pass's output bytes back in as the next input, and then append the first
 * three output bytes as hex after a dash. GetMachineKey first appends the four bytes of the C:
 * volume serial number, tying the code to one machine. The two validators split a key at its first
 * three dashes to find the text that was hashed.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace FileUploadHelpers
{
	internal class KeyValidator 
    {
        /// <summary>
        /// Each hash byte becomes two hex characters, so a check code is six characters long.
        /// </summary>
        static int HashByteCount = 3;

        [ DllImportAttribute( "KERNEL32",
				 CharSet=CharSet.Auto, EntryPoint="GetVolumeInformation" ) ]
		public static extern bool GetVolumeInformation( String lpRootPathName,
			StringBuilder lpVolumeNameBuffer,
			uint nVolumeNameSize,
			out int lpVolumeSerialNumber,
			out int lpMaximumComponentLength,
			out int lpFileSystemFlags,
			StringBuilder lpFileSystemNameBuffer,
			uint nFileSystemNameSize );



        /// <summary>
        /// Fills the 256-entry table for the reflected CRC-32 polynomial. Each entry is its index
        /// shifted right eight times, XORing in the polynomial whenever the bit shifted out is 1.
        /// </summary>
        static private void BuildCrcTable(ulong[] table)
		{
			ulong c;
			ulong poly = 0xEDB88320;

			for (ulong index = 0; index < 256; index++) 
			{
				c = index;
				for (ulong count = 0; count < 8; count++)
				{
					if ((c % 2) == 1) c = poly ^ (c >> 1);
					else c >>= 1;
				}			

				table[index] = c;
			}
		}

		//CRC-32 Algorithm
		static private ulong ComputeCrc(ulong crc32, byte[] input, byte[] output, ulong[] table)
		{
			// Besides computing the CRC, this writes the running value's low byte after each input
			// byte into output in reverse order, so output[len-1] comes from the first byte. The
			// callers here use these bytes, not the return value.
			ulong crc = crc32 ^ 0xFFFFFFFF;
			for (uint k = 0; k < input.Length; k++) 
			{
				crc = table[(crc ^ input[k])%256] ^ (crc >> 8);
				output[input.Length -k -1] = (byte) (crc%256);
			}

			return (crc ^ 0xFFFFFFFF);
		}

		static private char ToHexDigit(byte b)
		{
			// Gives lower-case hex: 0-9 map to '0'-'9' and 10-15 map to 'a'-'f'.
			if (b < 10)  return (char) (b + 0x30);
			return (char) (b + 0x57);
		}

		static private string ToHexPair(byte b)
		{
			string str = "";
			// The low nibble comes first, so 0x3C becomes "c3", not "3c".
			str += ToHexDigit((byte) (b % 16));
			str += ToHexDigit((byte) (b / 16));
			return str;
		}

		//return verified string
		internal static string GetMachineKey(string str)
		{
			long vn = GetVolumeSerial();
			// A negative serial is moved into the unsigned 32-bit range, so -1 becomes 4294967295
			// before its four bytes are taken, lowest first.
			if (vn < 0) vn += 0x100000000;
			ulong serial = (ulong)vn;

			ulong count = 10;
			ulong[] table = new ulong[256];
			string returnString;
			byte[] result = new byte[str.Length + 4]; //4bytes space
			byte[] input = new byte[str.Length + 4];
	 		for(int i=0; i<str.Length; i++) input[i] = System.Text.Encoding.ASCII.GetBytes(str)[i];
			input[str.Length] = (byte) (serial%256);
			input[str.Length+1] = (byte)( (serial/256) % 256);
			input[str.Length+2] = (byte)( (serial/65536) % 256);
			input[str.Length+3] = (byte)( (serial/16777216) % 256);

			//Intial Random Number
			ulong crc32 = 0xAF23537E;

			BuildCrcTable(table);

			// Each round copies result over input, so the next round hashes the previous round's
			// output.
			for (ulong i = 0; i < count; i++)
			{
				ComputeCrc(crc32, input, result, table);
				result.CopyTo(input, 0);
			}

			returnString = str + "-";
            // For example, first bytes 0x3C, 0x05 and 0xA0 give "c3", "50" and "0a", so the result
            // is str + "-c3500a".
            for (int i = 0; i < KeyValidator.HashByteCount; i++) returnString += ToHexPair(result[i]);
			return returnString;	
		}


		//return key 
		internal static string GetKey(string str)
        {
			ulong count = 10;
			ulong[] table = new ulong[256];
			string returnString;
			byte[] result = new byte[str.Length]; 
			// Here the input is the key text alone, with no machine bytes.
			byte[] input = System.Text.Encoding.ASCII.GetBytes(str);
			
			//Intial Random Number
			ulong crc32 = 0xAF23537E;

			BuildCrcTable(table);

			for (ulong i = 0; i < count; i++)
			{
				ComputeCrc(crc32, input, result, table);
				result.CopyTo(input, 0);
			}

			returnString = str + "-";
            for (int i = 0; i < KeyValidator.HashByteCount; i++) returnString += ToHexPair(result[i]);	
			return returnString;
        }
		
		internal static bool IsMachineKeyValid(string str)
		{
            if (!IsKeyValid(str)) return false;

			string rest_str = str;
			int tok_pos;
			ulong i = 0;
			for (i = 0; i < 3; i++)
			{
				tok_pos = rest_str.IndexOf("-") + 1;
				rest_str = rest_str.Substring(tok_pos, rest_str.Length - tok_pos);
			}

			// For "a-b-c-kkkkkk-mmmmmm" the hashed text is "a-b-c-kkkkkk", and the whole key must
			// equal GetMachineKey of it, so mmmmmm must match this machine's code.
			string target_str = GetMachineKey( str.Substring(0, str.Length - rest_str.Length + KeyValidator.HashByteCount * 2) );
			if (target_str == str) return true;
			return false;
		}
		
		internal static bool IsKeyValid(string str)
		{
			if (str == null) return false;
			string rest_str = str;
			int tok_pos;
			ulong i = 0;
			for (i = 0; i < 3; i++)
			{		
				tok_pos = rest_str.IndexOf("-") + 1;
				// Fewer than three dashes means there is no check code, so the key is rejected.
				if (tok_pos == 0) return false;
                rest_str = rest_str.Substring(tok_pos, rest_str.Length - tok_pos);
			}

            // Hashes the text before the third dash and requires the key to continue with a dash
            // and the matching six hex characters; anything after that is ignored. For example,
            // "a-b-c-kkkkkk" passes when GetKey("a-b-c") returns "a-b-c-kkkkkk".
            string target_str = GetKey(str.Substring(0, str.Length - rest_str.Length - 1));
			if (target_str == str.Substring(0, target_str.Length)) return true;
			return false;
		}

		internal static int GetVolumeSerial()
		{
			StringBuilder volumeName = new StringBuilder(256);
			StringBuilder fsName = new StringBuilder(256);
			int ram1;
			int ram2;
			int serial;

			// Reads the serial number of the C: volume; when the call fails, a fixed number is
			// returned instead, so a key can still be computed.
			if (KeyValidator.GetVolumeInformation("c:\\", volumeName, 256, out serial, out ram1, out ram2, fsName, 256) == true)
            {
				return serial;
			}
			else 
            {
				return 1566399837;
			}
		}

	}
}
