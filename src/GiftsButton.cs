using UnityEngine;

/// <summary>
/// The gifts button: shows how many gifts are pending.
/// </summary>
public class GiftsButton : MonoBehaviour {
	public int count;

	public void SetCount() {
		count = PlayerModel.Instance.gifts_pending.Count;
	}
}
