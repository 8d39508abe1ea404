/*
 * Tracks progress per world-war plan tag and derives tiers from each plan's config, where a tier
 * counts as completed once progress reaches the running total of bondsRequired over tiers in list
 * order. Progress is stored as FuzzedInt values built and read with the static planCoefficients.
 * ApplyPlanBonuses and RemovePlanBonuses add and subtract the same tier deltas on pm, so they
 * cancel only if progress and the related stat stay unchanged between the two calls.
 */
using System;
using System.Collections.Generic;

public class WorldWarPlanMgr
{
    const int FAKE_RANDOM = 123456789;
    const UInt32 XOR1 = 3851562541;
    const UInt32 XOR2 = 2484461041;

    int allianceID;
    /// <summary>
    /// Static and shared by every instance; passed by ref to each FuzzedInt call here.
    /// </summary>
    public static FuzzingCoefficients planCoefficients = new FuzzingCoefficients()
    {
		random = FAKE_RANDOM,
		xor1 = XOR1,
		xor2 = XOR2
    };
    /// <summary>
    /// Lookups take the first entry with a matching tag, and a missing tag counts as progress 0.
    /// </summary>
    private List<KeyValuePair<TagEnum, FuzzedInt>> tierProgress;

    public WorldWarPlanMgr()
    {
        tierProgress = new List<KeyValuePair<TagEnum, FuzzedInt>>();
    }

    public void Reset()
    {
        tierProgress.Clear();
    }

    public void SetAllianceID(int id)
    {
        allianceID = id;
    }

    public int GetAllianceID()
    {
        return allianceID;
    }

    /// <summary>
    /// Returns the first config with a matching id, or a new default WorldWarPlanConfig when none
    /// matches.
    /// </summary>
    public WorldWarPlanConfig GetConfig(TagEnum id)
    {
        foreach (WorldWarPlanConfig config in GetConfigs())
        {
            if (config.id == id)
            {
                return config;
            }
        }
        return new WorldWarPlanConfig();
    }

    public List<WorldWarPlanConfig> GetConfigs()
    {
        return Main.gameConfig.worldWarPlanConfigs;
    }

    /// <summary>
    /// Adds, non-persistently, the deltas of each tier whose id is at most the highest completed
    /// tier and below pm.GetTotalStat(config.id); with highest tier 2 and that stat at 2, only tier
    /// ids below 2 count.
    /// </summary>
    public void ApplyPlanBonuses()
    {
        foreach(WorldWarPlanConfig config in GetConfigs())
        {
            foreach(WorldWarPlanTierConfig tierConfig in config.tiers)
            {
                if (tierConfig.id <= GetHighestCompletedTier(config.id))
                {
                    if (tierConfig.id < Main.GetInstance().pm.GetTotalStat(config.id))
                    {
                    	foreach(DeltaConfig delta in tierConfig.effectDeltas)
                    	{
                        	Main.GetInstance().pm.AddNonPersistent(delta.tag, delta.GetAmount());
                    	}
		    		}
                }
            }
	    }
    }

    /// <summary>
    /// Mirrors ApplyPlanBonuses with the same two tests, using SubtractNonPersistent.
    /// </summary>
    public void RemovePlanBonuses()
    {
        foreach(WorldWarPlanConfig config in GetConfigs())
        {
            foreach(WorldWarPlanTierConfig tierConfig in config.tiers)
            {
                if (tierConfig.id <= GetHighestCompletedTier(config.id))
                {
                    if (tierConfig.id < Main.GetInstance().pm.GetTotalStat(config.id))
                    {
						foreach(DeltaConfig delta in tierConfig.effectDeltas)
						{
                        	Main.GetInstance().pm.SubtractNonPersistent(delta.tag, delta.GetAmount());
						}
		   			}
                }
            }
	    }
    }

    public int GetProgress(TagEnum id)
    {
        foreach (KeyValuePair<TagEnum, FuzzedInt> kvp in tierProgress)
        {
            if (kvp.Key == id)
            {
                return kvp.Value.Get(ref planCoefficients);
            }
        }
        return 0;
    }

	/// <summary>
	/// KeyValuePair is immutable, so an existing entry is replaced by index with CreateAndAdd's
	/// result; an unknown tag gets a new entry holding amount.
	/// </summary>
	public void AddProgress(TagEnum id, int amount)
	{
		for (int i = 0; i < tierProgress.Count; i++)
		{
			if (tierProgress[i].Key == id)
			{
				tierProgress[i] = new KeyValuePair<TagEnum, FuzzedInt>(id, FuzzedInt.CreateAndAdd(ref planCoefficients, tierProgress[i].Value, amount));
				return;
			}
		}
		tierProgress.Add(new KeyValuePair<TagEnum, FuzzedInt>(id, FuzzedInt.Create(ref planCoefficients, amount)));
	}

    /// <summary>
    /// Tiers 1, 2, 3 needing 5, 10 and 20 give totals 5, 15, 35, so progress 20 returns 2 and
    /// progress 4 returns -1; with no break, the last tier reached wins.
    /// </summary>
    public int GetHighestCompletedTier(TagEnum id)
    {
        int tier = -1;
        int progress = GetProgress(id);
        int totalBondsRequired = 0;

        WorldWarPlanConfig config = GetConfig(id);
        foreach (WorldWarPlanTierConfig tierConfig in config.tiers)
        {
            totalBondsRequired += tierConfig.bondsRequired;

            if (progress >= totalBondsRequired)
            {
                tier = tierConfig.id;
            }
        }

        return tier;
    }

    /// <summary>
    /// Returns the first tier whose running total exceeds progress; with totals 5, 15, 35, progress
    /// 20 gives 3, and 35 or more returns 0.
    /// </summary>
    public int GetCurrentTier(TagEnum id)
    {
        int tier = 0;
        int progress = GetProgress(id);
        int totalBondsRequired = 0;

        WorldWarPlanConfig config = GetConfig(id);
        foreach (WorldWarPlanTierConfig tierConfig in config.tiers)
        {
            totalBondsRequired += tierConfig.bondsRequired;

            if (progress < totalBondsRequired)
            {
                tier = tierConfig.id;
                break;
            }
        }

        return tier;
    }

    public WorldWarPlanTierConfig GetCurrentTierConfig(TagEnum id)
    {
        int tier = GetCurrentTier(id);

        WorldWarPlanConfig config = GetConfig(id);
        foreach (WorldWarPlanTierConfig tierConfig in config.tiers)
        {
            if (tier == tierConfig.id)
            {
                return tierConfig;
            }
        }

        return null;
    }

	public TagEnum GetBondCostKey(TagEnum id)
	{
		return GetConfig(id).baseCostKey;
	}

	/// <summary>
	/// Base cost until progress reaches 1, then base times progress squared: base 10 with progress
	/// 3 costs 90.
	/// </summary>
	public int GetBondCost(TagEnum id)
	{
		if (GetProgress(id) < 1)
		{
			return GetConfig(id).baseCostAmount;
		}

		return GetConfig(id).baseCostAmount * GetProgress(id) * GetProgress(id);
	}

    /// <summary>
    /// Subtracts bondsRequired of tiers below the current one; with totals 5, 15, 35 and progress
    /// 20, tier 3 gives 20 - 15 = 5.
    /// </summary>
    public int GetCurrentTierProgress(TagEnum id)
    {
        int tier = GetCurrentTier(id);
        int totalBondsRequired = 0;

        WorldWarPlanConfig config = GetConfig(id);
        foreach (WorldWarPlanTierConfig tierConfig in config.tiers)
        {
            if (tierConfig.id < tier)
            {
                totalBondsRequired += tierConfig.bondsRequired;
            }
        }

        return GetProgress(id) - totalBondsRequired;
    }

    /// <summary>
    /// An empty tier list gives -1 against 0, so it returns false.
    /// </summary>
    public bool AtMaxTier(TagEnum id)
    {
		int currentID = GetHighestCompletedTier(id);
		int maxID = GetMaxTier (id);
		return currentID == maxID;
    }

    public int GetMaxTier(TagEnum id)
    {
		int highest = 0;

        WorldWarPlanConfig config = GetConfig(id);
        foreach (WorldWarPlanTierConfig tierConfig in config.tiers)
        {
			if (highest < tierConfig.id)
			{
				highest = tierConfig.id;
			}
        }

		return highest;
    }

    public int GetCurrentBondsRequired(TagEnum id)
    {
		int bonds = 0;
		int tier = GetCurrentTier(id);
        WorldWarPlanConfig config = GetConfig(id);
        foreach (WorldWarPlanTierConfig tierConfig in config.tiers)
        {
            if (tier == tierConfig.id)
            {
				bonds = tierConfig.bondsRequired;
            }
        }
        
		return bonds;
    }

    /// <summary>
    /// Appends one entry per key of data["tierProgress"], converted with Convert.ToInt32, to
    /// whatever the list already holds; a tag already present keeps its earlier entry for lookups.
    /// </summary>
    public void LoadData(Dictionary<string, object> data, int allianceID)
    {
        this.allianceID = allianceID;

        Dictionary<string, object> tierProgressData = data["tierProgress"] as Dictionary<string, object>;
        foreach (KeyValuePair<string, object> kvp in tierProgressData)
        {
            tierProgress.Add(new KeyValuePair<TagEnum, FuzzedInt>(Tag.GetTagFromString(kvp.Key), FuzzedInt.Create(ref planCoefficients, Convert.ToInt32(kvp.Value))));
        }
    }
}
