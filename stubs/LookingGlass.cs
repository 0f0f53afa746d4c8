// Stand-in for the holographic display's SDK (namespace LookingGlass): the camera rig, its quilt
// presets, the hardware buttons and the recorder. Nothing is rendered; the device prints what it does.
using System;
using UnityEngine;

namespace LookingGlass {
	public class Holoplay : MonoBehaviour {
		public static Holoplay Instance { get; private set; }

		public enum ViewInterpolationType { None, EveryOther, Every4th, Every8th, _4Views, _2Views }

		public class Calibration {
			public string serial;
		}

		public float size = 5f;
		public float nearClipFactor = 1.5f;
		public float farClipFactor = 4f;
		public ViewInterpolationType viewInterpolation;
		public Calibration cal;
		public Quilt.Settings quiltSettings = Quilt.GetPreset(Quilt.Preset.FourKMedium);
		public RenderTexture quiltRT;

		public Camera cam { get { return GetComponent<Camera>(); } }

		//the display's serial comes from HOLOPLAY_SERIAL; the default is neither a portrait nor an 8K display
		private void Awake() {
			Instance = this;
			cal = new Calibration { serial = Environment.GetEnvironmentVariable("HOLOPLAY_SERIAL") ?? "HOLO-D0000" };
			SetupQuilt();
		}

		public void SetQuiltPreset(Quilt.Preset preset) {
			quiltSettings = Quilt.GetPreset(preset);
			SetupQuilt();
		}

		public void SetupQuilt() {
			quiltRT = new RenderTexture(quiltSettings.quiltWidth, quiltSettings.quiltHeight, 24);
		}

		public void TakeScreenShot(Texture texture, int width, int height, string folder) {
			Console.WriteLine("[display] screenshot " + width + "x" + height + " saved to " + folder);
		}
	}

	public static class Quilt {
		//three presets for each kind of display: 4K, portrait, 8K
		public enum Preset {
			FourKLow, FourKMedium, FourKHigh,
			PortraitLow, PortraitMedium, PortraitHigh,
			EightKLow, EightKMedium, EightKHigh
		}

		public struct Settings {
			public int quiltWidth, quiltHeight;
			public Settings(int width, int height) { quiltWidth = width; quiltHeight = height; }
		}

		private static readonly Settings[] presets = {
			new Settings(2048, 2048), new Settings(4096, 4096), new Settings(8192, 8192),
			new Settings(2048, 2048), new Settings(3360, 3360), new Settings(4096, 4096),
			new Settings(4096, 4096), new Settings(8192, 8192), new Settings(8192, 8192)
		};

		public static Settings GetPreset(Preset preset) {
			return presets[(int)preset];
		}
	}

	public enum ButtonType { SQUARE, LEFT, RIGHT, CIRCLE }

	//the display's buttons are a joystick's buttons to the engine, so a press counts as any key
	public class ButtonManager {
		private static ButtonManager instance;
		public static ButtonManager Instance { get { return instance ?? (instance = new ButtonManager()); } }

		public bool emulateWithKeyboard = true;

		/// <summary>
		/// The stand-in's own call for the host: the button is pressed in the next frame.
		/// </summary>
		public static void Press(ButtonType button) {
			Engine.Keys.Add(KeyCode.JoystickButton0 + (int)button);
		}

		public static bool GetButtonDown(ButtonType button) {
			return Input.GetKeyDown(KeyCode.JoystickButton0 + (int)button);
		}
	}

	//records while enabled
	public class HoloplayRecorder : MonoBehaviour {
		public string outputFolder;
		private void OnEnable() {
			Console.WriteLine("[display] recording the quilt into " + outputFolder);
		}
		private void OnDisable() {
			Console.WriteLine("[display] recording stopped");
		}
	}

	public class Cursor3D : MonoBehaviour {
		public static Cursor3D Instance { get; private set; }
		private void Awake() {
			Instance = this;
		}
		public void Refocused() { }
	}

	public class SimpleDOF : MonoBehaviour { }
}
