// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI): only what the game's scripts and the
// console host call. It keeps the scene, runs frames as the engine does and renders, simulates and plays
// nothing. Engine.RunFrame and Engine.buildScene are its own, for the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public static Action buildScene;
		internal static bool reloadPending;

		public static void LoadScene()
		{
			foreach (GameObject g in GameObject.all.ToList())
			{
				Object.Destroy(g);
			}
			reloadPending = false;
			buildScene();
		}

		// One frame: Start where due, Update, coroutine steps and due Invoke calls, OnGUI, then a pending reload.
		public static void RunFrame(float seconds)
		{
			Time.unscaledDeltaTime = seconds;
			Time.unscaledTime += seconds;
			Time.deltaTime = seconds * Time.timeScale;
			Time.time += Time.deltaTime;
			StartNew();
			foreach (Behaviour b in Live())
			{
				if (b.started) b.Call("Update");
			}
			StartNew();
			foreach (MonoBehaviour b in Live().OfType<MonoBehaviour>())
			{
				b.Step();
			}
			GUI.labels.Clear();
			foreach (Behaviour b in Live())
			{
				b.Call("OnGUI");
			}
			if (reloadPending) LoadScene();
		}

		static void StartNew()
		{
			foreach (Behaviour b in Live())
			{
				if (!b.started)
				{
					b.started = true;
					b.Call("Start");
				}
			}
		}

		// Behaviours of the objects in the scene now, each skipped once its object is hidden or destroyed.
		internal static IEnumerable<Behaviour> Live()
		{
			return GameObject.all.SelectMany(g => g.components).OfType<Behaviour>().ToList().Where(b => b.gameObject.activeInHierarchy);
		}
	}

	public class Object
	{
		public string name;

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject copy = GameObject.Copy((GameObject)original, null);
			copy.name += "(Clone)";
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copy;
		}

		/// <summary>
		/// Unlike Unity, which destroys at the end of the frame and also removes components passed
		/// to it, this stub removes a game object at once and does nothing when given a component.
		/// </summary>
		public static void Destroy(Object obj)
		{
			GameObject g = obj as GameObject;
			if (g == null) return;
			g.transform.SetParent(null, true);
			foreach (Transform t in g.Hierarchy())
			{
				GameObject.all.Remove(t.gameObject);
				t.gameObject.destroyed = true;
			}
		}
	}

	public class GameObject : Object
	{
		internal static List<GameObject> all = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		internal bool destroyed;
		public string tag = "Untagged";
		public bool activeSelf = true;
		public Transform transform;

		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			all.Add(this);
		}

		public bool activeInHierarchy
		{
			get { return !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public static GameObject Find(string name)
		{
			return all.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}

		public void SetActive(bool value)
		{
			// Only the flag changes here; Unity also calls OnEnable or OnDisable on the object's
			// behaviours.
			activeSelf = value;
		}

		public T AddComponent<T>() where T : Component, new()
		{
			T c = new T();
			c.gameObject = this;
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() where T : Component
		{
			return components.OfType<T>().FirstOrDefault();
		}

		// This transform and those of all its descendants.
		internal IEnumerable<Transform> Hierarchy()
		{
			return new[] { transform }.Concat(transform.children.SelectMany(c => c.gameObject.Hierarchy()));
		}

		// Calls the named method, public or not, on each behaviour of this object.
		public void SendMessage(string methodName, object value)
		{
			// A name that no behaviour has is silently skipped, whereas Unity's default
			// SendMessage logs an error when nothing receives it.
			foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
			{
				b.Call(methodName, value);
			}
		}

		// A blank clip holds no curves, so sampling it changes nothing.
		public void SampleAnimation(AnimationClip clip, float time)
		{
		}

		internal static GameObject Copy(GameObject original, Transform parent)
		{
			GameObject copy = new GameObject(original.name) { tag = original.tag, activeSelf = original.activeSelf };
			copy.transform.SetParent(parent, false);
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localRotation = original.transform.localRotation;
			foreach (Component c in original.components.Where(c => !(c is Transform)))
			{
				copy.components.Add(c.CopyTo(copy));
			}
			foreach (Transform child in original.transform.children)
			{
				Copy(child.gameObject, copy.transform);
			}
			return copy;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public string tag
		{
			get { return gameObject.tag; }
		}

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}

		internal virtual Component CopyTo(GameObject owner)
		{
			// MemberwiseClone copies every field, private ones included, and references keep
			// pointing at the originals. Unity copies serialized fields and points references
			// inside the copied hierarchy at the copies.
			Component c = (Component)MemberwiseClone();
			c.gameObject = owner;
			return c;
		}
	}

	public class Behaviour : Component
	{
		internal bool started;

		internal void Call(string methodName, params object[] args)
		{
			MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m != null) m.Invoke(this, m.GetParameters().Length == 0 ? null : args);
		}

		internal override Component CopyTo(GameObject owner)
		{
			Behaviour b = (Behaviour)base.CopyTo(owner);
			b.started = false;
			return b;
		}
	}

	public class MonoBehaviour : Behaviour
	{
		List<IEnumerator> routines = new List<IEnumerator>();
		List<KeyValuePair<float, string>> invokes = new List<KeyValuePair<float, string>>();

		public static void print(object message)
		{
			Console.WriteLine(message);
		}

		// Runs the routine up to its first yield now, then a step a frame.
		public void StartCoroutine(IEnumerator routine)
		{
			if (routine.MoveNext()) routines.Add(routine);
		}

		public void Invoke(string methodName, float time)
		{
			invokes.Add(new KeyValuePair<float, string>(Time.time + time, methodName));
		}

		internal void Step()
		{
			// Each routine moves one step a frame whatever it yielded, so a yielded wait such as
			// WaitForSeconds delays nothing here, unlike in Unity.
			foreach (IEnumerator r in routines.ToList())
			{
				if (!r.MoveNext()) routines.Remove(r);
			}
			foreach (KeyValuePair<float, string> due in invokes.Where(i => i.Key <= Time.time).ToList())
			{
				invokes.Remove(due);
				Call(due.Value);
			}
		}

		internal override Component CopyTo(GameObject owner)
		{
			MonoBehaviour b = (MonoBehaviour)base.CopyTo(owner);
			b.routines = new List<IEnumerator>();
			b.invokes = new List<KeyValuePair<float, string>>();
			return b;
		}
	}

	public class Transform : Component
	{
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		Transform parentTransform;
		internal List<Transform> children = new List<Transform>();

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform value, bool worldPositionStays)
		{
			Vector3 p = position;
			Quaternion r = rotation;
			if (parentTransform != null) parentTransform.children.Remove(this);
			parentTransform = value;
			if (value != null) value.children.Add(this);
			if (worldPositionStays)
			{
				position = p;
				rotation = r;
			}
		}

		public Vector3 position
		{
			get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
			set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
		}

		public Quaternion rotation
		{
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			set { rotation = Quaternion.Euler(value.x, value.y, value.z); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public void Translate(Vector3 translation)
		{
			position += rotation * translation;
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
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
	}

	public struct Vector3
	{
		public float x, y, z;
		public static readonly Vector3 zero = new Vector3(0, 0, 0);
		public static readonly Vector3 forward = new Vector3(0, 0, 1);

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

		public override string ToString()
		{
			return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z);
		}
	}

	public struct Quaternion
	{
		public float x, y, z, w;
		public static readonly Quaternion identity = new Quaternion(0, 0, 0, 1);

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			double half = angle * Math.PI / 360;
			float s = (float)Math.Sin(half) / (float)Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
		}

		// Unity's order: z, then x, then y.
		public static Quaternion Euler(float x, float y, float z)
		{
			return AngleAxis(y, new Vector3(0, 1, 0)) * AngleAxis(x, new Vector3(1, 0, 0)) * AngleAxis(z, Vector3.forward);
		}

		public static Quaternion Inverse(Quaternion q)
		{
			return new Quaternion(-q.x, -q.y, -q.z, q.w);
		}

		public static Quaternion operator *(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			Quaternion r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
			return new Vector3(r.x, r.y, r.z);
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public static class Mathf
	{
		public static int Min(int a, int b) { return Math.Min(a, b); }
		public static int Max(int a, int b) { return Math.Max(a, b); }
	}

	public static class Random
	{
		static System.Random random = new System.Random();

		public static float Range(float min, float max)
		{
			// The maximum is never returned here, while Unity's float Range can return it.
			return min + (float)random.NextDouble() * (max - min);
		}
	}

	public static class Time
	{
		public static float deltaTime, time, unscaledDeltaTime, unscaledTime, timeScale = 1f;
	}

	public static class Screen
	{
		public static int width = 1280, height = 720;
	}

	public enum KeyCode { Space, A, D, LeftShift, RightShift, LeftArrow, RightArrow }

	public struct Touch
	{
		public Vector2 position;
	}

	// Holds what the host set for this frame.
	public static class Input
	{
		public static HashSet<KeyCode> held = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();
		public static List<Touch> touches = new List<Touch>();

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return released.Contains(key); }
		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int index) { return touches[index]; }
	}

	// Kept for the process's life.
	public static class PlayerPrefs
	{
		static Dictionary<string, int> ints = new Dictionary<string, int>();

		public static int GetInt(string key)
		{
			int value;
			return ints.TryGetValue(key, out value) ? value : 0;
		}

		public static void SetInt(string key, int value) { ints[key] = value; }
		public static void DeleteAll() { ints.Clear(); }
	}

	public static class Application
	{
		public static int targetFrameRate;
		public static int loadedLevel;

		// The scene is built again after this frame.
		public static void LoadLevel(int index)
		{
			// The index is ignored and the one scene is rebuilt; Unity loads the scene with that
			// index.
			Console.WriteLine("scene reload");
			Engine.reloadPending = true;
		}

		public static void OpenURL(string url)
		{
			// The address is only printed, not opened as in Unity.
			Console.WriteLine("open " + url);
		}

		public static void Quit()
		{
			foreach (Behaviour b in Engine.Live())
			{
				b.Call("OnApplicationQuit");
			}
		}
	}

	public static class RenderSettings
	{
		public static Color ambientLight;
	}

	public class AudioClip : Object
	{
		public int frequency;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float time;
		public bool isPlaying;

		public int timeSamples
		{
			get { return (int)(time * clip.frequency); }
		}

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			// Only the clip name is printed; nothing plays and the volume is ignored.
			Console.WriteLine("sound " + clip.name);
		}

		void Update()
		{
			if (isPlaying) time += Time.unscaledDeltaTime;
		}
	}

	public class AnimationClip : Object
	{
	}

	public class AnimationState
	{
		public AnimationClip clip;
	}

	public class Animation : Behaviour
	{
		public AnimationClip clip;
		Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public AnimationState this[string name]
		{
			get { return states[name]; }
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			states[newName] = new AnimationState { clip = clip };
		}
	}

	public class Camera : Behaviour
	{
		public int cullingMask = -1;
	}

	public static class LayerMask
	{
		static string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Character" };

		public static int NameToLayer(string layerName)
		{
			return Array.IndexOf(layers, layerName);
		}
	}

	public enum ForceMode { Impulse }

	// Holds the velocity that impulses give a body of mass 1; nothing moves it.
	public class Rigidbody : Component
	{
		public Vector3 velocity;

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
		{
			// The position and the mode are ignored, so an off-centre push gives no spin, unlike
			// Unity, which also adds torque and divides by mass.
			velocity += force;
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider
	{
	}

	public class GUIContent
	{
		public string text;

		public GUIContent(string text)
		{
			this.text = text;
		}
	}

	public class GUIStyle
	{
		public string name;
		public int fontSize;

		// A plain width: half the font size a character.
		public Vector2 CalcSize(GUIContent content)
		{
			return new Vector2((content.text ?? "").Length * fontSize / 2f, fontSize);
		}
	}

	public class GUISkin : Object
	{
		public GUIStyle[] customStyles;

		public GUIStyle GetStyle(string styleName)
		{
			return customStyles.First(s => s.name == styleName);
		}
	}

	public static class GUI
	{
		public static GUISkin skin;
		// The labels drawn this frame, for the host to print.
		public static List<KeyValuePair<Rect, string>> labels = new List<KeyValuePair<Rect, string>>();

		public static void Label(Rect position, string text, GUIStyle style)
		{
			labels.Add(new KeyValuePair<Rect, string>(position, text));
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text;
	}
}
