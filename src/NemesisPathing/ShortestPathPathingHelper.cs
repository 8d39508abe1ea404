using System;
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// Node for a priority ordering: priority orders nodes, key identifies them, and data is an untyped
/// payload.
/// </summary>
public struct PriorityTreeNode
{
    public int priority;
    public uint key;
    public System.Object data;
}

namespace NemesisPathing
{
    /// <summary>
    /// Supplies move costs to the pathing search.
    /// </summary>
    public interface IPathCostEvaluator
    {
        int GetCost(int gridCodes, int defaultCost);
        int CalculateSingleNodeMoveCost(World world, AStarNode fromNode, AStarNode toNode, EntityController ec);
    }

    public delegate void PathingCallback(Path path);
}
