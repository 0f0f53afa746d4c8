// The engine's part at a console: builds the scene, runs one simulated second, then takes the
// user's input a line at a time (README lists the lines). Each line goes into the first frame of
// the next simulated second; after it, each active text that changed is printed as "Name: text"
// (a text that was hidden counts as changed when it shows again).
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using LookingGlass;
using Leap.Unity;
using Leap.Unity.Attachments;

public static class Program {
	private static readonly Dictionary<Text, string> shown = new Dictionary<Text, string>();

	public static void Main() {
		Start();
		string line;
		while((line = Console.In.ReadLine()) != null)
			Do(line);
	}

	//a fresh scene and its first second; the user's folders are made first, as a desktop has them
	public static void Start() {
		Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
		Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
		Engine.Clear();
		Scene.Build();
		RunSecond();
	}

	//one input line, then a second of 60 frames
	public static void Do(string line) {
		Take(line);
		RunSecond();
	}

	//one input line, for the next frame
	public static void Take(string line) {
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		try {
			Apply(words);
		}
		catch(FormatException e) {
			Console.WriteLine(e.Message);
		}
		catch(Exception e) {
			Engine.Report(e);
		}
	}

	private static void Apply(string[] words) {
		if(words.Length == 0)
			return;
		switch(words[0]) {
			case "key":
				foreach(string key in Word(words, 1).Split('+'))
					Engine.Keys.Add(Parse<KeyCode>(key));
				break;
			case "button":
				ButtonManager.Press(Parse<ButtonType>(Word(words, 1)));
				break;
			case "click":
				Button button = Usable<Button>(Word(words, 1), words.Length > 2 ? (int)Number(words[2]) : 1);
				if(button != null) {
					Engine.MouseButtons.Add(0);
					button.onClick.Invoke();
				}
				break;
			case "set":
				Selectable control = Usable<Selectable>(Word(words, 1), 1);
				string value = string.Join(" ", words, 2, words.Length - 2);
				if(control != null)
					Engine.MouseButtons.Add(0);
				if(control is Toggle toggle)
					toggle.isOn = value == "on";
				else if(control is Slider slider)
					slider.value = Number(value);
				else if(control is InputField field) {
					field.text = value;
					field.onEndEdit.Invoke(field.text);
				}
				break;
			case "pinch":
				LeapControls.Instance.StartPinch(Hand(Word(words, 1)));
				break;
			case "release":
				LeapControls.Instance.StopPinch(Hand(Word(words, 1)));
				break;
			case "move":
				Hand(Word(words, 1)).transform.position = Vector(words);
				break;
			case "turn":
				Hand(Word(words, 1)).transform.eulerAngles = Vector(words);
				break;
			case "tracker":
				string state = Word(words, 1);
				if(state != "lost" && state != "failed")
					throw new FormatException("The tracker is lost or failed.");
				Scene.Find<LeapServiceProvider>("LeapObject").GetLeapController().LoseDevice(state == "failed");
				break;
			case "mouse":
				Engine.MousePosition = new Vector3(Number(Word(words, 1)), Number(Word(words, 2)), 0);
				break;
			default:
				throw new FormatException("Unknown input: " + string.Join(" ", words));
		}
	}

	//the nth control of that name, in the scene's order; a hidden or locked control takes nothing
	private static T Usable<T>(string name, int nth) where T : Selectable {
		List<T> named = Engine.FindAll<T>().FindAll(each => each.name == name);
		if(nth < 1 || nth > named.Count)
			throw new FormatException("There is no " + typeof(T).Name.ToLower() + " named " + name + (nth > 1 ? " number " + nth : "") + ".");
		T control = named[nth - 1];
		if(!control.gameObject.activeInHierarchy)
			Console.WriteLine(name + " is hidden.");
		else if(!control.interactable)
			Console.WriteLine(name + " is not interactable.");
		else
			return control;
		return null;
	}

	private static AttachmentHand Hand(string name) {
		AttachmentHand hand = Scene.Find<AttachmentHand>(name + "Hand");
		if(hand == null)
			throw new FormatException("The hands are Left and Right.");
		return hand;
	}

	private static string Word(string[] words, int index) {
		if(index >= words.Length)
			throw new FormatException("Missing words in: " + string.Join(" ", words));
		return words[index];
	}

	//the line's third to fifth words
	private static Vector3 Vector(string[] words) {
		return new Vector3(Number(Word(words, 2)), Number(Word(words, 3)), Number(Word(words, 4)));
	}

	private static float Number(string word) {
		float number;
		if(!float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			throw new FormatException("Not a number: " + word);
		return number;
	}

	private static T Parse<T>(string word) where T : struct {
		T parsed;
		if(!Enum.TryParse(word, true, out parsed))
			throw new FormatException("Unknown " + typeof(T).Name + ": " + word);
		return parsed;
	}

	private static void RunSecond() {
		for(int i = 0; i < 60; i++)
			Engine.RunFrame(1f / 60f);
		foreach(Text text in Engine.FindAll<Text>()) {
			string last;
			shown.TryGetValue(text, out last);
			if(!text.gameObject.activeInHierarchy)
				shown.Remove(text);
			else if(text.text != (last ?? "")) {
				shown[text] = text.text;
				Console.WriteLine(text.name + ": " + text.text);
			}
		}
	}
}
