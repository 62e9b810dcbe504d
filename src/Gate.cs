using UnityEngine;

/// <summary>
/// The gate marker between two areas.
/// </summary>
public class Gate : MonoBehaviour {
}
