/*
 * Copies a fixed set of attributes from an XML node onto a component's public fields, giving each
 * one a default when its attribute is absent.
 */
using UnityEngine;
using System.Xml;

public class AssetConfigComponent : MonoBehaviour
{
	public bool blips;
	public bool blinks;
	public string type;
	public string layer;
	public string state;
	public string assetName;
	/// <summary>
	/// Starts as "default", the same fallback Init uses, so the value is identical whether or not
	/// Init ever ran.
	/// </summary>
	public string artSet = "default";

	/// <summary>
	/// A flag is true only when its attribute text is exactly "1", so "true" reads as false; each
	/// missing string attribute becomes "default".
	/// </summary>
	public void Init(XmlNode assetConfig)
	{
		blips = assetConfig.Attributes["blips"] != null ? assetConfig.Attributes["blips"].Value == "1" : false;
		blinks = assetConfig.Attributes["blinks"] != null ? assetConfig.Attributes["blinks"].Value == "1" : false;
		artSet = assetConfig.Attributes["artSet"] != null
			? assetConfig.Attributes["artSet"].Value
			: "default";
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
	}
}
