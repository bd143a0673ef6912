// Stand-in for the Unity engine's object model (Object, GameObject, Component, MonoBehaviour):
// plain and headless, only the members the game's scripts call. Frames are run by Host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Every new object gets a RectTransform here, even outside UI; Unity gives a new GameObject a
	/// plain Transform.
	/// </summary>
	public class Object
	{
		public string name;
		internal bool destroyed;

		// As in Unity, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b)
		{
			if (ReferenceEquals(a, b)) return true;
			return (a is null || a.destroyed) && (b is null || b.destroyed);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);

		public static void Destroy(Object o) => Host.Destroy(o);
		public static void DestroyImmediate(Object o) => Host.Destroy(o);
		public static void DontDestroyOnLoad(Object o)
		{
			var go = o as GameObject ?? (o as Component)?.gameObject;
			go.transform.root.gameObject.keep = true;
		}
		public static T FindObjectOfType<T>() where T : Object => Host.Live<T>().FirstOrDefault();

		public static T Instantiate<T>(T original) where T : Object
		{
			var go = original as GameObject ?? (original as Component).gameObject;
			var copy = Host.Copy(go, null);
			copy.name = go.name + "(Clone)";
			Host.Awaken(copy);
			return original is GameObject ? copy as T : copy.GetComponent(original.GetType()) as T;
		}
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool keep;
		public bool activeSelf { get; private set; } = true;
		public Transform transform { get; }
		public GameObject gameObject => this;
		public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public GameObject(string name = "GameObject")
		{
			this.name = name;
			transform = AddComponent<RectTransform>();
			Host.objects.Add(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			c.name = name;
			components.Add(c);
			Host.Awaken(c);
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			if (!includeInactive && !activeInHierarchy) return new T[0];
			return GetComponents<T>().Concat(transform.children.SelectMany(t => t.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
		}
		public T[] GetComponents<T>() => components.OfType<T>().ToArray();

		public void SetActive(bool value)
		{
			if (activeSelf == value) return;
			var before = Behaviours(true).Where(b => b.isActiveAndEnabled).ToList();
			activeSelf = value;
			if (value) foreach (var b in Behaviours(false)) Host.Awaken(b);
			else foreach (var b in before) Host.Call(b, "OnDisable");
		}

		internal IEnumerable<MonoBehaviour> Behaviours(bool includeInactive) => GetComponentsInChildren<MonoBehaviour>(includeInactive);

		public void SendMessage(string method, object arg = null)
		{
			foreach (var c in components.ToList()) Host.Call(c, method, arg);
		}

		/// <summary>
		/// Matches the whole name and returns the last active object that has it; Unity reads a
		/// name containing '/' as a path through the hierarchy.
		/// </summary>
		public static GameObject Find(string name) => Host.objects.LastOrDefault(o => o.name == name && o.activeInHierarchy);
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
		public void SendMessage(string method, object arg = null) => gameObject.SendMessage(method, arg);
	}

	public class Transform : Component
	{
		internal List<Transform> children = new List<Transform>();
		public Transform parent { get; private set; }
		public Transform root => parent == null ? this : parent.root;
		public int childCount => children.Count;
		public Transform GetChild(int i) => children[i];

		public void SetParent(Transform p)
		{
			parent?.children.Remove(this);
			parent = p;
			p?.children.Add(this);
		}
		public void SetAsLastSibling()
		{
			if (parent == null) return;
			parent.children.Remove(this);
			parent.children.Add(this);
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta;
	}

	public class Behaviour : Component
	{
		bool _enabled = true;
		public bool enabled
		{
			get => _enabled;
			set
			{
				if (_enabled == value) return;
				_enabled = value;
				if (gameObject.activeInHierarchy) Host.Call(this, value ? "OnEnable" : "OnDisable");
			}
		}
		public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
	}

	public class Coroutine
	{
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		internal List<Coroutine> coroutines = new List<Coroutine>();
		internal List<(string method, float at)> invokes = new List<(string, float)>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var c = new Coroutine();
			c.stack.Push(routine);
			coroutines.Add(c);
			Host.Step(this, c);
			return c;
		}
		public void Invoke(string method, float delay) => invokes.Add((method, Time.time + delay));
	}

	public class WaitForSeconds
	{
		internal float until;
		/// <summary>
		/// The wait is timed from construction here; Unity times it from when the coroutine yields
		/// it, so a reused instance waits again there but not here.
		/// </summary>
		public WaitForSeconds(float seconds) { until = Time.time + seconds; }
	}

	public class WaitForSecondsRealtime
	{
		internal float until;
		public WaitForSecondsRealtime(float seconds) { until = Time.realtimeSinceStartup + seconds; }
	}
}
