/*
 * Builds the world-map scene by hand and returns its Intro. It makes three things: template
 * objects under an inactive Prefabs holder, a PopUps root holding a hidden waiting panel, and a
 * HUD. The Map object carries RemoteManager and Intro, and Build assigns Intro's containers,
 * popups, HUD and every prefab field. Child does all the parenting. Award and Placeholder build on
 * Child and add the components that the coin, cash and level templates need.
 */
using UnityEngine;

/// <summary>
/// The host's part: builds the world-map scene as the engine would load it, prefabs under an
/// inactive holder, then the map, the popups and the HUD.
/// </summary>
public static class WorldMapScene {
	public static Intro Build() {
		GameObject prefabs = new GameObject("Prefabs");
		// Deactivated before any template is added, so each template under it stays out of the
		// active scene. Their behaviours get no Awake or Update while they sit here.
		prefabs.SetActive(false);

		GameObject popups = new GameObject("PopUps");
		// PopUps is active, so adding the controller runs its Awake at once. That Awake registers
		// the controller in AppConfig.Instance and creates the AppConfig singleton if none exists
		// yet.
		PopUpsController popupsController = popups.AddComponent<PopUpsController>();
		popupsController.Audio_Source = popups.AddComponent<AudioSource>();
		GameObject waiting = Child("waiting", popups);
		popupsController.waiting = waiting.AddComponent<WaitingPanel>();
		// Hidden only after WaitingPanel is attached, so the overlay starts off until something
		// activates it.
		waiting.SetActive(false);

		GameObject hud = new GameObject("HUD");
		hud.AddComponent<HUD>().bg = Child("bg", hud);

		GameObject map = new GameObject("Map");
		map.AddComponent<RemoteManager>();
		Intro intro = map.AddComponent<Intro>();
		intro.pop_ups_controller = popups;
		intro.hud = hud;
		intro.texture_container = Child("textures", map);
		intro.texture_container.AddComponent<BoxCollider>();
		intro.top_left_anchor = Child("top_left_anchor", map);
		intro.levelsContainer = Child("levels", map).transform;
		intro.chestsContainer = Child("chests", map).transform;
		intro.gatesContainer = Child("gates", map).transform;
		intro.moreLevelsSign = Child("moreLevelsSign", map);
		// The sign starts hidden.
		intro.moreLevelsSign.SetActive(false);

		intro.btn_pf = Child("btn_pf", prefabs);
		intro.levelAvatar = Child("levelAvatar", prefabs);
		intro.coin_pf = Award("coin_pf", prefabs);
		intro.cash_pf = Award("cash_pf", prefabs);
		intro.levelPlaceHolder_pf = Placeholder("levelPlaceHolder_pf", prefabs).gameObject;
		intro.placeholdersPack_pf = Child("placeholdersPack_pf", prefabs);
		PlaceholdersPackManager pack = intro.placeholdersPack_pf.AddComponent<PlaceholdersPackManager>();
		// Thirteen slots, one for each level of an area, matching AppModel's 13 levels an area.
		// The loop names them placeholder1 to placeholder13.
		pack.levels = new LevelPlaceholder[13];
		for (int i = 0; i < pack.levels.Length; i++) {
			pack.levels[i] = Placeholder("placeholder" + (i + 1), intro.placeholdersPack_pf);
			// Every placeholder in the pack template starts inactive.
			pack.levels[i].gameObject.SetActive(false);
		}
		intro.chest_pf = Child("chest_pf", prefabs);
		intro.chest_pf.AddComponent<Chest>();
		intro.gate_pf = Child("gate_pf", prefabs);
		intro.gate_pf.AddComponent<Gate>();
		intro.baloon_pf = Child("baloon_pf", prefabs);
		intro.baloon_pf.AddComponent<BaloonManager>();
		return intro;
	}

	static GameObject Child(string name, GameObject parent) {
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return go;
	}

	static GameObject Award(string name, GameObject parent) {
		GameObject go = Child(name, parent);
		// Disabled so the award doesn't tween until its tween is enabled.
		go.AddComponent<TweenPosition>().enabled = false;
		go.AddComponent<ClickSender>();
		return go;
	}

	static LevelPlaceholder Placeholder(string name, GameObject parent) {
		LevelPlaceholder placeholder = Child(name, parent).AddComponent<LevelPlaceholder>();
		// Fills tr, which LevelPlaceholder itself never sets.
		placeholder.tr = placeholder.transform;
		return placeholder;
	}
}
