/*
 * Defines the shared path cost evaluators and two of their implementations. StaticInit creates one
 * instance of each. Astar.Init copies DefaultEvaluator, and GetEvaluatorUniqueID maps an instance
 * to a small ID by reference, which the path cache packs into its key. Each evaluator has two
 * parts. GetCost scales a cell's base cost from its grid code bits once, when a search first
 * touches the cell. CalculateSingleNodeMoveCost then adds that cost to the cost so far, plus step
 * penalties, for each candidate move.
 */
using NemesisPathing;
using UnityEngine;

public class PathEvaluatorMgr
{
    /// <summary>
    /// These stay null until StaticInit runs, and Astar.Init reads DefaultEvaluator, so StaticInit
    /// has to come first.
    /// </summary>
    public static EmissaryPathCostEvaluator EmissaryEvaluator;
    public static DefaultCostEvaluator DefaultEvaluator;
    public static TroopPathCostEvaluator TroopEvaluator;
    public static TroopHomePathCostEvaluator TroopHomeEvaluator;
    public static WallSmashPathCostEvaluator WallSmashEvaluator;
    public static TravelerPathCostEvaluator TravelerEvaluator;
    public static FaunaCostPathEvaluator FaunaEvaluator;
    public static DefenderPathCostEvaluator DefenderEvaluator;
    public static RoadPathCostEvaluator RoadEvaluator;
    public static WallPathCostEvaluator WallEvaluator;

    public static void StaticInit()
    {
        DefaultEvaluator = new DefaultCostEvaluator();
        TroopEvaluator = new TroopPathCostEvaluator();
        WallSmashEvaluator = new WallSmashPathCostEvaluator();
        TravelerEvaluator = new TravelerPathCostEvaluator();
        FaunaEvaluator = new FaunaCostPathEvaluator();
        DefenderEvaluator = new DefenderPathCostEvaluator();
        RoadEvaluator = new RoadPathCostEvaluator();
        WallEvaluator = new WallPathCostEvaluator();
        EmissaryEvaluator = new EmissaryPathCostEvaluator();
        TroopHomeEvaluator = new TroopHomePathCostEvaluator();
    }

    /// <summary>
    /// Compares references, so only the instances StaticInit made get IDs 0 to 8. Any other
    /// evaluator trips the assertion and gets 0, the default's ID.
    /// </summary>
    public static int GetEvaluatorUniqueID(IPathCostEvaluator evaluator)
    {
        if (evaluator == DefaultEvaluator)
            return 0;
        if (evaluator == TroopEvaluator)
            return 1;
        if (evaluator == WallSmashEvaluator)
            return 2;
        if (evaluator == TravelerEvaluator)
            return 3;
        if (evaluator == FaunaEvaluator)
            return 4;
        if (evaluator == DefenderEvaluator)
            return 5;
        if (evaluator == RoadEvaluator)
            return 6;
        if (evaluator == WallEvaluator)
            return 7;
        if (evaluator == EmissaryEvaluator)
            return 8;
        DBG.Assert(false, string.Empty);
        return 0;
    }

}

public class DefaultCostEvaluator : IPathCostEvaluator
{

    public int GetCost(int worldCodes, int defaultCost)
    {
        
        // Wall outranks building, and building outranks blocked, so only the first matching branch
        // applies. A wall without a gate multiplies by 15, so 100 becomes 1500, while a gated wall
        // keeps its cost.
        if ( World.CheckCodeBit(worldCodes, World.GridCode.Wall) )
        {
            if (World.CheckCodeBit(worldCodes, World.GridCode.Gate))
                defaultCost *= 1;
            else
                defaultCost *= 15;
        }
        else if (World.CheckCodeBit(worldCodes, World.GridCode.Building))
        {
            if (World.CheckCodeBit(worldCodes, World.GridCode.PartialBlocked))
                defaultCost *= 2;
            else
                defaultCost *= 10;
        }
        else if (World.CheckCodeBit(worldCodes, World.GridCode.Blocked))
            defaultCost *= 10;
        // Expansion and road apply on top of whichever branch above matched. Road uses integer
        // division, so a partially blocked building on a road gives 100 x 2 / 10 = 20.
        if (World.CheckCodeBit(worldCodes, World.GridCode.Expansion))
            defaultCost *= 10;
        if (World.CheckCodeBit(worldCodes, World.GridCode.Road))
            defaultCost /= 10;
        return defaultCost;
    }

    public int CalculateSingleNodeMoveCost(World world, AStarNode fromNode, AStarNode toNode, EntityController ec)
    {
        // Adds the target cell's scaled BaseCost to the cost so far. A diagonal step (both dx and
        // dy non-zero) adds 120, plus 400 more if either end is partially blocked. For example,
        // from cost 300 onto a 100 cell diagonally gives 300 + 100 + 120 = 520.
        int movementCost = fromNode.CostFromStart + toNode.BaseCost;
        short dx = (short)(fromNode.Coordinates.x - toNode.Coordinates.x);
        short dy = (short)(fromNode.Coordinates.y - toNode.Coordinates.y);

        const int DIAG_PENALTY = 120;

        // in general - units want to move orthogonally
        if (dx != 0 && dy != 0)
        {
            movementCost += DIAG_PENALTY;
            if ( fromNode.HasFlag(AStarNode.NodeFlag.PartialBlock) || toNode.HasFlag(AStarNode.NodeFlag.PartialBlock) )
                movementCost += 400;
        }

        return movementCost;
    }
}

public class DefenderPathCostEvaluator : IPathCostEvaluator
{
    public int GetCost(int worldCodes, int defaultCost)
    {
        // A gated wall halves the cost, 100 to 50, so gates are cheaper than plain ground for
        // defenders, while a plain wall multiplies by 40. The building check below is not chained
        // to this one, so a plain wall cell that also has the building bit reaches 100 x 40 x 10 =
        // 40000.
        if (World.CheckCodeBit(worldCodes, World.GridCode.Wall))
        {
            if (World.CheckCodeBit(worldCodes, World.GridCode.Gate))
                defaultCost /= 2;
            else
                defaultCost *= 40;
        }

        if (World.CheckCodeBit(worldCodes, World.GridCode.Building))
        {
            if (World.CheckCodeBit(worldCodes, World.GridCode.PartialBlocked))
                defaultCost *= 2;
            else
                defaultCost *= 10;
        }
        if (World.CheckCodeBit(worldCodes, World.GridCode.Road))
        {
        }
        return defaultCost;
    }

    public int CalculateSingleNodeMoveCost(World world, AStarNode fromNode, AStarNode toNode, EntityController ec)
    {
        int movementCost = fromNode.CostFromStart + toNode.BaseCost;
        short dx = (short)(fromNode.Coordinates.x - toNode.Coordinates.x);
        short dy = (short)(fromNode.Coordinates.y - toNode.Coordinates.y);

        const int DIAG_PENALTY = 40;

        // in general - units want to move orthogonally
        if (dx != 0 && dy != 0)
        {
            movementCost += DIAG_PENALTY;
            // Unlike the default evaluator, the extra 800 applies only when both cells are
            // partially blocked.
            if (fromNode.HasFlag(AStarNode.NodeFlag.PartialBlock) && toNode.HasFlag(AStarNode.NodeFlag.PartialBlock))
            {
                movementCost += 400 + 400;
            }
        }

        const int FAUNA_COST = 2000;
        if ( ec != null )
        {
            // Grid indices are shifted by half the world size so they can be compared with the
            // entity's position. When Util.CanMoveToNextWaypoint returns false, the step costs
            // 2000 more. Astar passes a controller only for the start node's neighbours.
            Vector3 pos = new Vector3(toNode.Coordinates.x - world.Width / 2, toNode.Coordinates.y - world.Height / 2, 0);
            if (!Util.CanMoveToNextWaypoint(ec.isobody.position, pos, false))
            {
                movementCost += FAUNA_COST;
            }
        }
        
        return movementCost;
    }

}
