/*
 * Keeps a priority heap in an array of reusable node objects, taking both nodes and arrays from
 * static pools that StaticInit must fill before any Init. Push writes into the spare slot at
 * m_nextIndex and sifts up. Pop takes slot 0, moves the last live item there and sifts down, and
 * each sift borrows one scratch node from the pool. Key lookups scan the live slots linearly, and
 * callers only ever get PriorityTreeNode copies.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PriorityTree
{
	private PriorityTreeNodeInternal[] m_nodes;

	/// <summary>
	/// Count of live items; slot m_nextIndex holds a spare node object ready for the next Push.
	/// </summary>
	private int m_nextIndex;

	/// <summary>
	/// Highest count reached since Init, so Clear knows how many slots hold node objects to hand
	/// back.
	/// </summary>
	private int m_maxIndex;

	private static Queue<PriorityTreeNodeInternal> m_availableNodes;

	private static Queue<PriorityTreeNodeInternal[]> m_availableNodeLists;

	public void Init()
	{
		if (this.m_nodes != null)
		{
			this.Clear();
		}
		else
		{
			// StaticInit has not run, so the tree is left without an array.
			if (m_availableNodes == null)
			{
				DBG.Log("Too many pathing requests, increase total amount?", DBG.LogSeverity.ERROR);
				return;
			}
			if (m_availableNodeLists.Count == 0)
			{
				DBG.Log("Too many pathing requests, increase total amount?", DBG.LogSeverity.ERROR);
				this.m_nodes = new PriorityTreeNodeInternal[MAX_NODES_PER_TREE];
			}
			else
			{
				this.m_nodes = m_availableNodeLists.Dequeue();
			}
		}
		this.m_nextIndex = 0;
		this.m_maxIndex = 0;
		this.m_nodes[this.m_nextIndex] = GetNewNode();
		// Pooled nodes come back with old contents, so slot 0 is reset to int.MaxValue priority,
		// uint.MaxValue key and null data.
		this.ClearNode(this.m_nodes[this.m_nextIndex]);
	}

	/// <summary>
	/// Hands the slot array back to the pool and drops it, so the next Init dequeues an array
	/// again; only Clear returns node objects to the node queue.
	/// </summary>
	public void ClearTree()
	{
		m_availableNodeLists.Enqueue(this.m_nodes);
		this.m_nodes = null;
	}

	public void Clear()
	{
		// Inclusive bound: Push fills slot m_nextIndex after each increase, so slots 0 to
		// m_maxIndex all hold node objects.
		for (int i = 0; i <= this.m_maxIndex; i++)
		{
			ReleaseNode(this.m_nodes[i]);
			this.m_nodes[i] = null;
		}
	}

	public bool IsEmpty()
	{
		return this.m_nextIndex == 0;
	}

	public PriorityTreeNode Peek()
	{
		PriorityTreeNode result;
		// No empty check; after the last Pop slot 0 is cleared, so an empty tree yields the same
		// sentinel values that Pop returns.
		this.CopyNodeToStruct(this.m_nodes[0], out result);
		return result;
	}

	public PriorityTreeNode Pop()
	{
		if (this.m_nextIndex == 0)
		{
			DBG.Log("Priority queue already empty!", DBG.LogSeverity.ERROR);
			return new PriorityTreeNode
			{
				data = null,
				key = uint.MaxValue,
				priority = int.MaxValue
			};
		}
		PriorityTreeNode result;
		this.CopyNodeToStruct(this.m_nodes[0], out result);
		// With one item this copies slot 0 onto itself and then clears it.
		this.CopyNode(this.m_nodes[this.m_nextIndex - 1], this.m_nodes[0]);
		this.ClearNode(this.m_nodes[this.m_nextIndex - 1]);
		this.m_nextIndex--;
		this.PerformDownHeap(0);
		return result;
	}

	public bool HasKey(uint key)
	{
		for (int i = 0; i < this.m_nextIndex; i++)
		{
			if (this.m_nodes[i].key == key)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The index is valid only until the next Push, Pop or priority change, because sifting moves
	/// items between slots.
	/// </summary>
	public int FindKeyIndex(uint key)
	{
		for (int i = 0; i < this.m_nextIndex; i++)
		{
			if (this.m_nodes[i].key == key)
			{
				return i;
			}
		}
		return -1;
	}

	public void Push(PriorityTreeNode item)
	{
		// Caps the tree at 3599 items so that slot m_nextIndex still exists after the increment;
		// an item over the cap is dropped after the log.
		if (this.m_nextIndex == MAX_NODES_PER_TREE - 1)
		{
			DBG.Log("Too many items added to Priority Tree", DBG.LogSeverity.ERROR);
			return;
		}
		this.CopyNodeFromStruct(item, this.m_nodes[this.m_nextIndex]);
		this.PerformUpHeap(this.m_nextIndex);
		this.m_nextIndex++;
		this.m_maxIndex = ((this.m_nextIndex > this.m_maxIndex) ? this.m_nextIndex : this.m_maxIndex);
		if (this.m_nodes[this.m_nextIndex] == null)
		{
			this.m_nodes[this.m_nextIndex] = GetNewNode();
		}
	}

	private static int m_totalAllocatedNodes = 0;

	private static int NUM_PREALLOCATED_NODES = 3600;

	/// <summary>
	/// Reads the field above in declaration order, giving 3600 / 4 = 900.
	/// </summary>
	public static int NUM_EMERGENCY_GROW_SIZE = NUM_PREALLOCATED_NODES / 4;

	private static int MAX_PRI_TREES = 1;

	private static int MAX_NODES_PER_TREE = 3600;

	public static int NumTreesAvailable()
	{
		return m_availableNodeLists.Count;
	}

	public static int NumNodesAvailable()
	{
		return m_availableNodes.Count;
	}

	public static void IncreasePriNodes()
	{
		for (int i = 0; i < NUM_EMERGENCY_GROW_SIZE; i++)
		{
			m_availableNodes.Enqueue(new PriorityTreeNodeInternal());
		}
		m_totalAllocatedNodes += NUM_EMERGENCY_GROW_SIZE;
	}

	public static void StaticInit()
	{
		// Rebuilds only when the total differs from 3600; after one pool growth the total is 3600
		// + 900 + 1 = 4501, so a later call resets both pools.
		if (m_totalAllocatedNodes != NUM_PREALLOCATED_NODES)
		{
			DBG.Log("Reinitializing PRI NODES");
			if (m_availableNodes == null)
			{
				m_availableNodes = new Queue<PriorityTreeNodeInternal>(NUM_PREALLOCATED_NODES);
			}
			if (m_availableNodeLists == null)
			{
				m_availableNodeLists = new Queue<PriorityTreeNodeInternal[]>();
			}
			m_availableNodes.Clear();
			m_availableNodeLists.Clear();
			for (int i = 0; i < NUM_PREALLOCATED_NODES; i++)
			{
				m_availableNodes.Enqueue(new PriorityTreeNodeInternal());
			}
			m_totalAllocatedNodes = NUM_PREALLOCATED_NODES;
			for (int j = 0; j < MAX_PRI_TREES; j++)
			{
				m_availableNodeLists.Enqueue(new PriorityTreeNodeInternal[MAX_NODES_PER_TREE]);
			}
		}
	}

	private static PriorityTreeNodeInternal GetNewNode()
	{
		if (m_availableNodes.Count > 0)
		{
			return m_availableNodes.Dequeue();
		}
		DBG.Log("Allocating more prinodes", DBG.LogSeverity.WARN);
		// The 900 new nodes go to the queue and one more is made for this caller, so the total
		// rises by 901.
		IncreasePriNodes();
		PriorityTreeNodeInternal extraNode = new PriorityTreeNodeInternal();
		m_totalAllocatedNodes++;
		return extraNode;
	}

	private static void ReleaseNode(PriorityTreeNodeInternal node)
	{
		m_availableNodes.Enqueue(node);
	}

	private int GetParent(int index)
	{
		if (index == 0)
		{
			return -1;
		}
		return index / 2;
	}

	private int GetLeftChild(int index)
	{
		return index * 2;
	}

	private int GetRightChild(int index)
	{
		return index * 2 + 1;
	}

	/// <summary>
	/// Returns -1 when no child index is within m_nextIndex; otherwise it returns the child with
	/// the lower priority, the left one on ties.
	/// </summary>
	private int GetMinChild(int index)
	{
		int leftChild = this.GetLeftChild(index);
		int rightChild = this.GetRightChild(index);
		if (leftChild > this.m_nextIndex)
		{
			return -1;
		}
		if (rightChild > this.m_nextIndex)
		{
			return leftChild;
		}
		if (this.m_nodes[rightChild].priority < this.m_nodes[leftChild].priority)
		{
			return rightChild;
		}
		return leftChild;
	}

	/// <summary>
	/// Only sifts up, so a larger priority leaves the node where it is.
	/// </summary>
	public void UpdatePriorityByKeyIndex(int keyIndex, int priority)
	{
		this.m_nodes[keyIndex].priority = priority;
		this.PerformUpHeap(keyIndex);
	}

	public void UpdatePriority(uint key, int priority)
	{
		for (int i = 0; i < this.m_nextIndex; i++)
		{
			if (this.m_nodes[i].key == key)
			{
				this.m_nodes[i].priority = priority;
				this.PerformUpHeap(i);
				break;
			}
		}
	}

	private void PerformUpHeap(int index)
	{
		// A scratch node holds the moving item while parents with higher priority shift down into
		// the gap; an equal priority stops the climb.
		PriorityTreeNodeInternal newNode = GetNewNode();
		this.CopyNode(this.m_nodes[index], newNode);
		for (int i = this.GetParent(index); i != -1; i = this.GetParent(i))
		{
			if (newNode.priority >= this.m_nodes[i].priority)
			{
				break;
			}
			this.CopyNode(this.m_nodes[i], this.m_nodes[index]);
			index = i;
		}
		this.CopyNode(newNode, this.m_nodes[index]);
		ReleaseNode(newNode);
	}

	private void PerformDownHeap(int index)
	{
		PriorityTreeNodeInternal newNode = GetNewNode();
		this.CopyNode(this.m_nodes[index], newNode);
		for (int i = this.GetMinChild(index); i != -1; i = this.GetMinChild(i))
		{
			if (this.m_nodes[i].priority >= newNode.priority)
			{
				break;
			}
			this.CopyNode(this.m_nodes[i], this.m_nodes[index]);
			index = i;
		}
		this.CopyNode(newNode, this.m_nodes[index]);
		ReleaseNode(newNode);
	}

	private void CopyNode(PriorityTreeNodeInternal source, PriorityTreeNodeInternal dest)
	{
		dest.priority = source.priority;
		dest.key = source.key;
		dest.data = source.data;
	}

	private void CopyNodeToStruct(PriorityTreeNodeInternal source, out PriorityTreeNode dest)
	{
		dest.priority = source.priority;
		dest.key = source.key;
		dest.data = source.data;
	}

	private void CopyNodeFromStruct(PriorityTreeNode source, PriorityTreeNodeInternal dest)
	{
		dest.priority = source.priority;
		dest.key = source.key;
		dest.data = source.data;
	}

	private void ClearNode(PriorityTreeNodeInternal inNode)
	{
		inNode.priority = int.MaxValue;
		inNode.key = uint.MaxValue;
		inNode.data = null;
	}

	/// <summary>
	/// A class, not a struct, so the pools can hand out and reuse the same instances.
	/// </summary>
	private class PriorityTreeNodeInternal
	{
		public int priority;

		public uint key;

		public object data;
	}
}
