/*
 * Scales cell costs so blocked gate, road and wall cells stay far cheaper than other blocked
 * cells, and adds 4000000 to each diagonal step.
 */
using UnityEngine;

public class RoadPathCostEvaluator : NemesisPathing.IPathCostEvaluator
{
	public int GetCost(int worldCodes, int defaultCost)
	{
		if (World.CheckCodeBit(worldCodes, World.GridCode.Blocked))
		{
			if (World.CheckCodeBit(worldCodes, World.GridCode.Gate) && !World.CheckCodeBit(worldCodes, World.GridCode.Road))
			{
				defaultCost *= 2;
			}
			else if (World.CheckCodeBit(worldCodes, World.GridCode.Road) || World.CheckCodeBit(worldCodes, World.GridCode.Wall))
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
			// Traced cells get a negative cost: a default of 10 on a blocked wall becomes 40, then
			// -40.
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
