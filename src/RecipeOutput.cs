/*
 * Describes one recipe product as a type string, a tag name and an amount, built either directly
 * or from the type, name and amount attributes of an XML node through the Util readers.
 */
using System.Xml;

public class RecipeOutput
{
    public string type;
    public TagEnum name;
    public int amount;

    public RecipeOutput()
    {
    }

    public RecipeOutput(string type, TagEnum name, int amount)
    {
        this.type = type;
        this.name = name;
        this.amount = amount;
    }

    public static RecipeOutput ByXml(XmlNode config)
    {
        return new RecipeOutput
        {
            type = Util.XmlString(config, "type"),
            name = Util.XmlTagEnum(config, "name"),
            amount = Util.XmlInt(config, "amount")
        };
    }
}
