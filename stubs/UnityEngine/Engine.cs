// Stand-in for the game engine's player loop. Engine is this stand-in's own host class, not an
// engine API: the example and the tests build a scene, run frames with it and clear it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine {
	/// <summary>
	/// Keeps the scene's root objects, running coroutines and queued destroys in static lists and
	/// drives them frame by frame: the host sets the input, calls RunFrame, and calls Clear to drop
	/// everything between runs. Messages such as Awake, Start and Update are found by reflection
	/// and cached per type. They are invoked only on behaviours that are enabled and active in the
	/// hierarchy.
	/// </summary>
	public static class Engine {
		private static readonly List<GameObject> roots = new List<GameObject>();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly List<Object> destroyQueue = new List<Object>();
		private static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

		/// <summary>
		/// The input of the next frame, set by the host before RunFrame and cleared after it, so a
		/// key or a mouse button is down for the one frame it is held in.
		/// </summary>
		public static readonly HashSet<KeyCode> Keys = new HashSet<KeyCode>();
		public static readonly HashSet<int> MouseButtons = new HashSet<int>();
		/// <summary>
		/// The pointer's screen position, set by the host; it stays until the host moves it.
		/// </summary>
		public static Vector3 MousePosition;

		/// <summary>
		/// Runs one frame: Start where due, Update, coroutines, LateUpdate, end-of-frame
		/// coroutines, then the destroys queued during the frame.
		/// </summary>
		public static void RunFrame(float deltaTime) {
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Time.frameCount++;
			Input.BeginFrame(Keys, MouseButtons, MousePosition);
			List<Component> live = AllComponents(false);
			foreach(Component c in live) {
				if(Runs(c) && !c.started) {
					c.started = true;
					Send(c, "Start");
				}
			}
			foreach(Component c in live) {
				if(Runs(c) && c.started)
					Send(c, "Update");
			}
			ResumeCoroutines(false);
			foreach(Component c in live) {
				if(Runs(c) && c.started)
					Send(c, "LateUpdate");
			}
			ResumeCoroutines(true);
			List<Object> doomed = new List<Object>(destroyQueue);
			destroyQueue.Clear();
			foreach(Object o in doomed)
				DestroyNow(o);
			Keys.Clear();
			MouseButtons.Clear();
		}

		/// <summary>
		/// Drops the whole scene; every object in it then compares equal to null.
		/// </summary>
		public static void Clear() {
			foreach(GameObject root in roots.ToArray()) {
				foreach(GameObject go in Subtree(root))
					MarkDestroyed(go);
			}
			roots.Clear();
			coroutines.Clear();
			destroyQueue.Clear();
			Keys.Clear();
			MouseButtons.Clear();
			MousePosition = Vector3.zero;
			//as a new scene does, it keeps the clock and the frame count going
			Time.deltaTime = 0;
			Input.BeginFrame(Keys, MouseButtons, MousePosition);
			RenderSettings.ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
			PlayerPrefs.Reload();
		}

		/// <summary>
		/// Takes a scene object out of the scene as an asset, such as a prefab to instantiate.
		/// </summary>
		public static void MakeAsset(GameObject go) {
			bool was = go.activeInHierarchy;
			go.isAsset = true;
			ActivityChanged(go, was);
		}

		/// <summary>
		/// Every component of type T in the scene, inactive objects included.
		/// </summary>
		public static List<T> FindAll<T>() {
			List<T> found = new List<T>();
			foreach(Component c in AllComponents(true)) {
				if(c is T t)
					found.Add(t);
			}
			return found;
		}

		private static bool Runs(Component c) {
			return !c.destroyed && c is MonoBehaviour b && b.enabled && b.gameObject.activeInHierarchy;
		}

		internal static void AddRoot(GameObject go) {
			roots.Add(go);
		}
		internal static void RemoveRoot(GameObject go) {
			roots.Remove(go);
		}
		internal static int RootIndex(GameObject go) {
			return roots.IndexOf(go);
		}

		internal static List<GameObject> Subtree(GameObject top) {
			List<GameObject> list = new List<GameObject>();
			AddSubtree(top, list);
			return list;
		}
		private static void AddSubtree(GameObject go, List<GameObject> list) {
			list.Add(go);
			foreach(Transform child in go.transform.children.ToArray())
				AddSubtree(child.gameObject, list);
		}

		/// <summary>
		/// Components in hierarchy order, components in the order they were added.
		/// </summary>
		internal static List<Component> AllComponents(bool includeInactive) {
			List<Component> list = new List<Component>();
			foreach(GameObject root in roots.ToArray()) {
				if(root.isAsset)
					continue;
				foreach(GameObject go in Subtree(root)) {
					if(includeInactive || go.activeInHierarchy)
						list.AddRange(go.components);
				}
			}
			return list;
		}

		#region Messages
		internal static void Send(Component c, string message) {
			MethodInfo method = FindMessage(c.GetType(), message);
			if(method == null)
				return;
			try {
				// The return value is dropped, so a Start or other message declared as returning
				// IEnumerator runs none of its body here, whereas Unity starts such a message as a
				// coroutine.
				method.Invoke(c, null);
			}
			catch(TargetInvocationException e) {
				Report(e.InnerException);
			}
		}

		public static void Report(Exception e) {
			Console.Error.WriteLine(e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace);
		}

		private static MethodInfo FindMessage(Type type, string message) {
			MethodInfo found;
			if(messageCache.TryGetValue((type, message), out found))
				return found;
			for(Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
				found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			messageCache[(type, message)] = found;
			return found;
		}

		//Awake once, when first active in the hierarchy, then OnEnable
		internal static void Wake(Component c) {
			if(!c.awoken) {
				c.awoken = true;
				Send(c, "Awake");
			}
			if(c is Behaviour b && b.enabled && !c.enableSent && c.gameObject.activeInHierarchy) {
				c.enableSent = true;
				Send(c, "OnEnable");
			}
		}
		private static void Sleep(Component c) {
			if(c.enableSent) {
				c.enableSent = false;
				Send(c, "OnDisable");
			}
			if(c is MonoBehaviour m)
				StopCoroutines(m, null);
		}

		internal static void ActivityChanged(GameObject go, bool wasActive) {
			bool now = go.activeInHierarchy;
			if(now == wasActive)
				return;
			foreach(GameObject each in Subtree(go)) {
				foreach(Component c in each.components.ToArray()) {
					if(now && each.activeInHierarchy && !c.destroyed)
						Wake(c);
					else if(!now)
						Sleep(c);
				}
			}
		}

		internal static void EnabledChanged(Behaviour b) {
			if(!b.gameObject.activeInHierarchy || !b.awoken)
				return;
			if(b.enabled && !b.enableSent) {
				b.enableSent = true;
				Send(b, "OnEnable");
			}
			else if(!b.enabled && b.enableSent) {
				b.enableSent = false;
				Send(b, "OnDisable");
			}
		}
		#endregion

		#region Destroy
		internal static void QueueDestroy(Object obj) {
			if((object)obj != null && !destroyQueue.Contains(obj))
				destroyQueue.Add(obj);
		}

		private static void DestroyNow(Object obj) {
			if(obj.destroyed)
				return;
			if(obj is GameObject go) {
				foreach(GameObject each in Subtree(go)) {
					if(each.activeInHierarchy) {
						foreach(Component c in each.components.ToArray())
							Sleep(c);
					}
				}
				if(go.transform.parent != null)
					go.transform.parent.children.Remove(go.transform);
				else
					roots.Remove(go);
				foreach(GameObject each in Subtree(go))
					MarkDestroyed(each);
			}
			else if(obj is Component c) {
				Sleep(c);
				c.gameObject.components.Remove(c);
				c.destroyed = true;
			}
			else {
				obj.destroyed = true;
			}
		}

		private static void MarkDestroyed(GameObject go) {
			go.destroyed = true;
			foreach(Component c in go.components) {
				c.destroyed = true;
				if(c is MonoBehaviour m)
					StopCoroutines(m, null);
			}
		}
		#endregion

		#region Coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			if(!owner.gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine) {
			foreach(Coroutine c in coroutines.ToArray()) {
				if(c.owner == (object)owner && (routine == null || c.routine == routine))
					End(c, true);
			}
		}

		private static void End(Coroutine c, bool failed) {
			c.done = true;
			c.failed = failed;
			coroutines.Remove(c);
		}

		private static void Step(Coroutine c) {
			bool more;
			try {
				more = c.routine.MoveNext();
			}
			catch(Exception e) {
				Report(e);
				End(c, true);
				return;
			}
			if(c.done)
				return;
			if(!more) {
				End(c, false);
				//whoever waits on this coroutine goes on at once
				foreach(Coroutine waiter in coroutines.ToArray()) {
					if(waiter.wait == c && !waiter.done)
						Step(waiter);
				}
				return;
			}
			object current = c.routine.Current;
			c.waitFrame = Time.frameCount;
			if(current is IEnumerator nested)
				current = (object)StartCoroutine(c.owner, nested) ?? new object();
			c.wait = current;
			if(current is WaitForSeconds seconds)
				c.waitUntil = Time.time + seconds.seconds;
		}

		private static bool Due(Coroutine c, bool endOfFrame) {
			if(c.wait is WaitForEndOfFrame)
				return endOfFrame;
			if(endOfFrame)
				return false;
			if(c.wait is Coroutine other)
				return other.done && !other.failed;
			if(Time.frameCount <= c.waitFrame)
				return false;
			if(c.wait is WaitForSeconds)
				return Time.time >= c.waitUntil;
			if(c.wait is WWW www)
				return www.isDone;
			return true;
		}

		private static void ResumeCoroutines(bool endOfFrame) {
			foreach(Coroutine c in coroutines.ToArray()) {
				if(!c.done && Due(c, endOfFrame))
					Step(c);
			}
		}
		#endregion

		#region Instantiate
		internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation) {
			GameObject source = original is Component comp ? comp.gameObject : original as GameObject;
			if(source == null)
				throw new ArgumentException("Only scene objects and their components can be instantiated.");
			Dictionary<object, object> map = new Dictionary<object, object>();
			List<GameObject> sources = Subtree(source);
			//first the hierarchy and the components, inactive, so that references can be pointed at the copies
			foreach(GameObject from in sources) {
				GameObject to = new GameObject(from.name);
				to.layer = from.layer;
				to.isAsset = true;
				map[from] = to;
				map[from.transform] = to.transform;
				to.transform.localPosition = from.transform.localPosition;
				to.transform.localRotation = from.transform.localRotation;
				to.transform.localScale = from.transform.localScale;
				if(from != source)
					to.transform.SetParent((Transform)map[from.transform.parent], false);
				for(int i = 1; i < from.components.Count; i++) {
					Component c = (Component)Activator.CreateInstance(from.components[i].GetType());
					c.gameObject = to;
					to.components.Add(c);
					map[from.components[i]] = c;
				}
			}
			foreach(GameObject from in sources) {
				for(int i = 1; i < from.components.Count; i++)
					CopyFields(from.components[i], (Component)map[from.components[i]], map);
				if(!from.activeSelf)
					((GameObject)map[from]).SetActive(false);
			}
			GameObject copy = (GameObject)map[source];
			copy.transform.SetParent(parent, worldPositionStays);
			if(position.HasValue) {
				copy.transform.position = position.Value;
				copy.transform.rotation = rotation.Value;
			}
			foreach(GameObject go in Subtree(copy))
				go.isAsset = false;
			if(copy.activeInHierarchy)
				ActivityChanged(copy, false);
			return map[original] as Object;
		}

		//copies the serialized fields, as the engine's own copy does; the rest keep their initial values
		private static void CopyFields(Component from, Component to, Dictionary<object, object> map) {
			for(Type t = from.GetType(); t != typeof(Component); t = t.BaseType) {
				foreach(FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if(SerializeField.IsSerialized(f) && !f.IsInitOnly)
						f.SetValue(to, CopyValue(f.GetValue(from), map));
				}
			}
		}

		private static object CopyValue(object value, Dictionary<object, object> map) {
			object mapped;
			if(value is Object && map.TryGetValue(value, out mapped))
				return mapped;
			if(value is UnityEventBase e)
				return e.CopyWithPersistent();
			if(value is Array array) {
				Array copy = (Array)array.Clone();
				for(int i = 0; i < copy.Length; i++)
					copy.SetValue(CopyValue(copy.GetValue(i), map), i);
				return copy;
			}
			if(value is IList list && value.GetType().IsGenericType) {
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach(object item in list)
					copy.Add(CopyValue(item, map));
				return copy;
			}
			// Any other reference, including an instance of a plain serializable class, is shared
			// between the original and the copy here, while Unity's Instantiate gives the copy its
			// own instance of such a field.
			return value;
		}
		#endregion
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object wait;
		internal int waitFrame;
		internal float waitUntil;
		internal bool done, failed;
	}

	//counts simulated time
	public sealed class WaitForSeconds : YieldInstruction {
		internal float seconds;
		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	//resumes at the end of the same frame
	public sealed class WaitForEndOfFrame : YieldInstruction { }
}
