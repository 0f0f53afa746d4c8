using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Runs the example as a user does: a fresh scene, then input lines. The user's settings (the
/// preferences, the default model's settings file and the unzipped models) are cleared first; stdout is captured.
/// </summary>
static class Viewer {
	private static StringWriter output = new StringWriter();

	public static string DefaultSettingsFile {
		get { return Path.Combine(Application.streamingAssetsPath, "DefaultModel_VisualSettings.json"); }
	}

	public static string Start(string serial = null) {
		Environment.SetEnvironmentVariable("HOLOPLAY_SERIAL", serial);
		PlayerPrefs.DeleteAll();
		File.Delete(DefaultSettingsFile);
		string models = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "Example Studio", "3D Model Importer", "Models");
		if(Directory.Exists(models))
			Directory.Delete(models, true);
		return Restart();
	}

	//a new scene over the settings the last one left
	public static string Restart() {
		output = new StringWriter();
		Console.SetOut(output);
		Program.Start();
		return output.ToString();
	}

	//the printed lines of these input lines; a file dialog reads from dialog
	public static string Do(params string[] lines) {
		output.GetStringBuilder().Clear();
		foreach(string line in lines)
			Program.Do(line);
		return output.ToString();
	}

	//Ctrl+O, with the path typed into the file dialog
	public static string Open(string path) {
		Dialog(path);
		return Do("key LeftControl+O");
	}

	//the sounds among printed lines, in the order they played
	public static string[] Sounds(string printed) {
		return Array.FindAll(printed.Split(Environment.NewLine), line => line.StartsWith("[sound]"));
	}

	public static void Dialog(params string[] lines) {
		Console.SetIn(new StringReader(string.Join("\n", lines) + "\n"));
	}

	public static T Find<T>(string name) where T : Component {
		return Scene.Find<T>(name);
	}

	public static GameObject Object(string name) {
		return Scene.Find<Transform>(name).gameObject;
	}
}
