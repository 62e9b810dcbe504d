// Stand-in for the NGUI user-interface library: the helpers, widgets and tweens the scripts call.
using UnityEngine;

public static class NGUITools {
	public static void SetActive(GameObject go, bool state) {
		go.SetActive(state);
	}

	public static GameObject AddChild(GameObject parent, GameObject prefab) {
		// Keeps the prefab's own local position, rotation, scale and layer. NGUI's AddChild resets
		// position, rotation and scale to identity and gives the child its parent's layer.
		return Object.Instantiate(prefab, parent.transform);
	}

	public static T AddWidget<T>(GameObject parent) where T : UIWidget, new() {
		GameObject go = new GameObject(typeof(T).Name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}
}

public class UIWidget : MonoBehaviour {
}

public class UITexture : UIWidget {
	public Material material;
}

/// <summary>Runs in Update from its delay on; when done it disables itself and calls onFinished.</summary>
public abstract class UITweener : MonoBehaviour {
	public enum Method {
		Linear,
		EaseIn
	}

	public delegate void OnFinished(UITweener tween);

	public OnFinished onFinished;
	public Method method = Method.Linear;
	public float duration = 1f;
	public float delay;
	float elapsed;

	public void Reset() {
		elapsed = 0;
	}

	void Update() {
		elapsed += Time.deltaTime;
		if (elapsed < delay) return;
		float factor = duration <= 0 ? 1 : System.Math.Min(1, (elapsed - delay) / duration);
		Sample(method == Method.EaseIn ? factor * factor : factor);
		if (factor < 1) return;
		enabled = false;
		if (onFinished != null) onFinished(this);
	}

	protected abstract void Sample(float factor);
}

public class TweenPosition : UITweener {
	public Vector3 from;
	public Vector3 to;

	protected override void Sample(float factor) {
		transform.localPosition = from * (1 - factor) + to * factor;
	}
}

public class TweenAlpha : UITweener {
	public float from = 1;
	public float to = 1;
	public float value = 1;

	protected override void Sample(float factor) {
		value = from * (1 - factor) + to * factor;
	}

	public static TweenAlpha Begin(GameObject go, float duration, float alpha) {
		TweenAlpha tween = go.GetComponent<TweenAlpha>() ?? go.AddComponent<TweenAlpha>();
		tween.from = tween.value;
		tween.to = alpha;
		tween.duration = duration;
		tween.Reset();
		tween.enabled = true;
		return tween;
	}
}
