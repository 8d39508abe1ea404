/*
 * Scales cell costs so gateless walls, solid buildings and blocked cells cost five times more.
 * Each step then adds a diagonal penalty, a partial-block extra and a reachability check.
 */
using UnityEngine;

public class TroopHomePathCostEvaluator : NemesisPathing.IPathCostEvaluator
{
	public int GetCost(int worldCodes, int defaultCost)
	{
		if (World.CheckCodeBit(worldCodes, World.GridCode.Wall))
		{
			if (World.CheckCodeBit(worldCodes, World.GridCode.Gate))
			{
				defaultCost *= 1;
			}
			else
			{
				defaultCost *= 5;
			}
		}
		// Not an else: a cell with both wall and building bits takes both factors, so a gateless
		// wall on a full building gives times 25.
		if (World.CheckCodeBit(worldCodes, World.GridCode.Building))
		{
			if (World.CheckCodeBit(worldCodes, World.GridCode.PartialBlocked))
			{
				defaultCost *= 1;
			}
			else
			{
				defaultCost *= 5;
			}
		}
		else if (World.CheckCodeBit(worldCodes, World.GridCode.Blocked))
		{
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
