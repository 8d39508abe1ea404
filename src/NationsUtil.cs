/*
 * Loads per-nation text and art-prefix data from the config's nations section into a static table
 * keyed by nation tag, and serves lookups from it. StaticInit must run before any getter, since
 * the table is null until then; it adds a DEFAULT entry after the loaded ones. Every getter
 * indexes the dictionary directly, so a tag with no entry throws KeyNotFoundException.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public static class NationsUtil
{
    /// <summary>
    /// Set to true only at the end of StaticInit, for callers to check before using the getters.
    /// </summary>
    public static bool initComplete = false;

    private class NationUtilData
    {
        public string prefix;
        public string displayName;
        public string descriptionText;
        public string shortDesc;
        public string uniqueUnit;
    }
    private static Dictionary<TagEnum, NationUtilData> m_nationData = null;

    public static void StaticInit()
    {
        // Running StaticInit again rebuilds the table from scratch.
        m_nationData = new Dictionary<TagEnum, NationUtilData>();

        XmlNodeList nationList = Main.xmlConfig.SelectNodes("config/nations/nation");
        foreach (XmlNode node in nationList)
        {
            NationUtilData data = new NationUtilData();
            // DEFAULT is passed as the fallback tag for the id attribute.
            TagEnum nationTag = Util.XmlTagEnum(node, "id", TagEnum.DEFAULT);
            data.prefix = node.Attributes["artprefix"].Value;
            data.displayName = LocMgr.instance.Get(node, "displayName");
            data.descriptionText = LocMgr.instance.Get(node, "description");
            data.shortDesc = LocMgr.instance.Get(node, "shortDesc");
            data.uniqueUnit = Util.XmlString(node, "uniqueUnit");
            // Add throws on a duplicate tag, including an id that resolves to DEFAULT, because
            // DEFAULT is also added after the loop.
            m_nationData.Add(nationTag, data);
        }

        // Create a default key so we don't crash the GUI
        NationUtilData defaultData = new NationUtilData();
        defaultData.descriptionText = "default";
        defaultData.shortDesc = "default";
        defaultData.uniqueUnit = "default";
        defaultData.displayName = "default";
        defaultData.prefix = string.Empty;
        m_nationData.Add(TagEnum.DEFAULT, defaultData);

        initComplete = true;
    }

    /// <summary>
    /// Returns the proper prefix for the asset based upon the entity's nation,
    /// or the player's nation if entity is null.
    /// </summary>
    public static string GetArtSetPrefix(EntityController entity = null)
    {
        TagEnum nation;
        int age;
        if (entity == null)
        {
            nation = Main.GetInstance().pm.GetNation();
            age = Main.GetInstance().pm.GetAge();
        }
        else
        {
            nation = entity.GetNation();
            age = entity.GetAge();
        }

        // From age 4 on, DEFAULT and IbriaNative nations use the fixed prefix "m" instead of their
        // table entry; e.g. an age-4 IbriaNative entity gets "m", an age-3 one its configured
        // artprefix.
        if (age >= 4)
        {
            if (nation == TagEnum.DEFAULT || nation == TagEnum.IbriaNative)
            {
                return "m";
            }
        }

        return m_nationData[nation].prefix;
    }

    /// <summary>
    /// Returns the proper prefix for the asset based upon the inputted nation.
    /// </summary>
    public static string GetArtSetPrefix(TagEnum nation)
    {
        return m_nationData[nation].prefix;
    }

    public static string GetNationDisplayName(TagEnum nation)
    {
        return m_nationData[nation].displayName;
    }

    public static string GetDescription(TagEnum nation)
    {
        return m_nationData[nation].descriptionText;
    }

    public static string GetShortDescription(TagEnum nation)
    {
        return m_nationData[nation].shortDesc;
    }

    public static string GetUniqueUnit(TagEnum nation)
    {
        return m_nationData[nation].uniqueUnit;
    }

    /// <summary>
    /// Returns a list of all keys for the m_nations Dictionary.
    /// </summary>
    public static List<TagEnum> GetNationKeys()
    {
        // A new list is returned, so callers may change it without touching the table; it includes
        // the DEFAULT key.
        List<TagEnum> keys = new List<TagEnum>();
        foreach (TagEnum nation in m_nationData.Keys)
        {
            keys.Add(nation);
        }

        return keys;
    }
}
