/*
 * Converts between one hex-string variable and a comma-separated list of typed profile variables,
 * in both directions. varsToHex reads each variable's value and its "type" attribute, turns the
 * value into bytes with BitConverter, optionally reverses them and appends them as hex. hexToVars
 * decodes the hex into bytes and walks them with a running offset, taking a width per type. The
 * reverse field is shared state that the caller sets before each call. Both public methods log and
 * return false on any exception instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace WelveLio
{
	public class ByteParser
	{
        /// <summary>
        /// When true, each value's bytes are reversed when encoding in varsToHex and when decoding
        /// in prepareBytes. Parse overwrites this before every run, so the default of true only
        /// holds for other callers.
        /// </summary>
        public bool reverse = true;

		public ByteParser(){}

		/// <summary>
		/// The result is written to hexVar only after every variable has been converted, so a
		/// failure on any one variable leaves hexVar unchanged.
		/// </summary>
		public bool varsToHex (string hexVar, string variables)
		{
			string bytes = "";

			try {
				string[] vars = variables.Split (',');
				for (int varIdx = 0; varIdx < vars.Length; varIdx++) {
					vars [varIdx] = vars [varIdx].Trim ();
					byte[] varBytes;

					string type;

					// A variable with no type attribute, or with a type missing from the table, is
					// encoded as a single byte by Convert.ToByte, so its value must be 0–255.
					if ((type = Profile.variables [vars [varIdx]].get ("type")) != null) {
						// Maps type names to switch cases. The table is rebuilt for every variable
						// in the list.
						Dictionary<string, int> typeNum = new Dictionary<string, int>(10){
							{ "char", 0 },
							{ "int16", 1 },
							{ "int32", 2 },
							{ "int64", 3 },
							{ "uint16", 4 },
							{ "uint32", 5 },
							{ "uint64", 6 },
							{ "float", 7 },
							{ "double", 8 },
							{ "byte", 9 }
						};

						int num;

						if (typeNum.TryGetValue (type, out num)) {
							switch (num) {
							case 0:
								// char.Parse needs a value of exactly one character, and a char
								// gives two bytes.
								varBytes = BitConverter.GetBytes (char.Parse (getValue (vars [varIdx])));
								break;
							case 1:
								varBytes = BitConverter.GetBytes (short.Parse (getValue (vars [varIdx])));
								break;
							case 2:
								varBytes = BitConverter.GetBytes (int.Parse (getValue (vars [varIdx])));
								break;
							case 3:
								varBytes = BitConverter.GetBytes (long.Parse (getValue (vars [varIdx])));
								break;
							case 4:
								varBytes = BitConverter.GetBytes (UInt16.Parse (getValue (vars [varIdx])));
								break;
							case 5:
								varBytes = BitConverter.GetBytes (UInt32.Parse (getValue (vars [varIdx])));
								break;
							case 6:
								varBytes = BitConverter.GetBytes (UInt64.Parse (getValue (vars [varIdx])));
								break;
							case 7:
								varBytes = BitConverter.GetBytes (float.Parse (getValue (vars [varIdx])));
								break;
							case 8:
								varBytes = BitConverter.GetBytes (double.Parse (getValue (vars [varIdx])));
								break;
							case 9:
								// A byte is one byte long, so reverse has no effect on it.
								varBytes = new byte[1];
								varBytes [0] = Convert.ToByte (getValue (vars [varIdx]));
								break;

							default:
								varBytes = new byte[1];
								varBytes [0] = Convert.ToByte (getValue (vars [varIdx]));
								break;
							}
						}else{
							varBytes = new byte[1];
							varBytes [0] = Convert.ToByte (getValue (vars [varIdx]));
						}
					} else {
						varBytes = new byte[1];
						varBytes [0] = Convert.ToByte (getValue (vars [varIdx]));
					}

					// BitConverter gives machine byte order; reversing it gives most significant
					// byte first on a little-endian host, so int16 258 becomes "0102", or "0201"
					// without reverse.
					if (reverse) Array.Reverse(varBytes);
					bytes += byteToHex(varBytes);
				}
				setVariable (hexVar, bytes.Replace(" ",""));
				return true;
			} catch (Exception e) {
				Console.WriteLine ("VarsToHex Error: " + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Assigns consecutive slices of hexVar's bytes to the listed variables. char, int16 and
		/// uint16 take 2 bytes, int32, uint32 and float take 4, int64, uint64 and double take 8,
		/// and anything else takes 1. For example, "0102FF" with "a, b", where a is int16 and b is
		/// untyped, on a little-endian host with reverse: a gets 01 02, reversed to 02 01, which
		/// gives 258, and b gets 255. Each variable is set as soon as it is read, so a failure
		/// partway through leaves the earlier ones already set.
		/// </summary>
		public bool hexToVars (string hexVar, string variables)
		{
			byte[] varBytes;
			int currentByteIndex;
			int numBytes;
			byte[] readyBytes;

			try {
				varBytes = hexToBytes (Profile.variables [hexVar].Value);
				string[] vars = variables.Split (',');
				currentByteIndex = 0;

				// The offset advances by the width chosen in the loop body, which runs only after
				// that body has set numBytes.
				for (int varIdx = 0; varIdx < vars.Length; currentByteIndex += numBytes, varIdx++) {
					vars [varIdx] = vars [varIdx].Trim ();
					Profile.debug(vars[varIdx]);
					string type;

					if ((type = Profile.variables [vars [varIdx]].get ("type")) != null) {
						Dictionary<string, int> typeNum = new Dictionary<string, int>(10){
							{ "char", 0 },
							{ "int16", 1 },
							{ "int32", 2 },
							{ "int64", 3 },
							{ "uint16", 4 },
							{ "uint32", 5 },
							{ "uint64", 6 },
							{ "float", 7 },
							{ "double", 8 },
							{ "byte", 9 }
						};
						int num;

						if (typeNum.TryGetValue (type, out num)) {
							switch (num) {

							case 0:
								numBytes = 2;
                                readyBytes = prepareBytes(varBytes, currentByteIndex, numBytes);

								setVariable (vars [varIdx], BitConverter.ToChar (readyBytes, 0));
								break;
							case 1:
								numBytes = 2;
                                readyBytes = prepareBytes(varBytes, currentByteIndex, numBytes);

								setVariable (vars [varIdx], BitConverter.ToInt16 (readyBytes, 0));
								break;
							case 2:
								numBytes = 4;
                                readyBytes = prepareBytes(varBytes, currentByteIndex, numBytes);

								setVariable (vars [varIdx], BitConverter.ToInt32 (readyBytes, 0));
								break;
							case 3:
								numBytes = 8;
                                readyBytes = prepareBytes(varBytes, currentByteIndex, numBytes);

								setVariable (vars [varIdx], BitConverter.ToInt64 (readyBytes, 0));
								break;
							case 4:
								numBytes = 2;
                                readyBytes = prepareBytes(varBytes, currentByteIndex, numBytes);

								setVariable (vars [varIdx], BitConverter.ToUInt16 (readyBytes, 0));
								break;
							case 5:
								numBytes = 4;
                                readyBytes = prepareBytes(varBytes, currentByteIndex, numBytes);
							
								setVariable (vars [varIdx], BitConverter.ToUInt32 (readyBytes, 0));
								break;
							case 6:
								numBytes = 8;
                                readyBytes = prepareBytes(varBytes, currentByteIndex, numBytes);

								setVariable (vars [varIdx], BitConverter.ToUInt64 (readyBytes, 0));
								break;
							case 7:
								numBytes = 4;
                                readyBytes = prepareBytes(varBytes, currentByteIndex, numBytes);

								setVariable (vars [varIdx], BitConverter.ToSingle (readyBytes, 0));
								break;
							case 8:
								numBytes = 8;
                                readyBytes = prepareBytes(varBytes, currentByteIndex, numBytes);

								setVariable (vars [varIdx], BitConverter.ToDouble (readyBytes, 0));
								break;
							case 9:
								// A single byte is stored as its decimal value and is never
								// reversed.
								setVariable (vars [varIdx], varBytes [currentByteIndex]);
								numBytes = 1;
								break;
							default:
								setVariable (vars [varIdx], varBytes [currentByteIndex]);
								numBytes = 1;
								break;
							}
						} else {
							setVariable (vars [varIdx], varBytes [currentByteIndex]);
							numBytes = 1;
						}
					} else {
						setVariable (vars [varIdx], varBytes [currentByteIndex]);
						numBytes = 1;
					}

				}
				return true;
			} catch (Exception e) {
				Console.WriteLine ("HexToVars Error: " + e.Message);
				return false;
			}
		}

		/// <summary>
		/// Returns the raw value of a profile variable, with no substitution.
		/// </summary>
		private string getValue (string var)
		{
			return Profile.variables[var].Value;
		}

		/// <summary>
		/// Stores value.ToString(), which formats float and double by the current culture. A
		/// refused set throws, so the caller's catch turns it into a false result.
		/// </summary>
		private void setVariable(string name, object value){
			if(!Profile.setVariable(name, value.ToString()))
				throw new Exception();
		}

		/// <summary>
		/// Strips spaces, then reads two hex digits per byte. For example, "0A FF" becomes "0AFF"
		/// and then {10, 255}. An odd number of digits makes the last Substring throw.
		/// </summary>
		public static byte[] hexToBytes (string msg)
		{
			msg = msg.Replace (" ", "");
			byte[] comBuffer = new byte[msg.Length / 2];
			for (int i = 0; i < msg.Length; i += 2)
				comBuffer [i / 2] = Convert.ToByte (msg.Substring (i, 2), 16);
			return comBuffer;
		}

		/// <summary>
		/// Writes two upper-case hex digits per byte with no separators. For example, {10, 255}
		/// gives "0AFF", the inverse of hexToBytes.
		/// </summary>
		public static string byteToHex (byte[] byteData)
		{
			StringBuilder sb = new StringBuilder (byteData.Length * 3);
			foreach (byte b in byteData)
				sb.Append (Convert.ToString (b, 16).PadLeft (2, '0'));
			return sb.ToString ().ToUpper ();
		}

        /// <summary>
        /// Copies numBytes bytes starting at startIdx and, with reverse, reverses them, the inverse
        /// of the reverse in varsToHex.
        /// </summary>
        private byte[] prepareBytes(byte[] bytes, int startIdx, int numBytes)
        {
            byte[] prepBytes = new byte[numBytes];
            int byteMax = startIdx + numBytes;
            int prepBytesIdx = 0;
            // If startIdx + numBytes runs past the buffer, this throws, and hexToVars catches it
            // and returns false.
            for (int byteIdx = startIdx; byteIdx < byteMax; byteIdx++)
            {
                prepBytes[prepBytesIdx] = bytes[byteIdx];
                prepBytesIdx++;
            }

            if (reverse) Array.Reverse(prepBytes);
            return prepBytes;
        }

	}
}
