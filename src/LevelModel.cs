/// <summary>
/// Shared level state: current level number, its LevelVO and two flags.
/// </summary>
public class LevelModel : Model<LevelModel> {
	public int current_level;
	public LevelVO level;
	public bool has_advanced_level;
	public bool is_treasure_won;
}
