using UnityEngine;

/// <summary>
/// Shows the popups by id and keeps the open one; registers itself with AppConfig.
/// </summary>
public class PopUpsController : MonoBehaviour {
	public WaitingPanel waiting;
	public AudioSource Audio_Source;
	public string open_panel;

	void Awake() {
		AppConfig.Instance.popupsController = this;
	}

	public void ShowPanel(string panel_id) {
		Debug.Log("[PopUpsController] [ShowPanel] " + panel_id);
		open_panel = panel_id;
	}

	public void ShowPanel(ClickSenderEvent cse) {
		ShowPanel(cse.panel_id);
	}
}
