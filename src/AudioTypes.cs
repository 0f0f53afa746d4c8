/// <summary>
/// The sounds AudioManager.PlayClip can play.
/// </summary>
public enum AudioTypes {
	LOAD,
	CANCEL,
	CYCLE,
	GENERAL,
	GENERAL_NEGATIVE,
	SHOW_CONTROLS,
	HIDE_CONTROLS,
	ACTIVATE_LEAP,
	DEACTIVATE_LEAP
}
