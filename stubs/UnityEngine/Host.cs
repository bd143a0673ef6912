// Stand-in for what the Unity engine keeps inside: the frame loop, the lifecycle calls, scenes,
// and the few switches a host needs (run a frame, press a key, the device's reachability and
// hotspot, where a fixed network address really goes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		/// <summary>
		/// Every frame advances both clocks by exactly this step; in Unity they follow the real
		/// time each frame takes.
		/// </summary>
		public const float FrameStep = 1f / 60f;
		public static NetworkReachability reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		/// <summary>The device's hotspot state; null makes the Java call fail.</summary>
		public static bool? wifiApEnabled = false;
		/// <summary>Maps an address the code names ("8.8.8.8", a host name) to "127.0.0.1:port".</summary>
		public static Dictionary<string, string> addresses = new Dictionary<string, string>();
		public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		public static bool quit;
		public static readonly List<GameObject> objects = new List<GameObject>();
		internal static HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
		static int building;
		static string pendingScene;

		/// <summary>Destroys everything and sets the clock and settings back, as a new start.</summary>
		public static void Reset()
		{
			foreach (var go in objects.ToList()) Destroy(go);
			objects.Clear();
			Time.time = Time.realtimeSinceStartup = 0;
			PlayerPrefs.DeleteAll();
			reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			addresses.Clear();
			Application.absoluteURL = "";
			quit = false;
			pendingScene = null;
		}

		/// <summary>Runs the build, fills [Inject] fields, then wakes what it made.</summary>
		public static void Build(Action build)
		{
			var before = objects.ToList();
			building++;
			try { build(); } finally { building--; }
			Zenject.SceneContext.Inject(objects);
			foreach (var go in objects.Except(before).Where(o => o.transform.parent == null).ToList()) Awaken(go);
		}

		/// <summary>Takes an object out of the scene: it is a prefab, copied by Instantiate.</summary>
		public static T Prefab<T>(T go) where T : GameObject
		{
			foreach (var t in go.GetComponentsInChildren<Transform>(true)) objects.Remove(t.gameObject);
			return go;
		}

		public static void LoadScene(string name)
		{
			foreach (var go in objects.Where(o => !o.keep && o.transform.parent == null).ToList()) Destroy(go);
			Build(scenes[name]);
		}

		internal static void LoadSceneLater(string name) => pendingScene = name;

		public static void Frames(float seconds)
		{
			for (var i = 0; i < Math.Round(seconds / FrameStep) && !quit; i++) Frame();
		}

		public static void Frame(params KeyCode[] pressed)
		{
			Time.time += FrameStep;
			Time.realtimeSinceStartup += FrameStep;
			keysDown = new HashSet<KeyCode>(pressed);
			// A key counts as held only in a frame it is passed to; Unity's GetKey stays true for
			// every frame while the key is held down.
			keys = keysDown;
			var live = Live<MonoBehaviour>().ToList();
			foreach (var b in live.Where(b => !b.started && b.isActiveAndEnabled))
			{
				b.started = true;
				Call(b, "Start");
			}
			foreach (var b in live.Where(b => b.started && b.isActiveAndEnabled)) Call(b, "Update");
			// From here on GetKeyDown is false for this frame's coroutines and Invokes; in Unity
			// it stays true for the whole frame.
			keysDown = new HashSet<KeyCode>();
			foreach (var b in live.Where(b => !b.destroyed && b.gameObject.activeInHierarchy))
			{
				foreach (var c in b.coroutines.ToList().Where(Ready)) Step(b, c);
				foreach (var inv in b.invokes.Where(i => i.at <= Time.time).ToList())
				{
					b.invokes.Remove(inv);
					Call(b, inv.method);
				}
			}
			if (pendingScene != null)
			{
				var name = pendingScene;
				pendingScene = null;
				LoadScene(name);
			}
		}

		static bool Ready(Coroutine c)
		{
			switch (c.wait)
			{
				case WaitForSeconds w: return Time.time >= w.until;
				case WaitForSecondsRealtime w: return Time.realtimeSinceStartup >= w.until;
				case WWW w: return w.isDone;
				default: return true;
			}
		}

		internal static void Step(MonoBehaviour b, Coroutine c)
		{
			c.wait = null;
			while (c.stack.Count > 0)
			{
				var e = c.stack.Peek();
				bool more;
				try { more = e.MoveNext(); }
				catch (Exception ex) { Debug.LogError(ex); b.coroutines.Remove(c); return; }
				if (!more) c.stack.Pop();
				else if (e.Current is IEnumerator inner) c.stack.Push(inner);
				else { c.wait = e.Current; return; }
			}
			b.coroutines.Remove(c);
		}

		public static IEnumerable<T> Live<T>() => Live(typeof(T)).Cast<T>();
		internal static IEnumerable<Component> Live(Type type) =>
			objects.ToList().Where(o => !o.destroyed && o.activeInHierarchy).SelectMany(o => o.components).Where(type.IsInstanceOfType);

		internal static void Awaken(GameObject go)
		{
			foreach (var b in go.Behaviours(false)) Awaken(b);
		}

		internal static void Awaken(Component c, bool enabling = false)
		{
			if (building > 0 || !(c is MonoBehaviour b) || !objects.Contains(b.gameObject) || !b.gameObject.activeInHierarchy || (b.awoken && !enabling)) return;
			if (!b.awoken)
			{
				b.awoken = true;
				Call(b, "Awake");
			}
			if (b.enabled) Call(b, "OnEnable");
		}

		/// <summary>
		/// Destroys at once, running OnDisable and OnDestroy before returning; Unity's Destroy
		/// waits until the end of the current frame.
		/// </summary>
		internal static void Destroy(Object o)
		{
			if (o == null) return;
			if (o is GameObject go)
			{
				foreach (var b in go.Behaviours(false).Where(b => b.enabled)) Call(b, "OnDisable");
				foreach (var b in go.Behaviours(true).Where(b => b.awoken)) Call(b, "OnDestroy");
				foreach (var t in go.GetComponentsInChildren<Transform>(true))
				{
					foreach (var c in t.gameObject.components) c.destroyed = true;
					t.gameObject.destroyed = true;
					objects.Remove(t.gameObject);
				}
				go.transform.SetParent(null);
			}
			else if (o is Component c)
			{
				if (c is MonoBehaviour b && b.isActiveAndEnabled) Call(b, "OnDisable");
				if (c is MonoBehaviour a && a.awoken) Call(a, "OnDestroy");
				c.gameObject.components.Remove(c);
			}
			o.destroyed = true;
		}

		/// <summary>Calls a method by name, as Unity does for its messages; one optional argument.</summary>
		public static void Call(object target, string method, object arg = null)
		{
			for (var t = target.GetType(); t != null; t = t.BaseType)
			{
				var m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == method && x.GetParameters().Length <= 1)
					.OrderBy(x => x.GetParameters().Length == (arg == null ? 0 : 1) ? 0 : 1).FirstOrDefault();
				if (m == null) continue;
				var ps = m.GetParameters();
				object[] args = ps.Length == 0 ? new object[0]
					: new[] { arg != null ? Convert(arg, ps[0].ParameterType) : ps[0].HasDefaultValue ? ps[0].DefaultValue : null };
				try
				{
					if (m.Invoke(target, args) is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
				}
				catch (TargetInvocationException ex) { Debug.LogError(ex.InnerException); }
				return;
			}
		}

		static object Convert(object arg, Type type) =>
			type.IsInstanceOfType(arg) ? arg : System.Convert.ChangeType(arg, type, System.Globalization.CultureInfo.InvariantCulture);

		internal static GameObject Copy(GameObject go, Transform parent, Dictionary<object, object> map = null)
		{
			var top = map == null;
			map = map ?? new Dictionary<object, object>();
			building++;
			var copy = new GameObject(go.name);
			copy.SetActive(go.activeSelf);
			copy.transform.SetParent(parent);
			map[go] = copy;
			map[go.transform] = copy.transform;
			foreach (var c in go.components.Where(c => !(c is Transform)))
			{
				var n = copy.AddComponent(c.GetType());
				map[c] = n;
				if (c is Behaviour b) ((Behaviour)n).enabled = b.enabled;
			}
			foreach (var child in go.transform.children) Copy(child.gameObject, copy.transform, map);
			building--;
			if (top)
				foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
					for (var t = pair.Key.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
						foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						{
							// Every instance field is copied, private and non-serialized ones too,
							// with references into the copied tree mapped to their copies; Unity's
							// Instantiate carries over only serialized fields.
							var v = f.GetValue(pair.Key);
							f.SetValue(pair.Value, v != null && map.TryGetValue(v, out var m) ? m : v);
						}
			return copy;
		}
	}
}
