using System.Collections;
using UnityEngine;

/// <summary>
/// Flies from the previous level to the new one, then shows the new level and removes itself.
/// </summary>
public class BaloonManager : MonoBehaviour {
	public float flight_time = 1.5f;
	private Transform _to;

	public void StartBaloon(Transform to, Transform from) {
		_to = to;
		transform.localPosition = from.localPosition;
		Hashtable ht = new Hashtable();
		ht.Add("position", to.localPosition);
		ht.Add("islocal", true);
		ht.Add("time", flight_time);
		ht.Add("easetype", iTween.EaseType.linear);
		ht.Add("oncomplete", "OnArrived");
		ht.Add("oncompletetarget", gameObject);
		iTween.MoveTo(gameObject, ht);
	}

	void OnArrived() {
		NGUITools.SetActive(_to.gameObject, true);
		Destroy(gameObject);
	}
}
