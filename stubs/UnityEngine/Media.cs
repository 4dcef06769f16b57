// Stand-in for the Unity engine (namespace UnityEngine): sound, animation, particles and immediate-mode
// GUI. Sound and animation run on clocks driven by the frames; nothing is heard or drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; set; }

		/// <summary>
		/// A silent clip of the given length.
		/// </summary>
		public static AudioClip Create(string name, float length)
		{
			return new AudioClip { name = name, length = length };
		}
	}

	public enum AudioRolloffMode
	{
		Logarithmic, Linear, Custom
	}

	/// <summary>
	/// Plays a clip on a clock: isPlaying holds for the clip's length (for ever when looping).
	/// </summary>
	public class AudioSource : Behaviour
	{
		private float _startedAt = -1;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1;
		public float pitch { get; set; } = 1;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float minDistance { get; set; } = 1;
		public float maxDistance { get; set; } = 500;
		public AudioRolloffMode rolloffMode { get; set; }

		public bool isPlaying
		{
			get { return _startedAt >= 0 && clip != null && (loop || Time.time - _startedAt < clip.length); }
		}

		public float time
		{
			get { return _startedAt < 0 || clip == null ? 0 : (loop && clip.length > 0 ? (Time.time - _startedAt) % clip.length : Math.Min(Time.time - _startedAt, clip.length)); }
			set { _startedAt = Time.time - value; }
		}

		public void Play() { _startedAt = Time.time; }
		public void Play(ulong delay) { _startedAt = Time.time + delay / 44100f; }
		public void Stop() { _startedAt = -1; }
		/// <summary>
		/// Pause forgets the position just as Stop does here, unlike Unity, which keeps it so that
		/// UnPause carries on from where playback paused.
		/// </summary>
		public void Pause() { _startedAt = -1; }

		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1); }

		/// <summary>
		/// The volume scale is ignored and a source without a clip takes this one, unlike Unity,
		/// where PlayOneShot leaves clip unchanged.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (this.clip == null)
				this.clip = clip;
			OneShots.Add(clip);
		}

		/// <summary>
		/// The clips played as one-shots.
		/// </summary>
		public List<AudioClip> OneShots { get; } = new List<AudioClip>();
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1;
		public static bool pause { get; set; }
	}

	public enum WrapMode
	{
		Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8
	}

	public enum AnimationCullingType
	{
		AlwaysAnimate, BasedOnRenderers, BasedOnClipBounds, BasedOnUserBounds
	}

	public enum PlayMode
	{
		StopSameLayer = 0, StopAll = 4
	}

	public class AnimationEvent
	{
		public string functionName { get; set; }
		public float time { get; set; }
		public string stringParameter { get; set; }
		public int intParameter { get; set; }
		public float floatParameter { get; set; }
		public Object objectReferenceParameter { get; set; }
	}

	public class AnimationClip : Object
	{
		private readonly List<AnimationEvent> _events = new List<AnimationEvent>();

		public float length { get; set; } = 1;
		public float frameRate { get; set; } = 30;
		public WrapMode wrapMode { get; set; }
		public AnimationEvent[] events { get { return _events.ToArray(); } }

		public void AddEvent(AnimationEvent e) { _events.Add(e); }
	}

	/// <summary>
	/// One clip's playing state on an Animation; converts to false when there is none.
	/// </summary>
	public class AnimationState
	{
		internal float StartedAt = -1;

		internal AnimationState(AnimationClip clip) { this.clip = clip; name = clip.name; }

		public AnimationClip clip { get; private set; }
		public string name { get; set; }
		public float speed { get; set; } = 1;
		public float weight { get; set; } = 1;
		public int layer { get; set; }
		public bool enabled { get; set; }
		public WrapMode wrapMode { get; set; }
		public float length { get { return clip.length; } }

		public float time
		{
			get { return StartedAt < 0 ? 0 : (Time.time - StartedAt) * speed; }
			set { StartedAt = Time.time - value / (speed == 0 ? 1 : speed); }
		}

		public float normalizedTime
		{
			get { return length <= 0 ? 1 : time / length; }
			set { time = value * length; }
		}

		internal bool Playing
		{
			get { return StartedAt >= 0 && (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever || time < length); }
		}

		public static implicit operator bool(AnimationState state) { return state != null; }
	}

	/// <summary>
	/// Plays named clips on clocks. Clip events are sent as messages when their time passes.
	/// </summary>
	public class Animation : Behaviour, IEnumerable
	{
		private Dictionary<string, AnimationState> _states = new Dictionary<string, AnimationState>();

		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }
		public AnimationCullingType cullingType { get; set; }

		internal override void OnCloned(Component original)
		{
			_states = ((Animation)original)._states.ToDictionary(p => p.Key, p => new AnimationState(p.Value.clip) { wrapMode = p.Value.wrapMode, speed = p.Value.speed });
		}

		public AnimationState this[string name]
		{
			get { AnimationState s; return _states.TryGetValue(name, out s) ? s : null; }
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			_states[newName] = new AnimationState(clip) { name = newName, wrapMode = clip.wrapMode };
			if (this.clip == null)
				this.clip = clip;
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState s = this[name];
			return s == null ? null : s.clip;
		}

		public int GetClipCount() { return _states.Count; }

		public bool isPlaying { get { return _states.Values.Any(s => s.Playing); } }

		public bool IsPlaying(string name)
		{
			AnimationState s = this[name];
			return s != null && s.Playing;
		}

		public bool Play() { return clip != null && Play(clip.name); }
		/// <summary>
		/// The play mode is ignored: Play(string) stops only the clips on the same layer, unlike
		/// Unity, where StopAll stops every clip on the Animation.
		/// </summary>
		public bool Play(PlayMode mode) { return Play(); }
		public bool Play(string name, PlayMode mode) { return Play(name); }

		public bool Play(string name)
		{
			AnimationState s = this[name];
			if (s == null)
				return false;
			foreach (AnimationState other in _states.Values)
				if (other.layer == s.layer)
					other.StartedAt = -1;
			s.StartedAt = Time.time;
			s.enabled = true;
			foreach (AnimationEvent e in s.clip.events)
				FireLater(s, e);
			return true;
		}

		/// <summary>
		/// CrossFade, PlayQueued and Blend start the clip at once, unlike Unity, which fades over
		/// fadeLength, waits for the playing clips before starting a queued one, and blends toward
		/// targetWeight.
		/// </summary>
		public void CrossFade(string name) { Play(name); }
		public void CrossFade(string name, float fadeLength) { Play(name); }
		public void CrossFade(string name, float fadeLength, PlayMode mode) { Play(name); }
		public AnimationState PlayQueued(string name) { Play(name); return this[name]; }
		public void Blend(string name, float targetWeight = 1, float fadeLength = 0.3f) { Play(name); }

		public void Stop()
		{
			foreach (AnimationState s in _states.Values)
				s.StartedAt = -1;
		}

		public void Stop(string name)
		{
			AnimationState s = this[name];
			if (s != null)
				s.StartedAt = -1;
		}

		/// <summary>
		/// Sample does nothing here, unlike Unity, which applies the current state of the playing
		/// clips to the object.
		/// </summary>
		public void Sample() { }

		public IEnumerator GetEnumerator() { return _states.Values.ToList().GetEnumerator(); }

		private void FireLater(AnimationState s, AnimationEvent e)
		{
			var runner = GetComponent<MonoBehaviour>();
			if (runner != null)
				runner.StartCoroutine(Fire(s, e, s.StartedAt));
		}

		private IEnumerator Fire(AnimationState s, AnimationEvent e, float startedAt)
		{
			while (s.StartedAt == startedAt && s.time < e.time)
				yield return null;
			if (s.StartedAt == startedAt)
				gameObject.SendMessage(e.functionName, e);
		}
	}

	public class Animator : Behaviour
	{
		private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();

		public float speed { get; set; } = 1;
		public void SetFloat(string name, float value) { _parameters[name] = value; }
		public void SetBool(string name, bool value) { _parameters[name] = value; }
		public void SetInteger(string name, int value) { _parameters[name] = value; }
		public void SetTrigger(string name) { _parameters[name] = true; }
		public float GetFloat(string name) { object v; return _parameters.TryGetValue(name, out v) && v is float ? (float)v : 0; }
		public bool GetBool(string name) { object v; return _parameters.TryGetValue(name, out v) && v is bool && (bool)v; }
		public void Play(string stateName) { _parameters["state"] = stateName; }
	}

	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0; outTangent = 0; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	/// <summary>
	/// A curve through keys, Hermite-interpolated with their tangents, clamped at the ends.
	/// </summary>
	public class AnimationCurve
	{
		private List<Keyframe> _keys;

		public AnimationCurve(params Keyframe[] keys) { _keys = keys.OrderBy(k => k.time).ToList(); }

		public Keyframe[] keys { get { return _keys.ToArray(); } set { _keys = value.OrderBy(k => k.time).ToList(); } }
		public int length { get { return _keys.Count; } }
		public WrapMode preWrapMode { get; set; }
		public WrapMode postWrapMode { get; set; }

		/// <summary>
		/// A key at a time that already has one is added as well, unlike Unity, which adds nothing
		/// and returns -1 in that case.
		/// </summary>
		public int AddKey(float time, float value)
		{
			_keys.Add(new Keyframe(time, value));
			_keys = _keys.OrderBy(k => k.time).ToList();
			return _keys.FindIndex(k => k.time == time);
		}

		/// <summary>
		/// preWrapMode and postWrapMode are not used, so times outside the keys always give the
		/// first or last value, unlike Unity, which loops or ping-pongs there when those modes ask
		/// for it.
		/// </summary>
		public float Evaluate(float t)
		{
			if (_keys.Count == 0)
				return 0;
			if (t <= _keys[0].time)
				return _keys[0].value;
			if (t >= _keys[_keys.Count - 1].time)
				return _keys[_keys.Count - 1].value;
			int i = _keys.FindIndex(k => k.time > t) - 1;
			Keyframe a = _keys[i], b = _keys[i + 1];
			float dt = b.time - a.time;
			float s = (t - a.time) / dt;
			float s2 = s * s, s3 = s2 * s;
			return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent
				+ (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
		}
	}

	/// <summary>
	/// Counts what it emits; nothing is drawn.
	/// </summary>
	public class ParticleSystem : Component
	{
		public bool enableEmission { get; set; } = true;
		public float emissionRate { get; set; }
		public Color startColor { get; set; } = Color.white;
		public float startSize { get; set; } = 1;
		public float startSpeed { get; set; } = 1;
		public float startLifetime { get; set; } = 1;
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }
		public int Emitted { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public void Clear() { }
		public void Emit(int count) { Emitted += count; }
		public void Simulate(float t) { }
	}

	public class GUIContent
	{
		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(Texture image) { this.image = image; }

		public string text { get; set; }
		public Texture image { get; set; }
		public string tooltip { get; set; }
	}

	public enum TextAnchor
	{
		UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
	}

	public enum FontStyle
	{
		Normal, Bold, Italic, BoldAndItalic
	}

	public class Font : Object
	{
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; }
		public Texture2D background { get; set; }
	}

	public class GUIStyle
	{
		public GUIStyle() { }
		/// <summary>
		/// The copy constructor copies nothing, unlike Unity, which takes over the other style's
		/// settings.
		/// </summary>
		public GUIStyle(GUIStyle other) { }

		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public Font font { get; set; }
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public float fixedWidth { get; set; }
		public float fixedHeight { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public bool richText { get; set; }
		/// <summary>
		/// Sizes are fixed here, 7 per character and 16 high, unlike Unity, which measures the text
		/// with the style's font.
		/// </summary>
		public Vector2 CalcSize(GUIContent content) { return new Vector2((content.text ?? "").Length * 7, 16); }
		public float CalcHeight(GUIContent content, float width) { return 16; }
	}

	public enum ScaleMode
	{
		StretchToFill, ScaleAndCrop, ScaleToFit
	}

	/// <summary>
	/// Immediate-mode GUI: calls are kept as the last frame's labels, nothing is drawn.
	/// </summary>
	public static class GUI
	{
		/// <summary>
		/// The texts that Label calls showed, for the host to read.
		/// </summary>
		public static List<string> Labels { get; } = new List<string>();

		public static Color color { get; set; } = Color.white;
		public static int depth { get; set; }
		public static bool enabled { get; set; } = true;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static GUISkin skin { get; set; } = new GUISkin();

		public static void Label(Rect position, string text) { Labels.Add(text); }
		public static void Label(Rect position, string text, GUIStyle style) { Labels.Add(text); }
		public static void Label(Rect position, GUIContent content) { Labels.Add(content.text); }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { Labels.Add(content.text); }
		public static void Box(Rect position, string text) { Labels.Add(text); }
		/// <summary>
		/// Button here always returns false, unlike Unity, which returns true on the frame the
		/// button is clicked.
		/// </summary>
		public static bool Button(Rect position, string text) { Labels.Add(text); return false; }
		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode mode) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode mode, bool alphaBlend) { }
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }
	}

	public class GUISkin : Object
	{
		public GUIStyle label { get; set; } = new GUIStyle();
		public GUIStyle box { get; set; } = new GUIStyle();
		public GUIStyle button { get; set; } = new GUIStyle();
	}

	public class GUILayoutOption
	{
	}

	public static class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] options) { GUI.Labels.Add(text); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { GUI.Labels.Add(text); }
		public static bool Button(string text, params GUILayoutOption[] options) { GUI.Labels.Add(text); return false; }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void BeginArea(Rect area) { }
		public static void EndArea() { }
		public static void Space(float pixels) { }
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
	}
}
