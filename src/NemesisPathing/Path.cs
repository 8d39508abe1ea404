/*
 * Holds one search result as a stack of coordinate copies with the start on top, plus flags for
 * validity, partial result and wall crossing. Paths are pooled and reference counted. GetNewItem
 * hands one out with a count of one, each further holder calls AddRef, and the last Release clears
 * the stack and returns the path to the pool. StaticInit must run first to create the Path and
 * callback-node pools.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace NemesisPathing
{
    public class Path : SimplePoolable<Path>
    {
        private const uint HASH_MULTIPLE = 1024;

        private Stack<XYPair> m_path;
        private bool m_isValid;
        private bool m_isPartial;
        private bool m_crossedWall;
        private int m_refCount;
        private XYPair m_start;
        private XYPair m_end;
        private int m_numNodesChecked;

        public SingleLinkedList<Action<Path>> m_pendingCallbacks;

        public Path()
        {
            m_path = new Stack<XYPair>();
            m_isValid = false;
            m_numNodesChecked = 0;
            m_refCount = 0;
            m_pendingCallbacks = new SingleLinkedList<Action<Path>>();
        }

        public static void StaticInit()
        {
            SimplePoolable<Path>.SimplePoolableStaticInit(16, 120);
            SimplePoolable<SingleLLNode<Action<Path>>>.SimplePoolableStaticInit(16, 400);
        }

        public static Path GetNewItem()
        {
            Path result = SimplePoolable<Path>.SimplePoolableGet();
            result.AddRef();
            return result;
        }

        static private void Free(Path path)
        {
            path.m_path.Clear();
            path.m_isValid = false;
            path.m_numNodesChecked = 0;
            SimplePoolableFree(path);
        }

        public bool Valid
        {
            get { return m_isValid; }
            set { m_isValid = value; }
        }

        public bool Partial
        {
            get { return m_isPartial; }
            set { m_isPartial = value; }
        }

        public int NodesChecked
        {
            get { return m_numNodesChecked; }
            set { m_numNodesChecked = value; }
        }

        public XYPair Start
        {
            get { return m_start; }
            set { m_start = value; }
        }

        public XYPair End
        {
            get { return m_end; }
            set { m_end = value; }
        }

        public int RefCount
        {
            get { return m_refCount; }
        }

        public bool CrossedWall
        {
            get { return m_crossedWall; }
            set { m_crossedWall = value; }
        }

        public int Count
        {
            get {
                if (m_path == null )
                    return 0;
                return m_path.Count; 
            }
        }

        public Stack<XYPair> GetNodes()
        {
            return m_path;
        }
        
        public void Clear()
        {
            m_path.Clear();
            Valid = false;
            Partial = false;
            CrossedWall = false;
        }

        public void AddRef()
        {
            ++m_refCount;
        }

        public void Release()
        {
            --m_refCount;
            if (m_refCount == 0)
                Path.Free(this);
        }

        /// <summary>
        /// Stores a copy, so the path never holds the caller's pair, which may be a pooled node
        /// pair. The caller's pair also has its hash rewritten, and the first push marks the path
        /// valid.
        /// </summary>
        public void PushNode(XYPair pair)
        {
            pair.hash = Path.GenerateHash(pair);
            XYPair newNode = new XYPair(pair.x, pair.y);
            newNode.positionEvent = pair.positionEvent;
            newNode.hash = pair.hash;
            m_path.Push(newNode);
            if (m_path.Count == 1)
                m_isValid = true;
        }

        /// <summary>
        /// Position 0 is the top of the stack, the next node to pop, because ToArray lists stack
        /// items in pop order, and each call copies the whole stack. An out-of-range position logs
        /// an error and returns a new (0,0) pair.
        /// </summary>
        public XYPair PeekNode(int position)
        {
            if (m_path.Count == 0 || position < 0 || position >= m_path.Count)
            {
                XYPair result = new XYPair();
                DBG.Log("Error, incorrect Peek from PriTree", DBG.LogSeverity.ERROR);
                result.x = 0;
                result.y = 0;
                return result;
            }

            XYPair[] nodeArray = m_path.ToArray();
            return nodeArray[position];
        }

        // makes a heap allocation
        public XYPair PopNode()
        {
            XYPair node = new XYPair();
            if (m_path.Count == 0)
            {
                DBG.Log("Error, popping from empty PriTree", DBG.LogSeverity.ERROR);
                node.x = 0;
                node.y = 0;
                return node;
            }
            node = m_path.Pop();
            // Popping the last node marks the path invalid, so Valid also tells a follower whether
            // nodes remain.
            if (m_path.Count == 0)
            {
                m_isValid = false;
            }
            return node;
        }

        public XYPair[] AsArray()
        {
            return m_path.ToArray();
        }

        /// <summary>
        /// Computes y x 1024 + x, e.g. (3,2) gives 2051. Distinct cells get distinct hashes only
        /// for non-negative coordinates with x below 1024.
        /// </summary>
        public static uint GenerateHash(XYPair location)
        {
            return (uint)((location.y * HASH_MULTIPLE) + location.x);
        }
    }
}
