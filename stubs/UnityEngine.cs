// Stand-in for Unity's engine and UI (UnityEngine, UnityEngine.UI): only the members the game and
// the example call. Engine is the host's side: it advances the clock a frame at a time and runs
// Awake, Start, Update, coroutines and Invoke as Unity does. Sound, vibration, links and quitting
// are one console line each.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine {
	public static class Engine {
		// invoker is set for Invoke alone, so CancelInvoke leaves coroutines running.
		class Wait { public float due; public Action resume; public MonoBehaviour invoker; }
		static List<MonoBehaviour> behaviours = new List<MonoBehaviour> ();
		static HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour> ();
		static List<Wait> waits = new List<Wait> ();
		static float time;
		internal static KeyCode? key, pressed;
		public static bool HasQuit;

		/// <summary>
		/// A fresh engine state, as when a scene is loaded in a new player.
		/// </summary>
		public static void Reset() {
			behaviours.Clear ();
			started.Clear ();
			waits.Clear ();
			time = 0;
			key = pressed = null;
			HasQuit = false;
			Time.timeScale = 1;
			AudioListener.pause = false;
		}

		// The key counts as pressed down during the next frame only.
		public static void PressKey(KeyCode code) {
			pressed = code;
		}

		public static void Frame(float deltaTime) {
			key = pressed;
			pressed = null;
			Time.deltaTime = deltaTime * Time.timeScale;
			time += Time.deltaTime;
			foreach (MonoBehaviour b in behaviours.ToArray ()) {
				if (b.gameObject.activeInHierarchy && started.Add (b)) {Call (b, "Start");}
			}
			foreach (MonoBehaviour b in behaviours.ToArray ()) {
				if (b.gameObject.activeInHierarchy) {Call (b, "Update");}
			}
			// Coroutines and invokes wait on scaled time, so a time scale of 0 freezes them.
			foreach (Wait w in waits.Where (w => w.due <= time).OrderBy (w => w.due).ToList ()) {
				// One that an earlier one cancelled in this frame does not run.
				if (waits.Remove (w)) {Run (w.resume);}
			}
			key = null;
		}

		internal static void Add(MonoBehaviour b) {
			behaviours.Add (b);
			Call (b, "Awake");
		}

		internal static void After(float seconds, Action action, MonoBehaviour invoker = null) {
			waits.Add (new Wait { due = time + seconds, resume = action, invoker = invoker });
		}

		internal static void Cancel(MonoBehaviour invoker) {
			waits.RemoveAll (w => w.invoker == invoker);
		}

		// A coroutine runs at once up to its first yield, then resumes when its wait is over.
		internal static void Step(IEnumerator routine) {
			Run (() => {
				if (routine.MoveNext ()) {
					After (routine.Current is WaitForSeconds w ? w.seconds : 0, () => Step (routine));
				}
			});
		}

		internal static void Call(MonoBehaviour b, string method) {
			MethodInfo m = b.GetType ().GetMethod (method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if (m != null) {Run (() => m.Invoke (b, null));}
		}

		// As in Unity, an exception is logged and the frame goes on.
		static void Run(Action action) {
			try {
				action ();
			} catch (Exception e) {
				Console.Error.WriteLine (e is TargetInvocationException ? e.InnerException : e);
			}
		}

		internal static void Log(string line) {
			Console.WriteLine (line);
		}
	}

	public class Object {
		public string name;
		public static implicit operator bool(Object o) {
			return o != null;
		}
	}

	public class GameObject : Object {
		List<Component> components = new List<Component> ();
		bool active = true;
		public Transform transform;

		public GameObject(string name) {
			this.name = name;
			transform = AddComponent<Transform> ();
		}

		public bool activeInHierarchy {
			get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value) {
			active = value;
		}

		public T AddComponent<T>() where T : Component, new() {
			T c = new T ();
			c.gameObject = this;
			c.name = name;
			components.Add (c);
			if (c is MonoBehaviour b) {Engine.Add (b);}
			return c;
		}

		public T GetComponent<T>() where T : Component {
			return components.OfType<T> ().FirstOrDefault ();
		}
	}

	public class Component : Object {
		public GameObject gameObject;
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() where T : Component {
			return gameObject.GetComponent<T> ();
		}
	}

	public class Transform : Component {
		List<Transform> children = new List<Transform> ();
		public Transform parent;
		public Vector3 position;
		public int childCount { get { return children.Count; } }

		public void SetParent(Transform p) {
			if (parent) {parent.children.Remove (this);}
			parent = p;
			p.children.Add (this);
		}

		public Transform GetChild(int index) {
			return children[index];
		}
	}

	public class MonoBehaviour : Component {
		public void StartCoroutine(IEnumerator routine) {
			Engine.Step (routine);
		}

		public void Invoke(string methodName, float time) {
			Engine.After (time, () => Engine.Call (this, methodName), this);
		}

		public void CancelInvoke() {
			Engine.Cancel (this);
		}
	}

	public class RequireComponent : Attribute {
		public RequireComponent(Type type) {}
	}
	public class TooltipAttribute : Attribute {
		public TooltipAttribute(string tooltip) {}
	}
	public class RangeAttribute : Attribute {
		public RangeAttribute(float min, float max) {}
	}
	public class SerializeField : Attribute {}
	public class HideInInspector : Attribute {}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a = 1f) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
		public static Color red { get { return new Color (1, 0, 0); } }
		public static Color green { get { return new Color (0, 1, 0); } }
	}

	public static class Mathf {
		public static float Lerp(float a, float b, float t) {
			return a + (b - a) * Math.Clamp (t, 0f, 1f);
		}
		public static int CeilToInt(float f) {
			return (int)Math.Ceiling (f);
		}
	}

	public static class Random {
		static System.Random generator = new System.Random ();
		// As in Unity, the integer max is excluded.
		public static int Range(int min, int max) {
			return generator.Next (min, max);
		}
	}

	public static class Time {
		public static float timeScale = 1;
		internal static float deltaTime;
	}

	public class WaitForSeconds {
		internal float seconds;
		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	/// <summary>
	/// Ints and floats kept as "key=value" lines in a file, so a restart keeps them.
	/// </summary>
	public static class PlayerPrefs {
		public static string FilePath = "playerprefs.txt";

		static Dictionary<string, string> Read() {
			if (!File.Exists (FilePath)) {return new Dictionary<string, string> ();}
			return File.ReadAllLines (FilePath).Select (l => l.Split ('=', 2)).ToDictionary (p => p[0], p => p[1]);
		}

		static void Write(string key, string value) {
			Dictionary<string, string> prefs = Read ();
			prefs[key] = value;
			File.WriteAllLines (FilePath, prefs.Select (p => p.Key + "=" + p.Value));
		}

		public static int GetInt(string key, int defaultValue) {
			return Read ().TryGetValue (key, out string v) && int.TryParse (v, out int i) ? i : defaultValue;
		}
		public static void SetInt(string key, int value) {
			Write (key, value.ToString (CultureInfo.InvariantCulture));
		}
		public static float GetFloat(string key, float defaultValue) {
			return Read ().TryGetValue (key, out string v) && float.TryParse (v, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) ? f : defaultValue;
		}
		public static void SetFloat(string key, float value) {
			Write (key, value.ToString ("R", CultureInfo.InvariantCulture));
		}
	}

	public static class AudioListener {
		public static bool pause;
	}

	public class AudioClip : Object {}
	public class Sprite : Object {}

	public class AudioSource : Component {
		public bool isPlaying;
		// No sound is heard while the listener is paused.
		public void PlayOneShot(AudioClip clip) {
			if (AudioListener.pause) {return;}
			isPlaying = true;
			Engine.Log ("Sound: " + clip.name);
		}
		public void Stop() {
			isPlaying = false;
		}
	}

	public class Animation : Component {
		public bool isPlaying;
		public void Play() {
			isPlaying = true;
		}
		public void Stop() {
			isPlaying = false;
		}
	}

	public class CanvasGroup : Component {
		public bool interactable = true;
		public bool blocksRaycasts = true;
	}

	public enum KeyCode { Escape }

	public static class Input {
		public static bool GetKeyDown(KeyCode code) {
			return Engine.key == code;
		}
	}

	public static class Application {
		public static void Quit() {
			Engine.Log ("Quit");
			Engine.HasQuit = true;
		}
		public static void OpenURL(string url) {
			Engine.Log ("URL: " + url);
		}
	}

	public static class Handheld {
		public static void Vibrate() {
			Engine.Log ("Vibrate");
		}
	}

	public static class Resources {
		// Nothing here holds unused assets, so there is nothing to unload.
		public static void UnloadUnusedAssets() {}
	}

	/// <summary>
	/// Downloads in the background. error is null unless the request failed or the server
	/// answered an error status. Dispose ends a request that is still running.
	/// </summary>
	public class WWW : IDisposable {
		static HttpClient client = new HttpClient ();
		CancellationTokenSource cancel = new CancellationTokenSource ();
		Task<string> download;

		public WWW(string url) {
			download = Task.Run (() => client.GetStringAsync (url, cancel.Token));
		}

		public void Dispose() {
			cancel.Cancel ();
		}

		public bool isDone { get { return download.IsCompleted; } }
		public string error { get { return download.IsFaulted ? download.Exception.InnerException.Message : null; } }
		public string text { get { return download.IsCompletedSuccessfully ? download.Result : ""; } }
	}
}

namespace UnityEngine.UI {
	public class Image : Component {
		public Sprite sprite;
		public Color color = new Color (1, 1, 1);
	}

	public class Text : Component {
		public string text = "";
		public Color color = new Color (0, 0, 0);
	}
}
