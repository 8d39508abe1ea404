using System;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// The game's helpers: XML attribute readers and resource loading.
/// </summary>
public static class Util
{
	/// <summary>
	/// The attribute's value, or null when the node has no such attribute.
	/// </summary>
	public static string XmlString(XmlNode node, string attribute)
	{
		XmlAttribute found = node.Attributes[attribute];
		return found == null ? null : found.Value;
	}

	/// <summary>
	/// 0 when the attribute is missing; a value that is not an integer throws.
	/// </summary>
	public static int XmlInt(XmlNode node, string attribute)
	{
		string value = XmlString(node, attribute);
		return value == null ? 0 : int.Parse(value, CultureInfo.InvariantCulture);
	}

	public static float XmlFloat(XmlNode node, string attribute)
	{
		string value = XmlString(node, attribute);
		return value == null ? 0f : float.Parse(value, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// TagEnum.DEFAULT when the attribute is missing or names no tag.
	/// </summary>
	public static TagEnum XmlTagEnum(XmlNode node, string attribute)
	{
		TagEnum tag;
		return Enum.TryParse(XmlString(node, attribute), out tag) ? tag : TagEnum.DEFAULT;
	}

	/// <summary>
	/// Loads from Resources; the asset's extension, when the path carries it, is dropped, as
	/// Resources paths have none.
	/// </summary>
	public static T LoadResource<T>(string path, string extension) where T : UnityEngine.Object
	{
		if (path.EndsWith(extension))
			path = path.Substring(0, path.Length - extension.Length);
		return Resources.Load<T>(path);
	}
}
