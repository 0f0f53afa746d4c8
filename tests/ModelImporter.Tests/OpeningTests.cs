/*
 * Drives the viewer through opening models the way a user does. Viewer types input lines into a
 * fresh scene, and Models writes test files into new folders. The results are then read off
 * OpenGLTF.Instance and the printed output. Each loaded model stays as a child of the OpenGLTF
 * holder, so the child counts checked here grow by one per successful load and stay put when a
 * load fails. Every test calls Viewer.Start first, which clears the preferences, the default
 * model's settings file and the unzipped models, so one test leaves nothing behind for the next.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OpeningTests {
	/// <summary>
	/// Opens a .gltf, a .glb and a .gltf whose mesh node has a child, in turn. Each one must become
	/// the active model, be named after its file and be scaled to fit the display.
	/// </summary>
	[Fact]
	public void GltfAndGlbOpenAsNewScaledVisibleModels() {
		Viewer.Start();
		string folder = Models.Folder();
		GameObject defaultModel = OpenGLTF.Instance.activeObject;

		string printed = Viewer.Open(Models.Gltf(folder, "Triangle"));
		GameObject model = OpenGLTF.Instance.activeObject;
		// The default model and the triangle: a new load adds a child rather than replacing the
		// default model.
		Assert.Equal(2, OpenGLTF.Instance.transform.childCount);
		Assert.Equal("Triangle", model.name);
		// The active path is the folder that holds the file, not the file itself.
		Assert.Equal(folder, OpenGLTF.Instance.activeObjectPath);
		Assert.Contains("[sound] onLoadSound 1", printed);
		Assert.False(Viewer.Object("LoadingText").activeSelf);
		Assert.Equal(0, model.layer);
		// The default model, no longer active, is moved to layer 11, while the active model is on
		// layer 0.
		Assert.Equal(11, defaultModel.layer);
		//the largest half extent, 1, with the 0.2 edge buffer, fills the display's size 5
		Assert.Equal(5f / 1.2f, model.transform.localScale.x, 3);
		//a model without saved settings starts in the default mode, with the file's colour, metal and image
		Material material = model.GetComponentInChildren<Renderer>().material;
		Assert.True(Viewer.Find<Toggle>("SpecularToggle").isOn);
		Assert.Equal("GLTF/PbrSpecularGlossiness", material.shader.name);
		Assert.Equal(new Color(1, 0, 0, 1), material.color);
		Assert.Equal(0.25f, material.GetFloat("_Metallic"));
		Assert.Equal(2, material.mainTexture.width);

		Viewer.Open(Models.Glb(Models.Folder(), "Binary"));
		Assert.Equal(3, OpenGLTF.Instance.transform.childCount);
		Assert.Equal("Binary", OpenGLTF.Instance.activeObject.name);

		//a mesh node with a child: both triangles, six wide, fill the display
		Viewer.Open(Models.Gltf(Models.Folder(), "Parent", child: true));
		// Half extent 3 (six wide), times 1.2 for the edge buffer, gives 3.6, and 5 / 3.6 ≈ 1.389.
		// So the child's triangle counts toward the bounds as well as the node's own.
		Assert.Equal(5f / 3.6f, OpenGLTF.Instance.activeObject.transform.localScale.x, 3);
	}

	/// <summary>
	/// Opens an .obj whose .mtl gives a blue diffuse colour and a red.png texture. Then it opens
	/// one with no .mtl, which warns and falls back to white with the texture named defaultTexture.
	/// </summary>
	[Fact]
	public void ObjTakesItsMtlAndTextureOrWarnsWithoutIt() {
		Viewer.Start();
		string folder = Models.Folder();

		Viewer.Open(Models.Obj(folder, "Plane", "newmtl Paint\nKd 0 0 1\nmap_Kd red.png\n"));
		GameObject model = OpenGLTF.Instance.activeObject;
		// isOBJ marks the active model as one loaded from an .obj.
		Assert.True(OpenGLTF.Instance.isOBJ);
		Assert.Equal("Plane", model.name);
		Material material = model.GetComponentInChildren<Renderer>().material;
		// Kd 0 0 1 in the .mtl becomes the colour (0, 0, 1, 1).
		Assert.Equal(new Color(0, 0, 1, 1), material.color);
		Assert.Equal(2, material.mainTexture.width);

		string printed = Viewer.Open(Models.Obj(Models.Folder(), "Bare"));
		Assert.Contains("AlertPrompt: No .mtl file found.", printed);
		material = OpenGLTF.Instance.activeObject.GetComponentInChildren<Renderer>().material;
		Assert.Equal(Color.white, material.color);
		Assert.Equal("defaultTexture", material.mainTexture.name);
	}

	/// <summary>
	/// A zip is unpacked into a folder under DataPath named after the zip, and the model inside is
	/// opened from that folder.
	/// </summary>
	[Fact]
	public void ZipsUnpackIntoTheModelsFolder() {
		Viewer.Start();
		string content = Models.Folder(), zips = Models.Folder();
		Models.Gltf(content, "Box");
		string boxZip = Models.Zip(zips, "Box", content);

		Viewer.Open(boxZip);
		string unzipped = Path.Combine(OpenGLTF.Instance.DataPath, "Box");
		Assert.Equal(unzipped, OpenGLTF.Instance.activeObjectPath);
		Assert.True(File.Exists(Path.Combine(unzipped, "Box.gltf")));
		Assert.Equal("Box", OpenGLTF.Instance.activeObject.name);

		string objContent = Models.Folder();
		Models.Obj(objContent, "Plane", "newmtl Paint\nmap_Kd red.png\n");
		Viewer.Open(Models.Zip(zips, "PlaneZip", objContent));
		Assert.True(OpenGLTF.Instance.isOBJ);
		// The folder takes the zip's name, PlaneZip, not the name of the .obj inside it.
		Assert.Equal(Path.Combine(OpenGLTF.Instance.DataPath, "PlaneZip"), OpenGLTF.Instance.activeObjectPath);

		Assert.Contains("AlertPrompt: Zip did not contain a gltf, glb, or obj!", Viewer.Open(Models.Zip(zips, "Empty", Models.Folder())));
		// A zip with no model leaves no folder behind. The OBJ loaded before it stays active, with
		// the same three children: the default model, Box and Plane.
		Assert.False(Directory.Exists(Path.Combine(OpenGLTF.Instance.DataPath, "Empty")));
		Assert.True(OpenGLTF.Instance.isOBJ);
		Assert.Equal(3, OpenGLTF.Instance.transform.childCount);
	}

	[Fact]
	public void SecondZipOfTheSameNameOverwritesOrMakesANewFolder() {
		Viewer.Start();
		string content = Models.Folder();
		Models.Gltf(content, "Box");
		string boxZip = Models.Zip(Models.Folder(), "Box", content);
		Viewer.Open(boxZip);

		string printed = Viewer.Open(boxZip);
		Assert.Contains("AlertPrompt: A model with the same name already exists.", printed);
		Assert.Contains("AlertConfirmLabel: OVERWRITE", printed);
		// Confirming the overwrite of the active model brings a second alert instead. openingModel
		// is cleared, so later opens are not blocked.
		Assert.Contains("AlertPrompt: The model you tried to overwrite is currently active.", Viewer.Do("click AlertConfirm"));
		Assert.False(OpenGLTF.Instance.openingModel);
		//and another can be activated
		Viewer.Do("key LeftArrow");
		// The default model's path is empty, so this shows the left arrow moved off Box.
		Assert.Equal("", OpenGLTF.Instance.activeObjectPath);

		//overwriting takes all of the new zip's files, its image too
		string newContent = Models.Folder();
		Models.Gltf(newContent, "Box");
		// The overwrite below must carry this image over with the rest of the new zip; its width
		// is what the assertion after the overwrite checks for.
		File.WriteAllBytes(Path.Combine(newContent, "Box.png"), System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAIAAACQd1PeAAAADElEQVR4nGNg+M8AAAICAQB7CYF4AAAAAElFTkSuQmCC"));
		// Opening Other first makes Box inactive, so the overwrite is allowed this time.
		Viewer.Open(Models.Gltf(Models.Folder(), "Other"));
		Viewer.Open(Models.Zip(Models.Folder(), "Box", newContent));
		Viewer.Do("click AlertConfirm");
		Assert.Equal(Path.Combine(OpenGLTF.Instance.DataPath, "Box"), OpenGLTF.Instance.activeObjectPath);
		// One more child than before the overwrite: the reloaded Box is added as a new child.
		Assert.Equal(4, OpenGLTF.Instance.transform.childCount);
		Assert.Equal(1, OpenGLTF.Instance.activeObject.GetComponentInChildren<Renderer>().material.mainTexture.width);

		Viewer.Open(boxZip);
		// Rejecting the overwrite keeps the existing Box folder and unpacks into Box_1 instead,
		// adding a fifth child.
		Viewer.Do("click AlertReject");
		Assert.Equal(Path.Combine(OpenGLTF.Instance.DataPath, "Box_1"), OpenGLTF.Instance.activeObjectPath);
		Assert.Equal(5, OpenGLTF.Instance.transform.childCount);
	}

	[Fact]
	public void ZippedBytesOpenIntoTheirOwnFolder() {
		Viewer.Start();
		string content = Models.Folder();
		Models.Gltf(content, "Packed");
		Viewer.Open(Models.Gltf(Models.Folder(), "Before"));

		OpenGLTF.Instance.OpenModel(File.ReadAllBytes(Models.Zip(Models.Folder(), "Packed", content)), "Packed");
		// Saving after this load writes Packed_VisualSettings.json into the unzipped folder,
		// beside the model.
		Viewer.Do("", "set AdvancedSettings on", "click Save");
		string unzipped = Path.Combine(OpenGLTF.Instance.DataPath, "Packed");
		Assert.Equal("Packed", OpenGLTF.Instance.activeObjectName);
		Assert.Equal(unzipped, OpenGLTF.Instance.activeObjectPath);
		Assert.True(File.Exists(Path.Combine(unzipped, "Packed_VisualSettings.json")));

		//bytes that are not a zip fail the load, and another can open
		OpenGLTF.Instance.OpenModel(new byte[] { 1, 2, 3 }, "Junk");
		// The alert is read from the empty step after OpenModel, because Do clears the captured
		// output before it runs its lines.
		Assert.Contains("AlertPrompt: Zip did not contain a gltf, glb, or obj!", Viewer.Do(""));
		Assert.False(OpenGLTF.Instance.openingModel);
	}

	[Fact]
	public void OtherFilesAndBrokenFilesGiveThePreviousModelBack() {
		Viewer.Start();
		GameObject defaultModel = OpenGLTF.Instance.activeObject;
		string folder = Models.Folder();
		File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a model");

		string missing = Path.Combine(folder, "missing.glb");
		// A path that does not exist is reported by the file dialog, and no load starts.
		Assert.Contains("[file dialog] " + missing + " does not exist", Viewer.Open(missing));
		Assert.False(OpenGLTF.Instance.openingModel);

		Assert.Contains("AlertPrompt: File is not a glTF, glb, or obj!", Viewer.Open(Path.Combine(folder, "notes.txt")));
		Assert.Equal(defaultModel, OpenGLTF.Instance.activeObject);
		// The default model is back on layer 0 once it is active again.
		Assert.Equal(0, defaultModel.layer);
		//the clicks sound, and the model spins, again
		Assert.Contains("[sound] generalInput 0.5", Viewer.Do("click Help"));
		Viewer.Do("key R");
		// After one R the holder has turned between 45 and 51 degrees, the same range the spin
		// test expects, so input still works after the failed load.
		Assert.InRange(OpenGLTF.Instance.transform.eulerAngles.y, 45f, 51f);
		Viewer.Do("key R", "click CloseHelp");

		//a broken .gltf throws in the loader; the timeout gives up on it
		Viewer.Do("set QualitySettings on", "set Timeout 1");
		File.WriteAllText(Path.Combine(folder, "broken.gltf"), "{ not json");
		string printed = Viewer.Open(Path.Combine(folder, "broken.gltf")) + Viewer.Do("");
		Assert.Contains("LoadingText: Loading", printed);
		Assert.Contains("AlertPrompt: The selected model failed to load", printed);
		Assert.Contains("[sound] onCancel 1", printed);
		Assert.False(Viewer.Object("LoadingText").activeSelf);
		Assert.Equal(defaultModel, OpenGLTF.Instance.activeObject);
		// Only the default model is left as a child: the failed load added none.
		Assert.Single(OpenGLTF.Instance.transform);

		//an empty .obj is corrupted, even after a good one
		Viewer.Open(Models.Obj(folder, "Good"));
		GameObject good = OpenGLTF.Instance.activeObject;
		File.WriteAllText(Path.Combine(folder, "empty.obj"), "");
		// The empty file is refused, and the Good .obj stays active with two children: the default
		// model and Good.
		Assert.Contains("AlertPrompt: The file you attempted to load is corrupted.", Viewer.Open(Path.Combine(folder, "empty.obj")));
		Assert.Equal(good, OpenGLTF.Instance.activeObject);
		Assert.Equal(2, OpenGLTF.Instance.transform.childCount);
		//its missing .mtl is not blamed on the next model
		Assert.DoesNotContain("No .mtl", Viewer.Open(Models.Obj(Models.Folder(), "Next", "newmtl Paint\n")));

		//so is one the importer can't read, at once
		File.WriteAllText(Path.Combine(folder, "Broken.obj"), "v 0 0\nv 1 0 0\nf 1 2 9\nno statement\n");
		Viewer.Do("click AlertConfirm");
		// No timeout or extra step is needed: the corrupted alert is already in the output of the
		// open itself.
		Assert.Contains("AlertPrompt: The file you attempted to load is corrupted.", Viewer.Open(Path.Combine(folder, "Broken.obj")));
	}

	[Fact]
	public void ArrowsAndSideButtonsCycleAndRemoveTakesTheActiveModel() {
		Viewer.Start();
		GameObject defaultModel = OpenGLTF.Instance.activeObject;
		Viewer.Open(Models.Gltf(Models.Folder(), "Triangle"));
		GameObject triangle = OpenGLTF.Instance.activeObject;

		Assert.Contains("[sound] onCycleModel 1", Viewer.Do("key RightArrow"));
		Assert.Equal(defaultModel, OpenGLTF.Instance.activeObject);
		// The default model's path is empty.
		Assert.Equal("", OpenGLTF.Instance.activeObjectPath);
		Viewer.Do("button LEFT");
		Assert.Equal(triangle, OpenGLTF.Instance.activeObject);
		Viewer.Do("button RIGHT", "key LeftArrow");
		Assert.Equal(triangle, OpenGLTF.Instance.activeObject);

		Assert.Contains("AlertPrompt: Are you sure you want to remove this model?", Viewer.Do("click Remove"));
		Viewer.Do("click AlertReject");
		// Rejecting keeps both children.
		Assert.Equal(2, OpenGLTF.Instance.transform.childCount);
		Assert.Contains("AlertPrompt: Are you sure you want to remove this model?", Viewer.Do("click Remove", "click AlertConfirm"));
		Assert.Single(OpenGLTF.Instance.transform);
		// Once the model is removed, the alert's confirm button is hidden, so a second confirm
		// does nothing.
		Assert.Contains("AlertConfirm is hidden.", Viewer.Do("click AlertConfirm"));
		// Unity's == reports a destroyed object as null, so this shows the triangle was destroyed,
		// not only hidden.
		Assert.True(triangle == null);
		Assert.Equal(defaultModel, OpenGLTF.Instance.activeObject);
	}

	[Fact]
	public void AnimatedModelShowsAnimationControls() {
		Viewer.Start();
		Viewer.Open(Models.Gltf(Models.Folder(), "Spinner", animated: true, specularGlossiness: true));
		Animation animation = OpenGLTF.Instance.activeObject.GetComponent<Animation>();
		AnimationState spin = animation["Spin"];
		Assert.True(OpenGLTF.Instance.animated);

		Viewer.Do("set AdvancedSettings on", "click Tab3");
		Assert.True(Viewer.Object("AnimationSettings").activeSelf);
		Assert.False(Viewer.Object("TextureSettings").activeSelf);
		Viewer.Do("set PlayAnimation off");
		Assert.Equal(0f, spin.speed);
		Viewer.Do("set AnimationSpeed 2");
		// While playback is off the speed stays 0, even though 2 was just set.
		Assert.Equal(0f, spin.speed);
		Viewer.Do("set PlayAnimation on");
		// Turning playback on applies the stored speed of 2.
		Assert.Equal(2f, spin.speed);
		Viewer.Do("set AnimationSpeed 0.5");
		Assert.Equal(0.5f, spin.speed);
	}

	[Fact]
	public void ObjTextureMapsLoadAndClear() {
		Viewer.Start();
		string folder = Models.Folder();
		Viewer.Open(Models.Obj(folder, "Plane"));
		string tga = Models.Tga(folder, "normal");
		File.WriteAllBytes(Path.Combine(folder, "red.png"), Models.Png);
		Material material = OpenGLTF.Instance.activeObject.GetComponentInChildren<Renderer>().material;
		Viewer.Do("set AdvancedSettings on", "click Tab3", "click AlertConfirm");

		// Three queued paths for the three map clicks below, read in order: albedo, normal,
		// emissive.
		Viewer.Dialog(Path.Combine(folder, "red.png"), tga, Path.Combine(folder, "red.png"));
		Viewer.Do("click AlbedoMap", "click NormalMap", "click EmissiveMap");
		Assert.Equal(2, material.mainTexture.height);
		Assert.Equal(1, material.GetTexture("_BumpMap").height);
		Assert.True(material.IsKeywordEnabled("_NORMALMAP"));
		// Setting an emission map turns the emission colour white; clearing it sets black again.
		Assert.Equal(Color.white, material.GetColor("_EmissionColor"));
		Assert.True(material.IsKeywordEnabled("_EMISSION"));

		//a metallic material takes the specular map in its metallic-gloss slot
		Viewer.Do("click Tab0", "set MetallicToggle on", "click Tab3");
		Viewer.Dialog(tga);
		Viewer.Do("click SpecularMap");
		// In metallic mode the specular map goes to _MetallicGlossMap and _SpecGlossMap stays
		// empty.
		Assert.NotNull(material.GetTexture("_MetallicGlossMap"));
		Assert.Null(material.GetTexture("_SpecGlossMap"));
		// The albedo set before the mode switch is kept.
		Assert.Equal(2, material.mainTexture.height);

		Viewer.Do("click ClearAlbedo", "click ClearSpecular", "click ClearEmissive", "click ClearNormal");
		Assert.Null(material.mainTexture);
		Assert.Null(material.GetTexture("_MetallicGlossMap"));
		Assert.False(material.IsKeywordEnabled("_METALLICGLOSSMAP"));
		Assert.Null(material.GetTexture("_EmissionMap"));
		Assert.Equal(Color.black, material.GetColor("_EmissionColor"));
		Assert.Null(material.GetTexture("_BumpMap"));
		Assert.False(material.IsKeywordEnabled("_NORMALMAP"));
	}
}
