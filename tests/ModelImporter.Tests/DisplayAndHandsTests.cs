using System;
using System.IO;
using LookingGlass;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DisplayAndHandsTests {
	private static readonly string Recordings = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "3D Model Importer");

	[Fact]
	public void RecordingCountsDownAndStops() {
		Viewer.Start();
		string printed = Viewer.Do("click Record");
		Assert.Contains("[display] recording the quilt into " + Recordings, printed);
		Assert.Contains("StopRecordingLabel: STOP RECORDING (10)", printed);
		Assert.False(Viewer.Object("Record").activeSelf);
		Assert.Contains("StopRecordingLabel: STOP RECORDING (9)", Viewer.Do(""));

		Assert.Contains("[display] recording stopped", Viewer.Do("click StopRecording"));
		Assert.True(Viewer.Object("Record").activeSelf);
		Assert.False(Viewer.Object("StopRecording").activeSelf);
		Assert.Equal("Quilt video saved. You can find it at " + Recordings + ".", Viewer.Find<Text>("AlertPrompt").text);

		//at the end of the countdown it stops by itself
		Viewer.Do("click Record");
		Assert.Contains("[display] recording stopped", Viewer.Do("", "", "", "", "", "", "", "", "", ""));
		Assert.True(Viewer.Object("Record").activeSelf);
	}

	[Fact]
	public void ScreenshotTakesTheQuiltSize() {
		Viewer.Start();
		string printed = Viewer.Do("click Screenshot");
		Assert.Contains("[display] screenshot 4096x4096 saved to " + Recordings, printed);
		Assert.Contains("AlertPrompt: Captured screenshot.", printed);
	}

	[Fact]
	public void DisplaySleepsWhenIdleAndWakesAtInput() {
		Viewer.Start();
		Camera camera2D = Viewer.Find<Camera>("Camera2D");
		Assert.False(Holoplay.Instance.enabled);
		Assert.False(camera2D.enabled);

		Engine.Keys.Add(KeyCode.A);
		Engine.RunFrame(1f / 60f);
		Assert.True(Holoplay.Instance.enabled);
		Assert.True(camera2D.enabled);
		Viewer.Do("");
		Assert.False(Holoplay.Instance.enabled);

		//the display's own buttons and the controls wake it too
		FirstFrame("button LEFT");
		Assert.True(Holoplay.Instance.enabled);
		Viewer.Do("");
		FirstFrame("set AdvancedSettings on");
		Assert.True(Holoplay.Instance.enabled);
	}

	[Fact]
	public void MovingTheMouseWakesTheDisplay() {
		Viewer.Start();
		FirstFrame("mouse 300 200");
		Assert.True(Holoplay.Instance.enabled);
		Viewer.Do("");
		Assert.False(Holoplay.Instance.enabled);

		//a pointer that stays where it is wakes nothing
		FirstFrame("mouse 300 200");
		Assert.False(Holoplay.Instance.enabled);
		FirstFrame("mouse 310 200");
		Assert.True(Holoplay.Instance.enabled);
	}

	[Fact]
	public void LostOrFailedTrackerHidesTheHands() {
		Viewer.Start();
		Viewer.Do("tracker lost");
		Assert.False(Viewer.Object("LeapObject").activeSelf);

		Viewer.Start();
		Viewer.Do("tracker failed");
		Assert.False(Viewer.Object("LeapObject").activeSelf);
		Assert.Contains("[sound] leapInput 0.8", Viewer.Do("pinch Left"));
	}

	//the input line and only the frame it goes into
	private static void FirstFrame(string line) {
		Program.Take(line);
		Engine.RunFrame(1f / 60f);
	}

	[Fact]
	public void OnePinchTurnsTheModel() {
		Viewer.Start();
		Transform holder = OpenGLTF.Instance.transform;

		//the pinch point lies between index and thumb; the turn takes its old direction onto the new
		Vector3 from = new Vector3(-0.485f, 0.035f, 0.03f), to = new Vector3(0.015f, 0f, -0.5f);
		Assert.Contains("[sound] leapInput 0.8", Viewer.Do("pinch Left"));
		Viewer.Do("move Left 0 -0.035 -0.53");
		Assert.InRange(Vector3.Angle(holder.rotation * from, to), 0f, 0.1f);
		Quaternion turned = holder.rotation;
		Assert.Contains("[sound] stopLeapInput 0.5", Viewer.Do("release Left"));
		Viewer.Do("move Left -0.5 0 0");
		Assert.Equal(turned, holder.rotation);

		//a release while a model loads lets the model go too
		Viewer.Do("pinch Left");
		Viewer.Dialog(Models.Gltf(Models.Folder(), "Triangle"));
		FirstFrame("key LeftControl+O");
		Assert.Contains("[sound] stopLeapInput 0.5", Viewer.Do("release Left"));
		Viewer.Do("move Left 0 -0.035 -0.53");
		Assert.Equal(Vector3.zero, holder.eulerAngles);
	}

	[Fact]
	public void TwoHandGrabMovesScalesAndRollsTheModel() {
		Viewer.Start();
		Transform holder = OpenGLTF.Instance.transform;

		Viewer.Do("pinch Left", "pinch Right", "move Left -1 0 0");
		//the midpoint of the palms moved a quarter to the left; the scale vector grows by at most 0.1 a second
		Assert.Equal(-0.25f, holder.position.x, 3);
		Assert.Equal(1f + 0.1f / (float)System.Math.Sqrt(3), holder.localScale.x, 3);
		Assert.Equal(0f, holder.eulerAngles.y, 3);

		//a palm rolled 30 degrees about the line between the hands rolls the model by the palms' mean
		Viewer.Do("turn Right 30 0 0");
		Assert.InRange(Vector3.Angle(holder.up, Vector3.up), 14.5f, 15.5f);
	}

	[Fact]
	public void AlertsComeDownRunTheirActionsAndGoUp() {
		Viewer.Start();
		Assert.Contains("AlertConfirm is hidden.", Viewer.Do("click AlertConfirm"));
		int confirmed = 0, rejected = 0;
		OpenGLTF.Instance.FireAlert("Keep it?", delegate { confirmed++; }, "Yes", delegate { rejected++; }, "No");
		string printed = Viewer.Do("");
		Assert.Contains("AlertPrompt: Keep it?", printed);
		Assert.Contains("AlertConfirmLabel: YES", printed);
		Assert.Contains("AlertRejectLabel: NO", printed);
		Assert.Equal(new[] { "[sound] generalNegative 0.5" }, Viewer.Sounds(Viewer.Do("click AlertReject")));
		Assert.Equal(1, rejected);
		Assert.Contains("AlertReject is hidden.", Viewer.Do("click AlertReject"));
		Assert.False(Viewer.Object("AlertPrompt").activeInHierarchy);

		//one model only: nothing to remove, and no reject button
		Assert.Contains("AlertPrompt: There must be at least two loaded models to delete one.", Viewer.Do("click Remove"));
		Assert.False(Viewer.Object("AlertReject").activeSelf);
		Viewer.Do("click AlertConfirm");
		Assert.Equal(0, confirmed);
		Assert.Single(OpenGLTF.Instance.transform);
	}
}
