// Stand-in for the Unity engine, which is not on these machines: only what the scripts and the
// play host call. No renderer: each change a player would see or hear is one line on standard
// output, led by the simulated time. Frames run on a simulated clock, with no real waiting.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;

namespace UnityEngine
{
	// The host's side: scene builders, the frame loop and the output.
	public static class Engine
	{
		public const float FrameTime = 0.02f;
		internal static int frame;
		public static string scene;
		internal static string next;
		public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> fresh = new List<MonoBehaviour>();
		internal static List<(int at, IEnumerator it, MonoBehaviour owner)> routines = new List<(int, IEnumerator, MonoBehaviour)>();

		public static void Log(string s) => Console.WriteLine((frame * FrameTime).ToString("F2") + " " + s);

		static int Frames(float seconds) => (int)Math.Ceiling(seconds / FrameTime - 0.001);

		public static void Wait(float seconds)
		{
			for (int n = Frames(seconds); n > 0; n--) Frame();
		}

		// One frame: due coroutines, a pending scene load, then Start for new components.
		public static void Frame()
		{
			frame++;
			foreach (var r in routines.Where(r => r.at <= frame).ToList()) { routines.Remove(r); if (r.owner) Step(r.owner, r.it); }
			if (next != null)
			{
				scene = next;
				next = null;
				foreach (var g in objects.Where(g => !g.kept).ToList())
				{
					objects.Remove(g);
					g.gone = true;
					foreach (var c in g.components) { c.gone = true; (c as MonoBehaviour)?.Call("OnDestroy"); }
				}
				Log("scene " + scene);
				scenes[scene]();
			}
			foreach (var b in fresh.ToList()) { fresh.Remove(b); if (b) b.Call("Start"); }
		}

		// Runs a routine up to its next yield; WaitForSeconds resumes on the first frame at or past its time, any other yield on the next frame.
		internal static void Step(MonoBehaviour owner, IEnumerator it)
		{
			if (it.MoveNext()) routines.Add((frame + (it.Current is WaitForSeconds w ? Math.Max(1, Frames(w.seconds)) : 1), it, owner));
		}
	}

	public class Object
	{
		public string name;
		internal bool gone;
		public static implicit operator bool(Object o) => o != null && !o.gone;
		public static void DontDestroyOnLoad(Object o) => ((GameObject)o).kept = true;
	}

	public class GameObject : Object
	{
		bool active;
		internal bool kept;
		internal List<Component> components = new List<Component>();
		public Transform transform;

		// The host may build an object inactive, as a scene would.
		public GameObject(string name, bool active = true)
		{
			this.name = name;
			this.active = active;
			transform = AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
		public static GameObject Find(string name) => Engine.objects.Find(g => g.name == name && g.activeInHierarchy);
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		// Awake runs at once, Start before the component's first frame.
		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour b) { b.Call("Awake"); Engine.fresh.Add(b); }
			return c;
		}

		public void SetActive(bool value)
		{
			if (value != active) Engine.Log(name + (value ? " shown" : " hidden"));
			active = value;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Transform : Component
	{
		internal Transform parent;
		List<Transform> children = new List<Transform>();
		Vector2 at;

		public Vector2 position { get => at; set { at = value; Engine.Log(gameObject.name + " at " + value); } }
		public int childCount => children.Count;
		public Transform Find(string name) => children.Find(c => c.gameObject.name == name);
		public Transform FindChild(string name) => Find(name);
		public void SetParent(Transform p) { parent = p; p.children.Add(this); }
	}

	public class Behaviour : Component
	{
		bool on = true;
		public bool enabled
		{
			get => on;
			set { if (value != on) Engine.Log(gameObject.name + (value ? " on" : " off")); on = value; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public void StartCoroutine(IEnumerator routine) => Engine.Step(this, routine);
		public void StartCoroutine(string method, object arg = null) => StartCoroutine((IEnumerator)Call(method, arg == null ? null : new[] { arg }));
		public void Invoke(string method, float delay) => StartCoroutine(Later(method, delay));

		IEnumerator Later(string method, float delay)
		{
			yield return new WaitForSeconds(delay);
			Call(method);
		}

		internal object Call(string method, object[] args = null) =>
			GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
	}

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public override string ToString() => "(" + x.ToString("0.##") + ", " + y.ToString("0.##") + ")";
	}

	public struct Bounds
	{
		public Vector2 size;
	}

	public class SpriteRenderer : Component
	{
		public Bounds bounds;
	}

	public class AudioClip : Object
	{
	}

	public class AudioSource : Component
	{
		public void PlayOneShot(AudioClip clip) => Engine.Log("sound " + clip.name);
	}

	public static class Debug
	{
		public static void Log(object message) => Engine.Log("log " + message);
	}

	// Kept in PlayerPrefs.txt in the working folder, key=value a line: read at first use, written by Save.
	public static class PlayerPrefs
	{
		const string FileName = "PlayerPrefs.txt";
		static Dictionary<string, string> prefs;
		static Dictionary<string, string> Prefs => prefs ??= File.Exists(FileName)
			? File.ReadLines(FileName).Select(l => l.Split('=', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1])
			: new Dictionary<string, string>();

		public static float GetFloat(string key, float value = 0) => Prefs.TryGetValue(key, out var s) ? float.Parse(s) : value;
		public static int GetInt(string key, int value = 0) => Prefs.TryGetValue(key, out var s) ? int.Parse(s) : value;
		public static void SetFloat(string key, float value) => Prefs[key] = value.ToString();
		public static void Save() => File.WriteAllLines(FileName, Prefs.Select(p => p.Key + "=" + p.Value));
	}

	public class WWWForm
	{
		internal Dictionary<string, string> fields = new Dictionary<string, string>();
		public void AddField(string name, string value) => fields[name] = value;
	}

	// A real HTTP request, sent at once (HttpClient honours http_proxy); error is set when it fails.
	public class WWW
	{
		static HttpClient http = new HttpClient();
		public string text, error;

		public WWW(string url, WWWForm form = null)
		{
			Engine.Log((form == null ? "GET " : "POST ") + url + (form == null ? "" : " " + string.Join(" ", form.fields.Select(f => f.Key + "=" + f.Value))));
			try
			{
				var response = form == null ? http.GetAsync(url).Result : http.PostAsync(url, new FormUrlEncodedContent(form.fields)).Result;
				text = response.Content.ReadAsStringAsync().Result;
				if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e)
			{
				error = e.GetBaseException().Message;
			}
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : Component
	{
		string value;
		public string text { get => value; set { this.value = value; Engine.Log(gameObject.name + ": " + value.Replace("\n", "\\n")); } }
	}

	public class Button : Behaviour
	{
		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		public class ButtonClickedEvent
		{
			Action listeners;
			public void AddListener(Action call) => listeners += call;
			public void Invoke() => listeners?.Invoke();
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		// Loads at the end of the frame.
		public static void LoadScene(string name) => Engine.next = name;
	}
}
