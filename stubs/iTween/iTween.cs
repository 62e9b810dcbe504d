// Stand-in for the iTween tween library: MoveTo, then the oncomplete message.
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour {
	public enum EaseType {
		linear
	}

	Vector3 from;
	Vector3 to;
	float time;
	float elapsed;
	string oncomplete;
	GameObject oncompletetarget;

	/// <summary>Moves the object to "position" over "time" seconds, then sends "oncomplete" to "oncompletetarget".</summary>
	public static void MoveTo(GameObject target, Hashtable args) {
		iTween tween = target.AddComponent<iTween>();
		tween.from = target.transform.localPosition;
		tween.to = (Vector3)args["position"];
		tween.time = args.ContainsKey("time") ? (float)args["time"] : 1f;
		tween.oncomplete = args["oncomplete"] as string;
		tween.oncompletetarget = (args["oncompletetarget"] as GameObject) ?? target;
	}

	void Update() {
		elapsed += Time.deltaTime;
		float factor = time <= 0 ? 1 : System.Math.Min(1, elapsed / time);
		transform.localPosition = from * (1 - factor) + to * factor;
		if (factor < 1) return;
		Destroy(this);
		if (oncomplete != null) oncompletetarget.SendMessage(oncomplete);
	}
}
