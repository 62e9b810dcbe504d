using UnityEngine;

/// <summary>
/// One level on the map: its looks, stars and photo; a tap raises MouseClick with the level id.
/// </summary>
public class LevelPlaceholder : MonoBehaviour {
	public delegate void MouseClickDelegate(int level_id);
	public event MouseClickDelegate MouseClick;

	public Transform tr;
	public int level_id;
	public string look;
	public int stars;
	public string photo_path;
	public UserVO photo_user;

	public void SetLevelId(int id) {
		level_id = id;
	}

	void OnClick() {
		if (MouseClick != null) {
			MouseClick(level_id);
		}
	}

	public void LookNormal() {
		look = "normal";
	}

	public void LookNew() {
		look = "new";
	}

	public void LookDisabled() {
		look = "disabled";
	}

	public void ShowStars(int count) {
		stars = count;
	}

	public void ShowPhoto(string path, UserVO user) {
		photo_path = path;
		photo_user = user;
	}
}
