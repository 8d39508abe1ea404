/*
 * Scales cell costs for walls, buildings and blocked cells, then adds diagonal, partial-block and
 * reachability extras on each step.
 */
using UnityEngine;

public class TroopPathCostEvaluator : NemesisPathing.IPathCostEvaluator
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
		// Not an else: wall and building factors multiply, so a gateless wall on a full building
		// gives 6 times 10 = 60.
		if (World.CheckCodeBit(worldCodes, World.GridCode.Building))
		{
			if (World.CheckCodeBit(worldCodes, World.GridCode.PartialBlocked))
			{
				defaultCost *= 1;
			}
			else
			{
				defaultCost *= 10;
			}
		}
		else if (World.CheckCodeBit(worldCodes, World.GridCode.Blocked))
		{
			defaultCost *= 2;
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
				cost += 800;
			}
		}
		if (ec != null)
		{
			// Grid coordinates are shifted so the world centre is at 0; in a world 100 wide, node
			// x 60 becomes 10.
			Vector3 nodePos = new Vector3(toNode.Coordinates.x - world.Width / 2, toNode.Coordinates.y - world.Height / 2, 0f);
			if (!Util.CanMoveToNextWaypoint(ec.isobody.position, nodePos, true))
			{
				// A node the entity cannot move to from its current position costs 2000 more; with
				// no entity this check is skipped.
				cost += 2000;
			}
		}
		return cost;
	}
}
