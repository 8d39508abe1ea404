/*
 * Scales cell costs so blocked road cells without walls cost least among blocked cells, then wall
 * cells, and adds 4000000 to each diagonal step.
 */
using UnityEngine;

public class WallPathCostEvaluator : NemesisPathing.IPathCostEvaluator
{
	public int GetCost(int worldCodes, int defaultCost)
	{
		if (World.CheckCodeBit(worldCodes, World.GridCode.Blocked))
		{
			if (World.CheckCodeBit(worldCodes, World.GridCode.Road) && !World.CheckCodeBit(worldCodes, World.GridCode.Wall))
			{
				defaultCost *= 2;
			}
			else if (World.CheckCodeBit(worldCodes, World.GridCode.Wall))
			{
				defaultCost *= 4;
			}
			else
			{
				// Other blocked cells return at times 1200 before the Traced check, so they never
				// turn negative.
				defaultCost *= 1200;
				return defaultCost;
			}
		}
		else
		{
			defaultCost *= 2;
		}
		if (World.CheckCodeBit(worldCodes, World.GridCode.Traced))
		{
			// A blocked road cell without a wall and a default of 10 becomes 20, or -20 if Traced.
			defaultCost *= -1;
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
			cost += 4000000;
		}
		return cost;
	}
}
