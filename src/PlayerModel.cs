using System;
using System.Collections.Generic;

public class PlayerModel : Model<PlayerModel> {
	public UserVO player = new UserVO();
	public Dictionary<string, UserVO> friends;
	public Dictionary<string, UserVO> facebook_friends;
	public Dictionary<string, UserVO> random_friends;
	// Friends by the level they stand on.
	public Dictionary<int, UserVO> friendsToLevels = new Dictionary<int, UserVO>();
	public List<GiftVO> gifts_pending = new List<GiftVO>();
	public string fb_token;
	public event Action<GameEventArgs> DataUpdate;

	public UserVO GetUser(string user_id) {
		if (friends != null && friends.ContainsKey(user_id)) {
			return friends[user_id];
		}
		return null;
	}

	/// <summary>
	/// Tells the listeners that the player changed.
	/// </summary>
	public void Updated() {
		if (DataUpdate != null) {
			DataUpdate(new GameEventArgs());
		}
	}
}
