/*
 * Scales a cell's default cost by its grid code bits, and leaves per-step costs to the default
 * evaluator.
 */
using UnityEngine;

public class FaunaCostPathEvaluator : NemesisPathing.IPathCostEvaluator
{
	public int GetCost(int worldCodes, int defaultCost)
	{
		// No-troop zones and blocked cells are checked first, so either bit gives times 20 even
		// when expansion or road bits are also set.
		if (World.CheckCodeBit(worldCodes, World.GridCode.NoTroopZone) || World.CheckCodeBit(worldCodes, World.GridCode.Blocked))
		{
			defaultCost *= 20;
		}
		else if (World.CheckCodeBit(worldCodes, World.GridCode.Expansion))
		{
			if (World.CheckCodeBit(worldCodes, World.GridCode.PartialExpansion))
			{
				// Integer division: a default cost of 5 becomes 2.
				defaultCost /= 2;
			}
			else
			{
				defaultCost *= 20;
			}
		}
		else if (World.CheckCodeBit(worldCodes, World.GridCode.Road))
		{
			defaultCost *= 10;
		}
		return defaultCost;
	}

	public int CalculateSingleNodeMoveCost(World world, NemesisPathing.AStarNode fromNode, NemesisPathing.AStarNode toNode, EntityController ec)
	{
		return PathEvaluatorMgr.DefaultEvaluator.CalculateSingleNodeMoveCost(world, fromNode, toNode, ec);
	}
}
