/*
 * Checks what the viewer shows at start and how its panels respond. This covers the version text,
 * the quality level picked from the display's serial and the saved level, and hiding and showing
 * the control panel. It also covers the help panel's tabs and the settings tabs, which open one at
 * a time with one sound per click.
 */
using LookingGlass;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StartAndPanelTests {
	[Fact]
	public void StartShowsVersionStoresDefaultModelAndFadesOverlay() {
		string printed = Viewer.Start();

		Assert.Contains("[sound] onLoadSound 1", printed);
		Assert.Contains("FPS: 60.0", printed);
		Assert.Equal("v1.2.0", Viewer.Find<Text>("Version").text);
		Assert.False(Viewer.Object("AdvancedPanel").activeSelf);
		Assert.False(Viewer.Object("QualityTab").activeSelf);
		//no settings file yet: the defaults, and nothing to load
		Assert.False(Viewer.Find<Button>("Load").interactable);
		Assert.True(Viewer.Find<Toggle>("SpecularToggle").isOn);
		Assert.Equal(30, OpenGLTF.Instance.timeoutAmount);
		// After one more, empty, input line, the start overlay is hidden.
		Viewer.Do("");
		Assert.False(Viewer.Object("StartOverlay").activeSelf);
	}

	[Fact]
	public void QualityLevelFollowsTheDisplayKind() {
		Viewer.Start();
		Assert.True(Viewer.Find<Toggle>("Quality1").isOn);
		// With no serial, quality level 1 takes the 4K medium preset.
		Assert.Equal(Quilt.GetPreset(Quilt.Preset.FourKMedium), Holoplay.Instance.quiltSettings);

		// With this portrait serial, the portrait presets are used and the near clip factor is
		// 0.75.
		Viewer.Start("LKG-PORT-0001");
		Assert.Equal(Quilt.GetPreset(Quilt.Preset.PortraitMedium), Holoplay.Instance.quiltSettings);
		Assert.Equal(0.75f, Holoplay.Instance.nearClipFactor);

		PlayerPrefs.SetInt("GraphicsLevel", 2);
		// Restart keeps PlayerPrefs, unlike Start, so the saved level 2 is read back and gives the
		// portrait high preset.
		Viewer.Restart();
		Assert.Equal(Quilt.GetPreset(Quilt.Preset.PortraitHigh), Holoplay.Instance.quiltSettings);

		//an 8K display always starts at the highest level
		PlayerPrefs.SetInt("GraphicsLevel", 0);
		// The variable is set directly because Restart, unlike Start, leaves HOLOPLAY_SERIAL as it
		// is.
		System.Environment.SetEnvironmentVariable("HOLOPLAY_SERIAL", "LKG-8K-0001");
		Viewer.Restart();
		Assert.True(Viewer.Find<Toggle>("Quality2").isOn);
		// Choosing level 1 by hand on an 8K display gives its medium preset.
		Viewer.Do("set QualitySettings on", "set Quality1 on");
		Assert.Equal(Quilt.GetPreset(Quilt.Preset.EightKMedium), Holoplay.Instance.quiltSettings);
	}

	[Fact]
	public void PanelHidesAndShowsByTabSquareAndButtons() {
		Viewer.Start();
		GameObject panel = Viewer.Object("Panel");
		Button showUI = Viewer.Find<Button>("ShowUI");

		// While the panel is shown, ShowUI cannot be clicked. Tab, the SQUARE button and HideUI
		// toggle the panel.
		Assert.Contains("ShowUI is not interactable.", Viewer.Do("click ShowUI"));
		Assert.Contains("[sound] hideControls 1", Viewer.Do("key Tab"));
		Assert.False(panel.activeSelf);
		Assert.True(showUI.interactable);
		Assert.Contains("HideUI is hidden.", Viewer.Do("click HideUI"));
		Viewer.Do("button SQUARE");
		Assert.True(panel.activeSelf);
		Viewer.Do("click HideUI");
		Assert.False(panel.activeSelf);
		Viewer.Do("click ShowUI");
		Assert.True(panel.activeSelf);
		Assert.False(showUI.interactable);
	}

	[Fact]
	public void HelpPanelOpensClosesAndSwitchesTabs() {
		Viewer.Start();

		string printed = Viewer.Do("click Help");
		Assert.True(Viewer.Object("HelpPanel").activeSelf);
		Assert.False(Viewer.Find<Button>("Help").interactable);
		Assert.Contains("Version: v1.2.0", printed);
		Viewer.Do("set Decimations on");
		Assert.True(Viewer.Object("DecimationsPanel").activeSelf);
		Assert.False(Viewer.Find<Toggle>("Instructions").isOn);
		Assert.False(Viewer.Object("InstructionsPanel").activeSelf);
		//one of the tabs is always on
		Viewer.Do("set Decimations off");
		// Turning the active tab off leaves it on.
		Assert.True(Viewer.Object("DecimationsPanel").activeSelf);
		Viewer.Do("click CloseHelp");
		Assert.False(Viewer.Object("HelpPanel").activeSelf);
		Assert.True(Viewer.Find<Button>("Help").interactable);
	}

	[Fact]
	public void TabTogglesOpenOneAtATimeWithOneSoundAClick() {
		Viewer.Start();
		string[] positive = { "[sound] generalInput 0.5" };

		// Sounds keeps only the [sound] lines, so each click is checked to play exactly one sound.
		Assert.Equal(positive, Viewer.Sounds(Viewer.Do("set AdvancedSettings on")));
		Assert.Equal(positive, Viewer.Sounds(Viewer.Do("set QualitySettings on")));
		// Opening the quality tab closes the advanced tab and its panel.
		Assert.False(Viewer.Find<Toggle>("AdvancedSettings").isOn);
		Assert.False(Viewer.Object("AdvancedPanel").activeSelf);
		Assert.True(Viewer.Object("QualityTab").activeSelf);
		Assert.Equal(new[] { "[sound] generalNegative 0.5" }, Viewer.Sounds(Viewer.Do("set QualitySettings off")));
		Assert.False(Viewer.Object("QualityTab").activeSelf);

		//a button's click sounds before its action, and a load closes the tab without a sound of its own
		Viewer.Do("set AdvancedSettings on");
		Viewer.Dialog(Models.Gltf(Models.Folder(), "Triangle"));
		// The LoadModel click plays the general input sound first, then the load plays
		// onLoadSound.
		Assert.Equal(new[] { "[sound] generalInput 0.5", "[sound] onLoadSound 1" }, Viewer.Sounds(Viewer.Do("click LoadModel")));
	}
}
