using UnityEngine;

/// <summary>
/// The overlay's tabs. Activating one shows its panel and hides the others.
/// </summary>
public class OverlayUI : MonoBehaviour {
	//singleton
	private static OverlayUI instance;
	public static OverlayUI Instance {
		get {
			return instance;
		}
	}

	public enum Tab { LEAP }

	//one panel per Tab, in the enum's order
	[SerializeField]
	private GameObject[] tabPanels;

	private void Awake() {
		instance = this;
	}

	public void ActivateTab(Tab tab) {
		for(int i = 0; i < tabPanels.Length; i++) {
			tabPanels[i].SetActive(i == (int)tab);
		}
	}
}
