using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class SettingsFileTests {
	[Fact]
	public void VisualSettingsSurviveSaveAndLoad() {
		Engine.Clear();
		GameObject holder = new GameObject("UIManager");
		holder.SetActive(false);
		LoadAndSaveModelData io = holder.AddComponent<LoadAndSaveModelData>();
		ModelStoredData data = new ModelStoredData("Cube_VisualSettings.json");
		data.storedSliderNames = new List<string> { "Metallic", "BackdropDist" };
		data.storedSliderValues = new List<float> { 0.25f, 3f };
		data.storedInputFieldNames = new List<string> { "BumpScale" };
		data.storedInputFieldValues = new List<string> { "1.5" };
		data.cameraPosition = new Vector3(1, 2, 3);
		data.cameraRotation = Quaternion.Euler(10, 20, 30);
		data.cameraSize = 7;
		data.modelHolderPosition = new Vector3(-1, 0, 4);
		data.modelHolderRotation = Quaternion.Euler(0, 90, 0);
		data.modelHolderScale = new Vector3(2, 2, 2);
		data.usingBackdrop = true;
		data.shaderType = ModelStoredData.ShaderTypes.VertexColor;
		string folder = Directory.CreateTempSubdirectory().FullName;

		io.SaveStoredDataToFile(folder, data);
		ModelStoredData loaded = io.LoadStoredData(folder, "Cube");

		Assert.Equal("Cube_VisualSettings.json", loaded.fileName);
		Assert.Equal(data.storedSliderNames, loaded.storedSliderNames);
		Assert.Equal(data.storedSliderValues, loaded.storedSliderValues);
		Assert.Equal(data.storedInputFieldNames, loaded.storedInputFieldNames);
		Assert.Equal(data.storedInputFieldValues, loaded.storedInputFieldValues);
		Assert.Equal(new Vector3(1, 2, 3), (Vector3)loaded.cameraPosition);
		Assert.Equal(data.cameraRotation.ToString(), loaded.cameraRotation.ToString());
		Assert.Equal(7, loaded.cameraSize);
		Assert.Equal(new Vector3(-1, 0, 4), (Vector3)loaded.modelHolderPosition);
		Assert.Equal(data.modelHolderRotation.ToString(), loaded.modelHolderRotation.ToString());
		Assert.Equal(new Vector3(2, 2, 2), (Vector3)loaded.modelHolderScale);
		Assert.True(loaded.usingBackdrop);
		Assert.False(loaded.renderingBackface);
		Assert.Equal(ModelStoredData.ShaderTypes.VertexColor, loaded.shaderType);
		Assert.Null(io.LoadStoredData(folder, "Sphere"));
		Directory.Delete(folder, true);
	}
}
