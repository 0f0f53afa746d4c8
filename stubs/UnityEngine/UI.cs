// Stand-in for the game engine's events and UI controls. Nothing is drawn: the controls hold
// their values, and a change of value raises the control's event as a user's click or drag does.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public enum UnityEventCallState { Off = 0, EditorAndRuntime = 1, RuntimeOnly = 2 }

	/// <summary>
	/// Runtime listeners come from AddListener; the scene's persistent listeners are kept apart,
	/// registered through AddPersistentListener, and can be switched off one by one.
	/// </summary>
	public abstract class UnityEventBase {
		private List<Delegate> runtime = new List<Delegate>();
		private List<Delegate> persistent = new List<Delegate>();
		private List<UnityEventCallState> states = new List<UnityEventCallState>();

		public int GetPersistentEventCount() { return persistent.Count; }
		public void SetPersistentListenerState(int index, UnityEventCallState state) { states[index] = state; }
		public void RemoveAllListeners() { runtime.Clear(); }

		protected void AddRuntime(Delegate call) { runtime.Add(call); }
		protected void AddPersistent(Delegate call) {
			persistent.Add(call);
			states.Add(UnityEventCallState.RuntimeOnly);
		}
		//persistent listeners first, the ones set Off skipped, then the runtime ones
		protected List<Delegate> Calls() {
			List<Delegate> calls = new List<Delegate>();
			for(int i = 0; i < persistent.Count; i++) {
				if(states[i] != UnityEventCallState.Off)
					calls.Add(persistent[i]);
			}
			calls.AddRange(runtime);
			return calls;
		}
		//a copy keeps the scene's listeners and drops the runtime ones
		internal UnityEventBase CopyWithPersistent() {
			UnityEventBase copy = (UnityEventBase)MemberwiseClone();
			copy.runtime = new List<Delegate>();
			copy.persistent = new List<Delegate>(persistent);
			copy.states = new List<UnityEventCallState>(states);
			return copy;
		}
	}

	public class UnityEvent : UnityEventBase {
		public void AddListener(UnityAction call) { AddRuntime(call); }
		public void AddPersistentListener(UnityAction call) { AddPersistent(call); }
		public void Invoke() {
			foreach(Delegate call in Calls())
				((UnityAction)call)();
		}
	}

	public class UnityEvent<T0> : UnityEventBase {
		public void AddPersistentListener(UnityAction<T0> call) { AddPersistent(call); }
		public void Invoke(T0 arg0) {
			foreach(Delegate call in Calls())
				((UnityAction<T0>)call)(arg0);
		}
	}
}

namespace UnityEngine.UI {
	public class Selectable : MonoBehaviour {
		[SerializeField]
		private bool m_Interactable = true;
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
	}

	public class Button : Selectable {
		[SerializeField]
		private UnityEvent m_OnClick = new UnityEvent();
		public UnityEvent onClick { get { return m_OnClick; } }
	}

	public class Toggle : Selectable {
		[SerializeField]
		private bool m_IsOn;
		public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();
		public ToggleGroup group;
		//a change raises onValueChanged; turning on an active toggle of a group first turns the group's others off,
		//and the group's last toggle that is on stays on unless the group allows switching off
		public bool isOn {
			get { return m_IsOn; }
			set {
				if(m_IsOn == value)
					return;
				bool grouped = group != null && gameObject.activeInHierarchy;
				Toggle[] others = grouped ? Array.FindAll(group.GetComponentsInChildren<Toggle>(), other => other != this && other.group == group) : new Toggle[0];
				if(!value && grouped && !group.allowSwitchOff && !Array.Exists(others, other => other.isOn))
					return;
				m_IsOn = value;
				if(value) {
					foreach(Toggle other in others)
						other.isOn = false;
				}
				onValueChanged.Invoke(value);
			}
		}
	}

	//its toggles are the ones below it that name it as their group
	public class ToggleGroup : MonoBehaviour {
		public bool allowSwitchOff;
	}

	public class Slider : Selectable {
		[SerializeField]
		private float m_MinValue = 0f;
		[SerializeField]
		private float m_MaxValue = 1f;
		[SerializeField]
		private bool m_WholeNumbers;
		[SerializeField]
		private float m_Value;
		public UnityEvent<float> onValueChanged = new UnityEvent<float>();

		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
		public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value); } }
		//kept within minValue and maxValue; a change raises onValueChanged
		public float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value); } }

		private void Set(float input) {
			float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if(m_WholeNumbers)
				v = Mathf.Round(v);
			if(v == m_Value)
				return;
			m_Value = v;
			onValueChanged.Invoke(v);
		}
	}

	public class InputField : Selectable {
		[SerializeField]
		private string m_Text = "";
		//raised when the user ends an edit, not when a script sets text
		public UnityEvent<string> onEndEdit = new UnityEvent<string>();
		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}

	public class Text : MonoBehaviour {
		[SerializeField]
		private string m_Text = "";
		public string text { get { return m_Text; } set { m_Text = value; } }
	}

	public class Image : MonoBehaviour {
		public Color color = Color.white;
	}
}
