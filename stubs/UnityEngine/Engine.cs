// Stand-in for the Unity player loop. The host (examples/Player, the tests) registers scenes,
// loads one and calls Step once a frame; the scripts see the engine's order of calls:
// Start, Update, coroutines, LateUpdate, OnGUI, end-of-frame coroutines, then a pending LoadLevel.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		enum Phase { Fixed, Update, EndOfFrame }

		static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
		static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
		static List<Component> s_pending;
		static int s_loading;
		static string s_levelToLoad;

		/// <summary>
		/// A setting of the player, read from the environment variable of that name.
		/// </summary>
		public static string Setting(string name, string fallback)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}

		/// <summary>
		/// An HTTP client for the engine's and the plug-ins' downloads: through the proxy that the
		/// standard HTTP_PROXY setting names (read now), and with redirects left to the caller.
		/// </summary>
		public static HttpClient NewHttpClient()
		{
			string proxy = Environment.GetEnvironmentVariable("HTTP_PROXY") ?? Environment.GetEnvironmentVariable("http_proxy");
			var handler = new HttpClientHandler { AllowAutoRedirect = false, UseProxy = !string.IsNullOrEmpty(proxy) };
			if (handler.UseProxy)
				handler.Proxy = new WebProxy(proxy);
			return new HttpClient(handler);
		}

		public static IReadOnlyList<GameObject> Objects
		{
			get { return s_objects.ToArray(); }
		}

		public static void RegisterScene(string name, Action build)
		{
			s_scenes[name] = build;
		}

		public static bool HasScene(string name)
		{
			return s_scenes.ContainsKey(name);
		}

		/// <summary>
		/// Destroys the objects that DontDestroyOnLoad did not keep, then builds the named scene.
		/// </summary>
		public static void LoadScene(string name)
		{
			if (!s_scenes.TryGetValue(name, out Action build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			foreach (GameObject go in s_objects.ToArray())
			{
				if (!go.m_destroyed && go.transform.parent == null && !go.m_keepOnLoad)
					Object.Destroy(go);
			}
			LoadScene(build);
		}

		/// <summary>
		/// Builds objects as a scene file would: Awake and OnEnable run after every field is set.
		/// </summary>
		public static void LoadScene(Action build)
		{
			BeginLoad();
			build();
			EndLoad();
		}

		internal static void RequestLevel(string name)
		{
			s_levelToLoad = name;
		}

		/// <summary>
		/// Destroys every object and coroutine and sets the clock back to 0.
		/// </summary>
		public static void Reset()
		{
			foreach (GameObject go in s_objects.ToArray())
			{
				if (!go.m_destroyed && go.transform.parent == null)
					Object.Destroy(go);
			}
			s_coroutines.Clear();
			s_levelToLoad = null;
			Time.time = 0;
			Time.deltaTime = 0;
			Time.frameCount = 0;
		}

		public static void Step(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Time.frameCount++;
			GUILayout.BeginFrame();
			RunCoroutines(Phase.Fixed);
			foreach (MonoBehaviour behaviour in LiveBehaviours())
			{
				if (behaviour.m_live && !behaviour.m_started)
				{
					behaviour.m_started = true;
					Send(behaviour, "Start");
				}
			}
			Broadcast("Update");
			RunCoroutines(Phase.Update);
			Broadcast("LateUpdate");
			Broadcast("OnGUI");
			RunCoroutines(Phase.EndOfFrame);
			GUILayout.EndFrame();
			if (s_levelToLoad != null)
			{
				string level = s_levelToLoad;
				s_levelToLoad = null;
				LoadScene(level);
			}
		}

		static void Broadcast(string message)
		{
			foreach (MonoBehaviour behaviour in LiveBehaviours())
			{
				if (behaviour.m_live && behaviour.m_started)
					Send(behaviour, message);
			}
		}

		static List<MonoBehaviour> LiveBehaviours()
		{
			var live = new List<MonoBehaviour>();
			foreach (GameObject go in s_objects.ToArray())
			{
				foreach (Component component in go.m_components)
				{
					if (component is MonoBehaviour behaviour && behaviour.m_live)
						live.Add(behaviour);
				}
			}
			return live;
		}

		static void RunCoroutines(Phase phase)
		{
			foreach (Coroutine coroutine in s_coroutines.ToArray())
			{
				if (!coroutine.done && coroutine.Ready(phase == Phase.Fixed, phase == Phase.Update, phase == Phase.EndOfFrame))
					coroutine.Advance();
			}
			s_coroutines.RemoveAll(c => c.done);
		}

		internal static void AddCoroutine(Coroutine coroutine)
		{
			s_coroutines.Add(coroutine);
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine coroutine in s_coroutines)
			{
				if (coroutine.owner == owner)
					coroutine.done = true;
			}
		}

		internal static void Register(GameObject go)
		{
			s_objects.Add(go);
		}

		internal static void Unregister(GameObject go)
		{
			s_objects.Remove(go);
		}

		internal static void BeginLoad()
		{
			if (s_loading++ == 0)
				s_pending = new List<Component>();
		}

		internal static void EndLoad()
		{
			if (--s_loading > 0)
				return;
			foreach (Component component in s_pending)
				(component as MonoBehaviour)?.Refresh();
			s_pending = null;
		}

		/// <summary>
		/// A new component gets its Awake and OnEnable now, or at the end of the load it is part of.
		/// </summary>
		internal static void Pending(Component component)
		{
			if (s_loading > 0)
				s_pending.Add(component);
			else
				(component as MonoBehaviour)?.Refresh();
		}

		/// <summary>
		/// Calls the named method (any visibility, with no parameter or the one value) if the
		/// component has it; an exception is logged, as the engine does, and the frame goes on.
		/// </summary>
		internal static bool Send(Component target, string methodName, object value = null)
		{
			Type type = target.GetType();
			if (!s_methods.TryGetValue((type, methodName), out MethodInfo method))
			{
				for (Type t = type; t != null && method == null; t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (m.Name == methodName && m.GetParameters().Length <= 1)
						{
							method = m;
							break;
						}
					}
				}
				s_methods[(type, methodName)] = method;
			}
			if (method == null)
				return false;
			try
			{
				method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { value });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
			return true;
		}
	}
}
