using System.Collections.Generic;
using System.Xml;

/// <summary>
/// One quest of the quest config: its attributes, and its rewards as tag and amount pairs.
/// </summary>
public class Quest
{
	public string name;
	public List<KeyValuePair<TagEnum, int>> rewards = new List<KeyValuePair<TagEnum, int>>();
	private XmlNode m_config;

	public void Init(XmlNode config)
	{
		m_config = config;
		name = Util.XmlString(config, "name");
		foreach (XmlNode reward in config.SelectNodes("rewards/reward"))
		{
			rewards.Add(new KeyValuePair<TagEnum, int>(Util.XmlTagEnum(reward, "tag"), Util.XmlInt(reward, "amount")));
		}
	}

	public string GetCategory()
	{
		return Util.XmlString(m_config, "category");
	}

	/// <summary>
	/// The name, with spaces for its underscores.
	/// </summary>
	public string GetDisplayTitle()
	{
		return name.Replace('_', ' ');
	}

	public int GetIntAttribute(string attribute)
	{
		return Util.XmlInt(m_config, attribute);
	}
}
