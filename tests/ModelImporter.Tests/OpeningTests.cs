using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OpeningTests {
	private static string Open(string path) {
		Viewer.Dialog(path);
		return Viewer.Do("key LeftControl+O");
	}

	[Fact]
	public void GltfAndGlbOpenAsNewScaledVisibleModels() {
		Viewer.Start();
		string folder = Models.Folder();
		GameObject defaultModel = OpenGLTF.Instance.activeObject;

		string printed = Open(Models.Gltf(folder, "Triangle"));
		GameObject model = OpenGLTF.Instance.activeObject;
		Assert.Equal(2, OpenGLTF.Instance.transform.childCount);
		Assert.Equal("Triangle", model.name);
		Assert.Equal(folder, OpenGLTF.Instance.activeObjectPath);
		Assert.Contains("[sound] onLoadSound 1", printed);
		Assert.False(Viewer.Object("LoadingText").activeSelf);
		Assert.Equal(0, model.layer);
		Assert.Equal(11, defaultModel.layer);
		//the largest half extent, 1, with the 0.2 edge buffer, fills the display's size 5
		Assert.Equal(5f / 1.2f, model.transform.localScale.x, 3);
		Transform node = model.transform.GetChild(0);
		Assert.Equal(new Vector3(0, 0, -1), node.localPosition);
		MeshFilter filter = node.GetComponent<MeshFilter>();
		Assert.Equal(new[] { 0, 2, 1 }, filter.sharedMesh.triangles);
		//a model without saved settings starts in the default mode, with the file's colour, metal and image
		Material material = node.GetComponent<Renderer>().material;
		Assert.True(Viewer.Find<Toggle>("SpecularToggle").isOn);
		Assert.Equal("GLTF/PbrSpecularGlossiness", material.shader.name);
		Assert.Equal(new Color(1, 0, 0, 1), material.color);
		Assert.Equal(0.25f, material.GetFloat("_Metallic"));
		Assert.Equal(2, material.mainTexture.width);

		Open(Models.Glb(Models.Folder(), "Binary"));
		Assert.Equal(3, OpenGLTF.Instance.transform.childCount);
		Assert.Equal("Binary", OpenGLTF.Instance.activeObject.name);
	}
}
