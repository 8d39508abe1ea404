/*
 * Static lookups over the market section of the global XML config, keyed by item name. Each method
 * re-queries config/market/marketItem by name, so nothing is cached and a config change is seen on
 * the next call. Ramping costs and build times are lists of entries numbered by how many of the
 * item already exist. When no entry matches that count, the lookup falls back to the last entry in
 * document order, which the Max methods find by walking every entry and keeping the final one.
 */
using UnityEngine;
using System.Xml;

// Util class
public class MarketItem
{
    public MarketItem()
    {

    }

    static public int GetNumRequiredCitizens(TagEnum itemName)
    {
        // Reads numCitizens from the level-1 upgrade of the item's component config; a missing
        // upgrade or attribute yields 0.
        XmlNode xml = GameObjectFactory.getConfigByName(itemName);
        XmlNode upgrade1 = xml.SelectSingleNode("components/component/upgrade[@level='1']");
        return (upgrade1 != null && upgrade1.Attributes["numCitizens"] != null)
            ? int.Parse(upgrade1.Attributes["numCitizens"].Value)
            : 0;
    }

    //
    // Ramping items are items with costs or build times that increase with each item.
    //
    static public bool HasRampingCosts(string itemName)
    {
        // An item absent from the market config counts as non-ramping instead of failing.
        XmlNode xml = Main.xmlConfig.SelectSingleNode("config/market/marketItem[@name='" + itemName + "']");
        if (xml == null)
        {
            return false;
        }
        return xml.SelectSingleNode("rampingCosts") != null;
    }

    static public bool HasRampingBuildTimes(string itemName)
    {
        XmlNode xml = Main.xmlConfig.SelectSingleNode("config/market/marketItem[@name='" + itemName + "']");
        if (xml == null)
        {
            return false;
        }
        return xml.SelectSingleNode("rampingTimes") != null;
    }

    public static TagEnum GetRampingCostType(string itemName, int numberOnWorld)
    {
        XmlNode marketItem = Main.xmlConfig.SelectSingleNode("config/market/marketItem[@name='" + itemName + "']");
        // The number attribute is matched as text, e.g. numberOnWorld 3 selects the cost element
        // with number='3'.
        XmlNode rampingCostConfig = marketItem.SelectSingleNode("rampingCosts/cost[@number='" + numberOnWorld.ToString() + "']");
        if (rampingCostConfig != null)
        {
            return Util.XmlTagEnum(rampingCostConfig, "costType");
        }
        // No entry for this count, e.g. the count is past the last listed number, so the last
        // listed cost type applies.
        return GetRampingCostMaxType(itemName);
    }

    public static int GetRampingCostAmount(string itemName, int numberOnWorld)
    {
        XmlNode marketItem = Main.xmlConfig.SelectSingleNode("config/market/marketItem[@name='" + itemName + "']");
        XmlNode rampingCostConfig = marketItem.SelectSingleNode("rampingCosts/cost[@number='" + numberOnWorld.ToString() + "']");
        if (rampingCostConfig != null)
        {
            return int.Parse(rampingCostConfig.Attributes["costAmount"].Value);
        }
        return GetRampingCostMaxAmount(itemName);
    }

    public static TagEnum GetRampingCostMaxType(string itemName)
    {
        XmlNode marketItem = Main.xmlConfig.SelectSingleNode("config/market/marketItem[@name='" + itemName + "']");
        TagEnum costTagEnum = TagEnum.NULL; // default invalid value
        // Overwritten on each pass, so the value left is the final cost in document order, not the
        // largest; with no cost entries the NULL default is returned.
        foreach (XmlNode costConfig in marketItem.SelectNodes("rampingCosts/cost"))
        {
            costTagEnum = Util.XmlTagEnum(costConfig, "costType");
        }
        return costTagEnum;
    }

    public static int GetRampingCostMaxAmount(string itemName)
    {
        XmlNode marketItem = Main.xmlConfig.SelectSingleNode("config/market/marketItem[@name='" + itemName + "']");
        int amount = 0;
        // With costs numbered 1 to 3 and amounts 10, 20, 40, the loop ends holding 40; with no
        // cost entries the result is 0.
        foreach (XmlNode costConfig in marketItem.SelectNodes("rampingCosts/cost"))
        {
            amount = int.Parse(costConfig.Attributes["costAmount"].Value);
        }
        return amount;
    }

    public static int GetRampingBuildTime(string itemName, int numberOnWorld)
    {
        XmlNode marketItem = Main.xmlConfig.SelectSingleNode("config/market/marketItem[@name='" + itemName + "']");
        XmlNode buildTimeConfig = marketItem.SelectSingleNode("rampingTimes/time[@number='" + numberOnWorld.ToString() + "']");
        if (buildTimeConfig != null)
        {
            // Build time entries carry their value in the amount attribute, whereas cost entries
            // use costAmount.
            return int.Parse(buildTimeConfig.Attributes["amount"].Value);
        }
        return GetRampingBuildTimeMax(itemName);
    }

    public static int GetRampingBuildTimeMax(string itemName)
    {
        XmlNode marketItem = Main.xmlConfig.SelectSingleNode("config/market/marketItem[@name='" + itemName + "']");
        int amount = 0;
        // Same last-entry rule as the cost maximum; no time entries yield 0.
        foreach (XmlNode costConfig in marketItem.SelectNodes("rampingTimes/time"))
        {
            amount = int.Parse(costConfig.Attributes["amount"].Value);
        }
        return amount;
    }

    public static string GetPurchaseType(string itemName)
    {
        XmlNode xml = Main.xmlConfig.SelectSingleNode("config/market/marketItem[@name='" + itemName + "']");
        if (xml == null)
        {
            // A missing item and a missing purchaseType attribute both give an empty string, so
            // callers cannot tell them apart.
            return string.Empty;
        }
        return xml.Attributes["purchaseType"] != null
            ? xml.Attributes["purchaseType"].Value
            : string.Empty;
    }

    public static string GetCategory(string itemName)
    {
        XmlNode xml = Main.xmlConfig.SelectSingleNode("config/market/marketItem[@name='" + itemName + "']");
        if (xml == null)
        {
            return string.Empty;
        }
        return xml.Attributes["category"] != null
            ? xml.Attributes["category"].Value
            : string.Empty;
    }
}
