/*
 * Opens the map for a new player and checks where level 1 is placed and how it looks, that the map
 * is centred on it, and that the waiting panel starts hidden.
 */
using UnityEngine;
using Xunit;

public class OpenMapTest : Scene {
	[Fact]
	public void NewPlayersMapOpensCentredOnLevelOne() {
		PlayerModel.Instance.player.photo_Path = "me.png";
		Intro intro = OpenMap();

		Assert.Contains("[Intro] [FindPlaceHolders] currentDeviceName = iphone", Log);
		Assert.Contains("go to center_point = ", Log);
		Assert.True(intro.mapInited);
		LevelPlaceholder level1 = Field<System.Collections.Generic.Dictionary<int, LevelPlaceholder>>(intro, "_levels")[1];
		Assert.Same(intro.levelsContainer, level1.tr.parent);
		Vector3 position = LevelPosition(intro, -300, 3800);
		Assert.Equal(position, level1.tr.localPosition);
		Assert.Equal("new", level1.look);
		Assert.Equal("me.png", level1.photo_path);
		Assert.Same(Player, level1.photo_user);
		// The map offset is the negated level position plus a vertical shift that scales with
		// map_tex_height, as MapTests also expects for the chest.
		Vector3 centre = new Vector3(-position.x, -position.y + 15150 * intro.map_tex_height / 944, 0);
		Assert.Equal(centre.ToString(), intro.transform.localPosition.ToString());
		UITexture slice1 = Field<System.Collections.Generic.Dictionary<int, UITexture>>(intro, "_map_backgrounds")[1];
		Assert.Same(intro.texture_container.transform, slice1.transform.parent);
		WaitingPanel waiting = intro.pop_ups_controller.GetComponent<PopUpsController>().waiting;
		Assert.False(waiting.isActive);
		Assert.False(waiting.gameObject.activeSelf);
		Assert.Equal(0, waiting.GetComponent<TweenAlpha>().value);
	}
}
