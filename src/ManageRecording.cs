using UnityEngine;
using UnityEngine.UI;
using LookingGlass;
using System.Collections;
using System.IO;

/// <summary>
/// Records a quilt video for up to maxRecordTime seconds and saves videos and screenshots to
/// Documents/3D Model Importer.
/// </summary>
public class ManageRecording : MonoBehaviour {
    [SerializeField]
    private float maxRecordTime = 10; // Amount of time to record for
    [SerializeField]
    private HoloplayRecorder recorder; // video recorder
    [SerializeField]
    private GameObject recordButton; // button object to record
    [SerializeField]
    private GameObject recordingButton; // button object to end recording

    private bool recording = true; // if the screen is currently recording
    private Text recordingText; // Text on the button that ends the recording (ie "STOP RECORDING (4)")
    private float timer; // Records time currently left in recording
    private bool recordingStop; // If the recording has ended

    private string recordingsFilePath;

    private void Awake() {
        recorder.enabled = false;
        recordingText = recordingButton.GetComponentInChildren<Text>();
        timer = maxRecordTime;
        // The folder is created on Awake so the recorder and screenshots always have a folder to
        // write to.
        recordingsFilePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "3D Model Importer");
        if (!Directory.Exists(recordingsFilePath)) {
            Debug.Log("Doesn't Exist! " + recordingsFilePath);
            Directory.CreateDirectory(recordingsFilePath);
        }
        recorder.outputFolder = recordingsFilePath;
    }

    private void Update() {
        if (recorder.enabled && !recordingStop) { // if user is recording and only if it hasn't ended
            // Rounding up shows 10 until a full second has passed and never shows 0 while
            // recording.
            int numText = Mathf.CeilToInt(timer);
            recordingText.text = "STOP RECORDING (" + numText + ")"; // update recording text
            timer -= Time.deltaTime; // Run down the timer
            if (timer <= 0) { // Timer finished (actual time recording)
                QueueStop(); // Stop recording
            }
        }
    }

    /// <summary>
    /// Give a one frame delay
    /// </summary>
    /// <returns></returns>
    IEnumerator StopRecording() {
        // Waits one frame after "PROCESSING..." is set, so that text is drawn before the recorder
        // is disabled.
        yield return null;
        recorder.enabled = false;
        recordButton.SetActive(true);
        recordingButton.SetActive(false);
    }

    public void StartRecording() {
        recorder.enabled = true;
        timer = maxRecordTime;
        recordButton.SetActive(false);
        recordingButton.SetActive(true);
        recordingStop = false;
    }

    public void QueueStop() {
        recordingText.text = "PROCESSING...";
        // Set before the coroutine runs so Update stops counting down and cannot queue the stop
        // twice.
        recordingStop = true;
        StartCoroutine(StopRecording());
        OpenGLTF.Instance.FireAlert("Quilt video saved. You can find it at " + recordingsFilePath + ".", null, "OK");

    }

    public void CaptureScreenshot() {
        // The capture uses the current quilt width and height, so its size follows the active
        // quality preset.
        Holoplay.Instance.TakeScreenShot(Holoplay.Instance.quiltRT, Holoplay.Instance.quiltSettings.quiltWidth, Holoplay.Instance.quiltSettings.quiltHeight, recordingsFilePath);
        OpenGLTF.Instance.FireAlert("Captured screenshot. You can find it at " + recordingsFilePath + ".", null, "OK");
    }
}
