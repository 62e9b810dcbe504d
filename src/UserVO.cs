/*
 * One user's data: identity, progress, lives, money and stars per level. overall_stars adds up the
 * stars dictionary again on every read, and an empty dictionary gives 0.
 */
using System.Collections.Generic;

public class UserVO {
	public string user_id;
	public string username;
	public string photo_Path;
	public bool is_friend;
	public int max_level;
	public int current_level;
	public int lives;
	public int life_slots;
	public int coins;
	public int cash;
	// Stars by level - 1.
	public Dictionary<int, int> stars = new Dictionary<int, int>();

	public int overall_stars {
		get {
			int sum = 0;
			foreach (int s in stars.Values) {
				sum += s;
			}
			return sum;
		}
	}
}
