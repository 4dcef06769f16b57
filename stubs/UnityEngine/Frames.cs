// Stand-in for the Unity engine (namespace UnityEngine): behaviours, the frame loop, coroutines,
// scene loading and time. The host runs frames through EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// A scripted component: the engine calls its messages (Awake, Start, Update, ...) by name.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal bool Started { get; set; }
		internal List<Coroutine> Coroutines = new List<Coroutine>();
		internal List<KeyValuePair<string, float>> Invokes = new List<KeyValuePair<string, float>>();

		/// <summary>
		/// A copy starts afresh: it gets its own Start, and none of the original's coroutines or
		/// invokes.
		/// </summary>
		internal override void OnCloned(Component original)
		{
			Started = false;
			Coroutines = new List<Coroutine>();
			Invokes = new List<KeyValuePair<string, float>>();
		}

		public bool useGUILayout { get; set; }

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var c = new Coroutine(routine);
			Coroutines.Add(c);
			c.Step();
			return c;
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine((IEnumerator)EngineLoop.Send(this, methodName));
		}

		public void StopCoroutine(IEnumerator routine) { Coroutines.RemoveAll(c => c.Routine == routine); }
		public void StopCoroutine(Coroutine routine) { Coroutines.Remove(routine); }
		public void StopAllCoroutines() { Coroutines.Clear(); }

		public void Invoke(string methodName, float time) { Invokes.Add(new KeyValuePair<string, float>(methodName, Time.time + time)); }
		public void CancelInvoke() { Invokes.Clear(); }
		public void CancelInvoke(string methodName) { Invokes.RemoveAll(i => i.Key == methodName); }
		public bool IsInvoking(string methodName) { return Invokes.Any(i => i.Key == methodName); }

		public static void print(object message) { Debug.Log(message); }
	}

	/// <summary>
	/// A running coroutine: a stack of enumerators, stepped once a frame. A yielded null waits a
	/// frame, an AsyncOperation or Coroutine waits until it is done, an enumerator runs nested.
	/// </summary>
	public sealed class Coroutine : YieldInstruction
	{
		private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		private object _waitingFor;

		internal Coroutine(IEnumerator routine)
		{
			Routine = routine;
			_stack.Push(routine);
		}

		internal IEnumerator Routine { get; private set; }
		internal bool Finished { get { return _stack.Count == 0; } }

		internal void Step()
		{
			if (!IsReady(_waitingFor))
				return;
			_waitingFor = null;
			while (_stack.Count > 0)
			{
				IEnumerator top = _stack.Peek();
				if (!top.MoveNext())
				{
					_stack.Pop();
					continue;
				}
				object current = top.Current;
				if (current is IEnumerator)
				{
					_stack.Push((IEnumerator)current);
					continue;
				}
				if (!IsReady(current) || current == null || current is WaitForEndOfFrame)
				{
					_waitingFor = current;
					return;
				}
			}
		}

		private static bool IsReady(object waitingFor)
		{
			if (waitingFor is AsyncOperation)
				return ((AsyncOperation)waitingFor).isDone;
			if (waitingFor is Coroutine)
				return ((Coroutine)waitingFor).Finished;
			if (waitingFor is WaitForSeconds)
				return Time.time >= ((WaitForSeconds)waitingFor).Until;
			return true;
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		public WaitForSeconds(float seconds) { Until = Time.time + seconds; }

		internal float Until { get; private set; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	/// <summary>
	/// A scene load in progress.
	/// </summary>
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;
	}

	public static class Time
	{
		private static readonly Stopwatch _clock = Stopwatch.StartNew();

		/// <summary>
		/// The length of each frame the stand-in runs; the host may change it.
		/// </summary>
		public static float FrameLength = 1f / 60f;

		public static float deltaTime { get; internal set; }
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float time { get; internal set; }
		public static float timeSinceLevelLoad { get { return time - EngineLoop.LevelLoadTime; } }
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1;
		public static float realtimeSinceStartup { get { return (float)_clock.Elapsed.TotalSeconds; } }
	}

	/// <summary>
	/// The engine's loop, which the host drives: runs frames, keeps scene builders and loads scenes.
	/// </summary>
	public static class EngineLoop
	{
		private static readonly Dictionary<string, Action> _sceneBuilders = new Dictionary<string, Action>();
		private static readonly List<string> _sceneNames = new List<string>();
		private static readonly List<KeyValuePair<Object, float>> _toDestroy = new List<KeyValuePair<Object, float>>();
		private static readonly List<KeyValuePair<string, AsyncOperation>> _pendingLoads = new List<KeyValuePair<string, AsyncOperation>>();
		private static readonly Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();

		internal static float LevelLoadTime { get; private set; }
		internal static string LoadedLevelName { get; private set; } = "";
		internal static int LoadedLevel { get; private set; }

		/// <summary>
		/// Registers what the named scene holds: the builder creates its objects when it loads.
		/// </summary>
		public static void RegisterScene(string name, Action builder)
		{
			if (!_sceneNames.Contains(name))
				_sceneNames.Add(name);
			_sceneBuilders[name] = builder;
		}

		public static void RunFrames(int count)
		{
			for (int i = 0; i < count; i++)
				RunFrame();
		}

		/// <summary>
		/// Runs frames until the condition holds or the limit is reached; true when it held.
		/// </summary>
		public static bool RunUntil(Func<bool> condition, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition())
					return true;
				RunFrame();
			}
			return condition();
		}

		/// <summary>
		/// One frame: Start where due, Update, coroutines and invokes, LateUpdate, the camera
		/// messages, OnGUI, then pending scene loads and destructions.
		/// </summary>
		public static void RunFrame()
		{
			Time.frameCount++;
			Time.deltaTime = Time.FrameLength * Time.timeScale;
			Time.time += Time.deltaTime;

			foreach (MonoBehaviour b in Active())
			{
				if (!b.Started && Alive(b))
				{
					b.Started = true;
					Send(b, "Start");
				}
			}
			ForEachActive(b => Send(b, "Update"));
			ForEachActive(RunCoroutinesAndInvokes);
			ForEachActive(b => Send(b, "LateUpdate"));
			ForEachActive(b => { if (b.GetComponent<Camera>() != null) Send(b, "OnPreRender"); });
			ForEachActive(b => { if (b.GetComponent<Camera>() != null) Send(b, "OnPostRender"); });
			ForEachActive(b => Send(b, "OnGUI"));
			Input.EndFrame();

			foreach (var load in _pendingLoads.ToList())
			{
				_pendingLoads.Remove(load);
				LoadScene(load.Key, load.Value);
			}
			foreach (var entry in _toDestroy.ToList())
			{
				if (entry.Value <= Time.time)
				{
					_toDestroy.Remove(entry);
					DestroyNow(entry.Key);
				}
			}
		}

		private static bool Alive(MonoBehaviour b)
		{
			return b != null && b.gameObject != null && b.enabled && b.gameObject.activeInHierarchy;
		}

		private static List<MonoBehaviour> Active()
		{
			return GameObject.All.ToList().SelectMany(g => g.Components.OfType<MonoBehaviour>().ToList()).ToList();
		}

		private static void ForEachActive(Action<MonoBehaviour> action)
		{
			foreach (MonoBehaviour b in Active())
				if (Alive(b) && b.Started)
					action(b);
		}

		private static void RunCoroutinesAndInvokes(MonoBehaviour b)
		{
			foreach (Coroutine c in b.Coroutines.ToList())
			{
				Guard(b, "coroutine", () => c.Step());
				if (c.Finished)
					b.Coroutines.Remove(c);
			}
			foreach (var invoke in b.Invokes.ToList())
			{
				if (invoke.Value <= Time.time)
				{
					b.Invokes.Remove(invoke);
					Send(b, invoke.Key);
				}
			}
		}

		internal static AsyncOperation QueueLoad(string name)
		{
			var op = new AsyncOperation();
			_pendingLoads.Add(new KeyValuePair<string, AsyncOperation>(name, op));
			return op;
		}

		/// <summary>
		/// Destroys what isn't kept, builds the scene and tells every behaviour.
		/// </summary>
		internal static void LoadScene(string name, AsyncOperation op)
		{
			Debug.Log("Loading scene " + name);
			foreach (GameObject go in GameObject.All.ToList())
				if (go.transform.parent == null && !go.KeepOnLoad)
					DestroyNow(go);
			Action builder;
			if (_sceneBuilders.TryGetValue(name, out builder))
				builder();
			else
				Debug.LogWarning("No builder registered for scene " + name);
			LoadedLevelName = name;
			LoadedLevel = Math.Max(0, _sceneNames.IndexOf(name));
			LevelLoadTime = Time.time;
			foreach (MonoBehaviour b in Active())
				if (Alive(b))
					Send(b, "OnLevelWasLoaded", LoadedLevel);
			if (op != null)
			{
				op.progress = 1;
				op.isDone = true;
			}
		}

		internal static void Awaken(MonoBehaviour b)
		{
			Send(b, "Awake");
			if (b.enabled && b.gameObject.activeInHierarchy)
				Send(b, "OnEnable");
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			_toDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		internal static void DestroyNow(Object obj)
		{
			if (ReferenceEquals(obj, null) || obj.IsDestroyed)
				return;
			var go = obj as GameObject;
			if (go != null)
			{
				foreach (Transform child in go.transform.Children.ToList())
					DestroyNow(child.gameObject);
				foreach (Component c in go.Components.ToList())
					DestroyNow(c);
				go.transform.SetParent(null);
				GameObject.All.Remove(go);
				go.IsDestroyed = true;
				return;
			}
			var b = obj as MonoBehaviour;
			if (b != null)
			{
				Send(b, "OnDisable");
				Send(b, "OnDestroy");
				b.Coroutines.Clear();
			}
			var comp = obj as Component;
			if (comp != null && comp.gameObject != null && !(comp is Transform))
				comp.gameObject.Detach(comp);
			obj.IsDestroyed = true;
		}

		/// <summary>
		/// Calls the named message of the object if it or a base class has one, with the argument
		/// where the method takes one. An exception is logged and the frame goes on.
		/// </summary>
		public static object Send(object target, string message, object arg = null)
		{
			MethodInfo method = FindMethod(target.GetType(), message);
			if (method == null)
				return null;
			object result = null;
			object[] args = method.GetParameters().Length == 0 ? null : new[] { arg };
			Guard(target, message, () => result = method.Invoke(target, args));
			if (result is IEnumerator && target is MonoBehaviour && message != "StartCoroutine")
			{
				if (message == "Start" || message == "OnLevelWasLoaded")
					((MonoBehaviour)target).StartCoroutine((IEnumerator)result);
			}
			return result;
		}

		private static MethodInfo FindMethod(Type type, string name)
		{
			string key = type.FullName + "::" + name;
			MethodInfo method;
			if (_methods.TryGetValue(key, out method))
				return method;
			for (Type t = type; t != null && method == null; t = t.BaseType)
				method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethod);
			_methods[key] = method;
			return method;
		}

		private static void Guard(object target, string what, Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
				Debug.LogError(target.GetType().Name + "." + what + ": " + inner);
			}
		}
	}
}
