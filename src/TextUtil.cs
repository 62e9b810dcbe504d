using UnityEngine;

/// <summary>
/// The game's texts by key, from the texts resource; a missing key gives the key itself.
/// </summary>
public class TextUtil : Model<TextUtil> {
	private SimpleJSON.JSONNode _texts;

	public string GetText(string key) {
		if (_texts == null) {
			_texts = SimpleJSON.JSON.Parse((Resources.Load("texts") as TextAsset).text);
		}
		return (string)_texts[key] ?? key;
	}
}
