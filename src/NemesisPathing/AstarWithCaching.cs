/*
 * Wraps an Astar instance with a fixed-size store of shared paths. Queries go through
 * FindPathHelper, which requires a callback, fills in the default evaluator when none is given,
 * and forwards to the Astar search. Stored paths are keyed by a packed hash of endpoints and
 * evaluator ID and held with an extra reference. They are evicted oldest-first beyond 32 entries,
 * and all are released when the world's grid change count moves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace NemesisPathing
{
    public class AstarWithCaching
    {

        // a very simple MRU cache for active paths.

        private const int MAX_CACHED_PATHS = 32;
        private Astar m_astar;
        private Dictionary<ulong, Path> m_cachedPathsDictionary;
        private Queue<ulong> m_cachedPathsHashQueue;
        private int m_lastWorldChangeCount;

        public AstarWithCaching( Astar astar )
        {
            // limit the number of cached paths to MAX_CACHED_PATHS.
            m_cachedPathsDictionary = new Dictionary<ulong, Path>(MAX_CACHED_PATHS);
            m_cachedPathsHashQueue = new Queue<ulong>(MAX_CACHED_PATHS);
            m_astar = astar;
        }

        public Astar GetAstar()
        {
            return m_astar;
        }

        public void FindPath(int xStart, int yStart, int xEnd, int yEnd, System.Action<Path> callback, 
            EntityController ec, IPathCostEvaluator evaluator = null, AStarQueryOptions options = null)
        {
            FindPathHelper(xStart, yStart, xEnd, yEnd, callback, ec, evaluator, options, false);
        }

        public void FindPathImmed(int xStart, int yStart, int xEnd, int yEnd, System.Action<Path> callback,
            EntityController ec, IPathCostEvaluator evaluator = null, AStarQueryOptions options = null)
        {
            FindPathHelper(xStart, yStart, xEnd, yEnd, callback, ec, evaluator, options, true);
        }

        private void FindPathHelper(int xStart, int yStart, int xEnd, int yEnd, System.Action<Path> callback,
            EntityController ec, IPathCostEvaluator evaluator, AStarQueryOptions options, bool immediate)
        {
            // you must have a callback when making a caching query, since we create the path.
            DBG.Assert(callback != null, string.Empty);

            // if no evaluator is set, then fetch the default one
            if (evaluator == null)
                evaluator = m_astar.GetDefaultEvaluator();

            if (immediate)
                m_astar.FindPathImmed(xStart, yStart, xEnd, yEnd, callback, ec, evaluator, options);
            else
                m_astar.FindPath(xStart, yStart, xEnd, yEnd, callback, ec, evaluator, options);
        }

        /// <summary>
        /// Packs 12 bits each for start x, start y, end x and end y, with the evaluator ID from bit
        /// 48. For example, (3,5) to (7,9) with ID 1 gives 3 | 5&lt;&lt;12 | 7&lt;&lt;24 |
        /// 9&lt;&lt;36 | 1&lt;&lt;48. Coordinates must stay below 4096 or the fields overlap.
        /// </summary>
        private ulong ComputeHash(int xStart, int yStart, int xEnd, int yEnd, IPathCostEvaluator evaluator)
        {
            int evaluatorID = PathEvaluatorMgr.GetEvaluatorUniqueID(evaluator);
            ulong hash = (
                ((ulong)xStart) |
                ((ulong)yStart << 12) |
                ((ulong)xEnd << 24) |
                ((ulong)yEnd << 36) |
                ((ulong)evaluatorID << 48));
            return hash;
        }

        public void ClearCache()
        {
            m_cachedPathsDictionary.Clear();
            m_cachedPathsHashQueue.Clear();
        }

        private void AddPathToCache(Path path, ulong hash)
        {
            if (path == null)
                return;
            // When full, the hash enqueued earliest is evicted and its reference released, so the
            // count stays at 32.
            if (m_cachedPathsHashQueue.Count == MAX_CACHED_PATHS)
            {
                ulong oldEntryHash = m_cachedPathsHashQueue.Dequeue();
                Path oldEntryPath;
                m_cachedPathsDictionary.TryGetValue(oldEntryHash, out oldEntryPath);
                DBG.Assert(oldEntryPath != null, string.Empty);
                oldEntryPath.Release();
                m_cachedPathsDictionary.Remove(oldEntryHash);
            }
            // The cache takes its own reference so the path is not returned to the pool while
            // stored. Dictionary.Add throws if the hash is already present.
            path.AddRef();
            m_cachedPathsDictionary.Add(hash, path);
            m_cachedPathsHashQueue.Enqueue(hash);
        }

        private Path FindCachedPath(ulong hash)
        {
            UpdateCachedPathsForWorldChanges();
            Path cachedPath;
            m_cachedPathsDictionary.TryGetValue(hash, out cachedPath);
            return cachedPath;
        }

        private void UpdateCachedPathsForWorldChanges()
        {
            // check for world grid code changes -
            // cached paths are dropped when the grid changed
            World world = m_astar.GetWorld();
            int worldCodeChanges = world.GetGridCodeChangeCount();
            // Any change in the count drops every entry, releasing the cache's reference on each
            // before clearing. m_lastWorldChangeCount starts at 0.
            if (worldCodeChanges != m_lastWorldChangeCount)
            {
                foreach (var pathNode in m_cachedPathsDictionary)
                {
                    Path path = pathNode.Value;
                    path.Release();
                }
                ClearCache();
                m_lastWorldChangeCount = worldCodeChanges;
            }
        }

    }
}
