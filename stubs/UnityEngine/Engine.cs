// Stand-in for the Unity engine's player loop (not the engine): Awake, Start and Update on the
// live MonoBehaviours, coroutines, frame time, keyboard and axes, and the application settings.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace UnityEngine {
	public static class Engine {
		private static List<KeyValuePair<MonoBehaviour, IEnumerator>> routines = new List<KeyValuePair<MonoBehaviour, IEnumerator>>();
		private static Stopwatch clock = Stopwatch.StartNew();
		private static double lastFrame;

		// runs the frame loop until stopped, or for the given number of frames (0: until stopped)
		public static void run(int frames) {
			Thread keys = new Thread(readKeys);
			keys.IsBackground = true;
			keys.Start();
			for(int i = 0; frames <= 0 || i < frames; i++) frame();
		}

		private static void readKeys() {
			int c;
			while((c = Console.Read()) >= 0) Input.type(((char)c).ToString());
		}

		public static void frame() {
			if(Application.targetFrameRate > 0) {
				double wait = lastFrame + 1.0 / Application.targetFrameRate - clock.Elapsed.TotalSeconds;
				if(wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
			}
			double now = clock.Elapsed.TotalSeconds;
			Time.deltaTime = (float)(now - lastFrame) * Time.timeScale;
			Time.time += Time.deltaTime;
			lastFrame = now;
			Input.nextFrame();
			foreach(GameObject go in GameObject.live.ToArray()) {
				foreach(Component c in go.components.ToArray()) {
					MonoBehaviour b = c as MonoBehaviour;
					if(b == null || !GameObject.live.Contains(go)) continue;
					if(!b.started) {
						b.started = true;
						call(b, "Start");
					}
					call(b, "Update");
				}
			}
			foreach(KeyValuePair<MonoBehaviour, IEnumerator> r in routines.ToArray()) {
				object wait = r.Value.Current;
				if(wait is WaitForSeconds && Time.time < ((WaitForSeconds)wait).until) continue;
				if(wait is WWW && !((WWW)wait).isDone) continue;
				if(!GameObject.live.Contains(r.Key.gameObject) || !step(r.Value)) routines.Remove(r);
			}
		}

		// removes every object and coroutine, as a new scene would
		public static void reset() {
			GameObject.live.Clear();
			routines.Clear();
		}

		internal static void startCoroutine(MonoBehaviour owner, IEnumerator routine) {
			if(step(routine)) routines.Add(new KeyValuePair<MonoBehaviour, IEnumerator>(owner, routine));
		}

		private static bool step(IEnumerator routine) {
			try {
				return routine.MoveNext();
			} catch(Exception e) {
				Console.WriteLine(e);
				return false;
			}
		}

		internal static void call(Component c, string method) {
			MethodInfo m = c.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			if(m == null) return;
			try {
				m.Invoke(c, null);
			} catch(TargetInvocationException e) {
				Console.WriteLine(e.InnerException);
			}
		}
	}

	public class WaitForSeconds {
		internal float until;

		public WaitForSeconds(float seconds) {
			until = Time.time + seconds;
		}
	}

	public static class Time {
		public static float deltaTime;
		public static float time;
		public static float timeScale = 1f;
	}

	public static class Input {
		private static ConcurrentQueue<string> typed = new ConcurrentQueue<string>();
		private static HashSet<string> down = new HashSet<string>();
		private static Dictionary<string, float> axes = new Dictionary<string, float>();

		// a key typed on the console (or by a test) is down in the next frame
		public static void type(string key) {
			typed.Enqueue(key);
		}

		internal static void nextFrame() {
			down.Clear();
			string key;
			while(typed.TryDequeue(out key)) down.Add(key);
		}

		public static bool GetKeyDown(string key) {
			return down.Contains(key);
		}

		// the stand-in's input device: the value that an axis holds
		public static void setAxis(string name, float value) {
			axes[name] = value;
		}

		/// <summary>
		/// An axis that was never set gives 0 here; Unity throws for an axis that is not set up.
		/// </summary>
		public static float GetAxis(string name) {
			float value;
			axes.TryGetValue(name, out value);
			return value;
		}
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application {
		public static string persistentDataPath = ".";
		public static string dataPath = ".";
		/// <summary>
		/// Fixed here; Unity reports the device's actual network state.
		/// </summary>
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate;
		public static int loadedLevel = -1;

		/// <summary>
		/// Only records and prints the level: no scene is loaded and no object is destroyed, unlike
		/// Unity.
		/// </summary>
		public static void LoadLevel(int level) {
			loadedLevel = level;
			Console.WriteLine("LoadLevel " + level);
		}
	}

	public static class Screen {
		/// <summary>
		/// Fixed size here; Unity reports the real screen or window.
		/// </summary>
		public static int width = 1200;
		public static int height = 800;
	}

	public static class Debug {
		public static void Log(object message) {
			Console.WriteLine(message);
		}
	}
}
