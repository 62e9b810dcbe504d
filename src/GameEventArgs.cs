/// <summary>
/// Carries no data; PlayerModel.Updated passes a new one to DataUpdate.
/// </summary>
public class GameEventArgs {
}
