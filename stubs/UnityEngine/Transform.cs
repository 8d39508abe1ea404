// Stand-in for Unity's Transform: a parent, children and a position. Positions add up along the
// parents; rotation and scale are kept but do not enter the maths.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component
	{
		Transform m_parent;
		readonly List<Transform> m_children = new List<Transform>();

		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Quaternion rotation = Quaternion.identity;

		/// <summary>
		/// Setting the parent keeps the world position, as the engine does.
		/// </summary>
		public Transform parent
		{
			get { return m_parent; }
			set
			{
				Vector3 world = position;
				SetParentRaw(value);
				position = world;
				gameObject.RefreshHierarchy();
			}
		}

		internal void SetParentRaw(Transform parent)
		{
			if (m_parent != null)
				m_parent.m_children.Remove(this);
			m_parent = parent;
			if (parent != null)
				parent.m_children.Add(this);
		}

		public Vector3 position
		{
			get { return m_parent == null ? localPosition : m_parent.position + localPosition; }
			set { localPosition = m_parent == null ? value : value - m_parent.position; }
		}

		public Transform root
		{
			get { return m_parent == null ? this : m_parent.root; }
		}

		public int childCount
		{
			get { return m_children.Count; }
		}

		public Transform GetChild(int index)
		{
			return m_children[index];
		}
	}
}
