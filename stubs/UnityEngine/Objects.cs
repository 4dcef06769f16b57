// Stand-in for the Unity engine (namespace UnityEngine): objects, game objects, components and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Base of every engine object. A destroyed object compares equal to null and converts to false.
	/// </summary>
	public class Object
	{
		private static int _nextId = 1;
		private int _id = _nextId++;
		private string _name = "";

		internal bool IsDestroyed { get; set; }

		public virtual string name { get { return _name; } set { _name = value; } }

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return _id; }

		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.IsDestroyed;
			bool bNull = ReferenceEquals(b, null) || b.IsDestroyed;
			if (aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return o != null; }

		public override bool Equals(object o) { return o is Object && this == (Object)o; }

		public override int GetHashCode() { return _id; }

		public static void Destroy(Object obj) { Destroy(obj, 0); }

		/// <summary>
		/// Destroys the object at the end of the frame (or after the delay).
		/// </summary>
		public static void Destroy(Object obj, float delay)
		{
			if (obj != null)
				EngineLoop.ScheduleDestroy(obj, delay);
		}

		public static void DestroyImmediate(Object obj) { EngineLoop.DestroyNow(obj); }

		/// <summary>
		/// Here a child's request marks its root, unlike Unity, which applies DontDestroyOnLoad
		/// only to root game objects and their components and warns otherwise.
		/// </summary>
		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
			if (go != null)
				go.transform.root.gameObject.KeepOnLoad = true;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object clone = Instantiate(original);
			Transform t = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
			if (t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			return clone;
		}

		/// <summary>
		/// Clones a game object with its whole hierarchy, or a component's game object, or a plain
		/// asset. References inside the cloned hierarchy point at the clones.
		/// </summary>
		public static Object Instantiate(Object original)
		{
			if (original is GameObject || original is Component)
			{
				GameObject source = original as GameObject ?? ((Component)original).gameObject;
				var map = new Dictionary<Object, Object>();
				GameObject clone = source.CloneHierarchy(null, map);
				clone.name = source.name + "(Clone)";
				foreach (Object copy in map.Values.ToList())
					if (copy is Component)
						Remap(copy, map);
				foreach (Component c in clone.GetComponentsInChildren<Component>(true))
					if (c is MonoBehaviour)
						EngineLoop.Awaken((MonoBehaviour)c);
				return original is GameObject ? clone : map[original];
			}
			Object asset = original.CloneAsset();
			asset.name = original.name + "(Clone)";
			return asset;
		}

		internal virtual Object CloneAsset()
		{
			var copy = (Object)MemberwiseClone();
			copy._id = _nextId++;
			return copy;
		}

		private static void Remap(Object copy, Dictionary<Object, Object> map)
		{
			for (Type t = copy.GetType(); t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Object value = f.GetValue(copy) as Object;
					Object mapped;
					if (!ReferenceEquals(value, null) && map.TryGetValue(value, out mapped))
						f.SetValue(copy, mapped);
				}
			}
		}

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static Object[] FindObjectsOfType(Type type)
		{
			var result = new List<Object>();
			foreach (GameObject go in GameObject.All)
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					result.Add(go);
				result.AddRange(go.Components.Where(c => type.IsInstanceOfType(c)));
			}
			return result.ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }
	}

	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSave = 4,
		NotEditable = 8,
		HideAndDontSave = 13
	}

	/// <summary>
	/// A holder of components, always with a Transform.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> All = new List<GameObject>();

		internal readonly List<Component> Components = new List<Component>();
		private bool _activeSelf = true;

		internal bool KeepOnLoad { get; set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			tag = "Untagged";
			Attach(typeof(Transform));
			All.Add(this);
			foreach (Type t in components)
				AddComponent(t);
		}

		public Transform transform { get { return (Transform)Components[0]; } }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; }
		public int layer { get; set; }
		public bool activeSelf { get { return _activeSelf; } }
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public bool activeInHierarchy { get { return _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }
		public bool isStatic { get; set; }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public void SetActive(bool value)
		{
			if (_activeSelf == value)
				return;
			_activeSelf = value;
			// Only activation sends a message here, and turning the object off sends no OnDisable,
			// unlike Unity, where deactivating calls OnDisable on the active, enabled scripts
			// below it.
			if (value)
				foreach (MonoBehaviour b in GetComponentsInChildren<MonoBehaviour>())
					EngineLoop.Send(b, "OnEnable");
		}

		/// <summary>
		/// Only this object's own flag changes, unlike Unity, where SetActiveRecursively also sets
		/// each child's flag.
		/// </summary>
		public void SetActiveRecursively(bool value) { SetActive(value); }

		public bool CompareTag(string tag) { return this.tag == tag; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		/// <summary>
		/// Adds the component and calls its Awake (and OnEnable) at once.
		/// </summary>
		public Component AddComponent(Type type)
		{
			Component c = Attach(type);
			if (c is MonoBehaviour)
				EngineLoop.Awaken((MonoBehaviour)c);
			return c;
		}

		public Component AddComponent(string className)
		{
			Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetTypes().FirstOrDefault(t => t.Name == className && typeof(Component).IsAssignableFrom(t))).FirstOrDefault(t => t != null);
			return type == null ? null : AddComponent(type);
		}

		private Component Attach(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.Attach(this);
			Components.Add(c);
			return c;
		}

		internal void Detach(Component c) { Components.Remove(c); }

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type) { return Components.FirstOrDefault(c => type.IsInstanceOfType(c) && c != null); }
		public Component GetComponent(string type) { return Components.FirstOrDefault(c => c.GetType().Name == type && c != null); }
		public T[] GetComponents<T>() { return Components.Where(c => c is T && c != null).Cast<T>().ToArray(); }
		public Component[] GetComponents(Type type) { return Components.Where(c => type.IsInstanceOfType(c) && c != null).ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentsInChildren<T>().FirstOrDefault(); }
		public Component GetComponentInChildren(Type type) { return (Component)GetComponentsInChildren(type, false).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			var result = new List<Component>();
			if (!includeInactive && !activeInHierarchy)
				return result.ToArray();
			result.AddRange(GetComponents(type));
			foreach (Transform child in transform)
				result.AddRange(child.gameObject.GetComponentsInChildren(type, includeInactive));
			return result.ToArray();
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }

		/// <summary>
		/// The options are not used, unlike Unity, where RequireReceiver logs an error when no
		/// script has the method.
		/// </summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			foreach (Component c in Components.ToArray())
				if (c is MonoBehaviour)
					EngineLoop.Send((MonoBehaviour)c, methodName, value);
		}

		public void BroadcastMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			foreach (MonoBehaviour b in GetComponentsInChildren<MonoBehaviour>())
				EngineLoop.Send(b, methodName, value);
		}

		/// <summary>
		/// Only the name is matched, unlike Unity, where a name containing '/' is followed as a
		/// path down the hierarchy.
		/// </summary>
		public static GameObject Find(string name) { return All.FirstOrDefault(g => g.name == name && g.activeInHierarchy); }

		/// <summary>
		/// An undefined tag simply finds nothing here, unlike Unity, which throws for a tag that is
		/// not defined.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) { return All.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy); }

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }

		public static GameObject[] FindGameObjectsWithTag(string tag) { return All.Where(g => g.tag == tag && g.activeInHierarchy).ToArray(); }

		internal GameObject CloneHierarchy(Transform parent, Dictionary<Object, Object> map)
		{
			var clone = new GameObject(name) { tag = tag, layer = layer, _activeSelf = _activeSelf };
			map[this] = clone;
			Transform t = clone.transform;
			t.SetParent(parent);
			t.localPosition = transform.localPosition;
			t.localRotation = transform.localRotation;
			t.localScale = transform.localScale;
			map[transform] = t;
			foreach (Component c in Components.Skip(1))
			{
				Component copy = c.CloneComponent(clone);
				clone.Components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in transform.Children.ToArray())
				child.gameObject.CloneHierarchy(t, map);
			return clone;
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}

	/// <summary>
	/// A part of a game object.
	/// </summary>
	public class Component : Object
	{
		private GameObject _gameObject;

		internal virtual void Attach(GameObject owner) { _gameObject = owner; }

		internal Component CloneComponent(GameObject owner)
		{
			var copy = (Component)CloneAsset();
			copy.Attach(owner);
			copy.IsDestroyed = false;
			copy.OnCloned(this);
			return copy;
		}

		internal virtual void OnCloned(Component original) { }

		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject.transform; } }
		public override string name { get { return _gameObject.name; } set { _gameObject.name = value; } }
		public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public bool CompareTag(string tag) { return _gameObject.CompareTag(tag); }
		public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
		public Component GetComponent(string type) { return _gameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
		public Component GetComponentInChildren(Type type) { return _gameObject.GetComponentInChildren(type); }
		public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return _gameObject.GetComponentsInChildren(type, includeInactive); }
		public void SendMessage(string methodName) { _gameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { _gameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { _gameObject.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName, object value = null) { _gameObject.BroadcastMessage(methodName, value); }
	}

	/// <summary>
	/// Position, rotation and scale in a parent-child hierarchy. Enumerating gives the children.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> Children = new List<Transform>();
		private Transform _parent;

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		internal override void OnCloned(Component original)
		{
			var children = typeof(Transform).GetField("Children", BindingFlags.Instance | BindingFlags.NonPublic);
			children.SetValue(this, new List<Transform>());
			_parent = null;
		}

		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value); }
		}

		/// <summary>
		/// Local position, rotation and scale are kept as they are, so the world placement changes
		/// with the new parent, unlike Unity, where the parent setter and SetParent(parent) keep
		/// the world placement. DetachChildren inherits this, so each child's local values become
		/// its world ones.
		/// </summary>
		public void SetParent(Transform value)
		{
			if (_parent != null)
				_parent.Children.Remove(this);
			_parent = value;
			if (value != null)
				value.Children.Add(this);
		}

		public Transform root { get { return _parent == null ? this : _parent.root; } }
		public int childCount { get { return Children.Count; } }
		public Transform GetChild(int index) { return Children[index]; }

		/// <summary>
		/// A child by name, or a path of names separated by '/'.
		/// </summary>
		public Transform Find(string path)
		{
			Transform current = this;
			foreach (string part in path.Split('/'))
			{
				current = current.Children.FirstOrDefault(c => c.gameObject.name == part);
				if (current == null)
					return null;
			}
			return current;
		}

		public Transform FindChild(string name) { return Find(name); }

		public IEnumerator GetEnumerator() { return Children.ToList().GetEnumerator(); }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return _parent == null ? local : _parent.localToWorldMatrix * local;
			}
		}

		public Vector3 position
		{
			get { return _parent == null ? localPosition : _parent.localToWorldMatrix.MultiplyPoint3x4(localPosition); }
			set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
			set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		public Vector3 lossyScale
		{
			get { return _parent == null ? localScale : Vector3.Scale(_parent.lossyScale, localScale); }
		}

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3(local.x / s.x, local.y / s.y, local.z / s.z);
		}

		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
		public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }

		public void Translate(Vector3 translation, Space relativeTo)
		{
			position += relativeTo == Space.Self ? rotation * translation : translation;
		}

		public void Rotate(Vector3 eulerAngles) { Rotate(eulerAngles, Space.Self); }
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }

		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self)
				localRotation = localRotation * q;
			else
				rotation = q * rotation;
		}

		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			Quaternion q = Quaternion.AngleAxis(angle, relativeTo == Space.Self ? rotation * axis : axis);
			rotation = q * rotation;
		}

		/// <summary>
		/// Turns the transform about the axis through the point.
		/// </summary>
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		/// <summary>
		/// The old form: turns the transform in place about the axis, by an angle in radians.
		/// </summary>
		public void RotateAround(Vector3 axis, float radians)
		{
			RotateAround(position, axis, radians * Mathf.Rad2Deg);
		}

		public void LookAt(Vector3 worldPosition) { forward = worldPosition - position; }
		public void LookAt(Transform target) { LookAt(target.position); }

		public void SetTRS(Vector3 position, Quaternion rotation, Vector3 scale)
		{
			localPosition = position;
			localRotation = rotation;
			localScale = scale;
		}

		public void DetachChildren()
		{
			foreach (Transform child in Children.ToArray())
				child.SetParent(null);
		}
	}

	public enum Space
	{
		World,
		Self
	}

	/// <summary>
	/// A component that can be switched on and off.
	/// </summary>
	public class Behaviour : Component
	{
		private bool _enabled = true;

		public bool enabled
		{
			get { return _enabled; }
			set
			{
				if (_enabled == value)
					return;
				_enabled = value;
				// The message is sent whether or not the game object is active, unlike Unity,
				// which calls OnEnable and OnDisable only while the object is active in the
				// hierarchy.
				if (this is MonoBehaviour)
					EngineLoop.Send((MonoBehaviour)this, value ? "OnEnable" : "OnDisable");
			}
		}

		public bool isActiveAndEnabled { get { return _enabled && gameObject.activeInHierarchy; } }
	}

	/// <summary>
	/// Marks the types that the engine creates from assets.
	/// </summary>
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			EngineLoop.Send(so, "Awake");
			EngineLoop.Send(so, "OnEnable");
			return so;
		}
	}

	/// <summary>
	/// Text data from an asset.
	/// </summary>
	public class TextAsset : Object
	{
		public TextAsset() { }

		public TextAsset(string text) { this.text = text; }

		public string text { get; set; }
		public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(text ?? ""); } }
	}
}
