/*
 * Drives FacebookController against a graph read from a JSON file: LogIn writes one holding the
 * player "me" (id 100, Ann) and a request "555", adds any extra path entries, points FB_GRAPH_FILE
 * at it and logs in. Each test then checks the controller's events, the player and app models,
 * PlayerPrefs, or the console output that Scene collects as Log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Prime31;
using UnityEngine;
using Xunit;

public class FacebookTests : Scene {
	/// <summary>
	/// Graph entries keyed by path, for LogIn to append: two friends with picture URLs here, and
	/// two invitable friends below.
	/// </summary>
	const string Friends = "\"me/friends\": {\"data\": [{\"id\": \"200\", \"name\": \"Bob\", \"picture\": {\"data\": {\"url\": \"bob.png\"}}}, {\"id\": \"300\", \"name\": \"Cy\", \"picture\": {\"data\": {\"url\": \"cy.png\"}}}]}";
	const string Invitable = "\"me/invitable_friends\": {\"data\": [{\"id\": \"400\", \"name\": \"Di\", \"picture\": {\"data\": {\"url\": \"di.png\"}}}, {\"id\": \"500\", \"name\": \"Ed\", \"picture\": {\"data\": {\"url\": \"ed.png\"}}}]}";
	/// <summary>
	/// Each request's data is itself a JSON string; r1 and r2 go to the player's id 100 and r3 to
	/// 101, so only two become pending, and r2 comes from 900, who is no friend.
	/// </summary>
	const string Gifts = "\"me/apprequests\": {\"data\": ["
		+ "{\"id\": \"r1\", \"to\": {\"id\": \"100\"}, \"from\": {\"id\": \"200\", \"name\": \"Bob\"}, \"data\": \"{\\\"data\\\": {\\\"gift\\\": \\\"life\\\", \\\"qty\\\": 1 } }\"},"
		+ "{\"id\": \"r2\", \"to\": {\"id\": \"100\"}, \"from\": {\"id\": \"900\", \"name\": \"Zed\"}, \"data\": \"{\\\"data\\\": {\\\"gift\\\": \\\"ELF\\\", \\\"qty\\\": 2 } }\"},"
		+ "{\"id\": \"r3\", \"to\": {\"id\": \"101\"}, \"from\": {\"id\": \"200\", \"name\": \"Bob\"}, \"data\": \"{\\\"data\\\": {\\\"gift\\\": \\\"life\\\", \\\"qty\\\": 1 } }\"}]}";

	FacebookController fb;
	/// <summary>
	/// Number of onUserAuthenticated calls and the last onLoginFailed message, set by the handlers
	/// hooked up in the constructor.
	/// </summary>
	int authenticated;
	string loginError;

	public FacebookTests() {
		fb = FacebookController.Instance;
		fb.onUserAuthenticated += hide => authenticated++;
		fb.onLoginFailed += error => loginError = error;
	}

	void LogIn(params string[] entries) {
		string file = Path.Combine(temp, "graph.json");
		// The entries are joined to the fixed graph with ", ", so each must be a complete "path":
		// value pair.
		File.WriteAllText(file, "{\"me\": {\"id\": \"100\", \"first_name\": \"Ann\"}, \"555\": {\"id\": \"555\"}" + string.Concat(Array.ConvertAll(entries, e => ", " + e)) + "}");
		Environment.SetEnvironmentVariable("FB_GRAPH_FILE", file);
		fb.Login();
	}

	[Fact]
	public void LoginOpensTheSessionAndSetsThePlayer() {
		LogIn();
		Assert.Equal(1, authenticated);
		Assert.Equal(("100", "Ann"), (fb.UserId, fb.FirstName));
		Assert.Equal(("100", "Ann"), (Player.user_id, Player.username));
		Assert.Equal("fb", AppModel.Instance.user_type);
		Assert.Equal(fb.GetAccessToken(), PlayerModel.Instance.fb_token);
		Assert.Equal("fb|100|Ann", PlayerPrefs.GetString("s_t_type1.0") + "|" + PlayerPrefs.GetString("s_t_user_id1.0") + "|" + PlayerPrefs.GetString("s_t_first_name1.0"));

		fb.Login();
		Assert.Equal(2, authenticated);
	}

	[Fact]
	public void LoginWithoutAGraphFails() {
		Environment.SetEnvironmentVariable("FB_GRAPH_FILE", Path.Combine(temp, "none.json"));
		fb.Login();
		Assert.Equal("no graph file: set FB_GRAPH_FILE", loginError);
		Assert.Equal(0, authenticated);
		Assert.False(fb.isSessionValid());
	}

	[Fact]
	public void LogoutResetsTheSessionAndTheModels() {
		LogIn();
		PlayerModel player = PlayerModel.Instance;
		// Logout should reset the stored session to a guest with empty id and name, destroy the
		// PlayerModel object and load Start, keeping the same controller.
		fb.FbLogout();
		Assert.False(fb.isSessionValid());
		Assert.Equal("guest||", PlayerPrefs.GetString("s_t_type1.0") + "|" + PlayerPrefs.GetString("s_t_user_id1.0") + "|" + PlayerPrefs.GetString("s_t_first_name1.0"));
		Assert.Null(GameObject.Find("PlayerModel"));
		Assert.False(player);
		Assert.Equal("guest", AppModel.Instance.user_type);
		Assert.Null(Player.user_id);
		Assert.Equal("Start", Application.loadedLevelName);
		Assert.Same(fb, FacebookController.Instance);
	}

	[Fact]
	public void FriendsLoadTwiceWithEachFriendOnce() {
		LogIn(Friends, Invitable);
		UserVO known = new UserVO { user_id = "200", username = "Bob", max_level = 7 };
		PlayerModel.Instance.friends = new Dictionary<string, UserVO> { { "200", known } };
		// Loading twice adds nobody twice: 2 friends plus 2 invitable give 4 facebook_friends; Bob
		// keeps his object and max_level 7 and only gains a photo.
		fb.GetFBFriends();
		fb.GetFBFriends();
		Assert.Equal(4, PlayerModel.Instance.facebook_friends.Count);
		Assert.Equal(2, PlayerModel.Instance.friends.Count);
		Assert.Equal(new[] { "400", "500" }, PlayerModel.Instance.random_friends.Keys);
		Assert.Same(known, PlayerModel.Instance.friends["200"]);
		Assert.Equal((7, "bob.png"), (known.max_level, known.photo_Path));
		Assert.Equal(("Cy", "cy.png"), (PlayerModel.Instance.friends["300"].username, PlayerModel.Instance.friends["300"].photo_Path));
		Assert.Equal("di.png", PlayerModel.Instance.facebook_friends["400"].photo_Path);
	}

	[Fact]
	public void DialogsShowTheirLinkAndQuote() {
		LogIn();
		fb.PostFriendPassed("12", "200");
		fb.ShowInviteFriends();
		fb.InviteGivenFriend("200");
		Assert.Contains("share dialog: https://apps.facebook.com/solitairetales/ \"Catch up - I just passed you in level 12\"", Log);
		Assert.Equal(3, Log.Split("share dialog: https://apps.facebook.com/solitairetales/ \"").Length - 1);
	}

	[Fact]
	public void GiftsAreSentToEachRecipientWithTheirObjectId() {
		LogIn();
		// A gift the config knows gets its object id and data; "gold" gets an empty object id.
		fb.SendGift("200,300", AppConfig.Instance.GIFT_LIFE);
		fb.SendGift("200", "gold");
		Assert.Contains("game request dialog to 200,300: object id '828279687248306', data {\"data\": {\"gift\": \"life\", \"qty\": 1 } }", Log);
		Assert.Contains("game request dialog to 200: object id ''", Log);
	}

	[Fact]
	public void GiftsForThePlayerArePending() {
		LogIn(Gifts);
		UserVO bob = new UserVO { user_id = "200", username = "Bob" };
		PlayerModel.Instance.friends = new Dictionary<string, UserVO> { { "200", bob } };
		AppConfig.Instance.giftsButton = new GameObject("gifts").AddComponent<GiftsButton>();
		// Expected: r1 from Bob, reusing his friend object; r2 from Zed, built from the request's
		// from field, named "Elf" with label "elf"; r3 skipped.
		fb.GetActualGifts();
		List<GiftVO> gifts = PlayerModel.Instance.gifts_pending;
		Assert.Equal(2, gifts.Count);
		Assert.Equal(("Life", "r1", 1), (gifts[0].name, gifts[0].request_id, gifts[0].quantity));
		Assert.Same(bob, gifts[0].sender);
		Assert.Equal(("Elf", "r2", 2, "elf"), (gifts[1].name, gifts[1].request_id, gifts[1].quantity, gifts[1].label));
		Assert.Equal(("900", "Zed"), (gifts[1].sender.user_id, gifts[1].sender.username));
		Assert.Equal(2, AppConfig.Instance.giftsButton.count);

		fb.UpdateGifts(new Dictionary<string, object>());
		Assert.Empty(PlayerModel.Instance.gifts_pending);
	}

	[Fact]
	public void DeletedRequestLeavesTheGraph() {
		LogIn();
		fb.DeleteAppRequest("555");
		Assert.Contains("[DeleteAppRequest] request_id = 555 COMPLETE!", Log);
		string error = null;
		Facebook.instance.graphRequest("/555", HTTPVerb.GET, (e, obj) => error = e);
		// Once deleted, the request is gone from the graph, so reading it reports an error.
		Assert.NotNull(error);
	}

	[Fact]
	public void CompletedLevelIsPostedOnlyForALoggedInPlayer() {
		fb.DoCompleteLevelCall(5, 1200, 3);
		Assert.DoesNotContain("complete_level", Log);
		LogIn();
		fb.DoCompleteLevelCall(5, 1200, 3);
		Assert.Contains("[WWW] https://api.gameservice.example/service_og_post.php/complete_level failed", Log);
	}

	[Fact]
	public void SessionFactsCarryTheTokenAndTheUser() {
		LogIn();
		string token = fb.GetAccessToken();
		Assert.True(fb.isSessionValid());
		Assert.NotEmpty(token);
		Assert.EndsWith("?access_token=" + token, fb.FacebookFriendsURL());
		Assert.EndsWith("/get_leaderboard/100/" + token, fb.LeaderboardURL());
		Assert.False(fb.isPublishAllowed());
		PlayerPrefs.SetInt("publishAllowed", 1);
		Assert.True(fb.isPublishAllowed());
		// PlayerPrefs outlives each test in memory, so the flag is put back.
		PlayerPrefs.SetInt("publishAllowed", 0);
	}

	[Fact]
	public void GraphErrorsLogOutAndReportAShare() {
		int shares = 0;
		fb.onShareDone += () => shares++;
		LogIn();
		// The graph has no me/friends entry, so this call errors; the controller reports one
		// share, logs out and returns to Start.
		fb.GetFBFriends();
		Assert.Equal(1, shares);
		Assert.False(fb.isSessionValid());
		Assert.Equal("guest", AppModel.Instance.user_type);
		Assert.Equal("Start", Application.loadedLevelName);
	}
}
