// Stand-in for the Unity engine (UnityEngine): only what the add-on calls, plus the host's side of
// it: the data paths the host sets, and EngineLoop, the engine's loop that the host turns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }
		internal bool destroyed;

		/// <summary>
		/// A GameObject leaves the tree; a component leaves its GameObject, as in the engine. What
		/// is destroyed compares equal to null from then on.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj is GameObject go)
			{
				go.transform.SetParent(null);
				GameObject.roots.Remove(go);
				EngineLoop.StopRoutines(go);
				go.MarkDestroyed();
			}
			else if (obj is Component c && c.gameObject != null)
			{
				c.gameObject.components.Remove(c);
				c.destroyed = true;
			}
		}

		public static bool operator ==(Object a, Object b)
		{
			bool a_null = ReferenceEquals(a, null) || a.destroyed;
			bool b_null = ReferenceEquals(b, null) || b.destroyed;
			return (a_null && b_null) || ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return other is Object o && this == o;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		public Transform transform { get; }
		public bool activeSelf { get; private set; } = true;

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			roots.Add(this);
		}

		public bool activeInHierarchy
		{
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		/// <summary>
		/// Going inactive ends the coroutines of this object and of its children, as in the engine.
		/// </summary>
		public void SetActive(bool value)
		{
			activeSelf = value;
			if (!value)
			{
				EngineLoop.StopRoutines(this);
			}
		}

		/// <summary>
		/// This object, its components and all under it are destroyed.
		/// </summary>
		internal void MarkDestroyed()
		{
			destroyed = true;
			foreach (Component c in components)
			{
				c.destroyed = true;
			}
			for (int i = 0; i < transform.childCount; i++)
			{
				transform.GetChild(i).gameObject.MarkDestroyed();
			}
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T();
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component
		{
			return components.OfType<T>().FirstOrDefault();
		}

		/// <summary>
		/// The root objects of the scene, for the host's screen dump.
		/// </summary>
		public static IEnumerable<GameObject> Roots
		{
			get { return roots.ToList(); }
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

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}
	}

	public class Behaviour : Component {}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return EngineLoop.Start(this, routine);
		}
	}

	public sealed class Coroutine {}

	public sealed class Transform : Component
	{
		private readonly List<Transform> children = new List<Transform>();
		public Transform parent { get; private set; }
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public int childCount
		{
			get { return children.Count; }
		}

		public void SetParent(Transform new_parent)
		{
			if (parent != null)
			{
				parent.children.Remove(this);
			}
			parent = new_parent;
			if (new_parent != null)
			{
				new_parent.children.Add(this);
				GameObject.roots.Remove(gameObject);
			}
		}

		public Transform Find(string child_name)
		{
			return children.FirstOrDefault(c => c.name == child_name);
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false) where T : Component
		{
			List<T> found = new List<T>();
			Collect(found, includeInactive);
			return found.ToArray();
		}

		private void Collect<T>(List<T> found, bool include_inactive) where T : Component
		{
			if (!include_inactive && !gameObject.activeInHierarchy)
			{
				return;
			}
			found.AddRange(gameObject.components.OfType<T>());
			foreach (Transform child in children.ToList())
			{
				child.Collect(found, include_inactive);
			}
		}

		internal bool IsUnder(Transform ancestor)
		{
			for (Transform t = this; t != null; t = t.parent)
			{
				if (t == ancestor)
				{
					return true;
				}
			}
			return false;
		}
	}

	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static implicit operator Vector3(Vector2 v)
		{
			return new Vector3(v.x, v.y, 0);
		}
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ", " + z + ")";
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a = 1f)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white { get { return new Color(1f, 1f, 1f); } }
		public static Color black { get { return new Color(0f, 0f, 0f); } }
		public static Color red { get { return new Color(1f, 0f, 0f); } }
		public static Color green { get { return new Color(0f, 1f, 0f); } }
		public static Color cyan { get { return new Color(0f, 1f, 1f); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f); } }
		public static Color yellow { get { return new Color(1f, 0.92156863f, 0.015686275f); } }
	}

	public class Texture : Object {}

	public class Font : Object {}

	public class TextAsset : Object
	{
		private readonly string text;

		public TextAsset() {}

		public TextAsset(string text)
		{
			this.text = text;
		}

		public override string ToString()
		{
			return text;
		}
	}

	public class BoxCollider : Component
	{
		public Vector3 size;
		public Vector3 center;
	}

	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string field_name, string value)
		{
			fields.Add(new KeyValuePair<string, string>(field_name, value));
		}
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public static class Random
	{
		private static readonly System.Random rnd = new System.Random();

		/// <summary>
		/// The upper bound is excluded, as the engine does for ints.
		/// </summary>
		public static int Range(int min, int max)
		{
			return rnd.Next(min, max);
		}
	}

	public static class Application
	{
		public static string dataPath { get; set; }
		public static string persistentDataPath { get; set; }
	}

	public static class Resources
	{
		/// <summary>
		/// There is no game art here: a blank placeholder named after its path.
		/// </summary>
		public static T Load<T>(string path) where T : Object, new()
		{
			return new T { name = path };
		}
	}

	/// <summary>
	/// A stand-in bundle is a zip file: its entries are its assets, named by their file names.
	/// </summary>
	public class AssetBundle : Object
	{
		private string path;

		public static AssetBundle LoadFromFile(string path)
		{
			return File.Exists(path) ? new AssetBundle { path = path, name = Path.GetFileName(path) } : null;
		}

		public string[] GetAllAssetNames()
		{
			using (ZipArchive zip = ZipFile.OpenRead(path))
			{
				return zip.Entries.Where(e => e.Name != "").Select(e => e.FullName).ToArray();
			}
		}

		public Object[] LoadAllAssets()
		{
			List<Object> assets = new List<Object>();
			using (ZipArchive zip = ZipFile.OpenRead(path))
			{
				foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.Name != ""))
				{
					string ext = Path.GetExtension(entry.Name).ToLower();
					Object asset;
					if (ext == ".txt" || ext == ".json" || ext == ".bytes" || ext == ".csv")
					{
						using (StreamReader reader = new StreamReader(entry.Open()))
						{
							asset = new TextAsset(reader.ReadToEnd());
						}
					}
					else if (ext == ".ttf" || ext == ".otf" || ext == ".fontsettings")
					{
						asset = new Font();
					}
					else if (ext == ".png" || ext == ".jpg" || ext == ".tga")
					{
						asset = new Texture();
					}
					else
					{
						asset = new Object();
					}
					asset.name = Path.GetFileNameWithoutExtension(entry.Name);
					assets.Add(asset);
				}
			}
			return assets.ToArray();
		}
	}

	/// <summary>
	/// The engine's loop, turned by the host with the time that passed. A turn runs the callbacks
	/// of finished HTTP requests and the due steps of the started coroutines.
	/// </summary>
	public static class EngineLoop
	{
		private class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator steps;
			public double wake_at;
			public long next_turn;
		}

		private static readonly List<Routine> routines = new List<Routine>();
		private static readonly Queue<Action> finished = new Queue<Action>();
		private static int requests_in_flight;
		private static long turn;

		/// <summary>
		/// Seconds the host has turned the loop by.
		/// </summary>
		public static double Time { get; private set; }

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator steps)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				return null;
			}
			Routine routine = new Routine { owner = owner, steps = steps };
			routines.Add(routine);
			Step(routine);
			return new Coroutine();
		}

		internal static void StopRoutines(GameObject go)
		{
			routines.RemoveAll(r => r.owner.transform.IsUnder(go.transform));
		}

		internal static void BeginRequest()
		{
			lock (finished)
			{
				requests_in_flight++;
			}
		}

		internal static void EndRequest(Action callback)
		{
			lock (finished)
			{
				requests_in_flight--;
				finished.Enqueue(callback);
			}
		}

		private static void Step(Routine routine)
		{
			if (!routine.steps.MoveNext())
			{
				routines.Remove(routine);
				return;
			}
			WaitForSeconds wait = routine.steps.Current as WaitForSeconds;
			routine.wake_at = Time + (wait != null ? wait.seconds : 0);
			routine.next_turn = turn + 1;
		}

		public static void Turn(float seconds)
		{
			turn++;
			Time += seconds;
			while (true)
			{
				Action callback;
				lock (finished)
				{
					if (finished.Count == 0)
					{
						break;
					}
					callback = finished.Dequeue();
				}
				callback();
			}
			foreach (Routine routine in routines.ToList())
			{
				if (routines.Contains(routine) && routine.next_turn <= turn && routine.wake_at <= Time)
				{
					Step(routine);
				}
			}
		}

		/// <summary>
		/// Turns the loop without time passing until no HTTP request is in flight or waiting for
		/// its callback and no coroutine waits for the next turn, or the timeout passes.
		/// </summary>
		public static void Settle(double timeout_seconds = 10)
		{
			DateTime end = DateTime.Now.AddSeconds(timeout_seconds);
			do
			{
				Turn(0);
				lock (finished)
				{
					if (requests_in_flight == 0 && finished.Count == 0 && !routines.Any(r => r.wake_at <= Time))
					{
						return;
					}
				}
				System.Threading.Thread.Sleep(5);
			} while (DateTime.Now < end);
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public class SceneManager {}
}

namespace UnityEngine.Networking
{
	public class UnityWebRequest {}
}
