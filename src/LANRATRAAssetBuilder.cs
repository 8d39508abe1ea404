using UnityEngine;

/// <summary>
/// The error log of the asset build: what a bundle's assets could not save.
/// </summary>
public static class LANRATRAAssetBuilder
{
	public static void LogError(string message)
	{
		Debug.LogError("[LANRATRAAssetBuilder] " + message);
	}
}
