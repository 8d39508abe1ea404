using System.Xml;
using UnityEngine;

/// <summary>
/// The game's texts, by key, in the system language (English where the file has no such text).
/// </summary>
public class MiscMessagesMgr
{
	private readonly XmlNode m_messages;

	public MiscMessagesMgr(XmlNode messages)
	{
		m_messages = messages;
	}

	/// <summary>
	/// A key with no message is logged and given back as it is.
	/// </summary>
	public string GetWithLoc(string key)
	{
		XmlNode message = m_messages.SelectSingleNode("message[@key='" + key + "']");
		if (message == null)
		{
			DBG.Log("No message for key " + key, DBG.LogSeverity.WARN);
			return key;
		}
		return Util.XmlString(message, Application.systemLanguage.ToString()) ?? Util.XmlString(message, "English");
	}
}
