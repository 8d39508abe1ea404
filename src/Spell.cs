/*
 * Reads a spell definition from XML into plain data. This covers identity and localized texts,
 * display settings, and, for each level, a cost record plus lists of effects and auras. Init
 * allocates fresh dictionaries on each call, so calling it again replaces all earlier level data.
 * Levels are keyed by the integer level attribute of each config child, and a repeated level
 * overwrites the earlier entry.
 */
using System.Xml;
using System.Globalization;
using System.Collections.Generic;

/// <summary>
/// Holds the cost and time for building and upgrading one level of a spell. Spell.Init stores it
/// under that level's key.
/// </summary>
public struct SpellCostInfo
{
    public TagEnum  buildCostKey;
    public int      buildCostAmount;
    public double   buildTime;
    public TagEnum  upgradeCostKey;
    public int      upgradeCostAmount;
    public double   upgradeTime;

    public SpellCostInfo(TagEnum buildCostKey,
        int buildCostAmount,
        double buildTime,
        TagEnum upgradeCostKey,
        int upgradeCostAmount,
        double upgradeTime)
    {
        this.buildCostKey       = buildCostKey;
        this.buildCostAmount    = buildCostAmount;
        this.buildTime          = buildTime;
        this.upgradeCostKey     = upgradeCostKey;
        this.upgradeCostAmount  = upgradeCostAmount;
        this.upgradeTime        = upgradeTime;
    }
}

/// <summary>
/// One effect that a spell level applies. In Init, amount and the three bonus fields read as 0 when
/// their attributes are absent.
/// </summary>
public class SpellEffect
{
    public string   type;
    public TagEnum  troopType;
    public TagEnum  targetType;
    public TagEnum  markerType;
    public float    amount;
    public float    attackSpeedBonus;
    public float    damageBonus;
    public float    speedBonus;
    public float    radius;
    public float    stunRadius;
    public double   duration;
    public double   pulse;
}

/// <summary>
/// Works like SpellEffect but for auras: a type, a troop, and an amount and three bonuses, with
/// missing numbers read as 0.
/// </summary>
public class SpellAura
{
	public string	type;
	public TagEnum  troopType;
	public float	amount;
	public float	attackSpeedBonus;
	public float	damageBonus;
	public float	speedBonus;
}

public class Spell
{
    public TagEnum   name;
    public string    displayName;
    public string    description;
    public TagEnum   targetType;
    public bool      combatTactic;
    public double    cooldown;
    public TagEnum   troopGate;
    public bool      capExempt;
    public string    preferredTargetDesc;   
    public string    damageBonusDesc;
    public string    weaknessDesc;

    /// <summary>
    /// Keyed by level. costInfos, effects and auras always share the same keys, because each config
    /// child fills all three.
    /// </summary>
    public Dictionary<int, SpellCostInfo> costInfos;

    // display
    public string    particle;
    public double    effectDelay;
    public bool      screenShake;
    /// <summary>
    /// This is the display radius read from the display node, separate from each effect's own
    /// radius.
    /// </summary>
    public float     radius;
    public bool      canTargetLocation;

    // effects
    public Dictionary<int, List<SpellEffect>> effects;
    public Dictionary<int, List<SpellAura>> auras;

    public void Init(System.Xml.XmlNode config)
    {
        costInfos       = new Dictionary<int, SpellCostInfo>();
        effects         = new Dictionary<int, List<SpellEffect>>();
        auras           = new Dictionary<int, List<SpellAura>>();

        // Requires a name attribute, whose text is turned into a tag.
        name            = Tag.GetTagFromString(config.Attributes["name"].Value);
        displayName     = LocMgr.instance.Get(config, "displayName");
        description     = LocMgr.instance.Get(config, "description");

        // A missing targetType gives TagEnum.NULL instead of a parsed tag.
        targetType      = config.Attributes["targetType"] == null ? TagEnum.NULL : Tag.GetTagFromString(config.Attributes["targetType"].Value);
        combatTactic    = Util.XmlBool(config, "combatTactic");
        cooldown        = Util.XmlDouble(config, "cooldown");
        troopGate       = Util.XmlTagEnum(config, "troopGate");
        capExempt       = Util.XmlBool(config, "capExempt");

        // Deal with new and improved battle popup strings
        preferredTargetDesc = string.Empty;
        // The three popup strings start empty and are localized only when their attribute exists,
        // so an absent one reads as empty text, not null.
        damageBonusDesc = string.Empty;
        weaknessDesc = string.Empty;

        if (config.Attributes["preferredTargetDesc"] != null)
        {
            preferredTargetDesc = LocMgr.instance.Get(config, "preferredTargetDesc");
        }
        if (config.Attributes["damageBonusDesc"] != null)
        {
            damageBonusDesc = LocMgr.instance.Get(config, "damageBonusDesc");
        }
        if (config.Attributes["weaknessDesc"] != null)
        {
            weaknessDesc = LocMgr.instance.Get(config, "weaknessDesc");
        }

        // Expects a display child node, because every display setting below is read from it.
        XmlNode displayNode     = config.SelectSingleNode("display");
        particle                = displayNode.Attributes["particle"] == null ? null : displayNode.Attributes["particle"].Value;
        effectDelay             = Util.XmlDouble(displayNode, "effectDelay");
        // bool.Parse accepts "true" or "false" in any case and throws on other text such as "1".
        // The radius uses the invariant culture, so a dot is its decimal separator.
        screenShake             = displayNode.Attributes["screenShake"] == null ? false : bool.Parse(displayNode.Attributes["screenShake"].Value);
        radius                  = displayNode.Attributes["radius"] == null ? 0 : float.Parse(displayNode.Attributes["radius"].Value, CultureInfo.InvariantCulture);
        canTargetLocation       = Util.XmlBool(displayNode, "canTargetLocation");

        foreach (XmlNode levelNode in config.SelectNodes("config"))
        {
            // The level attribute is required and parsed as an integer. For example, level="2"
            // stores its cost, effects and auras under key 2.
            int level                   = int.Parse(levelNode.Attributes["level"].Value);
            TagEnum buildCostKey        = Util.XmlTagEnum(levelNode, "buildCostKey");
            int buildCostAmount         = Util.XmlInt(levelNode, "buildCostAmount");
            double buildTime            = Util.XmlDouble(levelNode, "buildTime");
            TagEnum upgradeCostKey      = Util.XmlTagEnum(levelNode, "upgradeCostKey");
            int upgradeCostAmount       = Util.XmlInt(levelNode, "upgradeCostAmount");
            double upgradeTime          = Util.XmlDouble(levelNode, "upgradeTime");

            costInfos[level]            = new SpellCostInfo(buildCostKey, buildCostAmount, buildTime, upgradeCostKey, upgradeCostAmount, upgradeTime);
            // Each level gets a new list even when it has no effect nodes, so every level key maps
            // to a list, possibly an empty one.
            effects[level]              = new List<SpellEffect>();

            foreach (XmlNode effectNode in levelNode.SelectNodes("effect"))
            {
                SpellEffect effect              = new SpellEffect();

                // Every effect node must carry a type. A missing troop falls back to TagEnum.NULL,
                // and the four explicitly parsed numbers fall back to 0.
                effect.type                     = effectNode.Attributes["type"].Value;
                effect.troopType                = effectNode.Attributes["troop"] == null ? TagEnum.NULL : Tag.GetTagFromString(effectNode.Attributes["troop"].Value);
                effect.targetType               = Util.XmlTagEnum(effectNode, "targetType");
                effect.markerType               = Util.XmlTagEnum(effectNode, "markerType");
                effect.amount                   = effectNode.Attributes["amount"] == null ? 0 : float.Parse(effectNode.Attributes["amount"].Value, CultureInfo.InvariantCulture);
                effect.attackSpeedBonus         = effectNode.Attributes["attackSpeedBonus"] == null ? 0 : float.Parse(effectNode.Attributes["attackSpeedBonus"].Value, CultureInfo.InvariantCulture);
                effect.damageBonus              = effectNode.Attributes["damageBonus"] == null ? 0 : float.Parse(effectNode.Attributes["damageBonus"].Value, CultureInfo.InvariantCulture);
                effect.speedBonus               = effectNode.Attributes["speedBonus"] == null ? 0 : float.Parse(effectNode.Attributes["speedBonus"].Value, CultureInfo.InvariantCulture);
                effect.radius                   = Util.XmlFloat(effectNode, "radius");
                effect.duration                 = Util.XmlDouble(effectNode, "duration");
                effect.pulse                    = Util.XmlDouble(effectNode, "pulse");
                effect.stunRadius               = Util.XmlFloat(effectNode, "stunRadius");

                effects[level].Add(effect);
            }

            // As with effects, every level gets an aura list, even an empty one.
            auras[level]                    = new List<SpellAura>();

            foreach (XmlNode auraNode in levelNode.SelectNodes("aura"))
            {
                SpellAura aura                  = new SpellAura();

                // Auras follow the same rules as effects: type is required, troop defaults to
                // TagEnum.NULL, and numbers default to 0 and are parsed with the invariant
                // culture.
                aura.type                       = auraNode.Attributes["type"].Value;
                aura.troopType                  = auraNode.Attributes["troop"] == null ? TagEnum.NULL : Tag.GetTagFromString(auraNode.Attributes["troop"].Value);
                aura.amount                     = auraNode.Attributes["amount"] == null ? 0 : float.Parse(auraNode.Attributes["amount"].Value, CultureInfo.InvariantCulture);
                aura.attackSpeedBonus           = auraNode.Attributes["attackSpeedBonus"] == null ? 0 : float.Parse(auraNode.Attributes["attackSpeedBonus"].Value, CultureInfo.InvariantCulture);
                aura.damageBonus                = auraNode.Attributes["damageBonus"] == null ? 0 : float.Parse(auraNode.Attributes["damageBonus"].Value, CultureInfo.InvariantCulture);
                aura.speedBonus                 = auraNode.Attributes["speedBonus"] == null ? 0 : float.Parse(auraNode.Attributes["speedBonus"].Value, CultureInfo.InvariantCulture);

                auras[level].Add(aura);
            }
        }
    }
}
