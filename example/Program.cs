using UnityEngine;

/// <summary>
/// Opens the world map of a new player, refreshes the lives from the gateway and runs the
/// frames until the map has settled.
/// </summary>
public static class Program {
	public static int Main() {
		Intro intro = WorldMapScene.Build();
		Engine.RunFrames(3f);
		intro.UpdateLivesFromServer();
		Engine.RunFrames(1f);
		UserVO player = PlayerModel.Instance.player;
		Debug.Log("[Example] map open at level " + player.current_level + " of " + player.max_level + ", lives " + player.lives + "/" + player.life_slots);
		return 0;
	}
}
