/*
 * Saves the loaded model's camera pose, model transform and visual settings as JSON named after
 * the model with _VisualSettings.json appended, and applies such a file each time a model finishes
 * loading. A model with no path uses the streaming assets folder, and loading there looks for
 * DefaultModel_VisualSettings.json. When no file matches, fresh data is created and the UI and
 * model positions reset; otherwise ModelControls and AdvancedSettingUI take the stored values.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;

//THIS CLASS SAVES THE SETTINGS OF THE CURRENTLY LOADED MODEL AND SAVES FILE.
//IT ALSO LOADS IN THE FILE VISUAL SETTINGS FILE IF ITS SUCCESSFUL AND 
//APPLIES VALUES TO LOADED MODEL.

public class LoadAndSaveModelData : MonoBehaviour
{
    /// <summary>
    /// Static, and holds the data from the last load; it stays null until a model has loaded, and
    /// SaveCurrentModelData reads it.
    /// </summary>
    public static ModelStoredData currentModelData;

    AdvancedSettingUI advancedSettings;
    ModelControls modelControls;

    private void Start()
    {
        // Both helpers are expected on the same GameObject.
        advancedSettings = this.GetComponent<AdvancedSettingUI>();

        modelControls = this.GetComponent<ModelControls>();

    }

    private void OnEnable()
    {
        OpenGLTF.Instance.onModelLoaded += LoadDataWithModel;
    }

    private void OnDisable()
    {
        OpenGLTF.Instance.onModelLoaded -= LoadDataWithModel;

    }

    public void SaveCurrentModelData()
    {
        // Transforms are captured first, then the UI values, and only then is the data serialised.
        currentModelData.SetCameraAndModel(LookingGlass.Holoplay.Instance.transform, OpenGLTF.Instance.activeObject.transform.parent);
        advancedSettings.SetModelData(currentModelData);
        Debug.Log(JsonUtility.ToJson(currentModelData));

        if (OpenGLTF.Instance.activeObjectPath == "")
        {
            SaveStoredDataToFile(Application.streamingAssetsPath, currentModelData);
        }
        else
        {
            // Resolves the model path to a full path so the file is written beside the model.
            DirectoryInfo dir = new DirectoryInfo(OpenGLTF.Instance.activeObjectPath);
            SaveStoredDataToFile(dir.FullName, currentModelData);
        }
    }

    public void LoadDataWithModel()
    {
        //Load visual settings for current model. If file isn't there. Load in what values they are at currrently.
        if (OpenGLTF.Instance.activeObjectPath == "")
        {
            currentModelData = LoadStoredData(Application.streamingAssetsPath, "DefaultModel");
        }
        else
        {
            currentModelData = LoadStoredData(OpenGLTF.Instance.activeObjectPath, OpenGLTF.Instance.activeObjectName);
        }

        advancedSettings.EnableFileButtons();

        if (currentModelData == null)
        {
            // Fresh data is named after the model, and loading is turned off because no file
            // exists yet.
            currentModelData = new ModelStoredData(OpenGLTF.Instance.activeObjectName + "_VisualSettings.json");
            advancedSettings.DisableLoadButton();

            advancedSettings.ResetDefaultValues();
            modelControls.SetPositionsFromFile(null);
            return;
        }

        //Assign loaded in values
        try
        {
            modelControls.SetPositionsFromFile(currentModelData);
            advancedSettings.SetSlidersFromStoredFile(currentModelData);
        }
        catch
        {
            OpenGLTF.Instance.FireAlert("There was an error loading the visual settings for your model.", null, "OK", null, "");
        }
    }

    public ModelStoredData LoadStoredData(string modelPath, string name)
    {
        ModelStoredData loadedData = null;

        DirectoryInfo info = new DirectoryInfo(modelPath);
        // Lists only the top level of the folder and compares names exactly; the first match is
        // read and parsed, and null comes back when none matches.
        FileInfo[] fileInfo = info.GetFiles();

        for (int i = 0; i < fileInfo.Length; i++)
        {
            if (fileInfo[i].Name == name + "_VisualSettings.json")
            {
                string loadPath = fileInfo[i].FullName;
                Debug.Log(loadPath);

                StreamReader reader = new StreamReader(loadPath);
                string json = reader.ReadToEnd();
                reader.Close();

                Debug.Log(json);

                loadedData = JsonUtility.FromJson<ModelStoredData>(json);
                break;
            }

        }
        return loadedData;
    }

    public void SaveStoredDataToFile(string directoryPath, ModelStoredData data)
    {
        string json = JsonUtility.ToJson(data);

        // With append set to false, any existing file of the same name is overwritten.
        StreamWriter writer = new StreamWriter(Path.Combine(directoryPath, data.fileName), false);
        writer.Write(json);

        writer.Close();
    }
}
