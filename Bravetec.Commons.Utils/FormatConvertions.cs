using System;
using System.Globalization;

namespace Bravetec.Commons.Utils
{

	/// <summary>
	/// Helper classe with static functions to make often needed conversions.
	/// </summary>
	public class FormatConvertions
	{
		#region conversion methods

		/// <summary>
		/// Convert the given bytes array to a string, using ASCII codes.
		/// </summary>
		/// <param name="data">The byte array to convert.</param>
		/// <returns>The converted string.</returns>
		public static string BytesToString(byte[] data)
		{
			if (data == null)
			{
				return "";
			}
			string res = "";
			for (int i = 0; i < data.Length; i++)
			{
				// Printable ASCII (32 to 126) is kept as is; any other byte is shown as its
				// decimal code, for example byte 10 becomes "<10>".
				if ((data[i] >= 32) && (data[i] <= 126))
				{
					res += (char)data[i];
				}
				else
				{
					res += "<" + data[i] + ">";
				}
			}
			return res;
		}

		/// <summary>
		/// Convert an hexadecimal string to bytes array (1 string character is 1 hexadecimal digit).
		/// </summary>
		/// <param name="hexaString">string to convert.</param>
		/// <returns>bytes array for this string.</returns>
		public static byte[] HexaStringToBytes(string hexaString)
		{
			if (hexaString == null)
			{
				return null;
			}
			// An odd trailing hex digit is dropped: "abc" gives one byte, 0xab.
			int len = hexaString.Length / 2;
			byte[] res = new byte[len];
			for (int i = 0; i < len; i++)
			{
				string subStr = hexaString.Substring(i * 2, 2);
				res[i] = 0;
				// A pair that does not parse leaves 0 in that byte rather than failing.
				byte.TryParse(subStr, NumberStyles.HexNumber, null, out res[i]);
			}
			return res;
		}

		/// <summary>
		/// Convert a string to an hexadecimal string of its ASCII code.
		/// </summary>
		/// <param name="p">String to convert.</param>
		/// <returns>The coded hexadecimal string.</returns>
		public static string StringToHexaString(string p)
		{
			if (p == null)
			{
				return "";
			}
			string res = "";
			for (int i = 0; i < p.Length; i++)
			{
				// Each char is written as at least two hex digits; a char above 255 gives more
				// than two, so the result cannot always be read back by HexaStringToBytes.
				res += ((int)p[i]).ToString("x2");
			}
			return res;
		}

		/// <summary>
		/// Convert an array of bytes into a hexadecimal string.
		/// </summary>
		/// <param name="data">Bytes array to convert.</param>
		/// <returns>The hexadecimal string.</returns>
		public static string BytesToHexaString(byte[] data)
		{
			if (data == null)
			{
				return "";
			}
			string res = "";
			for (int i = 0; i < data.Length; i++)
			{
				res += data[i].ToString("x2");
			}
			return res;
		}

		/// <summary>
		/// Compare two hexadecimal strings.
		/// A "*" in one of the strings at a position matches any hexa digit in the other string position.
		/// </summary>
		/// <param name="hexa1">First hexa string.</param>
		/// <param name="hexa2">Second hexa string.</param>
		/// <returns>true if the two string are equals wothout caring of "*".</returns>
		public static bool CompareHexaString(string hexa1, string hexa2)
		{
			if (hexa1 == null || hexa2 == null || hexa1.Length != hexa2.Length)
			{
				return false;
			}
			for (int i = 0; i < hexa1.Length; i++)
			{
				// A '*' in either string at a position matches anything there; strings of
				// different length never match.
				if (hexa1[i] != hexa2[i] && hexa1[i] != '*' && hexa2[i] != '*')
				{
					return false;
				}
			}
			return true;
		}
		
		#endregion conversion methods


		#region Extract readers

		/// <summary>
		/// Convert a Byte to a BCD (Binary Coded Decimal) value.
		/// 
		/// The returned value is 0 if value &gt; 99.
		/// </summary>
		/// <param name="value">value to convert to BCD.</param>
		/// <returns>The converted value.</returns>
		public static Byte ByteToBCD(Byte value)
		{
			if ((value >= 100) || (value < 0))
			{
				// Only code values from 0 to 99.
				return 0;
			}

			// Example: 42 gives 0x42, with 2 in the low nibble and 4 in the high nibble.
			Byte b = (byte)(value % 10); // First digit in the low nibble.
			value /= 10;
			b |= (byte)((value % 10) << 4); // Second digit in the high nibble.
			return b;
		}

		/// <summary>
		/// Read a 16 bit integer from a buffer at the given index place, considering the int16
		/// from big endian (network order).
		/// 
		/// including setting it <paramref name="index"/> new value after reading
		/// </summary>
		/// <param name="buffer">The buffer to read into.</param>
		/// <param name="index">The location of the first two bytes to read.</param>
		/// <returns>The read int.</returns>
		public static int ExtractBigEndianInt16(byte[] buffer, ref int index)
		{
			// Advances index by 2; the result is always between 0 and 65535.
			return buffer[index++] << 8
				| buffer[index++];
		}

		/// <summary>
		/// Read a 32 bit integer from a buffer at the given index place, considering the int32
		/// from big endian (network order).
		/// 
		/// including setting it <paramref name="index"/> new value after reading
		/// </summary>
		/// <param name="buffer">The buffer to read into.</param>
		/// <param name="index">The location of the first two bytes to read.</param>
		/// <returns>The read int.</returns>
		public static int ExtractBigEndianInt32(byte[] buffer, ref int index)
		{
			// Advances index by 4; a first byte of 0x80 or more yields a negative int.
			return buffer[index++] << 24
				| buffer[index++] << 16
				| buffer[index++] << 8
				| buffer[index++];
		}

		/// <summary>
		/// Read a 64 bits integer in big endian.
		/// 
		/// including setting it <paramref name="index"/> new value after reading
		/// Be watchful: you won't get the value unless it fits into an int64 !!
		/// </summary>
		/// <param name="buffer">The buffer to read from.</param>
		/// <param name="index">The location of the first two bytes to read.</param>
		/// <returns></returns>
		public static Double ExtractBigEndianInt64(byte[] buffer, ref int index)
		{
			// Advances index by 8; each 32-bit half is read unsigned and the high half, read
			// first, is weighted by 2^32.
			return (Double)(uint)ExtractBigEndianInt32(buffer, ref index) * 4294967296
				+ (uint)ExtractBigEndianInt32(buffer, ref index);
		}

		/// <summary>
		/// Read a 64 bits integer in litle endian.
		/// 
		/// including setting it <paramref name="index"/> new value after reading
		/// Be watchful: you won't get the value unless it fits into an int64 !!
		/// </summary>
		/// <param name="buffer">The buffer to read from.</param>
		/// <param name="index">The location of the first two bytes to read.</param>
		/// <returns></returns>
		public static Double ExtractLitleEndianInt64(byte[] buffer, ref int index)
		{
			// Same as the big-endian reader with the bytes in reverse order: the low half comes
			// first and the high half, read last, is weighted by 2^32.
			return (uint)(buffer[index++]
				| buffer[index++] << 8
				| buffer[index++] << 16
				| buffer[index++] << 24)
				+ (Double)(uint)(buffer[index++]
				| buffer[index++] << 8
				| buffer[index++] << 16
				| buffer[index++] << 24) * 4294967296;
		}

		#endregion Extract readers

		#region write

		/// <summary>
		/// Write a 16 bit integer in a buffer at the given index place, considering the int16
		/// must be written in big endian (network order).
		/// </summary>
		/// <param name="buffer">The buffer to write into.</param>
		/// <param name="index">The location of the first two bytes to write.</param>
		/// <param name="value">The value to write.</param>
		public static void WriteBigEndianInt16(byte[] buffer, ref int index, int value)
		{
			// Only the low 16 bits of value are written; higher bits are dropped.
			buffer[index++] = (byte)((value >> 8) & 255); // most significant
			buffer[index++] = (byte)(value & 255); // least significant
		}

		/// <summary>
		/// Write a 32 bit integer in a buffer at the given index place, considering the int32
		/// must be written in big endian (network order).
		/// </summary>
		/// <param name="buffer">The buffer to write into.</param>
		/// <param name="index">The location of the first two bytes to write.</param>
		/// <param name="value">The value to write.</param>
		public static void WriteBigEndianInt32(byte[] buffer, ref int index, int value)
		{
			buffer[index++] = (byte)((value >> 24) & 255); // most significant
			buffer[index++] = (byte)((value >> 16) & 255);
			buffer[index++] = (byte)((value >> 8) & 255);
			buffer[index++] = (byte)(value & 255); // least significant
		}

		#endregion write
	}
}
