using UnityEngine;

/// <summary>
/// What the device can do; here, which texture compression its content is built with.
/// </summary>
public static class ScalabilityMgr
{
	public enum CompressionType
	{
		ETC,
		DXT,
		PVRTC,
		ATC,
	}

	/// <summary>
	/// The device's own GPU format where it has one (DXT, PVRTC, ATC), else ETC, which every
	/// Android GPU reads.
	/// </summary>
	public static CompressionType GetCompressionType()
	{
		if (SystemInfo.SupportsTextureFormat(TextureFormat.DXT1))
			return CompressionType.DXT;
		if (SystemInfo.SupportsTextureFormat(TextureFormat.PVRTC_RGB4))
			return CompressionType.PVRTC;
		if (SystemInfo.SupportsTextureFormat(TextureFormat.ATC_RGB4))
			return CompressionType.ATC;
		return CompressionType.ETC;
	}
}
