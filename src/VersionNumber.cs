using UnityEngine;

/// <summary>
/// The program's version, shown by HelpUI as "vX.Y.Z".
/// </summary>
public static class VersionNumber {
	public static Vector3Int version = new Vector3Int(1, 2, 0);
}
