using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The settings the scripts read. GATEWAY_URL comes from the GATEWAY_URL setting when it is set.
/// </summary>
public class AppConfig : Model<AppConfig> {
	public string app_version = "1.0";

	public string GIFT_LIFE = "life";
	public string GIFT_ELF = "elf";
	public string GIFT_DWARF = "dwarf";
	public string GIFT_WIZARD = "wizard";
	public static int BOOST_ELF = 1;
	public static int BOOST_DWARF = 2;
	public static int BOOST_WIZARD = 3;

	public float pixelSize = 1.0f;
	public bool mapFirstLoad = true;
	// 0 means no cap on the levels that can be claimed.
	public int LEVEL_BATCHING_MAX = 0;
	public List<TreasureVO> TREASURES = new List<TreasureVO> {
		new TreasureVO { stars = 30, coins = 45, cash = 2 },
		new TreasureVO { stars = 70, coins = 90, cash = 3 },
		new TreasureVO { stars = 110, coins = 150, cash = 5 }
	};

	public string GATEWAY_URL = Environment.GetEnvironmentVariable("GATEWAY_URL") ?? "http://localhost:8085/gateway/";
	public string LIVE_SERVICE = "LiveService";
	public string GET_LIVES_METHOD = "getLives";
	public string STORE_SERVICE = "StoreService";
	public string CLAIM_AREA_METHOD = "claimArea";
	// Seconds for one life to refill.
	public int LIFE_REFILL_TIME = 1200;

	public GiftsButton giftsButton;
	public PopUpsController popupsController;

	public int screenWidth {
		get { return Screen.width; }
	}

	public int screenHeight {
		get { return Screen.height; }
	}

	public AudioClip GetClipByName(string clip_name) {
		AudioClip clip = new AudioClip();
		clip.name = clip_name;
		return clip;
	}
}
