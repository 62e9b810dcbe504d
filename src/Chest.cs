/*
 * Holds a chest's star requirement and whether it is unlocked or opened.
 */
using UnityEngine;

public class Chest : MonoBehaviour {
	// Overall stars that open it.
	public int stars;
	public bool unlocked;
	public bool opened;

	public void Description(int needed_stars) {
		stars = needed_stars;
	}

	public void Unlock() {
		unlocked = true;
	}

	public void Open() {
		opened = true;
	}
}
