/*
 * The HUD behaviour; it holds only its background object.
 */
using UnityEngine;

public class HUD : MonoBehaviour {
	public GameObject bg;
}
