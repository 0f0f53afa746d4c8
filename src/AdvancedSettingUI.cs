/*
 * Drives a model-settings panel. It switches the loaded model's materials between two GLTF PBR
 * shaders and a cutout diffuse shader, and writes slider values into material properties. It also
 * controls animation speed, the directional and ambient light, and the backdrop. It can save the
 * panel's control values into a ModelStoredData and restore them from one. While the component is
 * enabled, each onModelLoaded event chooses the animation or OBJ sub-panel, resets the bump and
 * animation controls, and snapshots every renderer's materials into storeInitialMaterial, which
 * the GLTF shader switches copy back from. The rends field is filled by the load handlers and read
 * by every material method, and SetToggleOn and SetCustomSettingsHolders keep the mode toggles,
 * the visible settings holder and activeMaterialToggle in step.
 */
using LookingGlass;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AdvancedSettingUI : MonoBehaviour
{
    /// <summary>
    /// Resolved by name in Awake. The switch methods assign these shaders, and the mode checks
    /// compare a renderer's current shader against them by reference.
    /// </summary>
    private Shader vertexLitShader;
    private Shader metallicRoughnessGLTF;
    private Shader specularGlossinessGLTF;
    /// <summary>
    /// Renderers of the active model, including inactive children. GetOriginalShaders fills this on
    /// every load, and storeInitialMaterial is built from the same array, so index i means the same
    /// renderer in both.
    /// </summary>
    private Renderer[] rends;

    /// <summary>
    /// Indices 0, 1 and 2 mean metallic-roughness, specular-glossiness and vertex color. They match
    /// the Toggles enum and the customSettingsHolders array.
    /// </summary>
    [SerializeField] private Toggle[] visualSettingsToggles;
    /// <summary>
    /// One holder per mode, at the same index as its toggle. SetCustomSettingsHolders keeps exactly
    /// the selected one active.
    /// </summary>
    [SerializeField] private GameObject[] customSettingsHolders;
    [SerializeField] private GameObject[] tabs;
    [SerializeField] private Color inactiveTabColor;
    [SerializeField] private Button saveButton;
    [SerializeField] private Button loadButton;

    /// <summary>
    /// The requested playback speed, kept apart from the applied speed so that a pause (applied
    /// speed 0) can resume at this value.
    /// </summary>
    private float animSpeed = 1.0f;

    [SerializeField] private Light directionalLight;
    [SerializeField] private GameObject advancedSettingsHolder;
    [SerializeField] private GameObject backdrop;
    [SerializeField] private Toggle backdropToggle;
    [SerializeField] private Toggle renderBackfaceToggle;
    [SerializeField] private GameObject animUIHolder;
    [SerializeField] private GameObject objUIHolder;
    private bool animationPaused = false;

    [SerializeField] private SimpleDOF simpleDof;

    /// <summary>
    /// Load-time copies of every material slot, indexed [renderer][slot]. The two GLTF switch
    /// methods copy all properties back from these copies.
    /// </summary>
    private Material[][] storeInitialMaterial;

    /// <summary>
    /// Default control values recorded in Awake and keyed by component instance. ResetDefaultValues
    /// reads them back.
    /// </summary>
    private Dictionary<Slider, float> defaultSliderValues = new Dictionary<Slider, float>();
    private Dictionary<InputField, string> defaultInputFieldValues = new Dictionary<InputField, string>();

    /// <summary>
    /// At most one of these two drives playback. Animation on the model root is used first, and the
    /// Animator is looked up only when the root has none.
    /// </summary>
    private Animation anim;
    private Animator animController;

    /// <summary>
    /// SetModelData casts this value straight to ModelStoredData.ShaderTypes, so the two enums are
    /// matched by number, not by name.
    /// </summary>
    private enum Toggles { MetallicRough = 0, SpecularGlossy, VertexColor }
    private Toggles activeMaterialToggle;

    private void Awake()
    {
        vertexLitShader = Shader.Find("Transparent/Cutout/Diffuse");

        metallicRoughnessGLTF = Shader.Find("GLTF/PbrMetallicRoughness");
        specularGlossinessGLTF = Shader.Find("GLTF/PbrSpecularGlossiness");

        // Awake runs before OnEnable, so the defaults are read before any load handler or saved
        // file changes the controls.
        SetDictionaryToSlidersAndInputFields(defaultSliderValues, defaultInputFieldValues, advancedSettingsHolder);
    }

    /// <summary>
    /// Clears both dictionaries, then records each Slider value and InputField text under parent,
    /// including inactive objects. Each component is returned once, so Add never meets a duplicate
    /// key.
    /// </summary>
    private void SetDictionaryToSlidersAndInputFields(Dictionary<Slider, float> sliderDict, Dictionary<InputField, string> ifDict, GameObject parent)
    {
        Slider[] sliders = parent.GetComponentsInChildren<Slider>(true);

        sliderDict.Clear();
        for (int i = 0; i < sliders.Length; i++)
        {
            sliderDict.Add(sliders[i], sliders[i].value);
        }

        InputField[] inputFields = parent.GetComponentsInChildren<InputField>(true);

        ifDict.Clear();
        for (int i = 0; i < inputFields.Length; i++)
        {
            ifDict.Add(inputFields[i], inputFields[i].text);
        }
    }

    private void OnEnable()
    {
        // Every enable starts on the first tab.
        ChangeTab(0);

        // Handlers run in the order they were added: UI choice first, then the bump and animation
        // reset, then the material snapshot and mode toggle selection. Unsubscribing in OnDisable
        // keeps the handlers from running while the panel is hidden and prevents double
        // subscription on re-enable.
        OpenGLTF.Instance.onModelLoaded += CheckIfAnimatedOrOBJ;
        OpenGLTF.Instance.onModelLoaded += ResetModelAnimAndTextureSettings;
        OpenGLTF.Instance.onModelLoaded += GetOriginalShaders;
    }

    private void OnDisable()
    {
        OpenGLTF.Instance.onModelLoaded -= CheckIfAnimatedOrOBJ;
        OpenGLTF.Instance.onModelLoaded -= ResetModelAnimAndTextureSettings;
        OpenGLTF.Instance.onModelLoaded -= GetOriginalShaders;
    }



    /// <summary>
    /// Shows only the tab at tabIndex. An index outside the array, such as -1, hides every tab.
    /// </summary>
    public void ChangeTab(int tabIndex)
    {
        for (int i = 0; i < tabs.Length; i++)
        {
            if (i == tabIndex)
            {
                tabs[i].SetActive(true);
            }
            else
            {
                tabs[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// An animated model takes precedence over the OBJ flag. Loading one resets the pause state and
    /// the speed to 1, so settings from the previous model are not carried over.
    /// </summary>
    private void CheckIfAnimatedOrOBJ()
    {
        if (OpenGLTF.Instance.animated)
        {
            anim = OpenGLTF.Instance.activeObject.GetComponent<Animation>();

            if (anim == null)
            {
                animController = OpenGLTF.Instance.activeObject.GetComponentInChildren<Animator>();
            }

            animUIHolder.SetActive(true);
            objUIHolder.SetActive(false);
            animationPaused = false;
            animSpeed = 1f;
        }
        else if (OpenGLTF.Instance.isOBJ)
        {
            animUIHolder.SetActive(false);
            objUIHolder.SetActive(true);
            // Also set by GetOriginalShaders, which runs later for the same load and rebuilds the
            // array from the same object.
            rends = OpenGLTF.Instance.activeObject.GetComponentsInChildren<Renderer>(true);
        }
        else
        {
            animUIHolder.SetActive(false);
            objUIHolder.SetActive(false);
        }
    }

    /// <summary>
    /// Snapshots every material slot, then picks the mode toggle from the shader of the first
    /// renderer.
    /// </summary>
    private void GetOriginalShaders()
    {
        GameObject obj = OpenGLTF.Instance.activeObject;

        rends = obj.GetComponentsInChildren<Renderer>(true);

        // The array is jagged because each renderer can have a different number of slots. For
        // example, renderers with 2 and 3 materials give rows of length 2 and 3.
        storeInitialMaterial = new Material[rends.Length][];

        for (int i = 0; i < storeInitialMaterial.Length; i++)
        {
            storeInitialMaterial[i] = new Material[rends[i].materials.Length];
        }

        for (int j = 0; j < storeInitialMaterial.Length; j++)
        {
            for (int k = 0; k < storeInitialMaterial[j].Length; k++)
            {
                // new Material(source) makes a separate material with the same shader and
                // properties, so later edits to the live materials leave the snapshot as it was at
                // load.
                storeInitialMaterial[j][k] = new Material(rends[j].materials[k]);
            }
        }

        for (int i = 0; i < visualSettingsToggles.Length; i++)
        {
            visualSettingsToggles[i].isOn = false;
        }

        // Only renderer 0's main material decides the mode. Any shader other than the two GLTF
        // ones selects the vertex color toggle and holder.
        if (rends[0].material.shader == metallicRoughnessGLTF)
        {
            SetToggleOn(visualSettingsToggles, 0, true);
            SetCustomSettingsHolders(0);
        }
        else if (rends[0].material.shader == specularGlossinessGLTF)
        {
            SetToggleOn(visualSettingsToggles, 1, true);
            SetCustomSettingsHolders(1);
        }
        else
        {
            SetToggleOn(visualSettingsToggles, 2, true);
            SetCustomSettingsHolders(2);
        }
    }

    /// <summary>
    /// Records the selected mode without touching any material. SetModelData later saves it.
    /// </summary>
    public void SetActiveMaterial(int val)
    {
        activeMaterialToggle = (Toggles)val;
    }

    /// <summary>
    /// Acts only on true, so turning this toggle off when another mode is chosen changes nothing.
    /// For each slot it saves the OBJ textures, gloss and metallic, swaps the shader, copies the
    /// load-time properties and sets culling. It then writes gloss, metallic and the textures back.
    /// </summary>
    public void UseMetallicRough(bool val)
    {
        if (val)
        {
            SetCustomSettingsHolders(0);

            for (int i = 0; i < rends.Length; i++)
            {
                for (int j = 0; j < rends[i].materials.Length; j++)
                {
                    // Slots: 0 main texture, 1 bump, 2 metallic-gloss, 3 specular-gloss, 4
                    // occlusion, 5 emission. A slot stays null when the material lacks that
                    // property, and the write-back then sets null.
                    Texture[] storeTex = new Texture[6];

                    // Only OBJ models keep their current textures. Without this, the snapshot copy
                    // below would replace them with the load-time ones.
                    if (OpenGLTF.Instance.isOBJ)
                    {
                        storeTex[0] = rends[i].materials[j].mainTexture;
                        if(rends[i].materials[j].HasProperty("_BumpMap")){ storeTex[1] = rends[i].materials[j].GetTexture("_BumpMap"); }
                        if(rends[i].materials[j].HasProperty("_MetallicGlossMap")){ storeTex[2] = rends[i].materials[j].GetTexture("_MetallicGlossMap"); }
                        if(rends[i].materials[j].HasProperty("_SpecGlossMap")){ storeTex[3] = rends[i].materials[j].GetTexture("_SpecGlossMap"); }
                        if(rends[i].materials[j].HasProperty("_OcclusionMap")){ storeTex[4] = rends[i].materials[j].GetTexture("_OcclusionMap"); }
                        if(rends[i].materials[j].HasProperty("_EmissionMap")){ storeTex[5] = rends[i].materials[j].GetTexture("_EmissionMap"); }
                    }

                    // Read before the snapshot copy so that slider-adjusted gloss and metallic
                    // survive it.
                    float storeGloss = rends[i].materials[j].GetFloat("_Glossiness");
                    float storeMetallic = rends[i].materials[j].GetFloat("_Metallic");

                    // Assigning the shader comes before copying properties and setting _Cull, so
                    // those properties end up on the new shader.
                    rends[i].materials[j].shader = metallicRoughnessGLTF;

                    // The load-time copy overrides every property, so _Cull follows it. Only gloss
                    // and metallic are restored after it.
                    rends[i].materials[j].CopyPropertiesFromMaterial(storeInitialMaterial[i][j]);
                    // CullMode.Off (0) draws both faces and CullMode.Back (2) hides back faces,
                    // following the backface toggle.
                    if (renderBackfaceToggle.isOn)
                    {
                        rends[i].materials[j].SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
                    }
                    else
                    {
                        rends[i].materials[j].SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Back);
                    }
                    rends[i].materials[j].SetFloat("_Glossiness", storeGloss);
                    rends[i].materials[j].SetFloat("_Metallic", storeMetallic);

                    // Written after the copy, so the saved textures win over the snapshot's.
                    if (OpenGLTF.Instance.isOBJ)
                    {
                        rends[i].materials[j].mainTexture = storeTex[0];
                        rends[i].materials[j].SetTexture("_BumpMap", storeTex[1]);
                        rends[i].materials[j].SetTexture("_MetallicGlossMap", storeTex[2]);
                        rends[i].materials[j].SetTexture("_SpecGlossMap", storeTex[3]);
                        rends[i].materials[j].SetTexture("_OcclusionMap", storeTex[4]);
                        rends[i].materials[j].SetTexture("_EmissionMap", storeTex[5]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same sequence as UseMetallicRough, but only _Glossiness is kept across the snapshot copy.
    /// _Metallic comes back from the load-time material.
    /// </summary>
    public void UseSpecularGlossy(bool val)
    {
        if (val)
        {
            SetCustomSettingsHolders(1);

            for (int i = 0; i < rends.Length; i++)
            {
                for (int j = 0; j < rends[i].materials.Length; j++)
                {
                    Texture[] storeTex = new Texture[6];

                    if (OpenGLTF.Instance.isOBJ)
                    {
                        storeTex[0] = rends[i].materials[j].mainTexture;
                        if(rends[i].materials[j].HasProperty("_BumpMap")){ storeTex[1] = rends[i].materials[j].GetTexture("_BumpMap"); }
                        if(rends[i].materials[j].HasProperty("_MetallicGlossMap")){ storeTex[2] = rends[i].materials[j].GetTexture("_MetallicGlossMap"); }
                        if(rends[i].materials[j].HasProperty("_SpecGlossMap")){ storeTex[3] = rends[i].materials[j].GetTexture("_SpecGlossMap"); }
                        if(rends[i].materials[j].HasProperty("_OcclusionMap")){ storeTex[4] = rends[i].materials[j].GetTexture("_OcclusionMap"); }
                        if(rends[i].materials[j].HasProperty("_EmissionMap")){ storeTex[5] = rends[i].materials[j].GetTexture("_EmissionMap");}
                    }

                    float storeGloss = rends[i].materials[j].GetFloat("_Glossiness");

                    rends[i].materials[j].shader = specularGlossinessGLTF;
                    rends[i].materials[j].CopyPropertiesFromMaterial(storeInitialMaterial[i][j]);
                    if (renderBackfaceToggle.isOn)
                    {
                        rends[i].materials[j].SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
                    }
                    else
                    {
                        rends[i].materials[j].SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Back);
                    }
                    rends[i].materials[j].SetFloat("_Glossiness", storeGloss);

                    // Restores the OBJ textures saved before the swap, in the same slot order.
                    if (OpenGLTF.Instance.isOBJ)
                    {
                        rends[i].materials[j].mainTexture = storeTex[0];
                        rends[i].materials[j].SetTexture("_BumpMap", storeTex[1]);
                        rends[i].materials[j].SetTexture("_MetallicGlossMap", storeTex[2]);
                        rends[i].materials[j].SetTexture("_SpecGlossMap", storeTex[3]);
                        rends[i].materials[j].SetTexture("_OcclusionMap", storeTex[4]);
                        rends[i].materials[j].SetTexture("_EmissionMap", storeTex[5]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only the shader and, for OBJ models, the textures change here. No snapshot copy or _Cull
    /// write follows. Unlike the GLTF methods, this one switches the settings holder after the
    /// loop.
    /// </summary>
    public void ChangeToVertexLitShader(bool val)
    {
        if (val)
        {
            for (int i = 0; i < rends.Length; i++)
            {
                for (int j = 0; j < rends[i].materials.Length; j++)
                {
                    Texture[] storeTex = new Texture[6];

                    if (OpenGLTF.Instance.isOBJ)
                    {
                        storeTex[0] = rends[i].materials[j].mainTexture;
                        if(rends[i].materials[j].HasProperty("_BumpMap")){ storeTex[1] = rends[i].materials[j].GetTexture("_BumpMap"); }
                        if(rends[i].materials[j].HasProperty("_MetallicGlossMap")){ storeTex[2] = rends[i].materials[j].GetTexture("_MetallicGlossMap"); }
                        if(rends[i].materials[j].HasProperty("_SpecGlossMap")){ storeTex[3] = rends[i].materials[j].GetTexture("_SpecGlossMap"); }
                        if(rends[i].materials[j].HasProperty("_OcclusionMap")){ storeTex[4] = rends[i].materials[j].GetTexture("_OcclusionMap"); }
                        if(rends[i].materials[j].HasProperty("_EmissionMap")){ storeTex[5] = rends[i].materials[j].GetTexture("_EmissionMap");}
                    }

                    rends[i].materials[j].shader = vertexLitShader;

                    if (OpenGLTF.Instance.isOBJ)
                    {
                        rends[i].materials[j].mainTexture = storeTex[0];
                        rends[i].materials[j].SetTexture("_BumpMap", storeTex[1]);
                        rends[i].materials[j].SetTexture("_MetallicGlossMap", storeTex[2]);
                        rends[i].materials[j].SetTexture("_SpecGlossMap", storeTex[3]);
                        rends[i].materials[j].SetTexture("_OcclusionMap", storeTex[4]);
                        rends[i].materials[j].SetTexture("_EmissionMap", storeTex[5]);
                    }
                }
            }

            SetCustomSettingsHolders(2);
        }
    }

    public void RenderBackface(bool val)
    {
        // The check uses renderer 0's first slot. When that slot uses the cutout diffuse shader,
        // nothing is changed.
        if (rends[0].materials[0].shader == vertexLitShader) { return; }

        // val true means draw back faces (Off). val false means cull them (Back).
        int setCullVal = (int)UnityEngine.Rendering.CullMode.Off;
        if (!val)
        {
            setCullVal = (int)UnityEngine.Rendering.CullMode.Back;
        }

        for (int i = 0; i < rends.Length; i++)
        {
            for (int j = 0; j < rends[i].materials.Length; j++)
            {
                rends[i].materials[j].SetInt("_Cull", setCullVal);
            }
        }
    }

    /// <summary>
    /// The toggle is identified by its GameObject name. Switching the vertex color toggle on hides
    /// the backface option, and switching any other toggle on shows it. Turning a toggle off leaves
    /// the option's visibility alone.
    /// </summary>
    public void ToggleRenderBackfaceOption(GameObject matToggle)
    {
        if (matToggle.name == "VertexColorToggle")
        {
            if (matToggle.GetComponent<Toggle>().isOn)
            {
                renderBackfaceToggle.gameObject.SetActive(false);
            }
        }
        else
        {
            if (matToggle.GetComponent<Toggle>().isOn)
            {
                renderBackfaceToggle.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// ShiftMetallic, ShiftGlossiness, ShiftAlphaCutoff and ShiftColorBoost each set one float on
    /// every slot of every renderer.
    /// </summary>
    public void ShiftMetallic(float val)
    {
        for (int i = 0; i < rends.Length; i++)
        {
            for (int j = 0; j < rends[i].materials.Length; j++)
            {
                rends[i].materials[j].SetFloat("_Metallic", val);
            }
        }
    }

    public void ShiftGlossiness(float val)
    {
        for (int i = 0; i < rends.Length; i++)
        {
            for (int j = 0; j < rends[i].materials.Length; j++)
            {
                rends[i].materials[j].SetFloat("_Glossiness", val);
            }
        }
    }

    public void ShiftAlphaCutoff(float val)
    {
        for (int i = 0; i < rends.Length; i++)
        {
            for (int j = 0; j < rends[i].materials.Length; j++)
            {
                rends[i].materials[j].SetFloat("_Cutoff", val);
                // The global value is visible to every shader that declares it. It is set inside
                // the loop, so with no renderers the global keeps its old value.
                Shader.SetGlobalFloat("_DepthDiscardThreshold", val);
            }
        }
    }

    public void ShiftColorBoost(float val)
    {
        for (int i = 0; i < rends.Length; i++)
        {
            for (int j = 0; j < rends[i].materials.Length; j++)
            {
                rends[i].materials[j].SetFloat("_ColorBoost", val);
            }
        }
    }

    /// <summary>
    /// val true means playing. For example, with animSpeed 1.5, pausing applies 1.5 × 0 = 0 and
    /// resuming applies 1.5 × 1 = 1.5.
    /// </summary>
    public void PlayPauseAnimation(bool val)
    {
        animationPaused = !val;

        int boolToMultiply = 1;
        if (!val)
        {
            boolToMultiply = 0;
        }

        if (anim != null)
        {
            // Enumerating an Animation yields one AnimationState per clip, and each gets the same
            // speed.
            foreach (AnimationState state in anim)
            {
                state.speed = animSpeed * boolToMultiply;
            }
        }
        else if (animController != null)
        {
            animController.speed = animSpeed * boolToMultiply;
        }
    }

    /// <summary>
    /// The speed is always stored but applied only while playing. A change made while paused takes
    /// effect on the next PlayPauseAnimation(true).
    /// </summary>
    public void ChangeAnimationSpeed(float val)
    {
        animSpeed = val;

        if (!animationPaused)
        {
            if (anim != null)
            {
                foreach (AnimationState state in anim)
                {
                    state.speed = animSpeed;
                }
            }
            else if (animController != null)
            {
                animController.speed = animSpeed;
            }
        }
    }

    /// <summary>
    /// Uses .material, the first slot only, unlike the Shift methods, which walk every slot. The
    /// null check covers calls made before any model has loaded.
    /// </summary>
    public void ChangeBumpMapIntensity(float val)
    {
        if (rends != null)
        {
            for (int i = 0; i < rends.Length; i++)
            {
                rends[i].material.SetFloat("_BumpScale", val);
            }
        }
    }

    /// <summary>
    /// Puts the bump scale back to 1 and sets the matching controls. GetComponentInChildren returns
    /// the first active match, so these lines act on whichever Slider, InputField and Toggle come
    /// first under each holder.
    /// </summary>
    private void ResetModelAnimAndTextureSettings()
    {
        if (rends != null)
        {
            for (int i = 0; i < rends.Length; i++)
            {
                rends[i].material.SetFloat("_BumpScale", 1);
            }
        }

        objUIHolder.GetComponentInChildren<Slider>().value = 1;
        objUIHolder.GetComponentInChildren<InputField>().text = "1";

        animUIHolder.GetComponentInChildren<Toggle>().isOn = true;
    }

    /// <summary>
    /// Clear the texture according to the type given.
    /// </summary>
    public void ClearTexture(int textureType)
    {
        // The integer from the UI is cast to the enum, so the button's argument is matched by
        // number.
        OpenGLTF.Instance.ClearTexture((OpenGLTF.TextureType)textureType);
    }

    public void SwitchBackground(bool val)
    {
        backdrop.SetActive(val);
    }

    public void SetBackgroundDistance(float val)
    {
        // The value is written straight to the AdjustBackdropSize singleton.
        AdjustBackdropSize.Instance.distanceFromFocalPlane = val;
    }

    /// <summary>
    /// The slider drives yaw, negated. For example, 30 gives a local Y angle of -30 while X and Z
    /// are kept.
    /// </summary>
    public void MoveLightX(float val)
    {
        Vector3 lastDirLightRot = directionalLight.transform.localEulerAngles;
        directionalLight.transform.localEulerAngles = new Vector3(lastDirLightRot.x, -val, lastDirLightRot.z);
    }

    /// <summary>
    /// The slider drives pitch (local X) while Y and Z are kept.
    /// </summary>
    public void MoveLightY(float val)
    {
        Vector3 lastDirLightRot = directionalLight.transform.localEulerAngles;
        directionalLight.transform.localEulerAngles = new Vector3(val, lastDirLightRot.y, lastDirLightRot.z);
    }

    public void ChangeDirectionalIntensity(float val)
    {
        directionalLight.intensity = val;
    }

    public void ChangeAmbientIntensity(float val)
    {
        // Color * float scales all four channels. For example, 0.5 gives (0.5, 0.5, 0.5, 0.5).
        RenderSettings.ambientLight = Color.white * val;
        Debug.Log(RenderSettings.ambientLight);
    }

    /// <summary>
    /// DisableFileButtons and EnableFileButtons switch both file buttons together. The next pair
    /// touches the load button alone.
    /// </summary>
    public void DisableFileButtons()
    {
        saveButton.interactable = false;
        loadButton.interactable = false;
    }

    public void EnableFileButtons()
    {
        saveButton.interactable = true;
        loadButton.interactable = true;
    }

    public void DisableLoadButton()
    {
        loadButton.interactable = false;
    }

    public void EnableLoadButton()
    {
        loadButton.interactable = true;
    }

    /// <summary>
    /// Stored entries are matched to controls by the name of each control's parent. Every matching
    /// entry is applied in list order, so when names repeat, the last entry wins.
    /// </summary>
    public void SetSlidersFromStoredFile(ModelStoredData modelData)
    {
        Slider[] sliders = advancedSettingsHolder.GetComponentsInChildren<Slider>(true);

        for (int i = 0; i < sliders.Length; i++)
        {
            for (int j = 0; j < modelData.storedSliderNames.Count; j++)
            {
                if (modelData.storedSliderNames[j] == sliders[i].transform.parent.name)
                {
                    if (modelData.storedSliderNames[j] == "BackdropDist")
                    {
                        // Stored backdrop distances are scaled by size/5, so this divides by
                        // cameraSize/5. For example, stored 4 with cameraSize 10 gives 4 / 2 = 2.
                        sliders[i].value = modelData.storedSliderValues[j] / (modelData.cameraSize / 5.0f);
                        Debug.Log("Load Slider: " + sliders[i].value);
                        AdjustBackdropSize.Instance.SetLastPosToLoadVal();
                    }
                    else if (sliders[i].transform.parent.gameObject.name == "Decimation")
                    {
                        // The decimation slider ignores the stored value and reads the current
                        // object's setting from Decimation.
                        sliders[i].value = Decimation.Instance.GetSliderValue(OpenGLTF.Instance.activeObject);
                    }
                    else
                    {
                        sliders[i].value = modelData.storedSliderValues[j];
                    }
                }
            }
        }

        InputField[] inputFields = advancedSettingsHolder.GetComponentsInChildren<InputField>(true);

        for (int i = 0; i < inputFields.Length; i++)
        {
            for (int j = 0; j < modelData.storedInputFieldNames.Count; j++)
            {
                if (modelData.storedInputFieldNames[j] == inputFields[i].transform.parent.name)
                {
                    if (modelData.storedInputFieldNames[j] == "BackdropDist")
                    {
                        float loadVal = 0.0f;
                        // Text that doesn't parse as a float is copied through unchanged.
                        if (float.TryParse(modelData.storedInputFieldValues[j], out loadVal))
                        {
                            loadVal = loadVal / (modelData.cameraSize / 5.0f);
                            inputFields[i].text = loadVal.ToString();
                            Debug.Log("Loaded IF: " + loadVal);
                        }
                        else
                        {
                            inputFields[i].text = modelData.storedInputFieldValues[j];
                        }
                    }
                    else if (inputFields[i].transform.parent.gameObject.name == "Decimation")
                    {
                        inputFields[i].text = Decimation.Instance.GetSliderValue(OpenGLTF.Instance.activeObject).ToString();
                    }
                    else
                    {
                        inputFields[i].text = modelData.storedInputFieldValues[j];
                    }
                }
            }
        }

        // The direct isOn write runs any listeners wired to that toggle if its value changes.
        // SetToggleOn then records the mode and clears the other toggles with persistent listeners
        // muted. A shader type with no case here leaves the mode alone.
        switch (modelData.shaderType)
        {
            case ModelStoredData.ShaderTypes.Metallic:
                visualSettingsToggles[0].isOn = true;
                renderBackfaceToggle.gameObject.SetActive(true);
                SetToggleOn(visualSettingsToggles, 0, true);
                SetCustomSettingsHolders(0);
                break;

            case ModelStoredData.ShaderTypes.Specular:
                visualSettingsToggles[1].isOn = true;
                renderBackfaceToggle.gameObject.SetActive(true);
                SetToggleOn(visualSettingsToggles, 1, true);
                SetCustomSettingsHolders(1);
                break;

            case ModelStoredData.ShaderTypes.VertexColor:
                visualSettingsToggles[2].isOn = true;
                renderBackfaceToggle.gameObject.SetActive(false);
                SetToggleOn(visualSettingsToggles, 2, true);
                SetCustomSettingsHolders(2);
                break;

            default:
                break;
        }

        // These two are set last, so their listeners see the controls already restored.
        backdropToggle.isOn = modelData.usingBackdrop;
        renderBackfaceToggle.isOn = modelData.renderingBackface;
    }

    /// <summary>
    /// Clears the passed lists and refills them, one entry per Slider and per InputField under
    /// parent. Names come from each control's parent, which SetSlidersFromStoredFile uses for
    /// matching.
    /// </summary>
    private void SetListsToSlidersAndInputFields(
        List<string> sliderNames, List<float> sliderValues, List<string> ifNames, List<string> ifValues, GameObject parent)
    {
        Slider[] sliders = parent.GetComponentsInChildren<Slider>(true);

        if (sliderNames == null)
        {
            sliderNames = new List<string>();
        }

        if (sliderValues == null)
        {
            sliderValues = new List<float>();
        }

        sliderNames.Clear();
        sliderValues.Clear();
        for (int i = 0; i < sliders.Length; i++)
        {
            sliderNames.Add(sliders[i].transform.parent.name);
            if (sliders[i].transform.parent.name == "BackdropDist")
            {
                // Inverse of the load scaling. For example, slider 2 with size 10 saves 2 × 2 = 4,
                // and loading with cameraSize 10 gives 2 again.
                sliderValues.Add(sliders[i].value * (LookingGlass.Holoplay.Instance.size / 5.0f));
                Debug.Log("Saved Slider: " + sliderValues[sliderValues.Count - 1]);
            }
            else
            {
                sliderValues.Add(sliders[i].value);
            }
        }

        InputField[] inputfields = parent.GetComponentsInChildren<InputField>(true);

        if (ifNames == null)
        {
            ifNames = new List<string>();
        }

        if (ifValues == null)
        {
            ifValues = new List<string>();
        }

        ifNames.Clear();
        ifValues.Clear();
        for (int i = 0; i < inputfields.Length; i++)
        {
            ifNames.Add(inputfields[i].transform.parent.name);
            if (inputfields[i].transform.parent.name == "BackdropDist")
            {
                float saveVal = 0.0f;
                // When parsing fails, saveVal is 0 and the raw text is saved, so the log shows 0.
                if (float.TryParse(inputfields[i].text, out saveVal))
                {
                    saveVal = saveVal * (LookingGlass.Holoplay.Instance.size / 5.0f);
                    ifValues.Add(saveVal.ToString());
                }
                else
                {
                    ifValues.Add(inputfields[i].text);
                }
                Debug.LogWarning("Saved IF: " + saveVal);
            }
            else
            {
                ifValues.Add(inputfields[i].text);
            }
        }
    }

	/// <summary>
	/// Copies the current panel state into modelData: control lists, backdrop and backface flags,
	/// and the selected mode.
	/// </summary>
	public void SetModelData(ModelStoredData modelData)
    {
        SetListsToSlidersAndInputFields(modelData.storedSliderNames, modelData.storedSliderValues, modelData.storedInputFieldNames, modelData.storedInputFieldValues, advancedSettingsHolder);

        modelData.usingBackdrop = backdropToggle.isOn;
        modelData.renderingBackface = renderBackfaceToggle.isOn;

        // Relies on activeMaterialToggle having been set through SetToggleOn or SetActiveMaterial.
        modelData.shaderType = (ModelStoredData.ShaderTypes)activeMaterialToggle;
    }

    /// <summary>
    /// Restores the controls to their Awake defaults, except decimation, which is read from the
    /// current object. It then selects specular-glossiness and turns the backface and backdrop
    /// toggles off.
    /// </summary>
    public void ResetDefaultValues()
    {
        Slider[] sliders = advancedSettingsHolder.GetComponentsInChildren<Slider>(true);

        for (int i = 0; i < sliders.Length; i++)
        {
            // The decimation slider is recognised by its parent's name.
            if (sliders[i].transform.parent.gameObject.name == "Decimation")
            {
                sliders[i].value = Decimation.Instance.GetSliderValue(OpenGLTF.Instance.activeObject);
                Debug.LogWarning("HEY we're setting decimation slider: " + sliders[i].value);
            }
            else
            {
                float lookupVal = 0.0f;
                // Controls that were not under the holder in Awake have no entry and keep their
                // current values.
                if (defaultSliderValues.TryGetValue(sliders[i], out lookupVal))
                {
                    sliders[i].value = lookupVal;
                }
            }
        }

        InputField[] inputFields = advancedSettingsHolder.GetComponentsInChildren<InputField>(true);

        for (int i = 0; i < inputFields.Length; i++)
        {
            string lookupText;
            if (inputFields[i].transform.parent.gameObject.name == "Decimation")
            {
                inputFields[i].text = Decimation.Instance.GetSliderValue(OpenGLTF.Instance.activeObject).ToString();
            }
            else if (defaultInputFieldValues.TryGetValue(inputFields[i], out lookupText))
            {
                inputFields[i].text = lookupText;
            }
        }

        // Direct writes run the toggles' listeners for every value that changes, before
        // SetToggleOn records the mode silently.
        visualSettingsToggles[0].isOn = false;
        visualSettingsToggles[1].isOn = true;
        visualSettingsToggles[2].isOn = false;

        renderBackfaceToggle.isOn = false;

        SetToggleOn(visualSettingsToggles, 1, true);
        SetCustomSettingsHolders(1);

        backdropToggle.isOn = false;
    }

    /// <summary>
    /// Sets the active toggle and, when resetOthers is true, clears the rest. Persistent
    /// (inspector-assigned) listeners are turned off around each isOn write, so they do not run.
    /// Listeners added in code still fire.
    /// </summary>
    private void SetToggleOn(Toggle[] allToggles, int activeToggleIndex, bool resetOthers)
    {
        SetActiveMaterial(activeToggleIndex);

        if (allToggles != null)
        {
            for (int i = 0; i < allToggles.Length; i++)
            {
                for (int persistentEventListener = 0; persistentEventListener < allToggles[i].onValueChanged.GetPersistentEventCount(); persistentEventListener++)
                {
                    allToggles[i].onValueChanged.SetPersistentListenerState(persistentEventListener, UnityEventCallState.Off);
                }

                if (i == activeToggleIndex)
                {
                    allToggles[i].isOn = true;
                }
                else if (resetOthers)
                {
                    allToggles[i].isOn = false;
                }

                for (int persistentEventListener = 0; persistentEventListener < allToggles[i].onValueChanged.GetPersistentEventCount(); persistentEventListener++)
                {
                    // Listeners are put back to EditorAndRuntime whatever state they had before.
                    allToggles[i].onValueChanged.SetPersistentListenerState(persistentEventListener, UnityEventCallState.EditorAndRuntime);
                }
            }
        }
    }

    /// <summary>
    /// Activates the holder at activeToggleIndex and hides the others. It then invokes
    /// onValueChanged for every Slider and then every Toggle inside the active holder with their
    /// current values, so their handlers run with what the UI shows.
    /// </summary>
    private void SetCustomSettingsHolders(int activeToggleIndex)
    {
        if (customSettingsHolders != null)
        {
            for (int i = 0; i < customSettingsHolders.Length; i++)
            {
                if (i == activeToggleIndex)
                {
                    customSettingsHolders[i].SetActive(true);

                    Selectable[] selectables = customSettingsHolders[i].GetComponentsInChildren<Selectable>(true);
                    List<Toggle> toggles = new List<Toggle>();
                    List<Slider> sliders = new List<Slider>();

                    for (int j = 0; j < selectables.Length; j++)
                    {
                        // Compares exact types, so classes derived from Toggle or Slider are not
                        // collected.
                        if (selectables[j].GetType() == typeof(Toggle))
                        {
                            toggles.Add((Toggle)selectables[j]);
                        }
                        else if (selectables[j].GetType() == typeof(Slider))
                        {
                            sliders.Add((Slider)selectables[j]);
                        }
                    }

                    for (int j = 0; j < sliders.Count; j++)
                    {
                        sliders[j].onValueChanged.Invoke(sliders[j].value);
                    }

                    for (int j = 0; j < toggles.Count; j++)
                    {
                        toggles[j].onValueChanged.Invoke(toggles[j].isOn);
                    }
                }
                else
                {
                    customSettingsHolders[i].SetActive(false);
                }
            }
        }
    }
}
