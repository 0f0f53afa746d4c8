/*
 * Checks that the spin control and the advanced and quality settings reach the scene. This covers
 * the model's material, the light and the ambient colour, and the backdrop's position. It also
 * covers the quilt preset, the view interpolation and the timeout, which are kept across a
 * restart. Each test starts fresh with Viewer.Start and works on the default model.
 */
using System.IO;
using LookingGlass;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class VisualSettingsTests {
	/// <summary>
	/// The default model carries its Renderer on its root object, so GetComponent is enough here.
	/// </summary>
	private static Material ModelMaterial() {
		return OpenGLTF.Instance.activeObject.GetComponent<Renderer>().material;
	}

	[Fact]
	public void RAndCircleStartAndStopTheSpin() {
		Viewer.Start();
		Transform holder = OpenGLTF.Instance.transform;

		Viewer.Do("key R");
		float turned = holder.eulerAngles.y;
		Assert.InRange(turned, 45f, 51f);
		Viewer.Do("button CIRCLE");
		float stopped = holder.eulerAngles.y;
		Viewer.Do("");
		// When stopped, the angle is at most one degree past the first step's, and a further empty
		// step leaves it unchanged.
		Assert.InRange(stopped, turned, turned + 1f);
		Assert.Equal(stopped, holder.eulerAngles.y);
	}

	[Fact]
	public void ShaderModesSwapShaderAndTakeTheirOwnSliders() {
		Viewer.Start();
		Viewer.Do("set AdvancedSettings on", "set SpecularGlossiness 0.8");
		Material material = ModelMaterial();
		Assert.Equal(0.8f, material.GetFloat("_Glossiness"));
		// In specular mode the Metallic slider is hidden, so it cannot be set.
		Assert.Contains("Metallic is hidden.", Viewer.Do("set Metallic 0.3"));

		Viewer.Do("set MetallicToggle on");
		Assert.Equal("GLTF/PbrMetallicRoughness", material.shader.name);
		//back faces culled, as the backface toggle (off) says
		Assert.Equal(2f, material.GetFloat("_Cull"));
		Assert.False(Viewer.Find<Toggle>("SpecularToggle").isOn);
		Assert.False(Viewer.Object("SpecularSettings").activeSelf);
		// The metallic mode keeps its own glossiness, 0.5, not the 0.8 just set.
		Assert.Equal(0.5f, material.GetFloat("_Glossiness"));

		Viewer.Do("set VertexColorToggle on");
		// Vertex colour mode uses a cutout diffuse shader and hides the backface toggle.
		Assert.Equal("Transparent/Cutout/Diffuse", material.shader.name);
		Assert.False(Viewer.Object("RenderBackface").activeSelf);
		Assert.True(Viewer.Object("VertexColorSettings").activeSelf);

		Viewer.Do("set SpecularToggle on");
		Assert.Equal("GLTF/PbrSpecularGlossiness", material.shader.name);
		Assert.True(Viewer.Object("RenderBackface").activeSelf);
		// Back in specular mode, the 0.8 set earlier is restored.
		Assert.Equal(0.8f, material.GetFloat("_Glossiness"));
	}

	[Fact]
	public void MaterialLightAndAmbientSlidersReachTheScene() {
		Viewer.Start();
		Viewer.Do("set AdvancedSettings on", "set MetallicToggle on", "set Metallic 0.7", "set MetallicColorBoost 1.5", "set MetallicCutoff 0.3");
		Material material = ModelMaterial();
		Assert.Equal(0.7f, material.GetFloat("_Metallic"));
		Assert.Equal(1.5f, material.GetFloat("_ColorBoost"));
		Assert.Equal(0.3f, material.GetFloat("_Cutoff"));
		// The cutoff is also written to the global shader value _DepthDiscardThreshold.
		Assert.Equal(0.3f, Shader.GetGlobalFloat("_DepthDiscardThreshold"));

		Viewer.Do("click Tab1", "set LightX 40", "set LightY 60", "set LightIntensity 1.5", "set Ambient 0.5");
		Light light = Viewer.Find<Light>("DirectionalLight");
		Assert.False(Viewer.Object("MaterialTab").activeSelf);
		// LightY 60 becomes the x angle. LightX 40 becomes a y angle of -40, which Unity reports
		// as 360 - 40 = 320.
		Assert.Equal(60f, light.transform.localEulerAngles.x, 3);
		Assert.Equal(320f, light.transform.localEulerAngles.y, 3);
		Assert.Equal(1.5f, light.intensity);
		// Ambient 0.5 sets all four channels, alpha included.
		Assert.Equal(new Color(0.5f, 0.5f, 0.5f, 0.5f), RenderSettings.ambientLight);
	}

	[Fact]
	public void BackdropShowsAtItsDistanceAndHides() {
		Viewer.Start();
		GameObject backdrop = Viewer.Object("Backdrop");
		Assert.False(backdrop.activeSelf);

		Viewer.Do("set AdvancedSettings on", "click Tab2", "set Backdrop on", "set BackdropDist 1");
		Assert.True(backdrop.activeSelf);
		//the far end: the far clip factor 4 times the size 5, at 97.5 %
		Assert.Equal(19.5f, backdrop.transform.position.z, 3);
		Viewer.Do("set BackdropDist 0");
		Assert.Equal(0f, backdrop.transform.position.z, 3);
		//the field beside the slider is the same setting
		InputField field = Viewer.Find<InputField>("BackdropDistInput");
		Viewer.Do("set BackdropDistInput 0.8");
		// 0.8 × 19.5 = 15.6: the field places the backdrop at the same fraction of the far end as
		// the slider does.
		Assert.Equal(0.8f * 19.5f, backdrop.transform.position.z, 3);
		Viewer.Do("set BackdropDist 0.3");
		Assert.Equal("0.3", field.text);
		// Text that is not a number stays in the field but leaves the slider at 0.3.
		Viewer.Do("set BackdropDistInput far");
		Assert.Equal("far", field.text);
		Assert.Equal(0.3f, Viewer.Find<Slider>("BackdropDist").value);
		Viewer.Do("set Backdrop off");
		Assert.False(backdrop.activeSelf);
	}

	[Fact]
	public void DefaultModelSettingsSaveResetAndLoad() {
		Viewer.Start();
		Slider metallic = Viewer.Find<Slider>("Metallic");
		Viewer.Do("set AdvancedSettings on", "set MetallicToggle on", "set Metallic 0.7", "click Save");
		Assert.True(File.Exists(Viewer.DefaultSettingsFile));
		Assert.True(Viewer.Find<Button>("Load").interactable);
		Viewer.Do("click Reset");
		Assert.True(Viewer.Find<Toggle>("SpecularToggle").isOn);
		Assert.Equal(0f, metallic.value);

		//a new start loads the saved settings with the default model
		Viewer.Restart();
		metallic = Viewer.Find<Slider>("Metallic");
		Assert.True(Viewer.Find<Button>("Load").interactable);
		Assert.True(Viewer.Find<Toggle>("MetallicToggle").isOn);
		Assert.Equal("GLTF/PbrMetallicRoughness", ModelMaterial().shader.name);
		Assert.Equal(0.7f, metallic.value);
		Viewer.Do("set AdvancedSettings on", "set Metallic 0.2", "click Load");
		Assert.Equal(0.7f, metallic.value);
		// Load sets both the slider and the material back to the saved 0.7.
		Assert.Equal(0.7f, ModelMaterial().GetFloat("_Metallic"));
	}

	[Fact]
	public void QualityOptimizationAndTimeoutOutliveTheScene() {
		Viewer.Start("LKG-PORT-0001");
		Viewer.Do("set QualitySettings on", "set Quality2 on", "set Optimization3 on", "set Timeout 45", "set UseTimeout off");
		Assert.False(Viewer.Find<Toggle>("Quality1").isOn);
		Assert.Equal(Quilt.GetPreset(Quilt.Preset.PortraitHigh), Holoplay.Instance.quiltSettings);

		Viewer.Restart();
		Assert.True(Viewer.Find<Toggle>("Quality2").isOn);
		Assert.Equal(Quilt.GetPreset(Quilt.Preset.PortraitHigh), Holoplay.Instance.quiltSettings);
		Assert.True(Viewer.Find<Toggle>("Optimization3").isOn);
		// Optimization3 interpolates every 8th view.
		Assert.Equal(Holoplay.ViewInterpolationType.Every8th, Holoplay.Instance.viewInterpolation);
		Assert.Equal(45f, Viewer.Find<Slider>("Timeout").value);
		Assert.Equal(45f, OpenGLTF.Instance.timeoutAmount);
		Assert.False(Viewer.Find<Toggle>("UseTimeout").isOn);
		Assert.False(OpenGLTF.Instance.useTimeout);
	}
}
