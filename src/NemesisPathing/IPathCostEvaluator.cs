/*
 * Declares the cost interface used by path searches and the callback that receives a finished
 * Path.
 */
using System;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace NemesisPathing
{
    public interface IPathCostEvaluator
    {
        int GetCost(int gridCodes, int defaultCost);
        int CalculateSingleNodeMoveCost(World world, AStarNode fromNode, AStarNode toNode, EntityController ec);
    }

    public delegate void PathingCallback(Path path);
}
