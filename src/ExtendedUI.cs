using UnityEngine;

/// <summary>
/// The UI of a second camera; LocalLoadUI.SetUpSecondCamera looks it up.
/// </summary>
public class ExtendedUI : MonoBehaviour {
}
