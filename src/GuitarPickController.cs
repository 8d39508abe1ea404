/*
 * A guitar pick is a tappable UI element bound to an EntityController. InstantiateGuitarPick
 * clones the prefab chosen by the icon, records the icon and calls Init. Init binds the entity,
 * blanks the shield label and registers a tap handler. A tap harvests, explains why harvesting is
 * blocked, or selects the entity. The remaining methods toggle the pair of background objects or
 * change the child sprite named "IconSprite" and the shield label.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

public class GuitarPickController : MonoBehaviour
{
	/// <summary>
	/// Assigned by InstantiateGuitarPick after cloning, so any value stored on the prefab is
	/// overwritten.
	/// </summary>
	public GuitarPick.Icon icon;

	/// <summary>
	/// The entity a tap acts on. The tap handler reads this field at click time, so AttachToEntity
	/// retargets taps without registering the handler again.
	/// </summary>
	private EntityController m_ecPickIsAttachedTo;

	/// <summary>
	/// Both backgrounds must be assigned, because ShowEnabledBackground and ShowDisabledBackground
	/// read activeSelf on each of them.
	/// </summary>
	[SerializeField]
	private GameObject m_enabledBackground;

	[SerializeField]
	private GameObject m_disabledBackground;

	[SerializeField]
	private UILabel m_shieldLabel;

	public GameObject EnabledBackground
	{
		get
		{
			return this.m_enabledBackground;
		}
	}

	public GameObject DisabledBackground
	{
		get
		{
			return this.m_disabledBackground;
		}
	}

	public UILabel ShieldLabel
	{
		get
		{
			return this.m_shieldLabel;
		}
	}

	/// <summary>
	/// Only swaps the target entity; the handler registered by Init keeps working because it reads
	/// the field.
	/// </summary>
	public void AttachToEntity(EntityController attachedTo)
	{
		this.m_ecPickIsAttachedTo = attachedTo;
	}

	/// <summary>
	/// Each call adds another onClick delegate with +=, so Init should run once per instance or a
	/// tap would run the handler more than once.
	/// </summary>
	public void Init(EntityController ecPickIsAttachedTo)
	{
		this.m_ecPickIsAttachedTo = ecPickIsAttachedTo;
		if (this.ShieldLabel != null)
		{
			this.ShieldLabel.text = string.Empty;
		}
		UIEventListener.Get(base.gameObject).onClick += delegate(GameObject go)
		{
			// The whole handler runs inside a profiling scope, which ends when the using block
			// disposes it, even if the handler throws.
			using (new ScopeProfiler("GuitarPickController.OnClick", ProfileCategory.General, true, ProfileLoggingFlags.Dbat | ProfileLoggingFlags.Unity | ProfileLoggingFlags.Hud))
			{
				// There are three branches. If a tap should harvest and the entity can harvest, it
				// harvests. If a tap should harvest but the entity cannot, the handler explains
				// why. If a tap should not harvest, the entity is selected.
				if (this.m_ecPickIsAttachedTo.ShouldHarvestOnTap() && this.m_ecPickIsAttachedTo.CanHarvest())
				{
					DBG.AddEventHistory("guitar_pick_click: " + this.m_ecPickIsAttachedTo.name);
					this.m_ecPickIsAttachedTo.DoHarvest();
				}
				else if (this.m_ecPickIsAttachedTo.ShouldHarvestOnTap() && !this.m_ecPickIsAttachedTo.CanHarvest())
				{
					TagEnum resourceType = this.m_ecPickIsAttachedTo.GetHarvestResourceType();
					// Troops get bubble text above the entity rather than a global message; an
					// UNKNOWN resource type produces no feedback at all.
					if (resourceType == TagEnum.TROOPS)
					{
						this.m_ecPickIsAttachedTo.AddBubbleText(Main.GetInstance().miscMessagesMgr.GetWithLoc("troop_over_cap"));
					}
					else if (resourceType != TagEnum.UNKNOWN)
					{
						// The first blocked tap on food or gold runs the matching rails step and
						// raises the stat to 1, so later taps skip it. Other resource types enter
						// this block without changing the stat.
						if (this.m_ecPickIsAttachedTo.pm.GetTotalStat(TagEnum.STAT_FTUE_RESOURCES) < 1)
						{
							if (resourceType == TagEnum.FOOD)
							{
								RailsMgr.Instance.Go("food_cap", true);
								this.m_ecPickIsAttachedTo.pm.SimAdd(TagEnum.STAT_FTUE_RESOURCES, 1);
							}
							else if (resourceType == TagEnum.GOLD)
							{
								RailsMgr.Instance.Go("gold_cap", true);
								this.m_ecPickIsAttachedTo.pm.SimAdd(TagEnum.STAT_FTUE_RESOURCES, 1);
							}
						}
						this.m_ecPickIsAttachedTo.SetHideDisabledPick(true);
						// Both messages take the resource's text icon as argument {0}.
						// GlobalMessage.Add is called without allowing duplicates, so repeated
						// taps restart the shown message rather than adding lines.
						if (TollMgr.instance.GetResourceAvailable() < 1)
						{
							GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("harvest_nothing_collect"), UIMarkup.GetResourceTextIcon(this.m_ecPickIsAttachedTo.GetHarvestResourceType())));
						}
						else
						{
							GlobalMessage.Add(string.Format(Main.GetInstance().miscMessagesMgr.GetWithLoc("global_resource_limit"), UIMarkup.GetResourceTextIcon(this.m_ecPickIsAttachedTo.GetHarvestResourceType())));
						}
					}
				}
				else
				{
					// Unselecting first drops any previous selection before this entity is
					// selected.
					Main.GetInstance().inputHandler.DoUnselect(false);
					Main.GetInstance().inputHandler.DoSelect(this.m_ecPickIsAttachedTo, false);
				}
			}
		};
	}

	/// <summary>
	/// Clones a prefab from WinMgr's prefab factory without a parent; some icons map to differently
	/// named prefabs (Expansion uses clearGuitarPick, League uses boatGuitarPick). Each prefab must
	/// carry a GuitarPickController, and the returned pick already responds to taps.
	/// </summary>
	public static GuitarPickController InstantiateGuitarPick(EntityController entityController, GuitarPick.Icon icon)
	{
		UIPrefabFactory uiPrefabs = WinMgr.GetInstance().uiPrefabs;
		GameObject gameObject;
		switch (icon)
		{
		case GuitarPick.Icon.Gold:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.goldGuitarPick);
			break;
		case GuitarPick.Icon.Food:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.foodGuitarPick);
			break;
		case GuitarPick.Icon.Oil:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.oilGuitarPick);
			break;
		case GuitarPick.Icon.Battle:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.battleGuitarPick);
			break;
		case GuitarPick.Icon.Treasure:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.treasureGuitarPick);
			break;
		case GuitarPick.Icon.Colosseum:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.colosseumGuitarPick);
			break;
		case GuitarPick.Icon.Terracotta:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.terracottaGuitarPick);
			break;
		case GuitarPick.Icon.Age:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.ageGuitarPick);
			break;
		case GuitarPick.Icon.Expansion:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.clearGuitarPick);
			break;
		case GuitarPick.Icon.FTUE:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.FTUEGuitarPick);
			break;
		case GuitarPick.Icon.Armory:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.armoryGuitarPick);
			break;
		case GuitarPick.Icon.University:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.universityGuitarPick);
			break;
		case GuitarPick.Icon.Library:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.libraryGuitarPick);
			break;
		case GuitarPick.Icon.Emissary:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.emissaryGuitarPick);
			break;
		case GuitarPick.Icon.League:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.boatGuitarPick);
			break;
		case GuitarPick.Icon.Mercenary:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.mercenaryGuitarPick);
			break;
		case GuitarPick.Icon.RearmTrap:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.rearmTrapGuitarPick);
			break;
		case GuitarPick.Icon.Brandenburg:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.brandenburgGuitarPick);
			break;
		case GuitarPick.Icon.Vault:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.vaultGuitarPick);
			break;
		case GuitarPick.Icon.Event_Ninja_Camp:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.ninjaCampGuitarPick);
			break;
		case GuitarPick.Icon.Event_Present_Workshop:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.GiftGuitarPick);
			break;
		case GuitarPick.Icon.Event_Genghiskhan_Building:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.GenghisGuitarPick);
			break;
		case GuitarPick.Icon.Event_French_Consulate:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.VoltigeurGuitarPick);
			break;
		case GuitarPick.Icon.Expedition:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.expeditionGuitarPick);
			break;
		case GuitarPick.Icon.Event_Zulu_Camp:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.ZuluGuitarPick);
			break;
		case GuitarPick.Icon.Event_Night_Witch:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.NightWitchGuitarPick);
			break;
		case GuitarPick.Icon.AssignedGeneral:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.assignedGeneral);
			break;
		case GuitarPick.Icon.Loot:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.lootGuitarPick);
			break;
		case GuitarPick.Icon.Hourglass:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.hourglassGuitarPick);
			break;
		case GuitarPick.Icon.Mysterious_Fragment:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.mysteriousFragmentGuitarPick);
			break;
		case GuitarPick.Icon.Museum_Artifact_Upgrade:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.museumArtifactGuitarPick);
			break;
		case GuitarPick.Icon.Crown:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.crownGuitarPick);
			break;
		case GuitarPick.Icon.New_Treasure_Pass:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.newCrownPassGuitarPick);
			break;
		case GuitarPick.Icon.Marco_Polo:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.marcoPoloGuitarPick);
			break;
		case GuitarPick.Icon.Treasure_Pass:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.treasurePassGuitarPick);
			break;
		case GuitarPick.Icon.Video:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.videoGuitarPick);
			break;
		case GuitarPick.Icon.Speed_Up:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.speedUpGuitarPick);
			break;
		case GuitarPick.Icon.Rubies:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.rubiesGuitarPick);
			break;
		case GuitarPick.Icon.Satellites:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.satellitesGuitarPick);
			break;
		case GuitarPick.Icon.Lotus_Temple:
			gameObject = UnityEngine.Object.Instantiate<GameObject>(uiPrefabs.lotusTempleGuitarPick);
			break;
		// Reached by any value outside the named members, such as an integer cast to the enum.
		default:
			throw new ArgumentOutOfRangeException("icon");
		}
		GuitarPickController guitarPick = gameObject.GetComponent<GuitarPickController>();
		guitarPick.icon = icon;
		guitarPick.Init(entityController);
		return guitarPick;
	}

	/// <summary>
	/// Returns early when the pair is already in the enabled state; otherwise it forces enabled on
	/// and disabled off, which also corrects a state where both or neither were active.
	/// </summary>
	public void ShowEnabledBackground()
	{
		if (this.m_enabledBackground.activeSelf && !this.m_disabledBackground.activeSelf)
		{
			return;
		}
		this.m_enabledBackground.SetActive(true);
		this.m_disabledBackground.SetActive(false);
	}

	/// <summary>
	/// Mirror of ShowEnabledBackground: leaves a correct disabled state alone and otherwise forces
	/// it.
	/// </summary>
	public void ShowDisabledBackground()
	{
		if (!this.m_enabledBackground.activeSelf && this.m_disabledBackground.activeSelf)
		{
			return;
		}
		this.m_enabledBackground.SetActive(false);
		this.m_disabledBackground.SetActive(true);
	}

	/// <summary>
	/// Transform.Find with a plain name searches only the direct children, so the sprite must be an
	/// immediate child named "IconSprite".
	/// </summary>
	public void SetIcon(string icon)
	{
		UISprite iconSprite = base.gameObject.transform.Find("IconSprite").GetComponent<UISprite>();
		iconSprite.SetUISpriteNameUsingXmlId(icon, false);
	}

	/// <summary>
	/// Differs from SetIcon only in resizing the sprite through WinMgr.MakePixelPerfectTimesPercent
	/// with factor 0.75; SetLeagueIcon uses 0.6.
	/// </summary>
	public void SetGeneralIcon(string icon)
	{
		UISprite iconSprite = base.gameObject.transform.Find("IconSprite").GetComponent<UISprite>();
		iconSprite.SetUISpriteNameUsingXmlId(icon, false);
		WinMgr.MakePixelPerfectTimesPercent(iconSprite, 0.75f);
	}

	/// <summary>
	/// Unlike Init, this does not check ShieldLabel for null, so it needs a prefab with the shield
	/// label assigned.
	/// </summary>
	public void SetShieldLabel(string message)
	{
		this.ShieldLabel.text = message;
	}

	public void SetLeagueIcon(string icon)
	{
		UISprite iconSprite = base.gameObject.transform.Find("IconSprite").GetComponent<UISprite>();
		iconSprite.SetUISpriteNameUsingXmlId(icon, false);
		WinMgr.MakePixelPerfectTimesPercent(iconSprite, 0.6f);
	}
}
