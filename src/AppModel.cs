using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The session's state, and the areas and levels of the levels resource: 13 levels an area, owned
/// up to the area of the player's max level.
/// </summary>
public class AppModel : Model<AppModel> {
	public string user_type = "guest";
	public event Action<GameEventArgs> DataUpdate;
	public bool is_bonus;
	public bool try_again;
	public bool show_fb_login;

	private List<AreaVO> _areas_library;
	private List<LevelVO> _levels_library;

	public void SendStats_error(string kind, string message) {
		Debug.LogError("[AppModel] [SendStats_error] " + kind + ": " + message);
	}

	public List<AreaVO> areas_library {
		get {
			LoadLibraries();
			return _areas_library;
		}
	}

	public List<LevelVO> levels_library {
		get {
			LoadLibraries();
			return _levels_library;
		}
	}

	/// <summary>
	/// Built on first use, once the player's max level is known.
	/// </summary>
	private void LoadLibraries() {
		if (_areas_library != null) return;
		_areas_library = new List<AreaVO>();
		_levels_library = new List<LevelVO>();
		int maxArea = (Math.Max(PlayerModel.Instance.player.max_level, 1) + 12) / 13;
		TextAsset jsonLevelFile = Resources.Load("levels") as TextAsset;
		JSONObject levels = new JSONObject(jsonLevelFile.text);
		foreach (JSONObject level in levels["levels"].list) {
			LevelVO lvl = new LevelVO();
			lvl.number = (int)level["num"].n;
			lvl.area = (lvl.number + 12) / 13;
			if (lvl.area > _areas_library.Count) {
				AreaVO area = new AreaVO();
				area.number = lvl.area;
				area.owned = lvl.area <= maxArea;
				_areas_library.Add(area);
			}
			if (_areas_library[lvl.area - 1].owned) {
				_areas_library[lvl.area - 1].levels_library.Add(lvl);
				_levels_library.Add(lvl);
			}
		}
	}
}
