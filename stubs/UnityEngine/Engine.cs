// A stand-in for Unity's engine: the frame loop that the host drives, time, input, logs and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Engine
	{
		public static bool running = true;
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Routine> routines = new List<Routine>();
		internal static List<Object> toDestroy = new List<Object>();
		static float fixedTime;

		internal class Routine
		{
			public MonoBehaviour owner;
			public IEnumerator steps;
			int frame;
			float wakeTime;
			public bool Ready => frame < Time.frameCount && Time.time >= wakeTime;
			public bool Step() {
				if (!steps.MoveNext())
					return false;
				frame = Time.frameCount;
				wakeTime = steps.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
				return true;
			}
		}

		// One frame: scene load, Awake, Start, FixedUpdate, Update, coroutines, then the destroys.
		public static void Frame() {
			Time.frameCount++;
			float frameTime = Time.time += Time.deltaTime, frameDelta = Time.deltaTime;
			SceneManager.LoadPending();
			// Awake waits for the next frame here, unlike Unity, which calls it as soon as an
			// active object gets the component.
			for (int i = 0; i < behaviours.Count; i++)
				if (!behaviours[i].awoken && Live(behaviours[i])) {
					behaviours[i].awoken = true;
					Send(behaviours[i], "Awake");
				}
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.awoken && !b.started && Live(b)) {
					b.started = true;
					Send(b, "Start");
				}
			// Physics steps of fixedDeltaTime catch up with the frame's time: none, one or several a frame.
			for (Time.deltaTime = Time.fixedDeltaTime; fixedTime + Time.fixedDeltaTime <= frameTime + 0.0001f; ) {
				Time.time = fixedTime += Time.fixedDeltaTime;
				SendAll("FixedUpdate");
			}
			Time.time = frameTime;
			Time.deltaTime = frameDelta;
			SendAll("Update");
			foreach (Routine r in routines.ToArray())
				if (!Live(r.owner) || r.Ready && !r.Step())
					routines.Remove(r);
			foreach (Object o in toDestroy)
				DestroyNow(o);
			toDestroy.Clear();
			Input.Clear();
		}

		// Clears the world, for tests.
		public static void Reset() {
			foreach (GameObject o in objects.ToArray())
				DestroyNow(o);
			routines.Clear();
			toDestroy.Clear();
			SceneManager.Clear();
			Input.Clear();
			Time.time = fixedTime = 0;
			Time.deltaTime = Time.fixedDeltaTime;
			Cursor.lockState = CursorLockMode.None;
			Cursor.visible = true;
			running = true;
		}

		static bool Live(MonoBehaviour b) => !b.destroyed && b.gameObject.activeInHierarchy;

		static void SendAll(string message) {
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.started && Live(b))
					Send(b, message);
		}

		static void Send(MonoBehaviour b, string message) {
			MethodInfo m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			m?.Invoke(b, null);
		}

		internal static void DestroyNow(Object o) {
			o.destroyed = true;
			if (o is GameObject g) {
				foreach (Component c in g.components)
					DestroyNow(c);
				foreach (Transform child in g.transform.children.ToArray())
					DestroyNow(child.gameObject);
				g.transform.parent = null;
				objects.Remove(g);
			} else if (o is MonoBehaviour b) {
				behaviours.Remove(b);
			}
		}

		internal static bool Kept(GameObject g) => g.keep || g.transform.parent != null && Kept(g.transform.parent.gameObject);
	}

	public static class Time
	{
		public static float time;
		/// <summary>
		/// A fixed step that only the caller changes, unlike Unity, where deltaTime is the measured
		/// length of the last frame.
		/// </summary>
		public static float deltaTime = 0.02f;
		public static float fixedDeltaTime = 0.02f;
		public static int frameCount;
	}

	// What the host set for the current frame only.
	public static class Input
	{
		public static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		public static readonly HashSet<string> keysDown = new HashSet<string>();
		public static readonly HashSet<int> mouseButtonsDown = new HashSet<int>();
		public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float v) ? v : 0;
		public static bool GetKeyDown(string name) => keysDown.Contains(name);
		public static bool GetMouseButtonDown(int button) => mouseButtonsDown.Contains(button);
		internal static void Clear() {
			axes.Clear();
			keysDown.Clear();
			mouseButtonsDown.Clear();
		}
	}

	public enum CursorLockMode { None, Locked }

	public static class Cursor
	{
		public static CursorLockMode lockState;
		public static bool visible = true;
	}

	public static class Screen
	{
		/// <summary>
		/// A fixed size, unlike Unity, which reports the actual window or screen.
		/// </summary>
		public static int width = 1280, height = 720;
	}

	public static class Application
	{
		// Ends the host's frame loop.
		public static void Quit() => Engine.running = false;
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.WriteLine("Error: " + message);
		/// <summary>
		/// Draws nothing in this stub, unlike Unity, which shows the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	public class WaitForSeconds
	{
		public float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name;
		public bool isLoaded => SceneManager.loaded == name && SceneManager.pending == null;
	}

	public static class SceneManager
	{
		// The host registers what builds each scene.
		public static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		internal static string loaded, pending;

		// Loads at the start of the next frame.
		public static void LoadScene(string sceneName) {
			if (builders.ContainsKey(sceneName))
				pending = sceneName;
			else
				Debug.LogError("SceneManager:LoadScene: scene " + sceneName + " couldn't be loaded, it isn't registered");
		}

		public static Scene GetSceneByName(string name) => new Scene { name = name };
		public static Scene GetActiveScene() => new Scene { name = loaded };

		internal static void LoadPending() {
			if (pending == null)
				return;
			foreach (GameObject o in Engine.objects.ToArray())
				if (!Engine.Kept(o))
					Engine.DestroyNow(o);
			loaded = pending;
			pending = null;
			builders[loaded]();
		}

		internal static void Clear() {
			builders.Clear();
			loaded = pending = null;
		}
	}
}
