/*
 * Advisor entries describe an entity or tech with its level, costs and requirements. They are
 * grouped into low, normal and high priority lists, and a comparer orders them. Each entry,
 * including a copy, takes a new id from a static counter. The comparer uses that id as its last
 * tie-break, so entries with distinct ids never compare equal.
 */
using System.Collections.Generic;
using System.Collections;
public class AdvisorElement
{
	// Static vars
	public static int UNIQUE_COUNTER = 0;

	// Data vars
	public string m_stringID;
	public bool m_bIsUpgrade;
	public bool m_bHasRampingCost;
	public int m_ageReq;
	public TagEnum m_entityID;
	public TagEnum m_resourceCostType;
	public EAdvisorCategory m_category;
	public short m_priority;
	public int m_uniqueID;
	public int m_level;
	public int m_crownCost;
	public int m_resourceCost;
	public int m_citizenCost;
	public int m_numInstances;

	/// <summary>
	/// The level comes from levelsUpgradeCost when it is zero or more, otherwise from
	/// levelsRampingCost, otherwise 0. For example, (-1, 3) gives level 3 and (2, 3) gives level 2.
	/// All costs start at zero with one instance and neither flag set.
	/// </summary>
	public AdvisorElement (TagEnum tag, EAdvisorCategory category, EAdvisorPriority priority, int levelsUpgradeCost = -1, int levelsRampingCost = -1)
	{
		m_entityID = tag;
		m_resourceCostType = TagEnum.none;
		m_category = category;
		m_priority = (short)priority;
		
		if(levelsUpgradeCost > -1) {
			m_level = levelsUpgradeCost;
		} else if(levelsRampingCost > -1) {
			m_level = levelsRampingCost;
		} else {
			m_level = 0;
		}
		
		m_crownCost = 0;
		m_resourceCost = 0;
		m_citizenCost = 0;
		m_ageReq = 0;
		m_numInstances = 1;
		m_uniqueID = ++UNIQUE_COUNTER;
		m_stringID = string.Empty;
		m_bIsUpgrade = false;
		m_bHasRampingCost = false;
	}
	
	/// <summary>
	/// Copies every field but takes a fresh id, so the copy sorts after its source when they
	/// otherwise tie.
	/// </summary>
	public AdvisorElement (AdvisorElement toDeepCopy)
	{
		m_entityID = toDeepCopy.m_entityID;
		m_resourceCostType = toDeepCopy.m_resourceCostType;
		m_category = toDeepCopy.m_category;
		m_priority = toDeepCopy.m_priority;
		m_level = toDeepCopy.m_level;
		m_ageReq = toDeepCopy.m_ageReq;
		m_numInstances = toDeepCopy.m_numInstances;
		m_uniqueID = ++UNIQUE_COUNTER;
		m_crownCost = toDeepCopy.m_crownCost;
		m_resourceCost = toDeepCopy.m_resourceCost;
		m_citizenCost = toDeepCopy.m_citizenCost;
		m_stringID = toDeepCopy.m_stringID;
		m_bIsUpgrade = toDeepCopy.m_bIsUpgrade;
		m_bHasRampingCost = toDeepCopy.m_bHasRampingCost;
	}

	/// <summary>
	/// Entries with an entity use their entity config name. Entries without one use the tech config
	/// looked up by m_stringID.
	/// </summary>
	public string GetDisplayName()
	{
		string displayName = string.Empty;

		if(m_entityID != TagEnum.none)
		{
			displayName = EntityConfig.Get (m_entityID).GetDisplayName (null);
		}
		else
		{
			TechConfig cfg = TechConfig.Get(m_stringID);
			displayName = cfg.GetDisplayName();
		}

		return displayName;
	}
}

public class AdvisorElementCategoryContainer
{
	public List <AdvisorElement> m_lowPriority;
	public List <AdvisorElement> m_normalPriority;
	public List <AdvisorElement> m_highPriority;

	public AdvisorElementCategoryContainer()
	{
		m_lowPriority = new List <AdvisorElement> ();
		m_normalPriority = new List <AdvisorElement> ();
		m_highPriority = new List <AdvisorElement>();
	}
}

public class AdvisorElementPriorityTable
{
	public List <TagEnum> m_lowPriority;
	public List <TagEnum> m_highPriority;

	public AdvisorElementPriorityTable()
	{
		m_lowPriority = new List <TagEnum> ();
		m_highPriority = new List <TagEnum> ();
	}
}

public class AdvisorElementComparer : IComparer, IComparer <AdvisorElement>
{
	public AdvisorElementComparer ()
	{
	}

	int IComparer.Compare (object a, object b)
	{
		return Compare ((AdvisorElement)a, (AdvisorElement)b);
	}

	/// <summary>
	/// A higher priority value sorts first, then the lower crown cost, then the lower id. For
	/// example, priorities 2 and 1 give -1, so the priority-2 element comes first.
	/// </summary>
	public int Compare (AdvisorElement elementA, AdvisorElement elementB)
	{
		if (elementA.m_priority > elementB.m_priority)
		{
			return -1;			
		}
		else if (elementA.m_priority < elementB.m_priority)
		{
			return 1;
		}
		else
		{
			if (elementA.m_crownCost == elementB.m_crownCost)
			{
				return elementA.m_uniqueID - elementB.m_uniqueID;
			}
			else
			{
				return elementA.m_crownCost - elementB.m_crownCost;
			}
		}
	}
}
