/*
 * Checks the world map from WorldMapScene: the popups Intro opens, slices and level placeholders
 * loaded as the map scrolls, tapping a level, the treasure chest and its awards, the balloon, and
 * friends on levels. Private state is read through Scene.Field, and time passes only through
 * Engine.RunFrames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class MapTests : Scene {
	static Dictionary<int, LevelPlaceholder> Levels(Intro intro) {
		return Field<Dictionary<int, LevelPlaceholder>>(intro, "_levels");
	}

	static string OpenPanel {
		get { return AppConfig.Instance.popupsController.open_panel; }
	}

	[Fact]
	public void PopupsShowOnOpeningAndAfter() {
		AppModel.Instance.is_bonus = true;
		AppModel.Instance.show_fb_login = true;
		// Both flags are set, but only the daily bonus shows on opening, and both are cleared.
		Intro intro = OpenMap();
		Assert.Equal("bonus_daily", OpenPanel);
		Assert.False(AppModel.Instance.is_bonus || AppModel.Instance.show_fb_login);

		AppModel.Instance.try_again = true;
		LevelModel.Instance.current_level = 1;
		Player.lives = 1;
		// With try_again and a life left, Panels reopens the current level's pre-level popup, the
		// tablet one since Scene sets a 960 height.
		intro.Panels();
		Assert.Equal(("pre_level_puzzle_tablet", 1), (OpenPanel, LevelModel.Instance.level.number));
		Assert.False(AppModel.Instance.try_again);

		AppModel.Instance.show_fb_login = true;
		intro.Panels();
		Assert.Equal("facebook_login", OpenPanel);
		Assert.False(AppModel.Instance.show_fb_login);

		intro.Clean();
		intro.SetDepth(4);
		Assert.Null(Levels(intro));
		Assert.Equal(4, intro.min_depth);
	}

	[Fact]
	public void ScrollingLoadsTheNearSlicesAndBuildsTheNextArea() {
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", temp);
		string slices = Directory.CreateDirectory(Path.Combine(temp, "MapBackgrounds_2015_04", "iphone")).FullName;
		// Only the leading bytes matter: they give Texture2D.FromBytes a JPEG frame header, and
		// the assertion below expects 944 as each slice's height.
		byte[] jpeg = new byte[20];
		new byte[] { 0xFF, 0xD8, 0xFF, 0xC0, 0, 17, 8, 3, 0xB0, 3, 0xB0 }.CopyTo(jpeg, 0);
		for (int n = 2; n <= 7; n++) File.WriteAllBytes(Path.Combine(slices, "map0" + n + ".jpg"), jpeg);
		Player.max_level = 78;
		Player.current_level = 1;
		AppConfig.Instance.mapFirstLoad = false;
		Intro intro = OpenMap();
		// Starting at level 1, only levels up to 65 are placed, though max_level is 78.
		Assert.True(Levels(intro).ContainsKey(65));
		Assert.False(Levels(intro).ContainsKey(66));
		UITexture slice1 = Field<Dictionary<int, UITexture>>(intro, "_map_backgrounds")[1];

		// Scrolling down three slice heights loads slices 2 to 6, destroys slice 1 and places
		// levels up to 78.
		intro.transform.localPosition += new Vector3(0, -3 * intro.map_tex_height, 0);
		Engine.RunFrames(1f);
		Dictionary<int, UITexture> backgrounds = Field<Dictionary<int, UITexture>>(intro, "_map_backgrounds");
		Assert.Equal(new[] { 2, 3, 4, 5, 6 }, new SortedSet<int>(backgrounds.Keys));
		Assert.All(backgrounds.Values, slice => Assert.Equal(944, slice.material.mainTexture.height));
		Assert.False(slice1);
		Assert.True(Levels(intro).ContainsKey(78));

		UITexture slice6 = backgrounds[6];
		intro.transform.localPosition += new Vector3(0, 3 * intro.map_tex_height, 0);
		Engine.RunFrames(1f);
		Assert.False(slice6.material.mainTexture || slice6.material);
	}

	[Fact]
	public void TappingALevelStartsIt() {
		Player.max_level = 5;
		Player.lives = 3;
		// Below a 768 height the phone popup opens; at 768 and 800 the tablet one.
		Screen.height = 640;
		Intro intro = OpenMap();
		GameObject level3 = Levels(intro)[3].gameObject;
		level3.SendMessage("OnClick");
		Assert.Equal((3, 3, "timed"), (LevelModel.Instance.current_level, LevelModel.Instance.level.number, LevelModel.Instance.level.mode));
		Assert.Equal(3, Player.current_level);
		Assert.Equal("pre_level_puzzle", OpenPanel);
		foreach (int height in new[] { 768, 800 }) {
			Screen.height = height;
			level3.SendMessage("OnClick");
			Assert.Equal("pre_level_puzzle_tablet", OpenPanel);
		}
		// With no lives the life popup opens, unless unlimited lives are running.
		Player.lives = 0;
		level3.SendMessage("OnClick");
		Assert.Equal("life", OpenPanel);
		ChronoModel.Instance.SetUnlimitedLivesTime(600);
		level3.SendMessage("OnClick");
		Assert.Equal("pre_level_puzzle_tablet", OpenPanel);
	}

	[Fact]
	public void WonTreasureIsThrownFromTheOpenChestAndCollectedOnce() {
		Player.max_level = 13;
		// Three stars on the first ten levels unlock the chest; is_treasure_won opens it and
		// centres the map on it.
		for (int n = 0; n < 10; n++) Player.stars[n] = 3;
		LevelModel.Instance.is_treasure_won = true;
		Intro intro = OpenMap();
		Chest chest = GameObject.Find("chest_pf").GetComponent<Chest>();
		Vector3 position = LevelPosition(intro, 400, 4800);
		Assert.Equal(position, chest.transform.localPosition);
		Assert.True(chest.unlocked && chest.opened);
		Assert.Equal(new Vector3(-position.x, -position.y + 15150 * intro.map_tex_height / 944, 0).ToString(), intro.transform.localPosition.ToString());
		List<GameObject> coins = Field<List<GameObject>>(intro, "_coins_award");
		List<GameObject> cash = Field<List<GameObject>>(intro, "_cash_award");
		Assert.Equal((3, 2), (coins.Count, cash.Count));

		GameObject coin = coins[0], note = cash[0];
		// Second clicks are ignored: by 1.1 s one coin and one note have paid 15 and 1; by 7.1 s
		// all 3 coins and 2 notes have paid 45 and 2.
		coin.SendMessage("OnClick");
		coin.SendMessage("OnClick");
		note.SendMessage("OnClick");
		note.SendMessage("OnClick");
		Engine.RunFrames(1.1f);
		Assert.Equal((15, 1), (Player.coins, Player.cash));
		Engine.RunFrames(6f);
		Assert.Equal((45, 2), (Player.coins, Player.cash));

		// With a level below three stars and no won treasure, the chest stays closed after
		// reloading.
		Player.stars[0] = 2;
		LevelModel.Instance.is_treasure_won = false;
		Application.LoadLevel("Intro");
		OpenMap();
		Assert.False(GameObject.Find("chest_pf").GetComponent<Chest>().opened);
	}

	[Fact]
	public void BalloonFliesToTheNewMaxLevel() {
		Player.max_level = 5;
		LevelModel.Instance.has_advanced_level = true;
		// Built without OpenMap's 2.5 s so the balloon can be followed: level 5 hides while it
		// flies, and by 3.5 s it is gone and level 5 shows.
		Intro intro = WorldMapScene.Build();
		Engine.RunFrames(0.5f);
		Assert.False(Levels(intro)[5].gameObject.activeSelf);
		Engine.RunFrames(1f);
		Assert.NotNull(GameObject.Find("baloon_pf"));
		Assert.False(LevelModel.Instance.has_advanced_level);
		Engine.RunFrames(2f);
		Assert.Null(GameObject.Find("baloon_pf"));
		Assert.True(Levels(intro)[5].gameObject.activeSelf);
	}

	[Fact]
	public void FriendsShowOnTheirLevels() {
		UserVO ann = new UserVO { photo_Path = "ann.png" }, bob = new UserVO { photo_Path = "bob.png" };
		// Level 3 is reached, so its placeholder shows ann; 14 and 78 lie beyond max_level 13 and
		// get separate disabled placeholders.
		PlayerModel.Instance.friendsToLevels[3] = ann;
		PlayerModel.Instance.friendsToLevels[14] = bob;
		PlayerModel.Instance.friendsToLevels[78] = new UserVO { photo_Path = "cat.png" };
		Player.max_level = 13;
		Intro intro = OpenMap();
		Assert.Same(ann, Levels(intro)[3].photo_user);
		LevelPlaceholder friend = Field<Dictionary<int, LevelPlaceholder>>(intro, "_levelsFriends")[14];
		Assert.Equal(("disabled", "bob.png"), (friend.look, friend.photo_path));
		Assert.Equal(LevelPosition(intro, 150, 4840), friend.tr.localPosition);
		LevelPlaceholder last = Field<Dictionary<int, LevelPlaceholder>>(intro, "_levelsFriends")[78];
		Assert.Equal(("disabled", "cat.png", LevelPosition(intro, 150, 9960)), (last.look, last.photo_path, last.tr.localPosition));

		Player.stars[12] = 3;
		// Completing level 13 and building gates through the gateway makes level 14 new and
		// removes Bob's separate placeholder.
		StartGateway();
		intro.gameObject.SendMessage("CreateGates");
		Engine.RunFrames(0.2f);
		Assert.False(friend);
		Assert.Equal("new", Levels(intro)[14].look);
	}
}
