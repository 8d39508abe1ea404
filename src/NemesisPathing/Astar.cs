/*
 * Runs grid A* searches over the World's cells, pooling nodes, coordinate pairs and contexts so
 * repeated queries allocate little. FindPath or FindPathImmed takes a query context from a
 * per-evaluator stack, sets up the start pair and callback, and runs FindPathInternal to the end
 * before returning. The search creates a node per cell only when first touched and relaxes the
 * eight neighbours of each popped node through the evaluator. CompletePathRequest then fires the
 * callbacks and CloseQuery returns nodes, pairs and the context to their pools. Init must run,
 * after PathEvaluatorMgr.StaticInit, before any query.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace NemesisPathing
{
    public class Astar : MonoBehaviour
    {

        private const int NODES_PER_FIXED_UPDATE = 800;

        /// <summary>
        /// Unscaled cell cost handed to the evaluator's GetCost, and the per-cell unit of the
        /// distance estimate.
        /// </summary>
        public const int BASE_NODE_COST = 100;
        public const int BASE_NODE_DIAG_PENALTY = 40;

        private const int INITIAL_PAIR_CACHE_SIZE = 1000;

        /// <summary>
        /// Idle query contexts keyed by evaluator. CloseQuery pushes a context back here, and
        /// InitiateQuery reuses it for the same evaluator.
        /// </summary>
        private Dictionary<IPathCostEvaluator, Stack<AStarQueryContext>> m_availableContexts;

        private World m_world;
        private DefaultCostEvaluator m_defaultEvaluator;
        public bool PREFER_STRAIGHT_MOTION;

        /// <summary>
        /// Counts nodes popped from open lists across all queries since the last physics step, when
        /// FixedUpdate resets it.
        /// </summary>
        private int m_nodesComputedThisUpdate;
        /// <summary>
        /// Pool shared by start pairs, node coordinates and the per-expansion scratch pair.
        /// m_createdPairs counts every pair made, including the first 1000.
        /// </summary>
        private Queue<XYPair> m_availablePairs;
        private int m_createdPairs;

        public static bool showDebug = false;

        void Start()
        {
        }

        void FixedUpdate()
        {
            m_nodesComputedThisUpdate = 0;
        }

        /// <summary>
        /// Must run after PathEvaluatorMgr.StaticInit, because the default evaluator reference is
        /// copied here once.
        /// </summary>
        public void Init(World world)
        {
            m_availableContexts = new Dictionary<IPathCostEvaluator, Stack<AStarQueryContext>>();
            m_defaultEvaluator = PathEvaluatorMgr.DefaultEvaluator;

            m_world = world;
            m_availablePairs = new Queue<XYPair>(INITIAL_PAIR_CACHE_SIZE);
            for (int i = 0; i < INITIAL_PAIR_CACHE_SIZE; ++i)
                m_availablePairs.Enqueue(new XYPair());
            m_createdPairs = INITIAL_PAIR_CACHE_SIZE;
        }

        public void SetWorld(World world)
        {
            m_world = world;
        }

        public World GetWorld()
        {
            return m_world;
        }

        public IPathCostEvaluator GetDefaultEvaluator()
        {
            return m_defaultEvaluator;
        }

        private void PushPair(XYPair releasedPair)
        {
            // Clearing the event matters because ReconstructPath writes wall, gate and
            // partial-block events onto node pairs, and a reused pair must start with NoEvent.
            releasedPair.positionEvent = XYPair.PositionEvent.NoEvent;
            m_availablePairs.Enqueue(releasedPair);
        }

        private XYPair PopPair()
        {
            if ( m_availablePairs.Count > 0 )
                return m_availablePairs.Dequeue();
            // An empty pool grows by one pair instead of failing.
            XYPair newPair = new XYPair();
            m_createdPairs++;
            return newPair;
        }

        /// <summary>
        /// The whole search finishes before this returns, and any callback receives the path inside
        /// CompletePathRequest. With no options given, the search stops after 200 popped nodes.
        /// </summary>
        public Path FindPath(int xStart, int yStart, int xEnd, int yEnd, System.Action<Path> callback, EntityController ec, IPathCostEvaluator evaluator, AStarQueryOptions options = null)
        {
            DBG.Assert(evaluator != null, string.Empty);

            if (options == null)
            {
                options = new AStarQueryOptions();
                options.MaxNodesToSearch = 200;
            }

            bool completeInstantly = callback == null;
            var context = InitiateQuery(evaluator, completeInstantly);

            // The start pair comes from the pool and becomes the start node's Coordinates, so
            // CloseQuery returns it to the pool. Its hash is set here because a pooled pair keeps
            // whatever hash it last had.
            var startCoordinates = PopPair();
            startCoordinates.x = (short)xStart;
            startCoordinates.y = (short)yStart;
            startCoordinates.hash = Path.GenerateHash(startCoordinates);

            // The end pair is allocated rather than pooled, so the Path can keep it as End after
            // the query closes.
            XYPair endCoordinates = new XYPair(xEnd, yEnd);

            context.InitPath();
            // The previous CompletePathRequest on this context freed its callback list, so a
            // reused context starts empty.
            DBG.Assert(context.m_path.m_pendingCallbacks.IsEmpty(), string.Empty);
            if (callback != null)
                context.m_path.m_pendingCallbacks.InsertAtHead(callback);

            this.FindPathInternal(startCoordinates, endCoordinates, context, options, ec, false);
            return context.m_path;
        }

        /// <summary>
        /// Same set-up as FindPath, and the search also finishes before returning, through
        /// FindPathInternalImmed.
        /// </summary>
        public Path FindPathImmed(int xStart, int yStart, int xEnd, int yEnd, System.Action<Path> callback, EntityController ec, IPathCostEvaluator evaluator, AStarQueryOptions options = null)
        {
            DBG.Assert(evaluator != null, string.Empty);

            if (options == null)
            {
                options = new AStarQueryOptions();
                options.MaxNodesToSearch = 200;
            }

            bool completeInstantly = callback == null;
            var context = InitiateQuery(evaluator, completeInstantly);

            var startCoordinates = PopPair();
            startCoordinates.x = (short)xStart;
            startCoordinates.y = (short)yStart;
            startCoordinates.hash = Path.GenerateHash(startCoordinates);

            XYPair endCoordinates = new XYPair(xEnd, yEnd);

            context.InitPath();
            DBG.Assert(context.m_path.m_pendingCallbacks.IsEmpty(), string.Empty);
            if (callback != null)
                context.m_path.m_pendingCallbacks.InsertAtHead(callback);
            this.FindPathInternalImmed(startCoordinates, endCoordinates, context, options, ec);
            return context.m_path;
        }

        /// <summary>
        /// Resets only the grid cells listed in m_addedNodes rather than the whole grid, so the
        /// cost of closing grows with nodes touched, not world size. Each node's pair and the node
        /// itself go back to their pools.
        /// </summary>
        public void CloseQuery(AStarQueryContext context)
        {
            context.ReleasePath();
            var enumerator = context.m_addedNodes.GetEnumerator();

            while (enumerator.MoveNext())
            {
                AStarNode node = enumerator.Current;
                context.m_nodes[node.Coordinates.x, node.Coordinates.y] = null;
                PushPair(node.Coordinates);
                AStarNode.Free(node);
            }

            // A list that grew past 150 entries is replaced, so one large search does not leave a
            // large buffer in a pooled context. Smaller lists are cleared and reused.
            if ( context.m_addedNodes.Count > 150 )
                context.m_addedNodes = new List<AStarNode>();
            else
                context.m_addedNodes.Clear();
            // push back the context onto its respective stack
            // this allows us to amortize the cost of the context
            m_availableContexts[context.m_evaluator].Push(context);

            context.m_openList.Clear();
            context.m_openList.ClearTree();
        }

        private void InitContext(AStarQueryContext context, IPathCostEvaluator evaluator, bool completeInstantly)
        {
            context.m_openList.Init();
            // The grid is reallocated only when the world is larger in either dimension. A larger
            // grid from an earlier world is kept, and CloseQuery has already nulled its entries.
            if (context.m_nodes == null || context.m_nodes.GetLength(0) < m_world.Width || context.m_nodes.GetLength(1) < m_world.Height)
                context.m_nodes = new AStarNode[m_world.Width, m_world.Height];

            context.m_completeInstantly = completeInstantly;
            context.m_evaluator = evaluator;
        }

        /// <summary>
        /// Creates a cell's node the first time a query touches it. Flags come from the world's
        /// grid code bits, and BaseCost comes from the evaluator scaled from BASE_NODE_COST, e.g.
        /// 1000 for a default-evaluator building without the partial bit. CostFromStart of
        /// int.MaxValue marks the cell unreached, so the first relaxation with any smaller cost
        /// succeeds.
        /// </summary>
        private AStarNode GetContextNode(AStarQueryContext context, int x, int y)
        {
            if (context.m_nodes[x, y] != null)
                return context.m_nodes[x, y];

            int codes = m_world.GetCodes(x, y);
            AStarNode result = AStarNode.GetNewItem();
            result.SetFlag(AStarNode.NodeFlag.Gate, World.CheckCodeBit(codes, World.GridCode.Gate));
            result.SetFlag(AStarNode.NodeFlag.Closed, false);
            result.SetFlag(AStarNode.NodeFlag.PartialBlock, World.CheckCodeBit(codes, World.GridCode.PartialBlocked));
            bool wall = World.CheckCodeBit(codes, World.GridCode.Wall);
            result.SetFlag(AStarNode.NodeFlag.Wall, wall);
            result.BaseCost = context.m_evaluator.GetCost(codes, BASE_NODE_COST);
            result.CostFromStart = int.MaxValue;
            result.CostToEnd = 0;
            result.Coordinates = PopPair();
            result.Coordinates.x = (short)x;
            result.Coordinates.y = (short)y;
            result.Coordinates.hash = Path.GenerateHash(result.Coordinates);
            result.ArrivedFromCoordinates = null;
            context.m_nodes[x, y] = result;
            // Recording the node lets CloseQuery undo exactly the grid entries this query set.
            context.m_addedNodes.Add(result);
            return result;
        }

        private void FindPathInternalImmed(XYPair start, XYPair end, AStarQueryContext context, AStarQueryOptions options, EntityController ec)
        {
            FindPathInternal(start, end, context, options, ec, true);
        }

        private void CompletePathRequest(AStarQueryContext context)
        {
            if (context.m_showDebug)
            {
                DBG.Log("Trying to show AStar debug info but ASTAR_ENABLE_TIMING is not set.", DBG.LogSeverity.WARN);
            }

            Path path = context.m_path;
            if (!path.m_pendingCallbacks.IsEmpty())
            {
                // Callbacks run from the head, so with InsertAtHead the most recently added one
                // runs first. The list nodes then go back to their pool.
                for (SingleLLNode<System.Action<Path>> node = path.m_pendingCallbacks.GetHead(); node != null; node = node.m_next)
                    node.m_item(path);
                path.m_pendingCallbacks.Free();
            }

            // Closing comes after the callbacks, so they run while the context still holds the
            // path.
            CloseQuery(context);
        }

        // AllowedDistanceFromTarget is a distance in grid cells on each axis between node
        // and destination. if it's not 0, this allows us to sometimes do cheaper path finding.
        // 1 means that a node will be a target node when within one cell of the desired target
        // location.
        private bool CloseEnoughToEnd(AStarNode node, XYPair end, AStarQueryOptions options)
        {
            // An exact match compares the y*1024+x hashes. Otherwise the test is a square box:
            // with AllowedDistanceFromTarget 1, node (4,5) and end (5,6) give |dx| = 1 and |dy| =
            // 1, so the node counts as the target.
            if (node.Coordinates.hash == end.hash)
                return true;
            if (options.AllowedDistanceFromTarget == 0)
                return false;
            int dx = node.Coordinates.x - end.x;
            int dy = node.Coordinates.y - end.y;
            if ( (Math.Abs(dx) <= options.AllowedDistanceFromTarget) && (Math.Abs(dy) <= options.AllowedDistanceFromTarget) )
                return true;
            return false;
        }

        /// <summary>
        /// Best-first search from start to end. It ends on reaching a cell close enough to the end,
        /// when the open list empties, or after MaxNodesToSearch nodes. In the last two cases Valid
        /// is false, but if ComputePartialPath was set the path already holds the best partial route.
        /// </summary>
        private void FindPathInternal(XYPair start, XYPair end, AStarQueryContext context, AStarQueryOptions options, EntityController ec, bool immediate = false)
        {
            // Clear also resets Valid, Partial and CrossedWall, so nothing from the context's
            // previous query carries over.
            context.m_path.Clear();
            context.m_showDebug = options.ShowDebug;

            // An invalid start completes at once with the cleared path, so Valid stays false and
            // the callback still fires.
            if (!m_world.IsValid(start.x, start.y))
            {
                CompletePathRequest(context);
                return;
            }

            // The start node is built here rather than through GetContextNode. Its BaseCost is
            // therefore the unscaled 100 whatever the start cell's codes, and its Coordinates is
            // the pooled start pair.
            AStarNode initNode = AStarNode.GetNewItem();
            initNode.SetFlag(AStarNode.NodeFlag.Blocked, false);
            initNode.BaseCost = BASE_NODE_COST;
            initNode.CostFromStart = 0;
            initNode.CostToEnd = CalculateEstimatedCost(start, end);
            initNode.Coordinates = start;
            initNode.ArrivedFromCoordinates = null;
            context.m_nodes[initNode.Coordinates.x, initNode.Coordinates.y] = initNode;
            context.m_addedNodes.Add(initNode);
            PriorityTreeNode newItem;
            // Priority is the estimated total cost. For the start the cost so far is 0, so the
            // priority is the estimate alone, e.g. 700 from (2,3) to (5,7). The key uint.MaxValue
            // is never looked up, because the start is popped and closed first and closed cells
            // are skipped before the key search.
            newItem.priority = (int)initNode.CostToEnd;
            newItem.key = uint.MaxValue;
            newItem.data = initNode;
            context.m_openList.Push(newItem);

            // bestNode follows the most recently popped node. bestCost holds the smallest
            // estimated distance reached and changes only when partial paths are requested.
            AStarNode bestNode = initNode;
            int bestCost = int.MaxValue;
            int nodesChecked = 0;

            bool radiusRestrictedSearch = false;
            int maxSearchRadiusSquared = int.MaxValue;

            // Radius limiting compares squared distances, so no square root is needed;
            // int.MaxValue means no limit.
            if ( options.MaxSearchRadius != int.MaxValue )
            {
                radiusRestrictedSearch = true;
                maxSearchRadiusSquared = options.MaxSearchRadius * options.MaxSearchRadius;
            }
            // Both differences are whole numbers, so this holds only when start and end are the
            // same cell. The path is then marked valid with no nodes pushed.
            if ( ( (System.Math.Abs(start.x - end.x) < 0.5f) && (Math.Abs(start.y - end.y) < 0.5f) ) )
            {
                // A copy, as the start pair goes back to the pool when the query closes.
                context.m_path.Start = new XYPair(start.x, start.y);
                context.m_path.End = end;
                context.m_path.Valid = true;
                context.m_path.Partial = false;
                CompletePathRequest(context);
                return;
            }
             
            while (!context.m_openList.IsEmpty())
            {
                m_nodesComputedThisUpdate++;
                nodesChecked++;

                // take the open node with the lowest priority, i.e. the most promising one.
                context.m_path.NodesChecked = nodesChecked;
                PriorityTreeNode item = context.m_openList.Pop();
                AStarNode currentNode = (AStarNode)item.data;
                bestNode = currentNode;
                
                // check if we are not part of the destination and set as the destination if we are.
                if (CloseEnoughToEnd(currentNode, end, options))
                {
                    ReconstructPath(context, currentNode);
                    context.m_path.Valid = true;
                    context.m_path.Partial = false;
                    CompletePathRequest(context);
                    return;
                }

                // update current node as part of the path.
                currentNode.SetFlag(AStarNode.NodeFlag.Closed, true);

                // keep the best partial path found so far.
                if (options.ComputePartialPath)
                {
                    // Progress is judged by the estimated distance to the end, not by cost so far,
                    // so the partial path ends at the cell nearest the target in Manhattan terms.
                    // ReconstructPath rebuilds the stack whenever a nearer cell appears, and its
                    // Clear resets Partial, which is why Partial is set again afterwards.
                    int distanceToEnd = CalculateEstimatedCost(currentNode.Coordinates, end);
                    if (distanceToEnd < bestCost)
                    {
                        bestCost = distanceToEnd;
                        bestNode = currentNode;
                        context.m_path.NodesChecked = nodesChecked;
                        ReconstructPath(context, bestNode);
                        context.m_path.Partial = true;
                    }

                }

                // Stop once MaxNodesToSearch nodes were taken from the open list.
                if (nodesChecked >= options.MaxNodesToSearch)
                    break;

                // work through possible paths to add to the path tree.

                XYPair tempPair = PopPair();

                // The node cap above is checked after the partial-path update, so the last node
                // popped can still become the best partial end. The scratch pair is reused for all
                // eight neighbours and goes back to the pool after the loops.
                short xcoord = currentNode.Coordinates.x;
                short ycoord = currentNode.Coordinates.y;

                for (int yit = -1; yit < 2; ++yit)
                {
                    for (int xit = -1; xit < 2; ++xit)
                    {
                        tempPair.x = (short)(xcoord + xit);
                        tempPair.y = (short)(ycoord + yit);

                        // Skips cells outside the grid and the current cell itself, leaving up to
                        // eight neighbours.
                        if (tempPair.x < 0 || tempPair.y < 0 || tempPair.x >= m_world.Width || tempPair.y >= m_world.Height || (tempPair.x == currentNode.Coordinates.x && tempPair.y == currentNode.Coordinates.y))
                            continue;

                        // skip over nodes that are outside of the specified radius.
                        if ( radiusRestrictedSearch )
                        {
                            int dx = tempPair.x - start.x;
                            int dy = tempPair.y - start.y;
                            // The radius is measured from the start, not from the current node.
                            // With MaxSearchRadius 5 the limit is 25, so a cell at offset (3,4)
                            // gives 25 and is kept, while one at (4,4) gives 32 and is skipped.
                            int radiusFromStart = ((dx * dx) + (dy * dy));
                            if (radiusFromStart > maxSearchRadiusSquared)
                                continue;
                        }
                        
                        AStarNode child = GetContextNode(context, tempPair.x, tempPair.y);
                        // The scratch pair takes the child's hash so the open-list lookup below
                        // can find the child by key.
                        tempPair.hash = child.Coordinates.hash;

                        // only the neighbours of the start node are evaluated with the entity controller.
                        int updatedMovementCost;

                        // Passing null for later steps lets evaluators skip per-entity work. In
                        // the defender evaluator, this means the 2000 waypoint penalty can land
                        // only on the first step.
                        if ( initNode == currentNode )
                        {
                            updatedMovementCost = context.m_evaluator.CalculateSingleNodeMoveCost(m_world, currentNode, child, ec);
                        }
                        else
                        {
                            // don't need to go into FAUNA code with entity controller.
                            updatedMovementCost = context.m_evaluator.CalculateSingleNodeMoveCost(m_world, currentNode, child, null);
                        }

                        int originalMoveCost = child.CostFromStart;
                        // Closed cells are final. An open or unreached cell is updated only when
                        // the new cost is strictly lower, and unreached cells hold int.MaxValue,
                        // so any smaller cost passes.
                        if ((child.HasFlag(AStarNode.NodeFlag.Closed)) || (updatedMovementCost >= originalMoveCost))
                            continue;

                        // ArrivedFromCoordinates points at the parent's pair, which
                        // ReconstructPath follows by indexing the node grid. CostToEnd holds the
                        // full priority, cost so far plus Manhattan estimate: cost 520 with the
                        // child 3 cells off in x and 4 in y gives 520 + 700 = 1220.
                        child.ArrivedFromCoordinates = currentNode.Coordinates;
                        child.CostFromStart = updatedMovementCost;
                        child.CostToEnd = child.CostFromStart + CalculateEstimatedCost(child.Coordinates, end);

                        // NOTE we need to track the pri tree key => node cost
                        int nodeKeyIndex = context.m_openList.FindKeyIndex(tempPair.hash);
                        bool nodeFound = nodeKeyIndex != -1;
                        if (!nodeFound)
                        {
                            PriorityTreeNode newChildItem;
                            newChildItem.priority = child.CostToEnd;
                            newChildItem.key = child.Coordinates.hash;
                            newChildItem.data = child;

                            context.m_openList.Push(newChildItem);
                        }
                        else
                        {
                            // node found, update its priority.
                            context.m_openList.UpdatePriorityByKeyIndex(nodeKeyIndex, child.CostToEnd);
                        }
                    }
                }
                PushPair(tempPair);
            }

            // Reached when the open list empties or the node cap is hit. Any partial path stays in
            // the stack with Partial set, but Valid is forced false.
            context.m_path.Valid = false;
            CompletePathRequest(context);

        }

        /// <summary>
        /// Follows parent links from the given node back to the start, pushing copies onto the path
        /// stack, so the start ends on top and the end at the bottom. Each cell's wall, gate or
        /// partial-block event is written onto its node pair before PushNode copies it.
        /// </summary>
        private void ReconstructPath(AStarQueryContext context, AStarNode node)
        {
            context.m_path.Clear();

            if (node.HasFlag(AStarNode.NodeFlag.Wall))
            {
                node.Coordinates.positionEvent = XYPair.PositionEvent.Wall;
                context.m_path.CrossedWall = true;
            }
            // A cell flagged as both wall and gate ends with the Gate event and CrossedWall false,
            // because this check comes second.
            if (node.HasFlag(AStarNode.NodeFlag.Gate))
            {
                node.Coordinates.positionEvent = XYPair.PositionEvent.Gate;
                context.m_path.CrossedWall = false;
            }
            if (node.HasFlag(AStarNode.NodeFlag.PartialBlock))
            {
                node.Coordinates.positionEvent = XYPair.PositionEvent.PartialBlock;
            }

            // Start and End are the path's own copies: the node pairs go back to the pool, with
            // their events cleared, when the query closes.
            context.m_path.PushNode(node.Coordinates);
            // End is the copy just pushed, read before any other push covers it.
            context.m_path.End = context.m_path.GetNodes().Peek();
            AStarNode pos = node;
            while (pos.ArrivedFromCoordinates != null)
            {
                pos = context.m_nodes[pos.ArrivedFromCoordinates.x, pos.ArrivedFromCoordinates.y];

                // Cells are visited from the end toward the start, so the final CrossedWall value
                // comes from the wall or gate cell nearest the start.
                if (pos.HasFlag(AStarNode.NodeFlag.Wall))
                {
                    pos.Coordinates.positionEvent = XYPair.PositionEvent.Wall;
                    context.m_path.CrossedWall = true;
                }
                if (pos.HasFlag(AStarNode.NodeFlag.Gate))
                {
                    pos.Coordinates.positionEvent = XYPair.PositionEvent.Gate;
                    context.m_path.CrossedWall = false;
                }
                if (pos.HasFlag(AStarNode.NodeFlag.PartialBlock))
                {
                    pos.Coordinates.positionEvent = XYPair.PositionEvent.PartialBlock;
                }

                context.m_path.PushNode(pos.Coordinates);
            }
            // Start is the top copy, which belongs to the start cell.
            context.m_path.Start = context.m_path.GetNodes().Peek();
        }

        /// <summary>
        /// Manhattan distance in cells times 100, e.g. (2,3) to (5,7) gives (3 + 4) x 100 = 700.
        /// </summary>
        private int CalculateEstimatedCost(XYPair start, XYPair end)
        {
            bool simpleApproximation = true;

            if (simpleApproximation)
            {
                int manhattanDistance = (end.x > start.x) ? (end.x - start.x) : (start.x - end.x);
                manhattanDistance += (end.y > start.y) ? (end.y - start.y) : (start.y - end.y);
                return manhattanDistance * BASE_NODE_COST;
            }

            Vector3 startPos = new Vector3(start.x, start.y, 0);
            Vector3 endPos = new Vector3(end.x, end.y, 0);
            float distance = Vector3.Distance(startPos, endPos);
            return (int)(distance * BASE_NODE_COST);
        }

        /// <summary>
        /// Contexts are pooled per evaluator, and a stack is created the first time an evaluator is
        /// used. InitContext then resets the open list and sizes the node grid for the current
        /// world.
        /// </summary>
        private AStarQueryContext InitiateQuery(IPathCostEvaluator evaluator, bool completeInstantly)
        {
            // this is okay because dictionary always defaults to the default evaluator
            if (!m_availableContexts.ContainsKey(evaluator))
                m_availableContexts.Add(evaluator, new Stack<AStarQueryContext>());

            // try to fetch context from our scratch contexts if available
            Stack<AStarQueryContext> contextStack = m_availableContexts[evaluator];
            AStarQueryContext context;
            if (contextStack.Count != 0)
                context = contextStack.Pop();
            else
                context = new AStarQueryContext();
            // init the context with the constraints of this current query
            InitContext(context, evaluator, completeInstantly);
            return context;
        }

    }
}
