using UnityEngine;

/// <summary>
/// The game's settings: its version, whether the interface shows, whether effect sounds are muted (until the
/// login unmutes them), and the key sent with each request to the game server.
/// </summary>
public class Config : Base
{
	public string marbleAPIKey = string.Empty;
	public bool bMuteAudio = true;

	private string version = "1.0.0";
	private bool bGUIShown = true;

	public string getVersion() { return version; }
	public bool bShowGUI() { return bGUIShown; }
	public void toggleGUI() { bGUIShown = !bGUIShown; }
	public void showGUI() { bGUIShown = true; }
	public void unMute() { bMuteAudio = false; }
	public void toggleMute() { bMuteAudio = !bMuteAudio; }
}
