/*
 * Prices every cell at 1, and a step adds only the target node's base cost, with no diagonal
 * extra.
 */
using UnityEngine;

public class EmissaryPathCostEvaluator : NemesisPathing.IPathCostEvaluator
{
	public int GetCost(int worldCodes, int defaultCost)
	{
		return 1;
	}

	public int CalculateSingleNodeMoveCost(World world, NemesisPathing.AStarNode fromNode, NemesisPathing.AStarNode toNode, EntityController ec)
	{
		return fromNode.CostFromStart + toNode.BaseCost;
	}
}
