using System;

/// <summary>
/// Game time in Unix seconds, the next life's refill time and the end of unlimited lives (-1 for
/// none). The timer ticks once a second.
/// </summary>
public class ChronoModel : Model<ChronoModel> {
	public int current_time;
	public int life_refill_time;
	public int unlimited_lifes_time = -1;

	void Awake() {
		current_time = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
	}

	public void SetUnlimitedLivesTime(int seconds) {
		unlimited_lifes_time = seconds > 0 ? current_time + seconds : -1;
	}

	public void InitTimer() {
		CancelInvoke("UpdateTimer");
		InvokeRepeating("UpdateTimer", 1.0f, 1.0f);
	}

	private void UpdateTimer() {
		current_time++;
		UserVO player = PlayerModel.Instance.player;
		if (life_refill_time > 0 && current_time >= life_refill_time) {
			player.lives++;
			life_refill_time = player.lives < player.life_slots ? current_time + AppConfig.Instance.LIFE_REFILL_TIME : 0;
			PlayerModel.Instance.Updated();
		}
		if (unlimited_lifes_time > -1 && current_time >= unlimited_lifes_time) {
			unlimited_lifes_time = -1;
		}
	}
}
