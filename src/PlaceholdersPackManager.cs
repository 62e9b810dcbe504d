using UnityEngine;

/// <summary>
/// A pack of the 13 placeholders of one area.
/// </summary>
public class PlaceholdersPackManager : MonoBehaviour {
	public LevelPlaceholder[] levels;
}
