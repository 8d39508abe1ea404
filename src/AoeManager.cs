/*
 * Tracks area-of-effect sources and, for each source, the entities within its maximum range,
 * sorted by distance. Registering a source takes a pooled AoeSource, stores its target flags and
 * ranges, and marks a square of world cells around it. Receivers are then registered against that
 * source, filtered by IsValidTarget and max_range. The query methods walk the sorted receivers to
 * find the nearest, the farthest or all of them. A source must be registered before any receiver
 * call or query names it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

public class AoeManager
{
	private struct ReceiverData
	{
		public EntityController obj;

		/// <summary>
		/// The key this receiver was stored under in receivers, kept so unregistering can remove
		/// that entry without recomputing a distance that may have changed since.
		/// </summary>
		public uint last_used_dist;
	}

	private class AoeSource
	{
		public EntityController ec;

		/// <summary>
		/// Keyed by the packed distance/id value, so Values runs from nearest to farthest as
		/// measured at registration.
		/// </summary>
		public SortedList<uint, EntityController> receivers;

		/// <summary>
		/// Keyed by uniqueId for direct lookup on unregister; a second registration of the same id
		/// makes Add throw.
		/// </summary>
		public SortedList<int, ReceiverData> receiverList;

		public PossibleTargets targets;

		public float min_range;

		public float max_range;

		public AoeSource()
		{
			receivers = new SortedList<uint, EntityController>();
			receiverList = new SortedList<int, ReceiverData>();
		}

		public void Reset()
		{
			ec = null;
			receivers.Clear();
			receiverList.Clear();
		}
	}

	/// <summary>
	/// Bits 0x1 and 0x2 pick the side and 0x4, 0x8 and 0x10 pick the movement kind; the named
	/// combinations are ORs of these, e.g. PlayerGroundAir = 0x1 | 0x4 | 0x8 = 0xD.
	/// </summary>
	[Flags]
	public enum PossibleTargets
	{
		PlayerTroop = 0x1,
		Defender = 0x2,
		Ground = 0x4,
		Air = 0x8,
		Hover = 0x10,
		PlayerGround = 0x5,
		PlayerAir = 0x9,
		PlayerHover = 0x11,
		PlayerGroundAir = 0xD,
		PlayerGroundHover = 0x15,
		PlayerAirHover = 0x19,
		PlayerAll = 0x1D,
		DefenderGround = 0x6,
		DefenderAir = 0xA,
		DefenderHover = 0x12,
		DefenderGroundAir = 0xE,
		DefenderGroundHover = 0x16,
		DefenderAirHover = 0x1A,
		DefenderAll = 0x1E,
		Everything = 0x1F
	}

	private Dictionary<EntityController, AoeSource> m_Sources;

	private TrackingPool<AoeSource> m_sourcePool;

	/// <summary>
	/// One list reused by every GetReceiversInRange call, so each call overwrites what earlier
	/// callers see through the read-only view.
	/// </summary>
	private List<EntityController> m_sharedReturnEntityList;

	private ReadOnlyCollection<EntityController> m_readOnlySharedReturnEntityList;

	public AoeManager()
	{
		m_Sources = new Dictionary<EntityController, AoeSource>();
		TrackingPool<AoeSource>.Allocator allocEntry = delegate
		{
			return new AoeSource();
		};
		TrackingPool<AoeSource>.Resetter clearEntry = delegate(AoeSource source)
		{
			source.Reset();
		};
		m_sourcePool = new TrackingPool<AoeSource>(allocEntry, clearEntry);
		m_sharedReturnEntityList = new List<EntityController>();
		m_readOnlySharedReturnEntityList = m_sharedReturnEntityList.AsReadOnly();
	}

	public void Reset()
	{
		m_sharedReturnEntityList.Clear();
		m_Sources.Clear();
		m_sourcePool.ReturnAll();
	}

	public void UnregisterAoeSource(EntityController obj)
	{
		AoeSource source;
		if (!m_Sources.TryGetValue(obj, out source))
		{
			DBG.Log("Attempting to remove an AOE source that is not tracked: " + obj.name, DBG.LogSeverity.ERROR, DBG.Category.System);
			return;
		}
		// Cells are cleared while source.ec is still set and the source is still in m_Sources,
		// because ReleaseSource removes it and hands it back to the pool.
		RemoveFromWorld(source);
		ReleaseSource(source);
	}

	public void UnregisterAoeReceiver(EntityController sourceObj, EntityController aoeReceiver)
	{
		try
		{
			AoeSource aoeSource = m_Sources[sourceObj];
			// IndexOfKey gives -1 for a receiver that was never registered, which makes the call a
			// no-op.
			int receiverIndex = aoeSource.receiverList.IndexOfKey(aoeReceiver.uniqueId);
			if (receiverIndex != -1)
			{
				uint last_used_dist = aoeSource.receiverList.Values[receiverIndex].last_used_dist;
				aoeSource.receivers.Remove(last_used_dist);
				aoeSource.receiverList.RemoveAt(receiverIndex);
			}
		}
		catch (KeyNotFoundException)
		{
			DBG.Log("The entity " + sourceObj.name + " was not present within the dictionary!", DBG.LogSeverity.ERROR);
		}
	}

	public void RegisterAoeSource(EntityController sourceObj, PossibleTargets targetTags, float min_range, float max_range)
	{
		// A repeat registration is ignored and keeps the first call's targets and ranges.
		if (!m_Sources.ContainsKey(sourceObj))
		{
			AoeSource newSourceObject = GetNewSourceObject();
			newSourceObject.targets = targetTags;
			newSourceObject.ec = sourceObj;
			newSourceObject.min_range = min_range;
			newSourceObject.max_range = max_range;
			m_Sources.Add(sourceObj, newSourceObject);
			AddToWorld(newSourceObject);
		}
	}

	public void RegisterAoeReceiver(EntityController sourceObj, EntityController aoeReceiver)
	{
		try
		{
			AoeSource aoeSource = m_Sources[sourceObj];
			if (IsValidTarget(aoeSource.targets, aoeReceiver))
			{
				Vector2 receiverPos = new Vector2(aoeReceiver.isobody.position.x, aoeReceiver.isobody.position.y);
				Vector2 sourcePos = new Vector2(sourceObj.isobody.position.x, sourceObj.isobody.position.y);
				// The Vector2 values widen to Vector3 with z = 0, so this is the distance in the
				// x/y plane only.
				float distance = Vector3.Distance(receiverPos, sourcePos);
				// A receiver exactly at max_range is accepted; min_range is not checked here.
				if (!(distance > aoeSource.max_range))
				{
					// Distance in thousandths is shifted into the upper 16 bits and uniqueId fills
					// the lower bits, so keys sort by distance, then by id. Example: distance 2.5
					// and id 7 give (2500 << 16) + 7 = 163840007.
					uint last_used_dist = ((uint)(distance * 1000f) << 16) + (uint)aoeReceiver.uniqueId;
					ReceiverData receiverData = default(ReceiverData);
					receiverData.obj = aoeReceiver;
					receiverData.last_used_dist = last_used_dist;
					// The id map is filled first; on a duplicate id its Add throws into the catch
					// below before receivers is touched.
					m_Sources[sourceObj].receiverList.Add(aoeReceiver.uniqueId, receiverData);
					m_Sources[sourceObj].receivers.Add(last_used_dist, aoeReceiver);
				}
			}
		}
		catch (Exception ex)
		{
			// Also catches KeyNotFoundException for an unregistered source, which is logged rather
			// than thrown.
			DBG.Log(ex.ToString() + " AOE ERROR", DBG.LogSeverity.ERROR);
		}
	}

	/// <summary>
	/// Returns the first living receiver in distance order, skipping stealthed ones only when
	/// ignoreStealth is true; null if none qualify. An unregistered source throws
	/// KeyNotFoundException.
	/// </summary>
	public EntityController GetClosestReceiver(EntityController source, bool ignoreStealth = false)
	{
		AoeSource aoeSource = m_Sources[source];
		for (int i = 0; i < aoeSource.receivers.Count; i++)
		{
			EntityController entityController = aoeSource.receivers.Values[i];
			if (!entityController.IsDead())
			{
				if (!ignoreStealth)
				{
					return entityController;
				}
				if (!entityController.IsStealth())
				{
					return entityController;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The order comes from registration-time distance, but the test uses the current horizontal
	/// distance and needs it strictly above minRange.
	/// </summary>
	public EntityController GetClosestReceiverInRange(EntityController source, float minRange, bool ignoreStealth = false)
	{
		AoeSource aoeSource = m_Sources[source];
		for (int i = 0; i < aoeSource.receivers.Count; i++)
		{
			EntityController entityController = aoeSource.receivers.Values[i];
			if (!entityController.IsDead())
			{
				if (ignoreStealth && entityController.IsStealth())
				{
					continue;
				}
				float distance = Util.Vec3HoriDist(entityController.isobody.position, source.isobody.position);
				if (distance > minRange)
				{
					return entityController;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Same test as GetClosestReceiverInRange, scanning from the far end of the sorted list.
	/// </summary>
	public EntityController GetFarthestReceiverInRange(EntityController source, float minRange, bool ignoreStealth = false)
	{
		AoeSource aoeSource = m_Sources[source];
		for (int i = aoeSource.receivers.Count - 1; i >= 0; i--)
		{
			EntityController entityController = aoeSource.receivers.Values[i];
			if (!entityController.IsDead())
			{
				if (ignoreStealth && entityController.IsStealth())
				{
					continue;
				}
				float distance = Util.Vec3HoriDist(entityController.isobody.position, source.isobody.position);
				if (distance > minRange)
				{
					return entityController;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Here ignoreStealth = true includes stealthed receivers and false excludes them. Results come
	/// in uniqueId order, and dead receivers are not filtered.
	/// </summary>
	public ReadOnlyCollection<EntityController> GetReceiversInRange(EntityController source, bool ignoreStealth = true)
	{
		AoeSource aoeSource = m_Sources[source];
		m_sharedReturnEntityList.Clear();
		foreach (ReceiverData value in aoeSource.receiverList.Values)
		{
			if (ignoreStealth || (!ignoreStealth && !value.obj.IsStealth()))
			{
				m_sharedReturnEntityList.Add(value.obj);
			}
		}
		return m_readOnlySharedReturnEntityList;
	}

	private AoeSource GetNewSourceObject()
	{
		return m_sourcePool.Acquire();
	}

	private void ReleaseSource(AoeSource source)
	{
		if (m_Sources.Remove(source.ec))
		{
			m_sourcePool.Return(source);
		}
		else
		{
			Debug.LogWarning("Attempting to release non-active aoe source");
		}
	}

	/// <summary>
	/// Marks every valid cell in a square centred on the source's cell. The radius is the truncated
	/// max_range plus one, e.g. max_range 3.7 gives radius 4 and a 9 by 9 square.
	/// </summary>
	private void AddToWorld(AoeSource source)
	{
		World world = Main.GetInstance().m_world;
		Vector3 position = source.ec.isobody.position;
		int centerX = world.GamePosToWorldPosX(position);
		int centerY = world.GamePosToWorldPosY(position);
		int radius = (int)source.max_range + 1;
		for (int i = centerY - radius; i <= centerY + radius; i++)
		{
			for (int j = centerX - radius; j <= centerX + radius; j++)
			{
				if (world.IsValid(j, i))
				{
					world.AddAoe(j, i, source.ec);
				}
			}
		}
	}

	/// <summary>
	/// The same square as AddToWorld is recomputed from the current position, so the source must
	/// not have moved since registration for the same cells to be cleared.
	/// </summary>
	private void RemoveFromWorld(AoeSource source)
	{
		World world = Main.GetInstance().m_world;
		Vector3 position = source.ec.isobody.position;
		int centerX = world.GamePosToWorldPosX(position);
		int centerY = world.GamePosToWorldPosY(position);
		int radius = (int)source.max_range + 1;
		for (int i = centerY - radius; i <= centerY + radius; i++)
		{
			for (int j = centerX - radius; j <= centerX + radius; j++)
			{
				if (world.IsValid(j, i))
				{
					world.RemoveAoe(j, i, source.ec);
				}
			}
		}
	}

	/// <summary>
	/// A receiver matches when it carries a side tag whose bit is set and at least one movement
	/// kind whose bit is also set.
	/// </summary>
	private bool IsValidTarget(PossibleTargets targets, EntityController aoeReceiver)
	{
		bool result = false;
		if ((targets & PossibleTargets.PlayerTroop) == PossibleTargets.PlayerTroop && aoeReceiver.HasTag(TagEnum.player_troop))
		{
			if ((targets & PossibleTargets.Ground) == PossibleTargets.Ground && aoeReceiver.HasTag(TagEnum.ground_unit))
			{
				result = true;
			}
			if ((targets & PossibleTargets.Air) == PossibleTargets.Air && aoeReceiver.HasTag(TagEnum.air_unit))
			{
				result = true;
			}
			if ((targets & PossibleTargets.Hover) == PossibleTargets.Hover && aoeReceiver.IsAirHoverUnit())
			{
				result = true;
			}
		}
		if ((targets & PossibleTargets.Defender) == PossibleTargets.Defender && aoeReceiver.HasTag(TagEnum.defender))
		{
			if ((targets & PossibleTargets.Ground) == PossibleTargets.Ground && aoeReceiver.HasTag(TagEnum.ground_unit))
			{
				result = true;
			}
			if ((targets & PossibleTargets.Air) == PossibleTargets.Air && aoeReceiver.HasTag(TagEnum.air_unit))
			{
				result = true;
			}
			if ((targets & PossibleTargets.Hover) == PossibleTargets.Hover && aoeReceiver.IsAirHoverUnit())
			{
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Only the defender tag selects the Defender side; the other listed tags select player flags,
	/// and any tag not listed falls back to PlayerGround.
	/// </summary>
	public static PossibleTargets GetPossibleTargetFlags(TagEnum targetType)
	{
		switch (targetType)
		{
		case TagEnum.defender:
			return PossibleTargets.DefenderAll;
		case TagEnum.air_unit:
			return PossibleTargets.PlayerAir;
		case TagEnum.ground_and_air_units:
			return PossibleTargets.PlayerGroundAir;
		case TagEnum.ground_and_hover_units:
			return PossibleTargets.PlayerGroundHover;
		case TagEnum.air_and_hover_units:
			return PossibleTargets.PlayerAirHover;
		case TagEnum.ground_and_air_and_hover_units:
			return PossibleTargets.PlayerAll;
		default:
			return PossibleTargets.PlayerGround;
		}
	}
}
