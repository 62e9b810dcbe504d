public class TreasureVO {
	// Overall stars that open the chest.
	public int stars;
	public int coins;
	public int cash;
}
