/*
 * Drives the model viewer's on-screen controls. At start it picks a device type from the Holoplay
 * calibration serial, restores saved quality, interpolation and timeout settings into both the
 * toggles and Holoplay/OpenGLTF, and fades out the start overlay. OpenGLTF load events show an
 * animated loading label and lock the advanced settings toggle while a model loads, and a
 * successful load resets the folder used by the texture pickers. File panels open models and
 * per-channel OBJ textures, and the texture pickers reopen in the last folder chosen. Settings
 * changes are written to PlayerPrefs so SetInitialValues can restore them on the next start.
 */
using System;
using System.Collections;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using LookingGlass;
using PygmyMonkey.FileBrowser;
using UnityEngine.Events;

using Debug=UnityEngine.Debug;
using Time=UnityEngine.Time;

public class LocalLoadUI : MonoBehaviour {

    [SerializeField]
    private GameObject uiHolder;
    [SerializeField]
    private GameObject advancedSettingsHolder;
    [SerializeField]
    private Toggle advancedSettingsButton;
    [SerializeField]
    private Button openButton;
    [SerializeField]
    private Text loadingText;
    [SerializeField]
    private GameObject qualitySettingsTab;
    [SerializeField]
    private Toggle[] qualitySettingsToggles;
    [SerializeField]
    private Slider[] qualitySettingsSliders;
    [SerializeField]
    private Toggle[] optimizationSettingsToggles;
    [SerializeField]
    private Image startOverlay;
    [SerializeField]
    private Toggle useTimeoutToggle;

    /// <summary>
    /// Makes Update skip one frame after ActivateLoadingText, so the "Unzipping" label is shown
    /// before the ellipsis animation can replace it.
    /// </summary>
    private bool loadingTextFirstFrame = true;

    private bool loading = false;
    /// <summary>
    /// Number of dots currently shown, cycling 0 to 3.
    /// </summary>
    private int ellipsisNumber = 0;
    /// <summary>
    /// Seconds since the label was last redrawn, compared against ellipsisTime.
    /// </summary>
    private float ellipsisTimer = 0;
    [SerializeField]
    private float ellipsisTime = 0.3f;

    /// <summary>
    /// Extension filters passed to the model file panel.
    /// </summary>
    [SerializeField]
    private string[] acceptedExtensions;
    [SerializeField]
    private string[] acceptedTextureExtensions;
    /// <summary>
    /// True until the first model panel opens, so only that first panel starts in
    /// OpenGLTF.DataPath; later panels get a null start folder.
    /// </summary>
    [NonSerialized]
    private bool goToStartFolder = true;
    /// <summary>
    /// Start folder shared by all four texture pickers. It is set to the model's path when a model
    /// finishes loading and to the folder of each texture picked, and stays null until then.
    /// </summary>
    private string textureFolderPath = null;
    private bool fileExplorerOpen = false;

    /// <summary>
    /// Its integer value selects the block of quilt presets in SetQualityLevel.
    /// </summary>
    private DeviceType deviceType = DeviceType.Portrait;

    /// <summary>
    /// The device type must be settled before SetInitialValues, which offsets the quality preset by
    /// it.
    /// </summary>
    private void Start() {
        string dName = Holoplay.Instance.cal.serial.ToLower();
        // Matches substrings of the lower-cased serial, and a serial containing neither "port" nor
        // "8k" is treated as FourK. Only the portrait case also changes the near clip factor.
        if (dName.Contains("port")) {
            deviceType = DeviceType.Portrait;
            Holoplay.Instance.nearClipFactor = 0.75f;
        } else if (dName.Contains("8k")) {
            deviceType = DeviceType.EightK;
        } else {
            deviceType = DeviceType.FourK;
        }
        
        SetInitialValues();
        qualitySettingsTab.SetActive(false);
        StartCoroutine(StartFade());
    }

    /// <summary>
    /// Waits half a second and hides the advanced settings panel. It then lowers the overlay alpha
    /// by 0.1 every 0.05 s, which from full opacity takes about ten steps (roughly half a second),
    /// and finally deactivates the overlay.
    /// </summary>
    IEnumerator StartFade() {
        yield return new WaitForSeconds(0.5f);
        advancedSettingsHolder.SetActive(false);
        while (startOverlay.color.a > 0) {
            startOverlay.color -= new Color(0, 0, 0, 0.1f);
            yield return new WaitForSeconds(0.05f);
        }
        startOverlay.gameObject.SetActive(false);
    }

    /// <summary>
    /// While a model loads, only the ellipsis animation runs and Ctrl+O is ignored. The UI toggle
    /// below is checked in every case.
    /// </summary>
    private void Update() {
        if (loading) {
            if (loadingTextFirstFrame) { // Don't update immediately after being enabled
                loadingTextFirstFrame = false;
                return;
            }
            // Each time the timer passes ellipsisTime the dot count advances 0→1→2→3→0, and unused
            // slots stay spaces so the label keeps a fixed width; at count 2 the text is
            // "Loading.. ".
            if (ellipsisTimer > ellipsisTime) {
                ellipsisNumber = (ellipsisNumber + 1) % 4;
                char[] periods = new char[] { ' ', ' ', ' ' };
                for (int i = 0; i < ellipsisNumber; i++) {
                    periods[i] = '.';
                }
                loadingText.text = "Loading" + new string(periods);
                ellipsisTimer = 0;
            }
            ellipsisTimer += Time.deltaTime;
        }else if (Input.GetKeyDown(KeyCode.O)) {
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
                OpenLocalFile();
            }   
        }

        // Toggle UI on or off (can be used on camera)
        if (ButtonManager.GetButtonDown(ButtonType.SQUARE) || Input.GetKeyDown(KeyCode.Tab)) {
            // The square button or Tab flips the panel. CloseUI and OpenUI also play the matching
            // sound and set the open button.
            if (uiHolder.activeSelf) {
                CloseUI();
            }
            else {
                OpenUI();
            }
        }
    }

    public void SetUpSecondCamera() {
        ExtendedUI extendedUI = GetComponent<ExtendedUI>();
    }

    /// <summary>
    /// A load start locks the advanced settings and shows the label. A failure or a success hides
    /// the label and unlocks the toggle, and only a success resets the texture folder. OnDisable
    /// removes the same handlers so a disabled panel stops receiving these events.
    /// </summary>
    private void OnEnable() {
        OpenGLTF.Instance.startModelLoading += DisableAdvancedSetting;
        OpenGLTF.Instance.startModelLoading += ActivateLoadingText;
        OpenGLTF.Instance.onModelFail += DeactivateLoadingText;
        OpenGLTF.Instance.onModelFail += EnableAdvancedSettings;
        OpenGLTF.Instance.onModelLoaded += DeactivateLoadingText;
        OpenGLTF.Instance.onModelLoaded += EnableAdvancedSettings;
        OpenGLTF.Instance.onModelLoaded += SetTexturePathToModel;
    }

    private void OnDisable() {
        OpenGLTF.Instance.startModelLoading -= DisableAdvancedSetting;
        OpenGLTF.Instance.startModelLoading -= ActivateLoadingText;
        OpenGLTF.Instance.onModelFail -= DeactivateLoadingText;
        OpenGLTF.Instance.onModelFail -= EnableAdvancedSettings;
        OpenGLTF.Instance.onModelLoaded -= DeactivateLoadingText;
        OpenGLTF.Instance.onModelLoaded -= EnableAdvancedSettings;
        OpenGLTF.Instance.onModelLoaded -= SetTexturePathToModel;
    }

    /// <summary>
    /// The open button is clickable only while the panel is hidden, so it cannot reopen a panel
    /// that is already open.
    /// </summary>
    public void CloseUI() {
        uiHolder.SetActive(false);
        AudioManager.Instance.PlayClip(AudioTypes.HIDE_CONTROLS, 1);
        openButton.interactable = true;
    }

    public void OpenUI() {
        uiHolder.SetActive(true);
        AudioManager.Instance.PlayClip(AudioTypes.SHOW_CONTROLS, 1);
        openButton.interactable = false;
    }

    public void OpenAdvancedSettings(bool val) {
        advancedSettingsHolder.SetActive(val);
    }

    private void EnableAdvancedSettings() {
        advancedSettingsButton.interactable = true;
    }

    /// <summary>
    /// Unchecks and locks the toggle and hides its panel, so settings cannot be changed while a
    /// model loads. EnableAdvancedSettings only unlocks the toggle and leaves the panel closed.
    /// </summary>
    private void DisableAdvancedSetting() {
        advancedSettingsButton.isOn = false;
        advancedSettingsButton.interactable = false;
        advancedSettingsHolder.SetActive(false);
    }

    /// <summary>
    /// Starts with "Unzipping". Update replaces it with the "Loading" ellipsis text once the
    /// skipped first frame is over and the timer passes ellipsisTime.
    /// </summary>
    private void ActivateLoadingText() {
        loading = true;
        loadingTextFirstFrame = true;
        loadingText.text = "Unzipping";
        loadingText.gameObject.SetActive(true);
    }
    private void DeactivateLoadingText() {
        loading = false;
        loadingText.gameObject.SetActive(false);
    }

    /// <summary>
    /// Removal needs more than one child under OpenGLTF, so the last model can't be deleted, and it
    /// is refused while the active object is in Decimation's queue. Otherwise the user must confirm
    /// before DeleteModel runs.
    /// </summary>
    public void RemoveObject() {
        if (OpenGLTF.Instance.transform.childCount > 1) {
            for (int i = 0; i < Decimation.Instance.decimateOrder.Count; i++) {
                if (Decimation.Instance.decimateOrder[i].model == OpenGLTF.Instance.activeObject) {
                    OpenGLTF.Instance.FireAlert("This object is queued for decimation. Please clear it from the list of decimations in the top right before removing.", null, "OK");
                    return;
                }
            }
            OpenGLTF.Instance.FireAlert("Are you sure you want to remove this model?", DeleteModel, "Yes", null, "No");
        }
        else {
            OpenGLTF.Instance.FireAlert("There must be at least two loaded models to delete one.", null, "OK");
        }
    }

    /// <summary>
    /// Callback for the confirmation alert; the deletion itself is done by the ModelControls
    /// component on the same GameObject.
    /// </summary>
    private void DeleteModel() {
        GetComponent<ModelControls>().DeleteModel();
    }

    /// <summary>
    /// Shows the cursor for the file panel. The callback refocuses the 3D cursor even on cancel,
    /// and only a picked file is passed to OpenGLTF.OpenModel.
    /// </summary>
    public void OpenLocalFile() {
        Debug.Log("OPENING LOCAL FILE!");
        Cursor.visible = true;
        Debug.Log(OpenGLTF.Instance.DataPath);
        string path = null;
        if (goToStartFolder) {
            path = OpenGLTF.Instance.DataPath;
            goToStartFolder = false;
        }
        FileBrowser.OpenFilePanel("Open Model", path, acceptedExtensions, null, delegate (bool canceled, string filePath) {
            if(Cursor3D.Instance != null) {
                Cursor3D.Instance.Refocused();
            }
            if (canceled) {
                Debug.Log("[Open File] Canceled");
                return;
            }
            Debug.Log("Load path extension: " + System.IO.Path.GetExtension(filePath));
            OpenGLTF.Instance.OpenModel(filePath);
            Debug.Log("[Open File] Selected file: " + filePath);
        });
    }

    /// <summary>
    /// Runs on onModelLoaded so the next texture picker opens at the newly loaded model's path.
    /// </summary>
    private void SetTexturePathToModel() {
        textureFolderPath = OpenGLTF.Instance.activeObjectPath;
    }

    /// <summary>
    /// Shows the hint only when the current model is an OBJ; other formats get no alert.
    /// </summary>
    public void ObjTextureOption() {
        if (OpenGLTF.Instance.isOBJ) {
            OpenGLTF.Instance.FireAlert("No .mtl file found. Make sure the name of the .mtl file matches your obj. You can set textures manually in Advanced Settings in the Material tab.", null, "OK");
        }
    }

    /// <summary>
    /// The four texture pickers differ only in the TextureType given to LoadTextureForOBJ. Each
    /// stores the chosen file's directory, so the next picker of any kind opens there.
    /// </summary>
    public void OpenTextureFile() {
        Cursor.visible = true;
        FileBrowser.OpenFilePanel("Open Texture", textureFolderPath, acceptedTextureExtensions, null, delegate (bool canceled, string filePath) {
            if (Cursor3D.Instance != null) {
                Cursor3D.Instance.Refocused();
            }
            if (canceled) {
                Debug.Log("[Open File] Canceled");
                return;
            }
            Debug.Log("Load path extension: " + System.IO.Path.GetExtension(filePath));
            textureFolderPath = System.IO.Path.GetDirectoryName(filePath);
            Debug.Log(textureFolderPath);
            OpenGLTF.Instance.LoadTextureForOBJ(filePath, OpenGLTF.TextureType.Albedo);
            Debug.Log("[Open File] Selected file: " + filePath);
        });
    }
    /// <summary>
    /// Same flow as OpenTextureFile, loading into the emissive channel.
    /// </summary>
    public void OpenEmissiveMapFile() {
        Cursor.visible = true;
        FileBrowser.OpenFilePanel("Open Texture", textureFolderPath, acceptedTextureExtensions, null, delegate (bool canceled, string filePath) {
            if (Cursor3D.Instance != null) {
                Cursor3D.Instance.Refocused();
            }
            if (canceled) {
                return;
            }
            Debug.Log("Load path extension: " + System.IO.Path.GetExtension(filePath));
            textureFolderPath = System.IO.Path.GetDirectoryName(filePath);
            Debug.Log(textureFolderPath);
            OpenGLTF.Instance.LoadTextureForOBJ(filePath, OpenGLTF.TextureType.Emissive);
            Debug.Log("[Open File] Selected file: " + filePath);
        });
    }
    /// <summary>
    /// Same flow as OpenTextureFile, loading into the normal channel.
    /// </summary>
    public void OpenNormalMapFile() {
        Cursor.visible = true;
        FileBrowser.OpenFilePanel("Open Texture", textureFolderPath, acceptedTextureExtensions, null, delegate (bool canceled, string filePath) {
            if (Cursor3D.Instance != null) {
                Cursor3D.Instance.Refocused();
            }
            if (canceled) {
                return;
            }
            Debug.Log("Load path extension: " + System.IO.Path.GetExtension(filePath));
            textureFolderPath = System.IO.Path.GetDirectoryName(filePath);
            Debug.Log(textureFolderPath);
            OpenGLTF.Instance.LoadTextureForOBJ(filePath, OpenGLTF.TextureType.Normal);
            Debug.Log("[Open File] Selected file: " + filePath);
        });
    }

    /// <summary>
    /// Same flow as OpenTextureFile, loading into the specular channel.
    /// </summary>
    public void OpenSpecularMapFile() {
        Cursor.visible = true;
        FileBrowser.OpenFilePanel("Open Texture", textureFolderPath, acceptedTextureExtensions, null, delegate (bool canceled, string filePath) {
            if (Cursor3D.Instance != null) {
                Cursor3D.Instance.Refocused();
            }
            if (canceled) {
                Debug.Log("[Open File] Canceled");
                return;
            }
            Debug.Log("Load path extension: " + System.IO.Path.GetExtension(filePath));
            textureFolderPath = System.IO.Path.GetDirectoryName(filePath);
            OpenGLTF.Instance.LoadTextureForOBJ(filePath, OpenGLTF.TextureType.Specular);
            Debug.Log("[Open File] Selected file: " + filePath);
        });
    }

    public void SetQualityTabActiveStatus(bool val) {
        qualitySettingsTab.SetActive(val);
    }

    /// <summary>
    /// The saved value is the device-independent level, and the device offset is applied only to
    /// the preset. Example: level 1 on a Portrait device (enum value 1) gives preset 1 + 3 = 4.
    /// </summary>
    public void SetQualityLevel(int level) {
        // Graphics Level 
        PlayerPrefs.SetInt("GraphicsLevel", level);
        level += (int)deviceType * 3; // Each device type spans 3 quilt presets
        Holoplay.Instance.SetQuiltPreset((Quilt.Preset)level);
    }

    /// <summary>
    /// The level is cast straight to ViewInterpolationType, so toggle indices must follow that
    /// enum's order. SetupQuilt is then called to apply the new interpolation.
    /// </summary>
    public void SetOptimizationLevel(int level) {
        Holoplay.Instance.viewInterpolation = (Holoplay.ViewInterpolationType)level;
        Holoplay.Instance.SetupQuilt();
        PlayerPrefs.SetInt("OptimizationLevel", level);
    }

    public void TimeoutInSeconds(float val) {
        OpenGLTF.Instance.timeoutAmount = val;
        Debug.Log("Timeout time: " + OpenGLTF.Instance.timeoutAmount);
        PlayerPrefs.SetFloat("TimeoutAmount", val);
    }

    /// <summary>
    /// Stored as 1 or 0 because PlayerPrefs has no bool type. SetInitialValues reads it with a
    /// default of 1, so the timeout is on unless it has been turned off.
    /// </summary>
    public void UseTimeout(bool val) {
        OpenGLTF.Instance.useTimeout = val;
        if (val) {
            PlayerPrefs.SetInt("UseTimeout", 1);
        }
        else {
            PlayerPrefs.SetInt("UseTimeout", 0);
        }
    }

    public void HoldSprite() {

    }

    private void SetInitialValues() {
        // When the "Ran1.2" flag is missing, every saved preference is wiped once and the flag is
        // set. Any values saved before the flag existed are therefore discarded, and later runs
        // keep what they save.
        if (PlayerPrefs.GetInt("Ran1.2", 0) == 0) {
            PlayerPrefs.DeleteAll();
            PlayerPrefs.SetInt("Ran1.2", 1);
        }
        // Defaults to level 1 when nothing is saved, and an EightK device always uses level 2.
        // Only the toggle at index level % 3 is switched on, and SetQualityLevel then applies the
        // preset and saves the level. For EightK that means toggle 2 and preset 2 + 6 = 8.
        int level = PlayerPrefs.GetInt("GraphicsLevel", 1);
        if (deviceType == DeviceType.EightK) {
            level = 2;
        }
        for (int i = 0; i < qualitySettingsToggles.Length; i++) {
            if (i == level % 3) {
                qualitySettingsToggles[i].isOn = true;
                break;
            }
        }
        SetQualityLevel(level);
        // Restores interpolation directly rather than through SetOptimizationLevel. The matching
        // toggle is switched on only if that index exists.
        int optimizationLevel = PlayerPrefs.GetInt("OptimizationLevel", 1);
        for (int i = 0; i < optimizationSettingsToggles.Length; i++) {
            if (i == optimizationLevel) {
                optimizationSettingsToggles[i].isOn = true;
                break;
            }
        }
        Holoplay.Instance.viewInterpolation = (Holoplay.ViewInterpolationType)optimizationLevel;
        Holoplay.Instance.SetupQuilt();
        if (PlayerPrefs.GetInt("UseTimeout", 1) == 1) {
            useTimeoutToggle.isOn = true;
        }
        else {
            useTimeoutToggle.isOn = false;
        }
        // The first slider is the timeout slider, defaulting to 30 when no value has been saved.
        qualitySettingsSliders[0].value = PlayerPrefs.GetFloat("TimeoutAmount", 30);
    }

    /// <summary>
    /// Declaration order gives FourK 0, Portrait 1 and EightK 2, the values that SetQualityLevel
    /// multiplies by 3.
    /// </summary>
    private enum DeviceType
    {
        FourK,
        Portrait,
        EightK
    };
}
