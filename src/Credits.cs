using System.Collections.Generic;
using System.Xml;

/// <summary>
/// Utility class to hold the credits for the credits window.
/// </summary>
public static class Credits
{
    #region types
    public struct CreditData
    {
        public string name;
        public string title;
        public int order;

        public CreditData(string name, string title, int order)
        {
            this.name = name;
            this.title = title;
            this.order = order;
        }
    }
    #endregion

    #region members
    private static List<CreditData> s_credits;
    #endregion

    /// <summary>
    /// Initialize from the XML given that explains the credits. 
    /// </summary>
    public static void Init(XmlNode config)
    {
        // Replaces any earlier list. Order numbers start at 1 and follow XML order.
        s_credits = new List<CreditData>();
        int uniqueId = 1;
        foreach (XmlNode node in config.SelectNodes("credit"))
        {
            string name = Util.XmlString(node, "name");
            string title = Util.XmlString(node, "title");

            s_credits.Add(new CreditData(name, title, uniqueId));
            uniqueId++;
        }
    }

    /// <summary>
    /// Return the list of credits. 
    /// </summary>
    public static List<Credits.CreditData> GetCredits()
    {
        // Returns the stored list itself, not a copy, and null before Init.
        return s_credits;
    }
}
