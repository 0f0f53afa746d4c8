// Stand-in for the game engine's scene objects: Object, GameObject, Component, Behaviour,
// MonoBehaviour and Transform. The Engine class (Engine.cs) runs their messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Object {
		private string objectName = "";
		internal bool destroyed;

		public virtual string name { get { return objectName; } set { objectName = value; } }

		/// <summary>
		/// A destroyed object compares equal to null, as the engine's objects do.
		/// </summary>
		public static bool operator ==(Object a, Object b) {
			bool aNull = (object)a == null || a.destroyed;
			bool bNull = (object)b == null || b.destroyed;
			if(aNull || bNull)
				return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}
		/// <summary>
		/// Equality here is by reference only, so a destroyed object's Equals(null) gives false,
		/// unlike the == operator above and unlike Unity's Equals, which treats a destroyed object
		/// as equal to null.
		/// </summary>
		public override bool Equals(object other) {
			return ReferenceEquals(this, other);
		}
		public override int GetHashCode() {
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}
		public override string ToString() {
			return name + " (" + GetType().Name + ")";
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object {
			return (T)Engine.Clone(original, parent, worldPositionStays, null, null);
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
			return (T)Engine.Clone(original, null, false, position, rotation);
		}
		//takes effect at the end of the frame
		public static void Destroy(Object obj) {
			Engine.QueueDestroy(obj);
		}
		public static T FindObjectOfType<T>() where T : Object {
			foreach(Component c in Engine.AllComponents(false)) {
				if(c is T found)
					return found;
			}
			return null;
		}
	}

	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		private bool active = true;
		//an asset (a prefab) is kept out of the scene: never awake, never updated, never found
		internal bool isAsset;
		public int layer;

		public GameObject(string name) {
			this.name = name;
			Transform t = new Transform();
			t.gameObject = this;
			components.Add(t);
			Engine.AddRoot(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public bool activeInHierarchy {
			get {
				if(destroyed || isAsset || !active)
					return false;
				return transform.parent == null || transform.parent.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value) {
			if(value == active)
				return;
			bool was = activeInHierarchy;
			active = value;
			Engine.ActivityChanged(this, was);
		}

		public T AddComponent<T>() where T : Component {
			return (T)AddComponent(typeof(T));
		}
		public Component AddComponent(Type type) {
			foreach(RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				foreach(Type needed in req.types) {
					if(needed != null && GetComponent(needed) == null)
						AddComponent(needed);
				}
			}
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			//on an inactive object the component waits for its activation
			if(activeInHierarchy)
				Engine.Wake(c);
			return c;
		}

		public Component GetComponent(Type type) {
			foreach(Component c in components) {
				if(type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}
		public T GetComponent<T>() {
			foreach(Component c in components) {
				if(c is T t)
					return t;
			}
			return default(T);
		}
		/// <summary>
		/// Depth first through this object and all its descendants, inactive ones included.
		/// </summary>
		public T GetComponentInChildren<T>(bool includeInactive = true) {
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}
		/// <summary>
		/// This stub ignores includeInactive: components on inactive objects are always returned,
		/// and the default is true. In Unity the default is false, and then inactive objects are
		/// skipped.
		/// </summary>
		public T[] GetComponentsInChildren<T>(bool includeInactive = true) {
			List<T> found = new List<T>();
			foreach(GameObject go in Engine.Subtree(this)) {
				foreach(Component c in go.components) {
					if(c is T t)
						found.Add(t);
				}
			}
			return found.ToArray();
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		internal bool awoken, started, enableSent;

		public T GetComponent<T>() {
			return gameObject.GetComponent<T>();
		}
		public T GetComponentInChildren<T>(bool includeInactive = true) {
			return gameObject.GetComponentInChildren<T>(includeInactive);
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = true) {
			return gameObject.GetComponentsInChildren<T>(includeInactive);
		}
	}

	public class Behaviour : Component {
		[SerializeField]
		private bool m_Enabled = true;
		public bool enabled {
			get { return m_Enabled; }
			set {
				if(value == m_Enabled)
					return;
				m_Enabled = value;
				Engine.EnabledChanged(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour {
		public Coroutine StartCoroutine(IEnumerator routine) {
			return Engine.StartCoroutine(this, routine);
		}
		public void StopCoroutine(IEnumerator routine) {
			Engine.StopCoroutines(this, routine);
		}
		public void StopAllCoroutines() {
			Engine.StopCoroutines(this, null);
		}
	}

	/// <summary>
	/// Left-handed axes, angles in degrees, Euler angles applied Z, then X, then Y.
	/// </summary>
	public class Transform : Component, IEnumerable {
		private Vector3 m_LocalPosition = Vector3.zero;
		private Quaternion m_LocalRotation = Quaternion.identity;
		private Vector3 m_LocalScale = Vector3.one;
		private Transform m_Parent;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value.Normalized(); } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
		public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		public Vector3 position {
			get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		//setting the parent keeps the world pose
		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }

		public void SetParent(Transform newParent, bool worldPositionStays) {
			if(newParent == m_Parent)
				return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			bool was = gameObject.activeInHierarchy;
			if(m_Parent != null)
				m_Parent.children.Remove(this);
			else
				Engine.RemoveRoot(gameObject);
			m_Parent = newParent;
			if(newParent != null)
				newParent.children.Add(this);
			else
				Engine.AddRoot(gameObject);
			if(worldPositionStays) {
				position = pos;
				rotation = rot;
				m_LocalScale = newParent == null ? scale : Vector3.Divide(scale, newParent.lossyScale);
			}
			Engine.ActivityChanged(gameObject, was);
		}

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) {
			return children[index];
		}
		public int GetSiblingIndex() {
			return m_Parent == null ? Engine.RootIndex(gameObject) : m_Parent.children.IndexOf(this);
		}

		public Vector3 TransformPoint(Vector3 point) {
			Vector3 local = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, point);
			return m_Parent == null ? local : m_Parent.TransformPoint(local);
		}
		public Vector3 InverseTransformPoint(Vector3 point) {
			Vector3 inParent = m_Parent == null ? point : m_Parent.InverseTransformPoint(point);
			return Vector3.Divide(Quaternion.Inverse(m_LocalRotation) * (inParent - m_LocalPosition), m_LocalScale);
		}

		public void Rotate(Vector3 eulers) {
			localRotation = m_LocalRotation * Quaternion.Euler(eulers);
		}
		public void RotateAround(Vector3 point, Vector3 axis, float angle) {
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public IEnumerator GetEnumerator() {
			return new List<Transform>(children).GetEnumerator();
		}
	}
}
