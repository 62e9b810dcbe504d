using System.Collections.Generic;
using System.IO;
using Amf;
using UnityEngine;
using Xunit;

public class RemoteTests : Scene {
	static AMFResponse Read(byte[] data) {
		AMFResponse message = new AMFResponse();
		message.readData(data);
		return message;
	}

	static AMFRequest Request() {
		Amf3Array parameters = new Amf3Array();
		parameters.DenseArray.Add(7);
		return new AMFRequest("LiveService", "getLives", parameters);
	}

	[Fact]
	public void ServiceCallIsEncodedWithTheHeaderAndANewResponseSlot() {
		AMFRequest.addGlobalHeader("Credentials", false, "abc");
		byte[] posted = Request().parsePostData();
		AMFResponse first = Read(posted);
		Assert.Equal(3, first.version);
		AmfHeader header = Assert.Single(first.headers);
		Assert.Equal(("Credentials", false, (object)"abc"), (header.Name, header.Required, header.Value));
		Assert.Equal("LiveService.getLives", Assert.Single(first.bodies).Target);
		MemoryStream message = new MemoryStream();
		AmfWriter writer = new AmfWriter(message);
		// Writing version 3, one header, the header, one body and the body by hand must give
		// exactly the posted bytes.
		writer.WriteInt16(3);
		writer.WriteInt16(1);
		writer.Write(header);
		writer.WriteInt16(1);
		writer.Write(first.body);
		Assert.Equal(message.ToArray(), posted);
		Assert.Equal(new List<object> { 7 }, ((Amf3Array)first.body.Content).DenseArray);
		// The response slot is "/" plus a counter; the next request must get the next number.
		int n = int.Parse(first.body.Response.Substring(1));

		AMFRequest custom = Request();
		custom.addCustomHeader("Session", true, "xyz");
		AMFResponse second = Read(custom.parsePostData());
		Assert.Equal("/" + (n + 1), second.body.Response);
		// A custom header goes ahead of the global one on its own request only; a later plain
		// request starts with Credentials again.
		Assert.Equal(("Session", true, (object)"xyz"), (second.headers[0].Name, second.headers[0].Required, second.headers[0].Value));
		Assert.Equal("Credentials", Read(Request().parsePostData()).headers[0].Name);
	}

	[Fact]
	public void ReplyGoesToTheSuccessHandlerAndErrorsToTheFailHandler() {
		List<object> failed = new List<object>();
		object succeeded = null;
		AMFRequest request = Request();
		request.failHandler += failed.Add;
		request.successHandler += data => succeeded = data;

		// A transport error string reaches failHandler as it is; bytes that stop inside the
		// message give "AMF data ends too soon".
		request.parseResponse(null, "404 Not Found");
		request.parseResponse(new byte[] { 0, 3, 0 }, null);
		Assert.Equal(new object[] { "404 Not Found", "AMF data ends too soon" }, failed);
		Assert.Null(succeeded);

		MemoryStream reply = new MemoryStream();
		AmfWriter writer = new AmfWriter(reply);
		Amf3Object content = new Amf3Object();
		content.Properties["lives"] = 2.5;
		// A reply with version 3, no headers and one onResult body reaches successHandler as the
		// whole AMFResponse.
		writer.WriteInt16(3);
		writer.WriteInt16(0);
		writer.WriteInt16(1);
		writer.Write(new AmfBody { Target = "/1/onResult", Response = "null", Content = content });
		request.parseResponse(reply.ToArray(), null);
		Assert.Equal(2.5, Resolver.Resolve(((AMFResponse)succeeded).body.Content, new[] { "lives" }));
	}

	[Fact]
	public void LivesAreRefreshedFromTheGateway() {
		StartGateway(2.25, 5, 0);
		AppConfig.Instance.LIFE_REFILL_TIME = 1200;
		Intro intro = OpenMap();
		ChronoModel chrono = ChronoModel.Instance;

		// With 2.25 lives the player gets 2, and the quarter life already refilled leaves 0.75 ×
		// 1200 = 900 s to the next one.
		intro.UpdateLivesFromServer();
		Engine.RunFrames(0.1f);
		Assert.Equal((2, 5), (Player.lives, Player.life_slots));
		Assert.Equal(chrono.current_time + 900, chrono.life_refill_time);
		Assert.Equal(-1, chrono.unlimited_lifes_time);

		// Once those 900 s pass, a life is added and the next refill is a full 1200 s away.
		Engine.RunFrames(900, 0.5f);
		Assert.Equal(3, Player.lives);
		Assert.Equal(chrono.current_time + 1200, chrono.life_refill_time);

		// At full lives with 600 free-life seconds, the refill timer stops at 0 and unlimited
		// lives run 600 s, ending back at -1.
		WriteState(5, 5, 600);
		intro.UpdateLivesFromServer();
		Engine.RunFrames(0.1f);
		Assert.Equal(0, chrono.life_refill_time);
		Assert.Equal(chrono.current_time + 600, chrono.unlimited_lifes_time);
		Engine.RunFrames(600, 0.5f);
		Assert.Equal(-1, chrono.unlimited_lifes_time);
	}

	[Fact]
	public void NextAreasAreClaimedThroughTheGateway() {
		StartGateway();
		Player.max_level = 13;
		Player.stars[12] = 3;
		Intro intro = OpenMap();
		// Completing level 13 claims the next area: 13 owned levels, 14 to 26, and max_level moves
		// to 14.
		List<AreaVO> areas = AppModel.Instance.areas_library;
		Assert.Equal(26, AppModel.Instance.levels_library.Count);
		Assert.Equal(14, areas[1].levels_library[0].number);
		Assert.Equal(13, areas[1].levels_library.Count);
		Assert.True(areas[1].owned);
		Assert.Equal(14, Player.max_level);
		Dictionary<int, LevelPlaceholder> levels = Field<Dictionary<int, LevelPlaceholder>>(intro, "_levels");
		Assert.Equal(("normal", "new"), (levels[13].look, levels[14].look));

		Player.max_level = 26;
		Player.stars[25] = 3;
		Application.LoadLevel("Intro");
		OpenMap();
		Assert.Equal(27, areas[2].levels_library[0].number);
		Assert.Empty(areas[3].levels_library);
		Assert.Equal(27, Player.max_level);
	}

	[Fact]
	public void LastAreaIsClaimedAndThenTheMoreLevelsSignShows() {
		StartGateway();
		Player.max_level = 65;
		Player.stars[64] = 3;
		Intro intro = OpenMap();
		// Completing 65 claims the last area, ending at 78; completing 78 leaves nothing to claim,
		// so a message popup and the more-levels sign show.
		Assert.Equal(78, AppModel.Instance.areas_library[5].levels_library[12].number);
		Assert.Equal(66, Player.max_level);

		Player.max_level = 78;
		Player.stars[77] = 3;
		Application.LoadLevel("Intro");
		intro = OpenMap();
		Assert.Equal(78, AppModel.Instance.levels_library.Count);
		Assert.Equal("simple_message", AppConfig.Instance.popupsController.open_panel);
		Assert.True(intro.moreLevelsSign.activeSelf);
	}

	[Fact]
	public void ClaimIsCappedAndCallsFailWithoutTheGateway() {
		Player.max_level = 13;
		Player.stars[12] = 3;
		AppConfig.Instance.LEVEL_BATCHING_MAX = 13;
		StartGateway();
		Intro intro = OpenMap();
		// A LEVEL_BATCHING_MAX of 13 stops any claim past 13 levels, so the sign shows at its map
		// spot instead.
		Assert.Equal("simple_message", AppConfig.Instance.popupsController.open_panel);
		Assert.Equal(13, AppModel.Instance.levels_library.Count);
		Assert.True(intro.moreLevelsSign.activeSelf);
		Assert.Equal(LevelPosition(intro, 300, 4760 + 150).ToString(), intro.moreLevelsSign.transform.localPosition.ToString());

		AppConfig.Instance.LEVEL_BATCHING_MAX = 0;
		AppConfig.Instance.GATEWAY_URL = "http://localhost:9/gateway/";
		Application.LoadLevel("Intro");
		intro = OpenMap();
		// With the cap lifted and nothing answering at GATEWAY_URL, the claim and the lives
		// refresh both open connection_problem, and max_level stays 13.
		Assert.Equal("connection_problem", AppConfig.Instance.popupsController.open_panel);
		Assert.Equal(13, Player.max_level);
		AppConfig.Instance.popupsController.open_panel = null;
		intro.UpdateLivesFromServer();
		Engine.RunFrames(0.1f);
		Assert.Equal("connection_problem", AppConfig.Instance.popupsController.open_panel);
	}
}
