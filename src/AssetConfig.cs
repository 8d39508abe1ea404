using System;
using UnityEngine;
using System.Xml;
using System.Globalization;

/// <summary>
/// Display settings for one asset, read from XML attributes. Boolean attributes are true only when
/// the value is exactly "1".
/// </summary>
[Serializable]
public class AssetConfig
{
	[HideInInspector]
	public bool blips;
	[HideInInspector]
	public bool blinks;
	[HideInInspector]
	public string type;
	[HideInInspector]
	public string layer;
	public string state;
	public string assetName;		// name of image in its collection
	[HideInInspector]
	public float offsetX;
	[HideInInspector]
	public float offsetY;
	[HideInInspector]
	public bool flipH;
	[HideInInspector]
	public float zOffset;
	[HideInInspector]
	public bool random;
	[HideInInspector]
	public int size = 1;

	private string m_clipId;
	private string m_collection;
	private XmlNode m_imageXml;

	/// <summary>
	/// Init the specified assetChild and cacheImageData.
	/// </summary>
	/// <param name='assetConfig'>
	/// Asset config.
	/// </param>
	/// <param name='cacheImageData'>
	/// If we should cache the image data for the image. This is useful
	/// when the asset will not be constuctued with a GameObject via
	/// GameObjectFactory.
	/// <remarks>
	/// In the case that the AssetConfig is attached to a GameObject
	/// NEVER use this because GameObjectFactory.CreateFromXml will
	/// create the image data cache regardless.
	/// </remarks>
	/// </param>
	public void Init(XmlNode assetConfig, bool cacheImageData = false)
	{
		random = assetConfig.Attributes["random"] != null ? assetConfig.Attributes["random"].Value == "1" : false;
		blips = assetConfig.Attributes["blips"] != null ? assetConfig.Attributes["blips"].Value == "1" : false;
		blinks = assetConfig.Attributes["blinks"] != null ? assetConfig.Attributes["blinks"].Value == "1" : false;
		type = assetConfig.Attributes["type"] != null
			? assetConfig.Attributes["type"].Value
			: "default";
		layer = assetConfig.Attributes["layer"] != null
			? assetConfig.Attributes["layer"].Value
			: "default";
		state = assetConfig.Attributes["state"] != null
			? assetConfig.Attributes["state"].Value
			: "default";
		assetName = assetConfig.Attributes["assetName"] != null
			? assetConfig.Attributes["assetName"].Value
			: "default";
		// The offsets are read with the invariant culture, as the XML writes them with a dot.
		// float.Parse and int.Parse throw on malformed text, so a bad offsetX, offsetY or size
		// stops the whole Init.
		offsetX = assetConfig.Attributes["offsetX"] != null
			? float.Parse(assetConfig.Attributes["offsetX"].Value, CultureInfo.InvariantCulture)
			: 0;
		offsetY = assetConfig.Attributes["offsetY"] != null
			? float.Parse(assetConfig.Attributes["offsetY"].Value, CultureInfo.InvariantCulture)
			: 0;
		flipH = assetConfig.Attributes["flipH"] != null ? assetConfig.Attributes["flipH"].Value == "1" : false;
		size = assetConfig.Attributes["size"] != null
			? int.Parse(assetConfig.Attributes["size"].Value)
			: 1;

		if (cacheImageData)
		{
			DoImageDataCache();
		}
	}

	/// <summary>
	/// Gets the collection id.
	/// </summary>
	/// <returns>
	/// The collection id.
	/// </returns>
	public string GetCollectionId()
	{
		// A null clip id triggers the lookup again, so a missing image node is looked up and
		// logged on every call.
		if (m_clipId == null)
		{
			// If this is called from a unit directly not attached via GameObjectFactory
			// then the cache wont exist yet. Create it now.
			DoImageDataCache();
		}
		// Stays null if the image XML for assetName was not found.
		return m_clipId;
	}

	/// <summary>
	/// Gets the collection.
	/// </summary>
	/// <returns>
	/// The collection.
	/// </returns>
	public string GetCollection()
	{
		if (m_collection == null)
		{
			// If this is called from a unit directly not attached via GameObjectFactory
			// then the cache wont exist yet. Create it now.
			DoImageDataCache();
		}

		// Stays null if the image XML for assetName was not found.
		return m_collection;
	}

	/// <remarks>
	/// Although it's not preferable to use a fastory constructor here
	/// to create an AssetConfig, it seems like all paths lead to it being
	/// a cleaner solution.
	/// </remarks>
	public static AssetConfig CreateAssetConfigObject(XmlNode assetConfig)
	{
		// Built without caching image data; the collection and clip id are filled in on first
		// request.
		AssetConfig result = new AssetConfig();
		result.Init(assetConfig);
		return result;
	}

	private void DoImageDataCache()
	{
		// The XmlNode for the image defined in the mainConfig.xml
		m_imageXml = GameObjectFactory.getImageXmlNode(assetName);
		// When the image is missing, both cached values stay null and callers get null back.
		if(m_imageXml == null)
		{
			Debug.Log("Missing image xml for : "+assetName);
			return;
		}

		// Get the image id and put in member variable
		m_clipId = m_imageXml.Attributes["collectionId"].Value;

		// Get the collection name and put it in member variable
		m_collection = m_imageXml.Attributes["collection"].Value;
	}
}
