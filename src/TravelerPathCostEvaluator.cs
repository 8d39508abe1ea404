/*
 * Makes road cells cheapest, then open cells, then buildings, and adds 400 to a diagonal step, or
 * 800 when both ends are partly blocked.
 */
using UnityEngine;

public class TravelerPathCostEvaluator : NemesisPathing.IPathCostEvaluator
{
	public int GetCost(int worldCodes, int defaultCost)
	{
		if (World.CheckCodeBit(worldCodes, World.GridCode.Road))
		{
			// Integer halving: 7 becomes 3.
			defaultCost /= 2;
		}
		else if (World.CheckCodeBit(worldCodes, World.GridCode.Building))
		{
			defaultCost *= 10;
		}
		else
		{
			// Cells with neither a road bit nor a building bit.
			defaultCost *= 5;
		}
		return defaultCost;
	}

	public int CalculateSingleNodeMoveCost(World world, NemesisPathing.AStarNode fromNode, NemesisPathing.AStarNode toNode, EntityController ec)
	{
		int cost = fromNode.CostFromStart + toNode.BaseCost;
		short deltaX = (short)(fromNode.Coordinates.x - toNode.Coordinates.x);
		short deltaY = (short)(fromNode.Coordinates.y - toNode.Coordinates.y);
		if (deltaX != 0 && deltaY != 0)
		{
			cost += 400;
			if (fromNode.HasFlag(NemesisPathing.AStarNode.NodeFlag.PartialBlock) && toNode.HasFlag(NemesisPathing.AStarNode.NodeFlag.PartialBlock))
			{
				cost += 400;
			}
		}
		return cost;
	}
}
