using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Troop formations toggle, adding and removing units from the formation.
/// </summary>
[System.Serializable]
public class TroopFormation
{
    #region enums
    /// <summary>
    /// How a troop reaches its slot: SNAP places it at once, MOVE moves it there, PATH paths to it.
    /// NULL does nothing.
    /// </summary>
    public enum MethodToFormation
    {
        SNAP,
        MOVE,
        PATH, 
        NULL
    }
    #endregion

    #region members
    /// <summary>
    /// Troops stand in rows of columns next to their camp. The terra cotta army wonder uses a
    /// 4-column layout with a gap in the middle.
    /// </summary>
    private readonly EntityController m_troopCamp;

    private int m_column;
    /// <summary>
    /// Each troop mapped to the world position it was given. Its key order sets the order used on
    /// rebuild.
    /// </summary>
    private Dictionary<EntityController, Vector3> m_consumedPositions;

    private Vector3 m_offset;
    private Vector3 m_spawnPosition;
    #endregion

    /// <summary>
    /// Constructor to create a new TroopFormation
    /// </summary>
    public TroopFormation(EntityController troopCamp)
    {
        m_troopCamp = troopCamp;
        m_consumedPositions = new Dictionary<EntityController, Vector3>();
    }

    /// <summary>
    /// Handles the resetting of a formation back to first position.
    /// </summary>
    public void Reset()
    {
        // Set to -1 so the first request moves to column 0.
        m_column = -1;
        // For normal camps, column spacing scales with camp width; e.g. an extent of 4 with 8
        // columns and a cushion of 0.5 gives 1.0.
        m_offset = m_troopCamp.entityId == TagEnum.wonder_terra_cotta_army
                        ? new Vector3(GlobalVars.TROOP_CAMP_COLUMN_CUSHION, GlobalVars.TROOP_CAMP_ROW_CUSHION)
                        : new Vector3(
                            m_troopCamp.GetBounds().extents.x / GlobalVars.TROOP_CAMP_MAX_COLUMNS_PER_ROW + GlobalVars.TROOP_CAMP_COLUMN_CUSHION,
                            GlobalVars.TROOP_CAMP_ROW_CUSHION,
                            0);
        // Only forgets the slots; troops are not removed from the simulation here.
        m_consumedPositions.Clear();
        RecalculateSpawnPosition();
    }

    /// <summary>
    /// Called when added to a simulation and an initial spawn position is set.
    /// </summary>
    public void OnAddedToSimulation()
    {
        Reset();
    }

    /// <summary>
    /// Called when the troop camp is done moving and will move its troops into formation.
    /// </summary>
    public void OnMoveComplete()
    {
        MoveTroopsIntoFormation();
    }

    /// <summary>
    /// Move the troops into formation. When this is called then the troop camp possibly will have moved
    /// to a new location so recalculate the new spawn position.
    /// If the troop camp hasn't moved, return and do nothing.
    /// </summary>
    public void MoveTroopsIntoFormation()
    {
        // We calculate a difference for the camp to move all the troops over by
        Vector3 oldSpawnPosition = m_spawnPosition;
        RecalculateSpawnPosition();
        Vector3 newSpawnPosition = m_spawnPosition;
        // Troops are moved by how far the spawn point shifted, so each keeps its place relative to
        // the camp.
        Vector3 translation = newSpawnPosition - oldSpawnPosition;
        if (translation == Vector3.zero)
        {
            // No need to do anything, camp hasn't moved
            return;
        }

        // Walk all the troops and move them over by the difference
        Dictionary<EntityController, Vector3> newConsumedPositions = new Dictionary<EntityController, Vector3>();
        foreach (EntityController troop in m_consumedPositions.Keys)
        {
            // This is not an error state but can happen during intialization to the game. 
            // It just means we can't remap positions yet.
            if (troop == null)
            {
                // Null troops are dropped from the rebuilt map, so they lose their slot.
                continue;
            }
            Vector3 newAbsolutePosition = m_consumedPositions[troop] + translation;
            troop.PathTo(newAbsolutePosition, null);
            newConsumedPositions[troop] = newAbsolutePosition;
        }
        m_consumedPositions = newConsumedPositions;
    }

    /// <summary>
    /// When a troop camp is selected whatever formation it has will be animated with everyone 
    /// saluting.  Only can be done when the player is in their peaceful home.
    /// </summary>
    public static bool CanBeSelected()
    {
        return Main.GetInstance().IsAtPeacefulHome();
    }

    /// <summary>
    /// When a troop camp is selected whatever formation it has will be animated with everyone 
    /// saluting.  
    /// </summary>
    public void Select()
    {
        foreach (EntityController troop in m_consumedPositions.Keys)
        {
            troop.Salute();
        }
    }

    /// <summary>
    /// Scrap the specified troopType. We find that troopType and remove it simulations and update the formation
    /// if it was found.
    /// </summary>
    public void DonateTroop(TagEnum troopType)
    {
        // Outside the peaceful home this does nothing, and nothing is logged.
        if (Main.GetInstance().IsAtPeacefulHome())
        {
	        EntityController troopController = null;
            foreach (EntityController key in m_consumedPositions.Keys)
            {
                // Troops are matched by GameObject name against the tag's string, and only the
                // first match is taken.
                if (key.name == troopType.ToString())
                {
                    troopController = key;
                    break;
                }
            }
            if (troopController != null)
            {
                m_consumedPositions.Remove(troopController);
                // If this troop is walking or off the map then we cannot remove the troop because placeholders are involved.
                if (!Util.WalkOffMap(troopController))
                {
                    Main.GetInstance().RemoveFromSimulation(troopController);
                }
                RebuildTroopFormation();
            }
            else
            {
                DBG.Log(string.Format("Trying to remove nonexistent troop of type: {0}", troopType), DBG.LogSeverity.SEVERE);
            }
        }
    }

    /// <summary>
    /// Remove the specified troopType. We find that troopType and remove it simulations and update the formation
    /// if it was found.
    /// </summary>
    public void RemoveTroop(TagEnum troopType)
    {
        if (Main.GetInstance().IsAtPeacefulHome())
        {
            EntityController troopController = null;
            foreach (EntityController key in m_consumedPositions.Keys)
            {
                if (key.name == troopType.ToString())
                {
                    troopController = key;
                    break;
                }
            }
            if (troopController != null)
            {
                m_consumedPositions.Remove(troopController);
                Main.GetInstance().RemoveFromSimulation(troopController);
                RebuildTroopFormation();
            }
            else
            {
                DBG.Log(string.Format("Trying to remove nonexistent troop of type: {0}", troopType), DBG.LogSeverity.SEVERE);
            }
        }
    }

    /// <summary>
    /// Remove all troops with the type as specified by type.
    /// </summary>
    public void RemoveTroopType(TagEnum type)
    {
        // Matches are gathered first, because removing entries while enumerating the dictionary
        // would throw.
        List<EntityController> remove = new List<EntityController>();
        foreach (var pair in m_consumedPositions)
        {
            EntityController entity = pair.Key;
            if (entity.name == type.ToString())
            {
                remove.Add(entity);
            }
        }
        foreach (var entity in remove)
        {
            m_consumedPositions.Remove(entity);
            Main.GetInstance().RemoveFromSimulation(entity);
        }

        // Unlike RemoveTroop, this runs anywhere, not only at the peaceful home.
        RebuildTroopFormation();
    }

    /// <summary>
    /// Remove all the troops.
    /// </summary>
    public void RemoveAllTroops()
    {
        foreach (EntityController troop in m_consumedPositions.Keys)
        {
            Main.GetInstance().RemoveFromSimulation(troop);
        }

        // Reset clears the slot map after every troop has been removed.
        Reset();
    }

    /// <summary>
    /// Move to the next position in the formation. Which means move the position forward and get the next location in the
    /// troop formation.
    /// </summary>
    /// <param name="troop"></param>
    public void MoveTroopToFormation(EntityController troop, MethodToFormation methodToFormation)
    {
        // The slot is reserved before the troop moves, and this may also shift the earlier rows
        // back.
        Vector3 newPositionInFormation = RequestPositionInFormation(troop, methodToFormation);
        switch (methodToFormation)
        {
            case MethodToFormation.SNAP:
                troop.ForcePosition(newPositionInFormation);
                break;
            case MethodToFormation.MOVE:
                troop.MoveTo(newPositionInFormation, null);
                break;

            case MethodToFormation.PATH:
                troop.PathTo(newPositionInFormation, null);
                break;
        }
    }

    /// <summary>
    /// Gets the set of troops in this troop formation.
    /// </summary>
    public IEnumerable<EntityController> GetTroops()
    {
        // A live view of the keys; changing the formation while it is being enumerated throws.
        return m_consumedPositions.Keys;
    }

    /// <summary>
    /// Rebuild the formation by removing all troops and adding them back in via MOVE. Note that
    /// we don't use MoveTroopToFormation because we need a fixed ordering so we use this function
    /// to fixup the changes. 
    /// </summary>
    private void RebuildTroopFormation()
    {
        // The troops are copied out first, because Reset clears the dictionary they came from.
        List<EntityController> troopList = new List<EntityController>();
        foreach (EntityController entity in GetTroops())
        {
            troopList.Add(entity);
        }
        Reset();
        foreach (EntityController troopEntity in troopList)
        {
            // Troops are added back in the old key order and always with MOVE, whichever method
            // first placed them.
            MoveTroopToFormation(troopEntity, MethodToFormation.MOVE);
        }
    }

    /// <summary>
    /// Request the position for entity troop to be within the formation.
    /// </summary>
    /// <param name="troop">The troop to request the position for</param>
    private Vector3 RequestPositionInFormation(EntityController troop, MethodToFormation methodToFormation)
    {
        bool isTerraCottaArmy = m_troopCamp.entityId == TagEnum.wonder_terra_cotta_army;
        // The terra cotta army allows 4 columns per row; other camps use the global limit.
        int troopCampMaxColumnsPerRow = isTerraCottaArmy ? 4 : GlobalVars.TROOP_CAMP_MAX_COLUMNS_PER_ROW;

        // Request the next column position
        if (++m_column >= troopCampMaxColumnsPerRow)
        {
            // We have added the max number of columns per row so start back at 0
            // and shift moving everything else back a row. This could cause the 
            // camp to get bigger but that is acceptable.
            ShiftTroopFormation(methodToFormation);
        }

        Vector3 result = m_spawnPosition + new Vector3(m_column * m_offset.x, 0, 0);
        // In the terra cotta army, columns 2 and 3 jump past the middle by 1.1 times the camp's
        // half-width.
        if (isTerraCottaArmy && m_column >= 2)
        {
            result.x += 1.1f * m_troopCamp.GetBounds().extents.x;
        }
        m_consumedPositions[troop] = result;
        return result;
    }

    /// <summary>
    /// Shift the formation back a row when a row is full and another troop needs to be added.
    /// </summary>
    private void ShiftTroopFormation(MethodToFormation methodToFormation)
    {
        Dictionary<EntityController, Vector3> newConsumedPositions = new Dictionary<EntityController, Vector3>();
        foreach (EntityController troop in m_consumedPositions.Keys)
        {
            Vector3 position = m_consumedPositions[troop];
            // Earlier rows move down by the row offset, so the newest row always sits at the spawn
            // y.
            position.y -= m_offset.y;
            newConsumedPositions[troop] = position;

            // Update the troops position
            switch (methodToFormation)
            {
                case MethodToFormation.SNAP:
                    troop.ForcePosition(position);
                    break;
                case MethodToFormation.MOVE:
                case MethodToFormation.PATH:
                    // PATH is handled here like MOVE; older rows only slide straight back.
                    troop.MoveTo(position, null);
                    break;
            }
        }
        m_consumedPositions = newConsumedPositions;

        // Reset back to 0 so we can count up to max columns again
        m_column = 0;
    }

    /// <summary>
    /// Recalculate the spawn position based on the location of the troop camp.
    /// </summary>
    private void RecalculateSpawnPosition()
    {
        if (m_troopCamp.entityId == TagEnum.wonder_terra_cotta_army)
        {
            m_spawnPosition = m_troopCamp.GetPosition();
            // Starts at 4/5 of the half-width left of centre; e.g. an extent of 5 moves x left by
            // 4.
            m_spawnPosition.x -= m_troopCamp.GetBounds().extents.x - m_troopCamp.GetBounds().extents.x / 5f;
            m_spawnPosition.y += m_troopCamp.GetBounds().extents.y - m_troopCamp.GetBounds().extents.y / 1.75f;
        }
        else
        {
            m_spawnPosition = m_troopCamp.GetPosition();
            // Normal camps start half the half-width to the left, then add the global offset.
            m_spawnPosition.x -= m_troopCamp.GetBounds().extents.x / 2;
            m_spawnPosition += GlobalVars.TROOP_CAMP_OFFSET;
        }
    }
}
