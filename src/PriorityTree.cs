using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Binary min-heap on priority. Entry objects come from a static pool shared by every tree, and
/// backing arrays come from a static pool of MAX_PRI_TREES arrays. StaticInit must run before Init.
/// </summary>
public class PriorityTree
{
	private PriorityTree.PriorityTreeNodeInternal[] m_nodes;

	private int m_nextIndex;

	private int m_maxIndex;

	private static Queue<PriorityTree.PriorityTreeNodeInternal> m_availableNodes;

	private static Queue<PriorityTree.PriorityTreeNodeInternal[]> m_availableNodeLists;

	public PriorityTree()
	{
	}

	/// <summary>
	/// An array already held is cleared and reused. If the pools were never set up, the method logs
	/// and returns with no array. If no pooled array is free, a new one is allocated.
	/// </summary>
	public void Init()
	{
		if (this.m_nodes != null)
		{
			this.Clear();
		}
		else
		{
			if (PriorityTree.m_availableNodes == null)
			{
				DBG.Log("Too many pathing requests, increase total amount?", DBG.LogSeverity.ERROR);
				return;
			}
			if (PriorityTree.m_availableNodeLists.Count == 0)
			{
				DBG.Log("Too many pathing requests, increase total amount?", DBG.LogSeverity.ERROR);
				this.m_nodes = new PriorityTree.PriorityTreeNodeInternal[PriorityTree.MAX_NODES_PER_TREE];
			}
			else
			{
				this.m_nodes = PriorityTree.m_availableNodeLists.Dequeue();
			}
		}
		this.m_nextIndex = 0;
		this.m_maxIndex = 0;
		// The slot at m_nextIndex always holds a spare cleared node, so Push copies into it
		// instead of allocating.
		this.m_nodes[this.m_nextIndex] = PriorityTree.GetNewNode();
		this.ClearNode(this.m_nodes[this.m_nextIndex]);
	}

	/// <summary>
	/// Returns the backing array to the pool; Init is needed before further use.
	/// </summary>
	public void ClearTree()
	{
		PriorityTree.m_availableNodeLists.Enqueue(this.m_nodes);
		this.m_nodes = null;
	}

	/// <summary>
	/// The loop runs through m_maxIndex inclusive, so the spare node past the live entries also
	/// goes back to the pool.
	/// </summary>
	public void Clear()
	{
		for (int i = 0; i <= this.m_maxIndex; i++)
		{
			PriorityTree.ReleaseNode(this.m_nodes[i]);
			this.m_nodes[i] = null;
		}
	}

	/// <summary>
	/// m_nextIndex counts the live entries.
	/// </summary>
	public bool IsEmpty()
	{
		return this.m_nextIndex == 0;
	}

	/// <summary>
	/// On an empty tree this returns the cleared root: priority int.MaxValue, key all ones, data
	/// null.
	/// </summary>
	public PriorityTreeNode Peek()
	{
		PriorityTreeNode result;
		this.CopyNodeToStruct(this.m_nodes[0], out result);
		return result;
	}

	/// <summary>
	/// An empty pop returns the same sentinel values as a cleared node.
	/// </summary>
	public PriorityTreeNode Pop()
	{
		if (this.m_nextIndex == 0)
		{
			DBG.Log("Priority queue already empty!", DBG.LogSeverity.ERROR);
			return new PriorityTreeNode
			{
				data = null,
				key = 4294967295u,
				priority = 2147483647
			};
		}
		PriorityTreeNode result;
		this.CopyNodeToStruct(this.m_nodes[0], out result);
		// The last live entry moves to the root, and its vacated slot is cleared to become the new
		// spare before sifting down.
		this.CopyNode(this.m_nodes[this.m_nextIndex - 1], this.m_nodes[0]);
		this.ClearNode(this.m_nodes[this.m_nextIndex - 1]);
		this.m_nextIndex--;
		this.PerformDownHeap(0);
		return result;
	}

	/// <summary>
	/// Linear scan over live entries only, O(n) per call.
	/// </summary>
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
	/// Returns -1 when the key is absent.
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
		// At most MAX_NODES_PER_TREE - 1 entries fit, since the last array slot is reserved for
		// the spare node.
		if (this.m_nextIndex == PriorityTree.MAX_NODES_PER_TREE - 1)
		{
			DBG.Log("Too many items added to Priority Tree", DBG.LogSeverity.ERROR);
			return;
		}
		this.CopyNodeFromStruct(item, this.m_nodes[this.m_nextIndex]);
		// Sift up before incrementing, so the new entry's index is still m_nextIndex.
		this.PerformUpHeap(this.m_nextIndex);
		this.m_nextIndex++;
		this.m_maxIndex = ((this.m_nextIndex > this.m_maxIndex) ? this.m_nextIndex : this.m_maxIndex);
		// Slots below m_maxIndex keep nodes from earlier pushes; only new high-water slots take
		// from the pool.
		if (this.m_nodes[this.m_nextIndex] == null)
		{
			this.m_nodes[this.m_nextIndex] = PriorityTree.GetNewNode();
		}
	}

	private static int m_totalAllocatedNodes = 0;

	private static int NUM_PREALLOCATED_NODES = 3600;

	/// <summary>
	/// 3600 / 4 = 900 nodes per emergency growth.
	/// </summary>
	public static int NUM_EMERGENCY_GROW_SIZE = PriorityTree.NUM_PREALLOCATED_NODES / 4;

	private static int MAX_PRI_TREES = 1;

	private static int MAX_NODES_PER_TREE = 3600;

	public static int NumTreesAvailable()
	{
		return PriorityTree.m_availableNodeLists.Count;
	}

	public static int NumNodesAvailable()
	{
		return PriorityTree.m_availableNodes.Count;
	}

	public static void IncreasePriNodes()
	{
		for (int i = 0; i < PriorityTree.NUM_EMERGENCY_GROW_SIZE; i++)
		{
			PriorityTree.m_availableNodes.Enqueue(new PriorityTree.PriorityTreeNodeInternal());
		}
		PriorityTree.m_totalAllocatedNodes += PriorityTree.NUM_EMERGENCY_GROW_SIZE;
	}

	/// <summary>
	/// The pools are rebuilt only when the allocated total differs from 3600, for example after
	/// growth. A rebuild discards all pooled nodes and arrays.
	/// </summary>
	public static void StaticInit()
	{
		if (PriorityTree.m_totalAllocatedNodes != PriorityTree.NUM_PREALLOCATED_NODES)
		{
			DBG.Log("Reinitializing PRI NODES");
			if (PriorityTree.m_availableNodes == null)
			{
				PriorityTree.m_availableNodes = new Queue<PriorityTree.PriorityTreeNodeInternal>(PriorityTree.NUM_PREALLOCATED_NODES);
			}
			if (PriorityTree.m_availableNodeLists == null)
			{
				PriorityTree.m_availableNodeLists = new Queue<PriorityTree.PriorityTreeNodeInternal[]>();
			}
			PriorityTree.m_availableNodes.Clear();
			PriorityTree.m_availableNodeLists.Clear();
			for (int i = 0; i < PriorityTree.NUM_PREALLOCATED_NODES; i++)
			{
				PriorityTree.m_availableNodes.Enqueue(new PriorityTree.PriorityTreeNodeInternal());
			}
			PriorityTree.m_totalAllocatedNodes = PriorityTree.NUM_PREALLOCATED_NODES;
			for (int j = 0; j < PriorityTree.MAX_PRI_TREES; j++)
			{
				PriorityTree.m_availableNodeLists.Enqueue(new PriorityTree.PriorityTreeNodeInternal[PriorityTree.MAX_NODES_PER_TREE]);
			}
		}
	}

	private static PriorityTree.PriorityTreeNodeInternal GetNewNode()
	{
		if (PriorityTree.m_availableNodes.Count > 0)
		{
			PriorityTree.PriorityTreeNodeInternal pooledNode = PriorityTree.m_availableNodes.Dequeue();
			return pooledNode;
		}
		// When the pool is empty, it grows by 900 and a fresh node is also returned, so the total
		// rises by 901.
		DBG.Log("Allocating more prinodes", DBG.LogSeverity.WARN);
		PriorityTree.IncreasePriNodes();
		PriorityTree.PriorityTreeNodeInternal extraNode = new PriorityTree.PriorityTreeNodeInternal();
		PriorityTree.m_totalAllocatedNodes++;
		return extraNode;
	}

	private static void ReleaseNode(PriorityTree.PriorityTreeNodeInternal node)
	{
		PriorityTree.m_availableNodes.Enqueue(node);
	}

	/// <summary>
	/// Index 0 is the root and has no parent; otherwise the parent is i / 2, so 5 → 2.
	/// </summary>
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
	/// Returns -1 when no child lies within m_nextIndex; on a tie the left child wins.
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
	/// Only sifts toward the root, so heap order holds only if the new priority is not higher than
	/// the old.
	/// </summary>
	public void UpdatePriorityByKeyIndex(int keyIndex, int priority)
	{
		int index = keyIndex;
		this.m_nodes[index].priority = priority;
		this.PerformUpHeap(index);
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

	/// <summary>
	/// The moving entry waits in a pooled temporary while parents shift down. Equal priorities stop
	/// the climb.
	/// </summary>
	private void PerformUpHeap(int index)
	{
		PriorityTree.PriorityTreeNodeInternal newNode = PriorityTree.GetNewNode();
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
		PriorityTree.ReleaseNode(newNode);
	}

	/// <summary>
	/// Children with equal priority stop the descent.
	/// </summary>
	private void PerformDownHeap(int index)
	{
		PriorityTree.PriorityTreeNodeInternal newNode = PriorityTree.GetNewNode();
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
		PriorityTree.ReleaseNode(newNode);
	}

	/// <summary>
	/// Values are copied, and node objects stay in their slots.
	/// </summary>
	private void CopyNode(PriorityTree.PriorityTreeNodeInternal source, PriorityTree.PriorityTreeNodeInternal dest)
	{
		dest.priority = source.priority;
		dest.key = source.key;
		dest.data = source.data;
	}

	private void CopyNodeToStruct(PriorityTree.PriorityTreeNodeInternal source, out PriorityTreeNode dest)
	{
		dest.priority = source.priority;
		dest.key = source.key;
		dest.data = source.data;
	}

	private void CopyNodeFromStruct(PriorityTreeNode source, PriorityTree.PriorityTreeNodeInternal dest)
	{
		dest.priority = source.priority;
		dest.key = source.key;
		dest.data = source.data;
	}

	private void ClearNode(PriorityTree.PriorityTreeNodeInternal inNode)
	{
		inNode.priority = int.MaxValue;
		inNode.key = 4294967295u;
		inNode.data = null;
	}

	private class PriorityTreeNodeInternal
	{
		public int priority;

		public uint key;

		public object data;
	}
}
