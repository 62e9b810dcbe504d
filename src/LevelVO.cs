using System;
using System.Text.Json;
using UnityEngine;

public class LevelVO {
	public int number;
	// 1-based, 13 levels an area.
	public int area;
	public string mode;

	public void FillData(Amf.Amf3Object data) {
		number = Convert.ToInt32(data.Properties["number"]);
		area = Convert.ToInt32(data.Properties["area"]);
	}

	/// <summary>
	/// Takes the mode from this level's entry in the levels resource.
	/// </summary>
	public void InitLevelData() {
		TextAsset jsonLevelFile = Resources.Load("levels") as TextAsset;
		foreach (JsonElement level in JsonDocument.Parse(jsonLevelFile.text).RootElement.GetProperty("levels").EnumerateArray()) {
			if (level.GetProperty("num").GetInt32() == number) {
				mode = level.GetProperty("mode").GetString();
			}
		}
	}
}
