using UnityEngine;

/// <summary>
/// A tap raises MouseClick with click_sender_event.
/// </summary>
public class ClickSender : MonoBehaviour {
	public delegate void MouseClickDelegate(ClickSenderEvent cse);
	public event MouseClickDelegate MouseClick;

	public ClickSenderEvent click_sender_event;

	void OnClick() {
		if (MouseClick != null) {
			MouseClick(click_sender_event);
		}
	}
}
