/***********************************************************
 * 
 LANRATRAUtility.cs - Utility functions for Battle Hordes Gold
 
 * 
 * 
 **********************************************************/

using UnityEngine;
using System.Runtime.InteropServices;
using System.Text;

public static class LANRATRAUtility
{
#if UNITY_WEBGL || UNITY_TIZEN || UNITY_TVOS || UNITY_WEBPLAYER || UNITY_WII
	public static string ProcessData(int key, byte[] data)
	{
		return string.Empty;
	}
	
	public static string GetDeviceId()
	{
		return string.Empty;
	}
	
	// Return the data value and data random strings
	public static void GetSessionParam(int key, byte[] data, out string dataValue, out string dataRandString)
	{
		// set the defaults
		dataValue = string.Empty;
		dataRandString = string.Empty;
		
		string resultStr = ProcessData(key, data);
		if (!string.IsNullOrEmpty(resultStr))
		{
			string[] splitString1 = resultStr.Split(':');
			if (splitString1.Length == 2)
			{
				// setup return string
				dataValue = splitString1[0];
				dataRandString = splitString1[1];
			}
			else
			{
				DBG.Log ("ERROR: MISSING ENCODED DATA CODE " + key.ToString() + ": " + System.Text.Encoding.UTF8.GetString(data), DBG.LogSeverity.ERROR);
				DBG.Log ("ERROR: MISSING ENCODED DATA CODE " + key.ToString() + ": " + resultStr, DBG.LogSeverity.ERROR);
			}
		}
		else
		{
			DBG.Log ("ERROR: EMPTY ENCODED DATA CODE " + key.ToString() + ": " + System.Text.Encoding.UTF8.GetString(data), DBG.LogSeverity.ERROR);
		}
	}
	
	//generateBuildParams
	public static string GetBuildParams(int playerId, int buildVersion, int buildRevision, int buildMajor, int buildMinor)
	{
		// setup for return value
		string buildString = string.Empty;
		
		// what key will we use for encryption? see list in native library code
		int key = 5;
		
		// get the rand seed
		long randSeed = System.DateTime.UtcNow.Ticks;
		
		// pack the build data into the byte array
		byte[] buildData = PackBuildParams(playerId, randSeed, buildVersion, buildRevision, buildMajor, buildMinor);
		
		string resultStr = ProcessData(key, buildData);
		if (!string.IsNullOrEmpty(resultStr))
		{
			string[] splitString = resultStr.Split(':');
			// expecting a count of 6
			if (splitString.Length == 6)
			{
				// setup return string
				// base part of return string
				buildString += string.Format("&sd={0}", splitString[0]);
				buildString += string.Format("&hs={0}", splitString[1]);
				buildString += string.Format("&rm={0}y{1}", splitString[2], splitString[3]);
				buildString += string.Format("&bmj={0}", splitString[4]);
				buildString += string.Format("&bmi={0}", splitString[5]);
			}
			else
			{
				DBG.Log ("ERROR: MISSING ENCODED DATA CODE " + key.ToString() + ": " + System.Text.Encoding.UTF8.GetString(buildData), DBG.LogSeverity.ERROR);
				DBG.Log ("ERROR: MISSING ENCODED DATA CODE " + key.ToString() + ": " + resultStr, DBG.LogSeverity.ERROR);
			}
		}
		else
		{
			DBG.Log ("ERROR: EMPTY ENCODED DATA CODE " + key.ToString() + ": " + System.Text.Encoding.UTF8.GetString(buildData), DBG.LogSeverity.ERROR);
		}
		
		return buildString;
	}
	
	public static string PostAuthFunc(string URLtoUse, ServerTransportData stdData, byte[] postData, long randseed)
	{
		// get playerId from server transport data
		int playerId = stdData.SNCAuthPlayerId;
		
		// get crowns from server transport data
		int crowns = stdData.SNCAuthPlayerModel.GetTotalStat(TagEnum.GEMS);
		
		// pack the data
		byte[] packedData = PackPostData(playerId, crowns, randseed, URLtoUse, postData);
		
		// what key will we use for encryption?
		int key = 4;
		
		// get the hash for the packedData
		string hashStr = ProcessData(key, packedData);
		
		return hashStr;
	}
#else
	[DllImport ("LANRATRAUtility")]
	private static extern int LANRATRAProcessData(int index, byte[] data, int dLength, byte[] resultBuffer);
	
	[DllImport ("LANRATRAUtility")]
	private static extern int LANRATRAGetDeviceId(byte[] resultBuffer);
	
	public static string ProcessData(int key, byte[] data)
	{
		byte[] resultBuffer = new byte[2048];
		int resultLength = LANRATRAProcessData(key, data, data.Length, resultBuffer);
		string resultStr = Encoding.UTF8.GetString(resultBuffer, 0, resultLength);
		return resultStr;
	}
	
	public static string GetDeviceId()
	{
		byte[] resultBuffer = new byte[128];
		
		int resultLength = LANRATRAGetDeviceId(resultBuffer);
		
		string resultStr = Encoding.UTF8.GetString(resultBuffer, 0, resultLength);
		return resultStr;
	}
	
	// Return the data value and data random strings
	public static void GetSessionParam(int key, byte[] data, out string dataValue, out string dataRandString)
	{
		// set the defaults
		dataValue = string.Empty;
		dataRandString = string.Empty;
		
		string resultStr = ProcessData(key, data);
		if (!string.IsNullOrEmpty(resultStr))
		{
			string[] splitString1 = resultStr.Split(':');
			if (splitString1.Length == 2)
			{
				// setup return string
				dataValue = splitString1[0];
				dataRandString = splitString1[1];
			}
			else
			{
				DBG.Log ("ERROR: MISSING ENCODED DATA CODE " + key.ToString() + ": " + System.Text.Encoding.UTF8.GetString(data), DBG.LogSeverity.ERROR);
				DBG.Log ("ERROR: MISSING ENCODED DATA CODE " + key.ToString() + ": " + resultStr, DBG.LogSeverity.ERROR);
			}
		}
		else
		{
			DBG.Log ("ERROR: EMPTY ENCODED DATA CODE " + key.ToString() + ": " + System.Text.Encoding.UTF8.GetString(data), DBG.LogSeverity.ERROR);
		}
	}
	
	//generateBuildParams
	public static string GetBuildParams(int playerId, int buildVersion, int buildRevision, int buildMajor, int buildMinor)
	{
		// setup for return value
		string buildString = string.Empty;
		
		// what key will we use for encryption? see list in native library code
		int key = 5;
		
		// get the rand seed
		long randSeed = System.DateTime.UtcNow.Ticks;
		
		// pack the build data into the byte array
		byte[] buildData = PackBuildParams(playerId, randSeed, buildVersion, buildRevision, buildMajor, buildMinor);
		
		string resultStr = ProcessData(key, buildData);
		if (!string.IsNullOrEmpty(resultStr))
		{
			string[] splitString = resultStr.Split(':');
			// expecting a count of 6
			if (splitString.Length == 6)
			{
				// setup return string
				// base part of return string
				buildString += string.Format("&sd={0}", splitString[0]);
				buildString += string.Format("&hs={0}", splitString[1]);
				buildString += string.Format("&rm={0}y{1}", splitString[2], splitString[3]);
				buildString += string.Format("&bmj={0}", splitString[4]);
				buildString += string.Format("&bmi={0}", splitString[5]);
			}
			else
			{
				DBG.Log ("ERROR: MISSING ENCODED DATA CODE " + key.ToString() + ": " + System.Text.Encoding.UTF8.GetString(buildData), DBG.LogSeverity.ERROR);
				DBG.Log ("ERROR: MISSING ENCODED DATA CODE " + key.ToString() + ": " + resultStr, DBG.LogSeverity.ERROR);
			}
		}
		else
		{
			DBG.Log ("ERROR: EMPTY ENCODED DATA CODE " + key.ToString() + ": " + System.Text.Encoding.UTF8.GetString(buildData), DBG.LogSeverity.ERROR);
		}
		
		return buildString;
	}
	
	public static string PostAuthFunc(string URLtoUse, ServerTransportData stdData, byte[] postData, long randseed)
	{
		// get playerId from server transport data
		int playerId = stdData.SNCAuthPlayerId;
		
		// get crowns from server transport data
		int crowns = stdData.SNCAuthPlayerModel.GetTotalStat(TagEnum.GEMS);
		
		// pack the data
		byte[] packedData = PackPostData(playerId, crowns, randseed, URLtoUse, postData);
		
		// what key will we use for encryption?
		int key = 4;
		
		// get the hash for the packedData
		string hashStr = ProcessData(key, packedData);
		
		return hashStr;
	}
#endif
	
	public static byte[] PackPostData(int playerID, int crowns, long randseed, string URLtoUse, byte[] postData)
	{
		// stuff we are going to pack into the packedData byte array
		byte[] playerIdData = System.BitConverter.GetBytes(playerID);
		int playerIdLen = 4;
		byte[] crownsData = System.BitConverter.GetBytes(crowns);
		int crownsLen = 4;
		byte[] urlData = new byte[0];
		try
		{
			urlData = System.Text.Encoding.UTF8.GetBytes(URLtoUse);
		}
		catch (System.Exception exc)
		{
			// using a force splunk log incase logging this is just pissing off unity
			Util.ForceSplunkLog("[PackPostData] Caught unknown exception trying to get bytes of " + URLtoUse, true, DBG.LogSeverity.SEVERE);
			Debug.LogException(exc);
		}
		byte[] urlLenData = System.BitConverter.GetBytes(urlData.Length);
		byte[] postDataLenData = System.BitConverter.GetBytes(postData.Length);
		byte[] randseedData = System.BitConverter.GetBytes(randseed);
		
		
		// if little endian, reverse array
		if (System.BitConverter.IsLittleEndian)
		{
			// input the data to be mangled into input data pointer
			System.Array.Reverse(playerIdData);
			System.Array.Reverse(crownsData);
			System.Array.Reverse(urlLenData);
			System.Array.Reverse(postDataLenData);
			System.Array.Reverse(randseedData);
		}
		
		// length of the array
		int arraySize = playerIdLen + crownsLen + 4 + urlData.Length + 4 + postData.Length + 8;
		byte[] packedData = new byte[arraySize];
		
		// append all the data!
		// player id first
		int offset = 0;
		int length = playerIdLen;
		for (int i = offset; i < length; i++)
			packedData[i] = playerIdData[i];
		
		// crowns
		offset = playerIdLen;
		length = playerIdLen + crownsLen;
		for (int i = offset; i < length; i++)
			packedData[i] = crownsData[i-offset];
		
		// length of url
		offset = playerIdLen + crownsLen;
		length = playerIdLen + crownsLen + 4;
		for (int i = offset; i < length; i++)
			packedData[i] = urlLenData[i-offset];
		
		// url
		offset = playerIdLen + crownsLen + 4;
		length = playerIdLen + crownsLen + 4 + urlData.Length;
		for (int i = offset; i < length; i++)
			packedData[i] = urlData[i-offset];
		
		// postDataLength
		offset = playerIdLen + crownsLen + 4 + urlData.Length;
		length = playerIdLen + crownsLen + 4 + urlData.Length + 4;
		for (int i = offset; i < length; i++)
			packedData[i] = postDataLenData[i-offset];
		
		// postData
		offset = playerIdLen + crownsLen + 4 + urlData.Length + 4;
		length = playerIdLen + crownsLen + 4 + urlData.Length + 4 + postData.Length;
		for (int i = offset; i < length; i++)
			packedData[i] = postData[i-offset];
		
		// rand seed
		offset = playerIdLen + crownsLen + 4 + urlData.Length + 4 + postData.Length;
		length = playerIdLen + crownsLen + 4 + urlData.Length + 4 + postData.Length + 8;
		for (int i = offset; i < length; i++)
			packedData[i] = randseedData[i-offset];
		
		return packedData;
	}
	
	public static byte[] PackBuildParams(int playerId, long randSeed, int buildVersion, int buildRevision, int buildMajor, int buildMinor)
	{
		// length to copy for each data item
		int seedLen = 8;
		int versionLen = 4;
		int revLen = 4;
		int majorLen = 4;
		int minorLen = 4;
		int playerLen = 4;
		// final length
		int bufLen = seedLen + versionLen + revLen + majorLen + minorLen + playerLen;
		byte[] seedBytes = System.BitConverter.GetBytes(randSeed);
		byte[] versionBytes = System.BitConverter.GetBytes(buildVersion);
		byte[] revBytes = System.BitConverter.GetBytes(buildRevision);
		byte[] majorBytes = System.BitConverter.GetBytes(buildMajor);
		byte[] minorBytes = System.BitConverter.GetBytes(buildMinor);
		byte[] playerIdBytes = System.BitConverter.GetBytes(playerId);
		
		// if little endian, reverse array
		if (System.BitConverter.IsLittleEndian)
		{
			// input the data to be mangled into input data pointer
			System.Array.Reverse(seedBytes);
			System.Array.Reverse(versionBytes);
			System.Array.Reverse(revBytes);
			System.Array.Reverse(majorBytes);
			System.Array.Reverse(minorBytes);
			System.Array.Reverse(playerIdBytes);
		}
		
		byte[] buf = new byte[bufLen];
		
		int destOffset = 0;
		int numCopy = seedLen;
		for (int i = destOffset; i < destOffset+numCopy; i++)
			buf[i] = seedBytes[i-destOffset];
		
		destOffset += numCopy;
		numCopy = versionLen;
		for (int i = destOffset; i < destOffset+numCopy; i++)
			buf[i] = versionBytes[i-destOffset];
		
		destOffset += numCopy;
		numCopy = revLen;
		for (int i = destOffset; i < destOffset+numCopy; i++)
			buf[i] = revBytes[i-destOffset];
		
		destOffset += numCopy;
		numCopy = majorLen;
		for (int i = destOffset; i < destOffset+numCopy; i++)
			buf[i] = majorBytes[i-destOffset];
		
		destOffset += numCopy;
		numCopy = minorLen;
		for (int i = destOffset; i < destOffset+numCopy; i++)
			buf[i] = minorBytes[i-destOffset];
		
		destOffset += numCopy;
		numCopy = playerLen;
		for (int i = destOffset; i < destOffset+numCopy; i++)
			buf[i] = playerIdBytes[i-destOffset];
		
		return buf;
	}
}
