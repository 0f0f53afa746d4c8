using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Alert panel that drops in via the "ComeDown" trigger and leaves via "GoUp". Children must be
/// ordered prompt text, confirm button, reject button.
/// </summary>
public class AlertWindow : MonoBehaviour {
	private Text promptText;
	private Button confirmButton;
	private Button rejectButton;
	private Animator anim;

	private string prompt;
	private string confirmText;
	private string rejectText;

	private void Awake() {
		anim = GetComponent<Animator>();
		promptText = transform.GetChild(0).GetComponent<Text>();
		confirmButton = transform.GetChild(1).GetComponent<Button>();
		rejectButton = transform.GetChild(2).GetComponent<Button>();
	}

	/// <summary>
	/// Confirm always closes the alert, even with a null confirmFunction. The reject button is
	/// shown when either a reject function or reject text is given.
	/// </summary>
	public void SetAlert(string text, UnityAction confirmFunction, string confirmText, UnityAction rejectFunction = null, string rejectText = "") {
		prompt = text;
		this.confirmText = confirmText;
		this.rejectText = rejectText;

		confirmButton.onClick.RemoveAllListeners();//clear previous listeners
		//add baseline function that exits the object
		confirmButton.onClick.AddListener(RetractAlert);
		//add other listener if not null
		if(confirmFunction!=null)
			confirmButton.onClick.AddListener(confirmFunction);
		rejectButton.onClick.RemoveAllListeners();//remove any other previous listeners
		//reject buttons are optional, only if there is a function, or a string will we move to make sure there is one
		if(rejectFunction!=null) {
			rejectButton.gameObject.SetActive(true);
			rejectButton.onClick.AddListener(rejectFunction);
			rejectButton.onClick.AddListener(RetractAlert);
		}
		else if(rejectText!="") {
			rejectButton.gameObject.SetActive(true);
			rejectButton.onClick.AddListener(RetractAlert);
		}
		anim.SetTrigger("ComeDown");
	}
	/// <summary>
	/// Not called from this class, so it is expected to run from outside, such as an animation
	/// event. Labels stay stale until then, and an empty rejectText hides the reject button even
	/// when a reject function was set.
	/// </summary>
	private void SetStringValues() {
		promptText.text = prompt;
		confirmButton.GetComponentInChildren<Text>().text = confirmText;
		if(rejectText!="") {
			rejectButton.GetComponentInChildren<Text>().text = rejectText;
		}
		else {//make sure to disable this otherwise
			rejectButton.gameObject.SetActive(false);
		}
	}
	private void RetractAlert() {
		anim.SetTrigger("GoUp");
	}
}
