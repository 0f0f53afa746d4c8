using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Small script that handles the help UI open and close (closeing is accessible from the X in the top corner)
/// </summary>
public class HelpUI : MonoBehaviour {
	[SerializeField]
	private GameObject helpUIHolder;
	[SerializeField]
	private Button helpButton;
	[SerializeField]
	private GameObject instructionsHolder;
	[SerializeField]
	private GameObject decimationHolder;

	[SerializeField]
	private Text versionNumberText;

	/// <summary>
	/// Formats the version as "vX.Y.Z", so (1,2,3) shows "v1.2.3".
	/// </summary>
	private void Awake() {
		Vector3Int version = VersionNumber.version;
		versionNumberText.text = "v" + version.x + "." + version.y + "." + version.z;
	}

	public void OpenHelpUI() {
		helpUIHolder.SetActive(true);
		AudioManager.Instance.PlayClip(AudioTypes.SHOW_CONTROLS);
		helpButton.interactable = false;
	}
	public void CloseHelpUI() {
		helpUIHolder.SetActive(false);
		AudioManager.Instance.PlayClip(AudioTypes.HIDE_CONTROLS);
		helpButton.interactable = true;
	}

	public void ShowInstructionsButtons(bool val) {
		instructionsHolder.SetActive(val);
	}
	public void ShowDecimationStatus(bool val) {
		decimationHolder.SetActive(val);
	}
}
