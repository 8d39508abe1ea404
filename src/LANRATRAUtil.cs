/***********************************************************
 * 
 LANRATRAUtil.cs - Utility functions for Battle Hordes Gold
 
 * 
 * 
 **********************************************************/
using System;
using UnityEngine;

public static class LANRATRAUtil
{
	// byte to byte array
	public static byte[] ConvertByteToByteArray(byte valueIn)
	{
		return new byte[1] { valueIn };
	}

	// sbyte to byte array
	public static byte[] ConvertSByteToByteArray(sbyte valueIn)
	{
		return new byte[1] { (byte)valueIn };
	}
	
	// Int16 to byte array
	public static byte[] ConvertInt16ToByteArray(Int16 valueIn)
	{
		// BitConverter uses the machine's byte order, and the readers below assume the same order.
		return BitConverter.GetBytes(valueIn);
	}

	// UInt16 to byte array
	public static byte[] ConvertUInt16ToByteArray(UInt16 valueIn)
	{
		return BitConverter.GetBytes(valueIn);
	}
	
	// Int32 to byte array
	public static byte[] ConvertInt32ToByteArray(Int32 valueIn)
	{
		return BitConverter.GetBytes(valueIn);
	}

	// UInt32 to byte array
	public static byte[] ConvertUInt32ToByteArray(UInt32 valueIn)
	{
		return BitConverter.GetBytes(valueIn);
	}
	
	// Int64 to byte array
	public static byte[] ConvertInt64ToByteArray(Int64 valueIn)
	{
		return BitConverter.GetBytes(valueIn);
	}

	// UInt64 to byte array
	public static byte[] ConvertUInt64ToByteArray(UInt64 valueIn)
	{
		return BitConverter.GetBytes(valueIn);
	}

	// Float to byte array
	public static byte[] ConvertFloatToByteArray(float valueIn)
	{
		return BitConverter.GetBytes(valueIn);
	}

	// Double to byte array
	public static byte[] ConvertDoubleToByteArray(double valueIn)
	{
		return BitConverter.GetBytes(valueIn);
	}
	
	// byteArray to byte
	public static byte ConvertByteArrayToByte(byte[] byteArrayIn)
	{
		// just assume it fits and return the first index.
		return byteArrayIn[0];
	}

	// byteArray to sbyte
	public static sbyte ConvertByteArrayToSByte(byte[] byteArrayIn)
	{
		// just assume it fits and return the first index.
		return (sbyte)byteArrayIn[0];
	}
	
	// byteArray to Int16
	public static Int16 ConvertByteArrayToInt16(byte[] byteArrayIn)
	{
		// Reads from index 0 and needs at least 2 bytes, otherwise BitConverter throws. The wider
		// readers need 4 or 8 bytes.
		return BitConverter.ToInt16(byteArrayIn, 0);
	}

	// byteArray to UInt16
	public static UInt16 ConvertByteArrayToUInt16(byte[] byteArrayIn)
	{
		return BitConverter.ToUInt16(byteArrayIn, 0);
	}
	
	// byteArray to Int32
	public static Int32 ConvertByteArrayToInt32(byte[] byteArrayIn)
	{
		return BitConverter.ToInt32(byteArrayIn, 0);
	}

	// byteArray to UInt32
	public static UInt32 ConvertByteArrayToUInt32(byte[] byteArrayIn)
	{
		return BitConverter.ToUInt32(byteArrayIn, 0);
	}
	
	// byteArray to Int64
	public static Int64 ConvertByteArrayToInt64(byte[] byteArrayIn)
	{
		return BitConverter.ToInt64(byteArrayIn, 0);
	}

	// byteArray to UInt64
	public static UInt64 ConvertByteArrayToUInt64(byte[] byteArrayIn)
	{
		return BitConverter.ToUInt64(byteArrayIn, 0);
	}

	// byteArray to float
	public static float ConvertByteArrayToFloat(byte[] byteArrayIn)
	{
		return BitConverter.ToSingle(byteArrayIn, 0);
	}

	// byteArray to double
	public static double ConvertByteArrayToDouble(byte[] byteArrayIn)
	{
		return BitConverter.ToDouble(byteArrayIn, 0);
	}	
	
	// UTF8 string to byte array
	public static byte[] ConvertUTF8StringToByteArray(string stringIn)
	{
		return System.Text.Encoding.UTF8.GetBytes(stringIn);
	}
	
	// UTF8 byte array to string
	public static string ConvertByteArrayToUTF8String(byte[] byteArrayIn)
	{
		return System.Text.Encoding.UTF8.GetString(byteArrayIn);
	}
	
	// UTF8 byte array to string range
	public static string ConvertByteArrayToUTF8String(byte[] byteArrayIn, int indexIn, int numBytesIn)
	{
		return System.Text.Encoding.UTF8.GetString(byteArrayIn, indexIn, numBytesIn);
	}
	
	// no try/catch version
	public static T ParseEnum<T>(string stringValueIn)
	{
		// Matching is case-insensitive. An unknown name throws, and ParseEnumDefault exists to
		// return a fallback instead.
		return (T)(Enum.Parse(typeof(T), stringValueIn, true));
	}
	
	// default if error version...
	public static T ParseEnumDefault<T>(string stringValueIn, T defaultValueIn)
	{
		T returnEnumOut = defaultValueIn;
		try
		{
			returnEnumOut = (T)(Enum.Parse(typeof(T), stringValueIn, true));
		}
		catch (System.Exception)
		{
			returnEnumOut = defaultValueIn;
		}
		
		return returnEnumOut;
	}
	
	// JSON StringModel to JSON String
	public static string ConvertJSONObjectToJSONString(object jsonObjectIn)
	{
		return Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(jsonObjectIn);
	}
	
	// JSON String to JSON StringModel
	public static object ConvertJSONStringToJSONObject(string jsonStringIn)
	{
		return Pathfinding.Serialization.JsonFx.JsonReader.Deserialize(jsonStringIn);
	}

	// JSON StringModel to byte array
	public static byte[] ConvertJSONObjectToByteArray(object jsonObjectIn)
	{
		string jsonString = LANRATRAUtil.ConvertJSONObjectToJSONString(jsonObjectIn);
		return LANRATRAUtil.ConvertUTF8StringToByteArray(jsonString);
	}
	
	// byte array to JSON object
	public static object ConvertByteArrayToJSONObject(byte[] byteArrayIn)
	{
		string jsonString = LANRATRAUtil.ConvertByteArrayToUTF8String(byteArrayIn);
		return LANRATRAUtil.ConvertJSONStringToJSONObject(jsonString);
	}
	
	static byte[] gNullByteArray = new byte[0];
	
	// byteArray to encoded string
	public static string Base64_ByteArrayToEncodedString(byte[] byteArrayIn, int startIndexIn, int numBytesIn)
	{
		string encodedStringOut = String.Empty;
		
		byte[] byteArrayToUse = byteArrayIn;
		int startIndexToUse = startIndexIn;
		int numBytesToUse = numBytesIn;
		
		// A null array or a count below 1 encodes as an empty string rather than throwing.
		// startIndexIn is ignored in that case.
		if ( (byteArrayToUse == null) || (numBytesIn < 1))
		{
			byteArrayToUse = gNullByteArray;
			startIndexToUse = 0;
			numBytesToUse = 0;
		}
		
		encodedStringOut = Convert.ToBase64String(byteArrayToUse, startIndexToUse, numBytesToUse, System.Base64FormattingOptions.None);
		
		return encodedStringOut;
	}
	
	public static string Base64_ByteArrayToEncodedString(byte[] byteArrayIn)
	{
		if (byteArrayIn == null)
			return LANRATRAUtil.Base64_ByteArrayToEncodedString(null, 0, 0);
		else
			return LANRATRAUtil.Base64_ByteArrayToEncodedString(byteArrayIn, 0, byteArrayIn.Length);
	}
	
	
	// if result is true, then byteArrayRefIn will be set to a new byte array that contained the encodedStringIn
	public class ByteArrayRef
	{
		public byte[] Value;
	}
	
	// encodedString to byte array!
	public static bool Base64_IsEncodedString(string encodedStringIn, ByteArrayRef byteArrayRefIn = null)
	{
		// The output is cleared first, so any false return leaves Value null.
		if (byteArrayRefIn != null) 
		{
			byteArrayRefIn.Value = null;
		}

		if (encodedStringIn == null)
			return false;

		// Padding is checked only for length and characters. The actual decode below decides
		// whether the input is valid, and any exception becomes false.
		string encodedStringToUse = encodedStringIn.Trim();

		// check for length
		if ((encodedStringToUse.Length % 4) != 0)
			return false;

		// check for valid characters input
		if (System.Text.RegularExpressions.Regex.IsMatch(encodedStringToUse, "^[a-zA-Z0-9\\+/]*={0,3}$", System.Text.RegularExpressions.RegexOptions.None) == false)
			return false;

		try
		{
			byte[] resultBytes = Base64_EncodedStringToByteArray(encodedStringIn);

			// success!
			if (byteArrayRefIn != null)
			{
				byteArrayRefIn.Value = resultBytes;
			}
		}
		catch (Exception)
		{
			return false;
		}

		return true;
	}
	
	// encodedString to byte array
	public static byte[] Base64_EncodedStringToByteArray(string encodedStringIn)
	{
		// Null yields an empty array. Any other invalid input throws FormatException.
		if (encodedStringIn == null)
			return new byte[0];

		return System.Convert.FromBase64String(encodedStringIn);
	}
	
	// e.g. valueIn = 100; quantizeAmountIn = 64; returns 128. valueIn = 128; quantizeAmountIn = 64; returns 128. valueIn = 129; quantizeAmountIn = 64; returns 192.
	public static long QuantizeUpOrSameInt64(long valueIn, long quantizeAmountIn)
	{
		// An amount of 1 or less acts as 1, which returns the value unchanged.
		long quantizeAmountToUse = (quantizeAmountIn > 1) ? (quantizeAmountIn) : (1);
		long quantizeValueOut = 0;
		// Integer division truncates toward zero, so non-positive values also move up. For
		// example, -100 with 64 gives -64, and 0 stays 0. A value near the type's maximum can
		// overflow when rounded up.
		if (valueIn > 0)
		{
			// round up
			quantizeValueOut = ((((valueIn - 1) / quantizeAmountToUse) + 1) * quantizeAmountToUse);
		}
		else
		{
			// round down
			quantizeValueOut = (valueIn / quantizeAmountToUse) * quantizeAmountToUse;
		}
		
		return quantizeValueOut;
	}
	
	// e.g. valueIn = 100; quantizeAmountIn = 64; returns 128. valueIn = 128; quantizeAmountIn = 64; returns 128. valueIn = 129; quantizeAmountIn = 64; returns 192.
	public static int QuantizeUpOrSameInt(int valueIn, int quantizeAmountIn)
	{
		int quantizeAmountToUse = (quantizeAmountIn > 1) ? (quantizeAmountIn) : (1);
		int quantizeValueOut = 0;
		if (valueIn > 0)
		{
			// round up
			quantizeValueOut = ((((valueIn - 1) / quantizeAmountToUse) + 1) * quantizeAmountToUse);
		}
		else
		{
			// round down
			quantizeValueOut = (valueIn / quantizeAmountToUse) * quantizeAmountToUse;
		}
		
		return quantizeValueOut;
	}
	
	// returns true if the string appears to be a JSON structure (i.e. it is in the form of {...} ), false otherwise
	public static bool DoesStringLookLikeAJSONStruct(string stringIn)
	{
		if (string.IsNullOrEmpty(stringIn))
		{
			return false;
		}
		else
		{
			// There is no trimming, so surrounding whitespace makes this return false. Only the
			// first and last characters are checked; the content is not parsed.
			if (stringIn.StartsWith("{") && stringIn.EndsWith("}"))
			{
				// looks like {...}
				return true;
			}
		}
		
		// looks like something else
		return false;
	}
	
	// returns true if the string appears to be a JSON array (i.e. it is in the form of [...] ), false otherwise
	public static bool DoesStringLookLikeAJSONArray(string stringIn)
	{
		if (string.IsNullOrEmpty(stringIn))
		{
			return false;
		}
		else
		{
			if (stringIn.StartsWith("[") && stringIn.EndsWith("]"))
			{
				// looks like [...]
				return true;
			}
		}
		
		// looks like something else
		return false;
	}
	
	// returns true if the string appears to be a JSON struct or JSONArray, false otherwise
	public static bool DoesStringLookLikeAJSONStructOrArray(string stringIn)
	{
		if (string.IsNullOrEmpty(stringIn))
		{
			return false;
		}
		
		// check for struct first
		if (DoesStringLookLikeAJSONStruct(stringIn) == true)
		{
			return true;
		}
		// check for array
		if (DoesStringLookLikeAJSONArray(stringIn) == true)
		{
			return true;
		}	

		return false;
	}
}
