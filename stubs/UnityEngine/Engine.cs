// Stand-in for the Unity engine: time, input, physics queries, the save folder and the frame loop.
// Engine is the host's side and no engine API: it runs the frames and sets what the player presses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using N = System.Numerics;

namespace UnityEngine
{
	public static class Engine
	{
		internal class Routine
		{
			public MonoBehaviour owner;
			public string name;
			public IEnumerator it;
			public int frame;
			public float until;
			public bool stopped;
		}

		internal static readonly List<GameObject> scene = new List<GameObject>();
		internal static readonly List<Routine> routines = new List<Routine>();
		internal static readonly List<(GameObject go, float time)> destroys = new List<(GameObject, float)>();
		internal static int frame, touches;
		internal static bool space, spaceBefore;

		public static void SetInput(bool space, int touches)
		{
			Engine.space = space;
			Engine.touches = touches;
		}

		public static void SetDataPath(string path) => Application.persistentDataPath = path;

		// Keeps the object out of the scene, for Instantiate only.
		public static GameObject MakePrefab(GameObject go)
		{
			foreach (GameObject g in Tree(go))
			{
				scene.Remove(g);
			}
			return go;
		}

		// Destroys every scene object, as quitting does, and starts time again.
		public static void Clear()
		{
			foreach (GameObject g in scene.ToList())
			{
				Remove(g);
			}
			routines.Clear();
			destroys.Clear();
			frame = 0;
			SetInput(false, 0);
			spaceBefore = false;
		}

		public static void Frame()
		{
			frame++;
			List<MonoBehaviour> behaviours = scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();
			foreach (MonoBehaviour b in behaviours.Where(b => !b.started))
			{
				b.started = true;
				Call(b, "Start");
			}
			foreach (MonoBehaviour b in behaviours)
			{
				Call(b, "Update");
			}
			foreach (Routine r in routines.ToList().Where(r => !r.stopped && r.frame < frame && Time.time >= r.until - 1e-4f))
			{
				Step(r);
			}
			routines.RemoveAll(r => r.stopped);
			foreach ((GameObject go, float time) d in destroys.Where(d => Time.time >= d.time - 1e-4f).ToList())
			{
				destroys.Remove(d);
				Remove(d.go);
			}
			spaceBefore = space;
		}

		internal static IEnumerable<GameObject> Tree(GameObject go) => new[] { go }.Concat(go.transform.children.ToList().SelectMany(c => Tree(c.gameObject)));

		// Runs the coroutine up to its next yield; an exception ends it and is printed.
		internal static void Step(Routine r)
		{
			try
			{
				// Read stopped only after MoveNext: the routine may stop itself by name while it runs.
				bool ended = r.it == null || !r.it.MoveNext();
				r.stopped |= ended;
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				r.stopped = true;
			}
			r.frame = frame;
			r.until = !r.stopped && r.it.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
		}

		internal static object Call(object target, string method, params object[] args)
		{
			MethodInfo m = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			try
			{
				return m?.Invoke(target, m.GetParameters().Length == 0 ? null : args);
			}
			catch (TargetInvocationException e)
			{
				Console.WriteLine(e.InnerException);
				return null;
			}
		}

		internal static void Wake(GameObject go)
		{
			foreach (MonoBehaviour b in Tree(go).Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).Where(b => !b.awoken).ToList())
			{
				b.awoken = true;
				Call(b, "Awake");
			}
		}

		internal static GameObject Copy(GameObject src, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name) { tag = src.tag, activeSelf = src.activeSelf };
			map[src] = go;
			map[src.transform] = go.transform;
			go.transform.parent = parent;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (Component c in src.components.Where(c => !(c is Transform)))
			{
				map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType()));
			}
			foreach (Transform child in src.transform.children)
			{
				Copy(child.gameObject, go.transform, map);
			}
			return go;
		}

		static void Remove(GameObject go)
		{
			foreach (GameObject g in Tree(go).Where(g => !g.destroyed))
			{
				g.destroyed = true;
				scene.Remove(g);
				foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().Where(b => b.awoken))
				{
					Call(b, "OnDestroy");
					routines.ForEach(r => r.stopped |= r.owner == b);
				}
			}
			go.transform.parent?.children.Remove(go.transform);
		}
	}

	public static class Time
	{
		/// <summary>
		/// This stub fixes every frame at 0.02 s, so Time.time is exactly frame × 0.02; in Unity,
		/// deltaTime is each frame's measured length.
		/// </summary>
		public static float deltaTime => 0.02f;
		public static float time => Engine.frame * deltaTime;
	}

	public enum KeyCode
	{
		Space = 32
	}

	public static class Input
	{
		public static int touchCount => Engine.touches;
		/// <summary>
		/// The key argument is ignored here and every key reads the one space flag, unlike Unity,
		/// which checks the key asked for.
		/// </summary>
		public static bool GetKey(KeyCode key) => Engine.space;
		public static bool GetKeyDown(KeyCode key) => Engine.space && !Engine.spaceBefore;
		public static bool GetKeyUp(KeyCode key) => !Engine.space && Engine.spaceBefore;
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
	}

	public static class Physics
	{
		// Every enabled collider whose box (its object's position and localScale, rotation ignored)
		// the ray meets within maxDistance.
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance)
		{
			N.Vector3 d = N.Vector3.Normalize(direction);
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (GameObject g in Engine.scene.Where(g => g.activeInHierarchy))
			{
				Collider c = g.GetComponent<Collider>();
				if (c == null || !c.enabled)
				{
					continue;
				}
				N.Vector3 half = N.Vector3.Abs(g.transform.localScale) / 2, low = (N.Vector3)(g.transform.position - origin) - half, high = low + 2 * half;
				N.Vector3 toLow = low / d, toHigh = high / d;
				// near starts at 0, so in this stub a box that holds the ray's origin counts as
				// hit; Unity's raycasts do not detect colliders that the ray starts inside.
				float near = 0, far = maxDistance;
				for (int i = 0; i < 3; i++)
				{
					if (d[i] == 0)
					{
						near = low[i] > 0 || high[i] < 0 ? float.MaxValue : near;
						continue;
					}
					near = Math.Max(near, Math.Min(toLow[i], toHigh[i]));
					far = Math.Min(far, Math.Max(toLow[i], toHigh[i]));
				}
				if (near <= far)
				{
					hits.Add(new RaycastHit { collider = c });
				}
			}
			return hits.ToArray();
		}
	}

	public static class Application
	{
		public static string persistentDataPath { get; internal set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnityStandIn");
	}

	public static class JsonUtility
	{
		/// <summary>
		/// With System.Text.Json, public properties are written and read too, while Unity's
		/// JsonUtility handles serializable fields only.
		/// </summary>
		static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

		public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
		public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
	}
}
