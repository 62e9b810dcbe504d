using System.Collections;
using UnityEngine;

/// <summary>
/// The waiting overlay: FadeOut fades it out after a delay, then hides it.
/// </summary>
public class WaitingPanel : MonoBehaviour {
	public bool isActive;

	public void FadeOut(float delay, float duration) {
		StartCoroutine(DoFadeOut(delay, duration));
	}

	private IEnumerator DoFadeOut(float delay, float duration) {
		yield return new WaitForSeconds(delay);
		TweenAlpha.Begin(gameObject, duration, 0);
		yield return new WaitForSeconds(duration);
		isActive = false;
		NGUITools.SetActive(gameObject, false);
	}
}
