using UnityEngine;

/// <summary>
/// A model behaviour on a GameObject named like its class, made on first use of Instance and kept
/// across scene loads; destroying its object clears Instance.
/// </summary>
public class Model<T> : MonoBehaviour where T : Model<T>, new() {
	private static T _instance;

	public static T Instance {
		get {
			if (_instance == null) {
				GameObject newGameObject = new GameObject(typeof(T).Name);
				DontDestroyOnLoad(newGameObject);
				_instance = newGameObject.AddComponent<T>();
			}
			return _instance;
		}
	}

	protected void OnDestroy() {
		if (_instance == this) {
			_instance = null;
		}
	}
}
