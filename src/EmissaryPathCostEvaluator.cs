using UnityEngine;

public class EmissaryPathCostEvaluator : NemesisPathing.IPathCostEvaluator
{
	public EmissaryPathCostEvaluator()
	{
	}

	/// <summary>
	/// Every cell costs 1 whatever its codes, and steps add no diagonal penalty.
	/// </summary>
	public int GetCost(int worldCodes, int defaultCost)
	{
		return 1;
	}

	public int CalculateSingleNodeMoveCost(World world, NemesisPathing.AStarNode fromNode, NemesisPathing.AStarNode toNode, EntityController ec)
	{
		int cost = fromNode.CostFromStart + toNode.BaseCost;
		return cost;
	}
}
