/*
 * Shows frame rate on this object's Text: sums 1/deltaTime each frame, then displays the average
 * every framesToCount frames and restarts the sum.
 */
using UnityEngine;
using UnityEngine.UI;

public class FramerateCounter : MonoBehaviour {
	[SerializeField]
	private int framesToCount = 20;

	private Text text;
	private float addUpFramerate;
	private int framesCounted;

	private void Awake() {
		text = GetComponent<Text>();
	}

	private void Update() {
		addUpFramerate += (1 / Time.deltaTime);
		framesCounted++;
		if(framesCounted >= framesToCount) {
			// Example: twenty frames at 0.02 seconds sum to 1000, shown as "50.0".
			text.text = (addUpFramerate / framesToCount).ToString("#.0");
			framesCounted = 0;
			addUpFramerate = 0;
		}
	}
}
