/*
 * Scales cell costs so gates and walls cost 5 and 6 times as much and buildings 2 or 10 times,
 * with no case for plain blocked cells, and adds a diagonal penalty on each step.
 */
using UnityEngine;

public class WallSmashPathCostEvaluator : NemesisPathing.IPathCostEvaluator
{
	public int GetCost(int worldCodes, int defaultCost)
	{
		if (World.CheckCodeBit(worldCodes, World.GridCode.Wall))
		{
			if (World.CheckCodeBit(worldCodes, World.GridCode.Gate))
			{
				defaultCost *= 5;
			}
			else
			{
				defaultCost *= 6;
			}
		}
		// Stacks with the wall factor: a gate on a partly blocked building gives 5 times 2 = 10.
		if (World.CheckCodeBit(worldCodes, World.GridCode.Building))
		{
			if (World.CheckCodeBit(worldCodes, World.GridCode.PartialBlocked))
			{
				defaultCost *= 2;
			}
			else
			{
				defaultCost *= 10;
			}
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
			cost += NemesisPathing.Astar.BASE_NODE_DIAG_PENALTY;
			if (fromNode.HasFlag(NemesisPathing.AStarNode.NodeFlag.PartialBlock) && toNode.HasFlag(NemesisPathing.AStarNode.NodeFlag.PartialBlock))
			{
				// Only 400 extra when both ends are partly blocked, half of what the troop
				// evaluators add.
				cost += 400;
			}
		}
		return cost;
	}
}
