// Stand-in for the Unity engine (namespace UnityEngine): application, input, screen, assets and attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Application
	{
		/// <summary>
		/// Set by the host: the data folder and the streaming assets inside it.
		/// </summary>
		public static string dataPath { get; set; } = Path.GetFullPath("Data");
		public static string streamingAssetsPath { get; set; } = Path.GetFullPath(Path.Combine("Data", "StreamingAssets"));
		public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "GameData");
		public static bool isEditor { get; set; }
		/// <summary>
		/// Always true in this stub; Unity gives false in the editor outside play mode.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; }
		public static ThreadPriority backgroundLoadingPriority { get; set; }
		public static string loadedLevelName { get { return EngineLoop.LoadedLevelName; } }
		public static int loadedLevel { get { return EngineLoop.LoadedLevel; } }
		public static bool isLoadingLevel { get; internal set; }
		/// <summary>
		/// A fixed text in this stub; Unity gives the version of the running engine.
		/// </summary>
		public static string unityVersion { get { return "stand-in"; } }

		public static AsyncOperation LoadLevelAsync(string name) { return EngineLoop.QueueLoad(name); }
		public static void LoadLevel(string name) { EngineLoop.LoadScene(name, null); }

		/// <summary>
		/// Writes the screen, which is blank here, as a PNG file.
		/// </summary>
		public static void CaptureScreenshot(string filename)
		{
			var shot = new Texture2D(Screen.width, Screen.height);
			File.WriteAllBytes(filename, shot.EncodeToPNG());
		}

		/// <summary>
		/// Only sets Quitting in this stub; in a Unity player, Application.Quit shuts the
		/// application down.
		/// </summary>
		public static void Quit() { Quitting = true; }

		/// <summary>
		/// Set once the game asked to quit.
		/// </summary>
		public static bool Quitting { get; private set; }

		/// <summary>
		/// Only logs the address in this stub; Unity opens it with the system's browser or handler.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL " + url); }
	}

	public enum RuntimePlatform
	{
		OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, LinuxPlayer, XBOX360, PS3, Android, IPhonePlayer
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
		Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
		Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown
	}

	public enum ThreadPriority
	{
		Low = 0, BelowNormal = 1, Normal = 2, High = 4
	}

	/// <summary>
	/// Nothing is pressed unless the host presses it. A press set with Press lasts until Release;
	/// the Down and Up states last one frame.
	/// </summary>
	public static class Input
	{
		private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> _down = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> _up = new HashSet<KeyCode>();
		private static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();

		public static Vector3 mousePosition { get; set; }
		public static bool anyKey { get { return _held.Count > 0; } }
		public static bool anyKeyDown { get { return _down.Count > 0; } }

		public static void Press(KeyCode key)
		{
			if (_held.Add(key))
				_down.Add(key);
		}

		public static void Release(KeyCode key)
		{
			if (_held.Remove(key))
				_up.Add(key);
		}

		public static void SetAxis(string name, float value) { _axes[name] = value; }

		internal static void EndFrame()
		{
			_down.Clear();
			_up.Clear();
		}

		public static bool GetKey(KeyCode key) { return _held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return _down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return _up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		public static float GetAxis(string name)
		{
			float value;
			return _axes.TryGetValue(name, out value) ? value : 0;
		}
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
		Mouse0 = 323, Mouse1, Mouse2
	}

	public struct Resolution
	{
		public int width;
		public int height;
		public int refreshRate;
	}

	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static bool fullScreen { get; set; }

		public static Resolution[] resolutions
		{
			// A fixed pair of modes in this stub, unlike Unity, which lists the modes the monitor
			// supports.
			get { return new[] { new Resolution { width = 1280, height = 720, refreshRate = 60 }, new Resolution { width = 1920, height = 1080, refreshRate = 60 } }; }
		}

		public static Resolution currentResolution { get { return new Resolution { width = width, height = height, refreshRate = 60 }; } }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	/// <summary>
	/// The engine's built-in assets: a registry that the host fills. A path with nothing
	/// registered gives nothing.
	/// </summary>
	public static class Resources
	{
		private static readonly Dictionary<string, List<Object>> _assets = new Dictionary<string, List<Object>>();

		public static void Register(string path, Object asset)
		{
			List<Object> list;
			if (!_assets.TryGetValue(path, out list))
				_assets[path] = list = new List<Object>();
			list.Add(asset);
		}

		public static Object Load(string path) { return LoadAll(path).FirstOrDefault(); }
		public static Object Load(string path, Type type) { return LoadAll(path, type).FirstOrDefault(); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

		/// <summary>
		/// The assets at the path and in folders below it.
		/// </summary>
		public static Object[] LoadAll(string path, Type type)
		{
			path = path.TrimEnd('/');
			return _assets.Where(p => p.Key == path || p.Key.StartsWith(path + "/") || path.Length == 0)
				.SelectMany(p => p.Value).Where(a => type.IsInstanceOfType(a) && a != null).ToArray();
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			return _assets.Values.SelectMany(v => v).Concat(Object.FindObjectsOfType(typeof(Object)))
				.Where(a => type.IsInstanceOfType(a) && a != null).Distinct().ToArray();
		}

		/// <summary>
		/// Does nothing in this stub; Unity unloads the assets that nothing references.
		/// </summary>
		public static void UnloadUnusedAssets() { }
	}

	/// <summary>
	/// No asset bundles are available here.
	/// </summary>
	public class AssetBundle : Object
	{
		public Object mainAsset { get { return null; } }
		public Object Load(string name) { return null; }
		public Object Load(string name, Type type) { return null; }
		public Object[] LoadAll(Type type) { return new Object[0]; }
		public static AssetBundle CreateFromFile(string path) { return null; }
		public void Unload(bool unloadAllLoadedObjects) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public RequireComponent(Type type) { }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RangeAttribute : Attribute
	{
		/// <summary>
		/// The bounds are dropped in this stub; Unity keeps them in the attribute's min and max
		/// fields.
		/// </summary>
		public RangeAttribute(float min, float max) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class TooltipAttribute : Attribute
	{
		public TooltipAttribute(string tooltip) { }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HeaderAttribute : Attribute
	{
		public HeaderAttribute(string header) { }
	}
}
