/// <summary>
/// A pending gift: sender, label, name, request id and quantity.
/// </summary>
public class GiftVO {
	public UserVO sender;
	public string label;
	public string name;
	public string request_id;
	public int quantity;
}
