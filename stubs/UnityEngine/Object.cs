// Stand-in for the Unity engine's scene objects (not the engine): GameObject, its components and
// MonoBehaviour, with only the members that the game calls. Nothing is rendered or simulated.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Object {
		public string name;

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			GameObject o = (GameObject)original;
			GameObject go = new GameObject(o.name + "(Clone)");
			go.layer = o.layer;
			go.transform.position = position;
			go.transform.rotation = rotation;
			// Copies only the component types, so the clone's components keep default field
			// values; Unity copies their serialized values.
			foreach(Component c in o.components) {
				if(!(c is Transform)) go.add(c.GetType());
			}
			return go;
		}

		/// <summary>
		/// Removes the object at once; Unity destroys it at the end of the frame.
		/// </summary>
		public static void Destroy(Object o) {
			if(o is GameObject) GameObject.live.Remove((GameObject)o);
			if(o is Component) ((Component)o).gameObject.components.Remove((Component)o);
		}

		public static void DestroyObject(Object o) {
			Destroy(o);
		}

		/// <summary>
		/// Empty here; Unity keeps the object through level loads, but LoadLevel here destroys
		/// nothing anyway.
		/// </summary>
		public static void DontDestroyOnLoad(Object o) {
		}
	}

	public class GameObject : Object {
		internal static List<GameObject> live = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		public int layer;
		public bool active = true;
		public Transform transform;

		public GameObject(string name) : this(name, true) {
		}

		internal GameObject(string name, bool isLive) {
			this.name = name;
			transform = new Transform();
			transform.gameObject = this;
			components.Add(transform);
			if(isLive) live.Add(this);
		}

		// a prefab or bundle asset: one component type name a line; an asset is not in the scene
		internal static GameObject fromPrefab(string name, string text) {
			GameObject go = new GameObject(name, false);
			foreach(string line in text.Split('\n')) {
				string tname = line.Trim();
				if(tname.Length == 0) continue;
				foreach(System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
					Type t = a.GetType(tname) ?? a.GetType("UnityEngine." + tname);
					if(t != null) {
						go.add(t);
						break;
					}
				}
			}
			return go;
		}

		internal Component add(Type t) {
			Component c = (Component)Activator.CreateInstance(t);
			c.gameObject = this;
			components.Add(c);
			if(live.Contains(this)) Engine.call(c, "Awake");
			return c;
		}

		public T AddComponent<T>() where T : Component {
			return (T)add(typeof(T));
		}

		public T GetComponent<T>() where T : Component {
			foreach(Component c in components) {
				if(c is T) return (T)c;
			}
			return null;
		}

		public GameObject gameObject {
			get { return this; }
		}
		public Rigidbody rigidbody {
			get { return GetComponent<Rigidbody>(); }
		}
		public AudioSource audio {
			get { return GetComponent<AudioSource>(); }
		}

		public static GameObject Find(string name) {
			foreach(GameObject go in live) {
				if(go.active && go.name == name) return go;
			}
			return null;
		}
	}

	public class Component : Object {
		public GameObject gameObject;

		public Transform transform {
			get { return gameObject.transform; }
		}

		public T GetComponent<T>() where T : Component {
			return gameObject.GetComponent<T>();
		}
	}

	public class MonoBehaviour : Component {
		internal bool started;

		public void StartCoroutine(IEnumerator routine) {
			Engine.startCoroutine(this, routine);
		}
	}

	public class Transform : Component, IEnumerable {
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		/// <summary>
		/// Never filled, so enumerating a Transform yields no children, unlike Unity.
		/// </summary>
		private List<Transform> children = new List<Transform>();

		public Quaternion localRotation {
			get { return rotation; }
			set { rotation = value; }
		}

		public void Rotate(Vector3 eulers) {
			rotation = rotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z);
		}

		public void Rotate(float x, float y, float z) {
			Rotate(new Vector3(x, y, z));
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle) {
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public IEnumerator GetEnumerator() {
			return children.GetEnumerator();
		}
	}

	public class Rigidbody : Component {
		/// <summary>
		/// Nothing moves a body by its velocity: position changes only when it is set, unlike
		/// Unity's physics.
		/// </summary>
		public Vector3 velocity;
		public bool isKinematic;

		public Vector3 position {
			get { return transform.position; }
			set { transform.position = value; }
		}
	}

	public class AudioSource : Component {
		public bool mute;
	}
}
