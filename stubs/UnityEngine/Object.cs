// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour).
// The engine is not rebuilt; these classes keep the behaviour the game's scripts rely on: the
// lifecycle messages, "== null" after Destroy, Instantiate of a hierarchy, and SendMessage.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool m_destroyed;

		public virtual string name { get; set; }

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.m_destroyed;
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b))
				return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return other is Object o ? this == o : other == null && IsNull(this);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}

		/// <summary>
		/// Clones a GameObject with its children and components; fields that pointed inside the
		/// original point at the matching objects of the clone.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			Engine.BeginLoad();
			GameObject clone = CloneTree(source, null, map);
			foreach (Object copy in map.Values)
			{
				if (copy is Component component)
					RemapFields(component, map);
			}
			clone.name = source.name + "(Clone)";
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			Engine.EndLoad();
			return original is GameObject ? clone : map[original];
		}

		static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name);
			copy.m_activeSelf = source.m_activeSelf;
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.transform.SetParentRaw(parent);
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.rotation = source.transform.rotation;
			copy.transform.localScale = source.transform.localScale;
			foreach (Component component in source.m_components)
			{
				if (component is Transform)
					continue;
				var clone = (Component)component.MemberwiseClone();
				clone.gameObject = copy;
				if (clone is MonoBehaviour behaviour)
					behaviour.ResetLifecycle();
				copy.m_components.Add(clone);
				map[component] = clone;
				Engine.Pending(clone);
			}
			for (int i = 0; i < source.transform.childCount; i++)
				CloneTree(source.transform.GetChild(i).gameObject, copy.transform, map);
			return copy;
		}

		static void RemapFields(Component component, Dictionary<Object, Object> map)
		{
			for (Type type = component.GetType(); type.Assembly != typeof(Object).Assembly; type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (field.GetValue(component) is Object value && map.TryGetValue(value, out Object mapped))
						field.SetValue(component, mapped);
				}
			}
		}

		/// <summary>
		/// Destroys at once: OnDisable, then OnDestroy, through the whole hierarchy of a GameObject.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (IsNull(obj))
				return;
			var components = new List<Component>();
			if (obj is GameObject go)
				go.CollectComponents(components);
			else
				components.Add((Component)obj);
			foreach (Component component in components)
				(component as MonoBehaviour)?.Disable();
			foreach (Component component in components)
				(component as MonoBehaviour)?.SendDestroy();
			if (obj is GameObject root)
			{
				root.transform.SetParentRaw(null);
				root.MarkDestroyed();
			}
			else
			{
				obj.m_destroyed = true;
				((Component)obj).gameObject.m_components.Remove((Component)obj);
			}
		}

		/// <summary>
		/// The components of type T on active objects, in the order the objects were made.
		/// </summary>
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (GameObject go in Engine.Objects)
			{
				if (!go.activeInHierarchy)
					continue;
				foreach (Component component in go.m_components)
				{
					if (component is T match)
						found.Add(match);
				}
			}
			return found.ToArray();
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? ((Component)target).gameObject;
			go.transform.root.gameObject.m_keepOnLoad = true;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_keepOnLoad;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			var t = new Transform();
			t.gameObject = this;
			m_components.Add(t);
			Engine.Register(this);
		}

		public Transform transform
		{
			get { return (Transform)m_components[0]; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public bool activeSelf
		{
			get { return m_activeSelf; }
		}

		public bool activeInHierarchy
		{
			get { return m_activeSelf && !m_destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value)
				return;
			m_activeSelf = value;
			RefreshHierarchy();
		}

		internal void RefreshHierarchy()
		{
			var components = new List<Component>();
			CollectComponents(components);
			foreach (Component component in components)
				(component as MonoBehaviour)?.Refresh();
		}

		internal void CollectComponents(List<Component> into)
		{
			into.AddRange(m_components);
			for (int i = 0; i < transform.childCount; i++)
				transform.GetChild(i).gameObject.CollectComponents(into);
		}

		internal void MarkDestroyed()
		{
			for (int i = 0; i < transform.childCount; i++)
				transform.GetChild(i).gameObject.MarkDestroyed();
			foreach (Component component in m_components)
				component.m_destroyed = true;
			m_destroyed = true;
			Engine.Unregister(this);
		}

		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T();
			component.gameObject = this;
			m_components.Add(component);
			Engine.Pending(component);
			return component;
		}

		public T GetComponent<T>()
		{
			foreach (Component component in m_components)
			{
				if (component is T found)
					return found;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			CollectInChildren(found, includeInactive);
			return found.ToArray();
		}

		void CollectInChildren<T>(List<T> found, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component component in m_components)
			{
				if (component is T match)
					found.Add(match);
			}
			for (int i = 0; i < transform.childCount; i++)
				transform.GetChild(i).gameObject.CollectInChildren(found, includeInactive);
		}

		/// <summary>
		/// Calls the named method on every script of this object; with no receiver it logs an error.
		/// </summary>
		public void SendMessage(string methodName, object value = null)
		{
			bool received = false;
			foreach (Component component in m_components.ToArray())
			{
				if (component is MonoBehaviour)
					received |= Engine.Send(component, methodName, value);
			}
			if (!received)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		/// <summary>
		/// The first active object with this name, or null.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.Objects)
			{
				if (go.name == name && go.activeInHierarchy)
					return go;
			}
			return null;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public override string name
		{
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			return gameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public void SendMessage(string methodName, object value = null)
		{
			gameObject.SendMessage(methodName, value);
		}
	}

	public class Behaviour : Component
	{
		bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				m_enabled = value;
				(this as MonoBehaviour)?.Refresh();
			}
		}
	}

	/// <summary>
	/// Scripts: Awake when their object is active, OnEnable/OnDisable as they go live or not, Start
	/// before the first Update, then Update, LateUpdate and OnGUI each frame (see Engine.Step).
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_live;
		internal bool m_started;

		internal void ResetLifecycle()
		{
			m_awoken = m_live = m_started = false;
		}

		internal void Refresh()
		{
			if (m_destroyed)
				return;
			bool active = gameObject.activeInHierarchy;
			if (active && !m_awoken)
			{
				m_awoken = true;
				Engine.Send(this, "Awake");
			}
			if (active && enabled && !m_live && !m_destroyed)
			{
				m_live = true;
				Engine.Send(this, "OnEnable");
			}
			else if ((!active || !enabled) && m_live)
			{
				Disable();
			}
			if (!active)
				StopAllCoroutines();
		}

		/// <summary>
		/// Disabling a script leaves its coroutines running, as in the engine; deactivating its
		/// object (Refresh) or destroying it stops them.
		/// </summary>
		internal void Disable()
		{
			if (!m_live)
				return;
			m_live = false;
			Engine.Send(this, "OnDisable");
		}

		internal void SendDestroy()
		{
			if (m_awoken)
				Engine.Send(this, "OnDestroy");
		}

		/// <summary>
		/// Runs the routine to its first yield now; on an inactive object it logs an error and
		/// returns null, as the engine does.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			var coroutine = new Coroutine(this, routine);
			Engine.AddCoroutine(coroutine);
			coroutine.Advance();
			return coroutine;
		}

		public void StopAllCoroutines()
		{
			Engine.StopCoroutines(this);
		}
	}

	public class Collider : Behaviour
	{
	}
}
