/*
 * What a ClickSender tap carries: a panel id and the clicked object.
 */
using UnityEngine;

public class ClickSenderEvent {
	public string panel_id;
	public GameObject clicked_game_object;
}
