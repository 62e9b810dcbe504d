/*
 * Builds and drives a scrolling level map: a vertical stack of background slices, level
 * placeholders placed from the "levels" JSON resource, area gates and treasure chests, and the
 * coin and cash pickups thrown from a won chest. Start shows the waiting overlay and launches
 * Init. Init starts CreateMapNew, whose code up to its first wait sizes the slices, then
 * FindPlaceHolders, which needs that size, then RefreshMap, which builds placeholders one area of
 * 13 levels at a time. CreateMapNew waits until the current level has a placeholder, centers the
 * map on it and sets mapInited; after that, Update keeps only nearby slices loaded and builds more
 * areas as the player scrolls. Area claims and lives refreshes go to the server through one shared
 * RemoteManager, and their replies update PlayerModel, AppModel and ChronoModel before panels are
 * shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

/// <summary>
/// MonoBehaviour on the map root. Its transform is moved to scroll the map, and slice selection
/// reads its local y.
/// </summary>
public class Intro : MonoBehaviour {
  public GameObject pop_ups_controller;
  public GameObject texture_container;
  public GameObject top_left_anchor;
  public GameObject hud;
  public GameObject btn_pf;
  public GameObject coin_pf;
  public GameObject cash_pf;
  public GameObject levelPlaceHolder_pf;
  public GameObject levelAvatar;
  public GameObject placeholdersPack_pf;
  public GameObject gate_pf;
  public GameObject chest_pf;
  public GameObject baloon_pf;
  public Transform levelsContainer;
  public Transform chestsContainer;
  public Transform gatesContainer;
  public GameObject moreLevelsSign;
  public int min_depth;
  public int max_depth;

  /// <summary>
  /// Resized in CreateMapNew to map_tex_width by mapHeight and centered on the texture container.
  /// </summary>
  BoxCollider mapCollider;

  private GameObject _btn;
  private PopUpsController _pop_ups_controller_cs;
  // Backgrounds
  private Dictionary<int, UITexture> _map_backgrounds;
  [HideInInspector]
  public float map_tex_width;
  /// <summary>
  /// Height of one full slice in UI units, after the pixel-size and screen-width scaling. Every
  /// slice band, slice position and placeholder scale is derived from it.
  /// </summary>
  public float map_tex_height;
  /// <summary>
  /// Total map height: every slice but the last counts one slice width, and the last counts
  /// lastMapPart of that.
  /// </summary>
  public float mapHeight;
  /// <summary>
  /// Running sum of the heights of slices whose files were found. Each adds one unit less, matching
  /// the one-unit seam overlap AddMapBackground uses.
  /// </summary>
  public float mapHeightReal;
  /// <summary>
  /// Running sum of the heights of slices whose files were missing.
  /// </summary>
  public float mapNotLoadedHeight;
  /// <summary>
  /// Y offset that places slice 1 so the whole stack is centered on the texture container's origin.
  /// </summary>
  public float mapPositionCorrector;
  
  /// <summary>
  /// Number of vertical background slices, numbered from 1 upward as y grows.
  /// </summary>
  private int _parts_quantity = 27;

  /// <summary>
  /// Ratio of the slice height to the fixed layout height used in FindPlaceHolders. It scales the
  /// container offset and feeds mapMulty.
  /// </summary>
  private float placeHoldersMulty;

  private Transform tr;


  // Placeholders
  private Dictionary<int, LevelPlaceholder> _levels;
  private Dictionary<int, LevelPlaceholder> _levelsFriends;
  private Dictionary<string, Gate> _gates;
  private Dictionary<string, Chest> _chests;
  /// <summary>
  /// Placeholder the map is centered on. CreateMapNew waits until this is set.
  /// </summary>
  private LevelPlaceholder _current_level_placeholder;
  /// <summary>
  /// Placeholder with the highest level id built so far. It is the fallback focus when the focused
  /// level has no placeholder.
  /// </summary>
  private LevelPlaceholder _max_level_placeholder;

  // HUD
  float _touch_start_distance;
  float _start_scale;
  float _min_scale = 0.5f;
  float _max_scale = 1.0f;
  Vector3 _start_position;
  /// <summary>
  /// While true, StartLevel ignores clicks.
  /// </summary>
  bool _double_touch;
  int _query_inventory_tries;

  int currentLevelNum;
  /// <summary>
  /// Slice that was current at the last UpdateSlices check. Comparing it with the new slice gives
  /// the scroll direction.
  /// </summary>
  int previousMapSlice;
  /// <summary>
  /// Highest and lowest area numbers already built. AddCreateLevelPlaceholdersByPack moves them
  /// past the ends once it has built the rest in a direction.
  /// </summary>
  int levelsAddedTop;
  int levelsAddedBottom;

  /// <summary>
  /// Coin pickups waiting to be collected, oldest first. Automatic collection always takes index 0.
  /// </summary>
  List<GameObject> _coins_award = new List<GameObject>();
  List<GameObject> _cash_award = new List<GameObject>();

  float mapMulty;
  /// <summary>
  /// Offset, scaled by placeHoldersMulty, by which all placeholder containers are shifted down. The
  /// centering code and the slice band test add it back.
  /// </summary>
  private float mapContainersCorrector = 15150;
  /// <summary>
  /// Set at the end of CreateMapNew. Until then, Update does no slice management.
  /// </summary>
  [HideInInspector]
  public bool mapInited = false; 
  /// <summary>
  /// Fraction of a full slice height covered by the highest-numbered slice.
  /// </summary>
  private float lastMapPart = 0.58496f;
  
  void Start() {
    tr = transform;
    _levelsFriends = new Dictionary<int, LevelPlaceholder>();

    _pop_ups_controller_cs = pop_ups_controller.GetComponent<PopUpsController>();    
    NGUITools.SetActive(_pop_ups_controller_cs.waiting.gameObject, true);
    _pop_ups_controller_cs.waiting.isActive = true;
    _pop_ups_controller_cs.waiting.FadeOut(0.04f, 0.6f);
    StartCoroutine(Init());

    // Paired with the removal in OnDisable.
    AppModel.Instance.DataUpdate += AppModelUpdated;  
  }

  /// <summary>
  /// Waits one frame, then clamps max and current level to at least 1, because list and area
  /// indices below subtract 1 from them.
  /// </summary>
  IEnumerator Init() {
    yield return new WaitForEndOfFrame();
    _map_backgrounds = new Dictionary<int, UITexture>();   
    mapCollider = texture_container.gameObject.GetComponent<BoxCollider>();
    if (PlayerModel.Instance.player.max_level < 1) {
      PlayerModel.Instance.player.max_level = 1;
    }
    if (PlayerModel.Instance.player.current_level < 1) {
      PlayerModel.Instance.player.current_level = 1;
    }
    // StartCoroutine runs CreateMapNew synchronously up to its first wait, so map_tex_height is
    // set before FindPlaceHolders divides by it. CreateMapNew then waits for the placeholder that
    // RefreshMap creates.
    StartCoroutine(CreateMapNew());
    FindPlaceHolders();
    StartCoroutine(RefreshMap());
    Panels();
  }
  
  /// <summary>
  /// Drops the lookup dictionaries. UpdateSlices checks _map_backgrounds for null, so slice loading
  /// and unloading stop after this.
  /// </summary>
  public void Clean() {
    _levels = null;
    _levelsFriends = null;
    _gates = null;
    _chests = null;
    _map_backgrounds = null;
  }
  
  /// <summary>
  /// Shows at most one panel, in priority order: daily bonus, a retry of the current level, then
  /// Facebook login. The login flag is cleared whichever branch runs; the bonus and retry flags are
  /// cleared only by their own branch.
  /// </summary>
  public void Panels() {
    if (AppModel.Instance.is_bonus) {
      _pop_ups_controller_cs.ShowPanel("bonus_daily");
      AppModel.Instance.is_bonus = false;
    }
    else if (AppModel.Instance.try_again) {
      AppModel.Instance.try_again = false;
      StartLevel(LevelModel.Instance.current_level);
    }
    else if (AppModel.Instance.show_fb_login) {
      ClickSenderEvent cse = new ClickSenderEvent();
      cse.panel_id = "facebook_login";
      _pop_ups_controller_cs.ShowPanel(cse);
    }
    AppModel.Instance.show_fb_login = false;
  }
  
  public void AppModelUpdated(GameEventArgs gea) {
    
  }

  /// <summary>
  /// Spaces the three build steps a frame apart. The placeholder step is itself a coroutine, so
  /// gates and chests can be built before all of its areas are placed.
  /// </summary>
  public IEnumerator RefreshMap() {
    yield return new WaitForEndOfFrame();
    StartCoroutine(CreateLevelPlaceholdersByPack());
    yield return new WaitForEndOfFrame();
    CreateGates();
    yield return new WaitForEndOfFrame();
    CreateChests();
  }
  
  public bool saveLevelsPositions;
  /// <summary>
  /// Sizes one slice from the bundled slice 1 texture and sizes the collider to the whole map. It
  /// then waits for the current-level placeholder, builds the slice behind it, centers the map on
  /// it and adds every other slice to the height totals.
  /// </summary>
  IEnumerator CreateMapNew() {
    string suffix = retinaProAtlasController.realDeviceName;
    
    var assetPic1 = (Texture2D)Resources.Load("MapBackgrounds/"+suffix+"/map01", typeof(Texture2D));
    map_tex_width = (assetPic1.width * AppConfig.Instance.pixelSize);
    map_tex_height = (assetPic1.height * AppConfig.Instance.pixelSize);
    if (AppConfig.Instance.pixelSize == 0.5f) {
      map_tex_width *= 1.5f;
      map_tex_height *= 1.5f;
    }
    // A texture narrower than the screen is widened to 1.2 times the screen width, keeping its
    // aspect ratio. For example, a 500-wide slice on an 800-wide screen gets 1.6 × 1.2 = 1.92 and
    // becomes 960 wide.
    if (map_tex_width < AppConfig.Instance.screenWidth) {
      float coefficient = (AppConfig.Instance.screenWidth / map_tex_width);
      coefficient *= 1.2f;// запас
      map_tex_width *= coefficient;
      map_tex_height *= coefficient;
    }
    
    // All slices but the last count one map_tex_width, and the last counts lastMapPart of it. The
    // collider below takes this height.
    mapHeight = ((_parts_quantity - 1) * map_tex_width) + (map_tex_width * lastMapPart);
    mapCollider.size = new Vector3(map_tex_width, mapHeight, 0.0f);
    mapCollider.center = new Vector3(0.0f, 0.0f, 0.0f);
    // With slice height 1000 and mapHeight 26000, this gives -13000 + 500 = -12500. That puts
    // slice 1's center half a slice above the map's lower edge.
    mapPositionCorrector = (-mapHeight * 0.5f) + (map_tex_height * 0.5f);
    // Released once CreatePackLevels sets the current placeholder, or once
    // CreateLevelPlaceholdersByPack falls back to the highest built one.
    while (_current_level_placeholder == null) {
      yield return new WaitForEndOfFrame();
    }
    
    Vector3 placeHolderPosition = _current_level_placeholder.tr.localPosition;
    int selectedBackgroundNum = -1;
    for (int num = 0; num < _parts_quantity; num++) {
      // Placeholders sit in containers shifted down by the corrector, so it is subtracted to
      // compare in map coordinates. Band num spans one slice height centered on num × height +
      // mapPositionCorrector.
      if (placeHolderPosition.y - (mapContainersCorrector * placeHoldersMulty) >= (map_tex_height * num) - (map_tex_height * 0.5f) + mapPositionCorrector
        && placeHolderPosition.y - (mapContainersCorrector * placeHoldersMulty) < (map_tex_height * num) + (map_tex_height * 0.5f) + mapPositionCorrector) {
        selectedBackgroundNum = num;
        break;
      }
    }
    // No band contains the placeholder: the case is reported and the first slice is used.
    if (selectedBackgroundNum == -1) {
      AppModel.Instance.SendStats_error("map","Cannot find background for current level placeholder ["+_current_level_placeholder.level_id+"]");
      selectedBackgroundNum = 0;
    }
    // Bands are counted from 0 here, but slices are numbered from 1; AddMapBackground places slice
    // n at (n − 1) × height.
    selectedBackgroundNum++;
     
    AddMapBackground(selectedBackgroundNum);
    previousMapSlice = selectedBackgroundNum;
    
    // Moves the root by the negated placeholder position plus the container offset. This lands the
    // placeholder on the root's origin.
    Vector3 center_point = new Vector3(0.0f, 0.0f, 0.0f);
    center_point.x = -placeHolderPosition.x;
    center_point.y = -placeHolderPosition.y;
    center_point.y += mapContainersCorrector * placeHoldersMulty;
    tr.localPosition = center_point;
    Debug.LogWarning("go to center_point = " + center_point);
    
    yield return new WaitForEndOfFrame();
     
    // Only the slice under the placeholder is built here. Each other slice only adds to
    // mapHeightReal or mapNotLoadedHeight, depending on whether its file exists; UpdateSlices
    // builds the nearby ones later.
    for (int num = 1; num <= _parts_quantity; num++) {
      if (num != selectedBackgroundNum) {
        if (HasMapBackground(num)) {
           AddMapBackgroundFake(num);
         }
        else {
          AddMapBackgroundFake(num, true);
        }
      }
    }
    
    mapInited = true;
  }
  
  private Vector3 oldMapPosition;

  void Update() {
    if (mapInited) {
      UpdateSlices();
    }
  }

  private float lastMapTest;
  private float mapTestDelta = 0.5f;
  
  /// <summary>
  /// Runs only when the root has moved and at least mapTestDelta seconds of real time have passed
  /// since the last run. Slices more than two away from the current one are destroyed and dropped,
  /// and those within two are built if absent. With current slice 5, slices 3 to 7 are kept.
  /// </summary>
  public void UpdateSlices() {
    if (oldMapPosition != tr.localPosition && lastMapTest + mapTestDelta < Time.realtimeSinceStartup) {
      oldMapPosition = tr.localPosition;
      lastMapTest = Time.realtimeSinceStartup;
      int currentMapSlice = GetCurrentSlice();
      if (_map_backgrounds != null) {
        for (int n = 1; n <= _parts_quantity; n++) {
          if (Mathf.Abs(currentMapSlice - n) > 2) {
            if (_map_backgrounds.ContainsKey(n)) {
              if (_map_backgrounds[n] != null) {
                // Slice 1 is the shipped resource; the others were loaded from storage and go with
                // their material.
                if (n != 1) {
                  Destroy(_map_backgrounds[n].material.mainTexture);
                }
                Destroy(_map_backgrounds[n].material);
                Destroy(_map_backgrounds[n].gameObject);
              }
              _map_backgrounds.Remove(n);
            }
          }
          else { 
            if (!_map_backgrounds.ContainsKey(n)) {
              // The null entry is added first. A slice whose file is missing then stays listed as
              // null and is not retried on every check; AddMapBackground replaces the entry when a
              // texture loads.
              _map_backgrounds.Add(n, null);
              // Passing false keeps these slices, already counted in CreateMapNew, from being
              // added to the totals again.
              AddMapBackground(n, false);
            }
          }
        }
      }

      // Scrolling to a higher slice builds all remaining upper areas, and scrolling to a lower
      // slice builds all remaining lower ones.
      if (previousMapSlice < currentMapSlice) {
        StartCoroutine(AddCreateLevelPlaceholdersByPack(1));
      }
      else if (previousMapSlice > currentMapSlice) {
        StartCoroutine(AddCreateLevelPlaceholdersByPack(-1));
      }
      previousMapSlice = currentMapSlice;
    }
  }
  
  /// <summary>
  /// Rounds the root's distance from the slice 1 alignment to whole slices. With height 1000 and |y
  /// + corrector| = 2400, 2.4 rounds to 2, so slice 3 is current.
  /// </summary>
  private int GetCurrentSlice() {
    float pos =  Mathf.Abs(tr.localPosition.y + mapPositionCorrector);
    int slice = Mathf.RoundToInt(pos / map_tex_height);
    return slice + 1;
  }
  
  /// <summary>
  /// Slice 1 ships in Resources and always counts as present. Other slices must exist as JPEG files
  /// in a device-named folder under the persistent data path.
  /// </summary>
  private bool HasMapBackground(int pic_id) {
    if (pic_id == 1) {
      return true;
    }
    string suffix = retinaProAtlasController.realDeviceName;
    string persistent_path_base = Application.persistentDataPath;
    string persistent_path = Path.Combine(persistent_path_base, "MapBackgrounds_2015_04");
    persistent_path = Path.Combine(persistent_path, suffix);
    // Ids below 10 get a leading zero, ids 12, 19, 21 and 24 get a trailing underscore, and others
    // use the plain number. GetMapBackground builds the same names, and the two must agree.
    if (pic_id < 10) {
      persistent_path = Path.Combine(persistent_path, "map0" + pic_id + ".jpg");
    }
    else if (pic_id == 12) {
      persistent_path = Path.Combine(persistent_path, "map12_.jpg");
    }
    else if (pic_id == 19) {
      persistent_path = Path.Combine(persistent_path, "map19_.jpg");
    }
    else if (pic_id == 21) {
      persistent_path = Path.Combine(persistent_path, "map21_.jpg");
    }
    else if (pic_id == 24) {
      persistent_path = Path.Combine(persistent_path, "map24_.jpg");
    }
    else {
      persistent_path = Path.Combine(persistent_path, "map" + pic_id + ".jpg");
    }
    if (!File.Exists(persistent_path)) {
      return false;
    }
    return true;
  }
  
  /// <summary>
  /// Logs and returns null when the file is missing. Otherwise it reads the file through WWW and
  /// spins until the load is done, so the call blocks the frame. The non-readable texture it
  /// returns is destroyed by UpdateSlices when the slice leaves range.
  /// </summary>
  private Texture2D GetMapBackground(int pic_id) {
    string suffix = retinaProAtlasController.realDeviceName;
    string persistent_path_base = Application.persistentDataPath;
    string persistent_path = Path.Combine(persistent_path_base, "MapBackgrounds_2015_04");
    persistent_path = Path.Combine(persistent_path, suffix);
    if (pic_id < 10) {
      persistent_path = Path.Combine(persistent_path, "map0" + pic_id + ".jpg");
    }
    else if (pic_id == 12) {
      persistent_path = Path.Combine(persistent_path, "map12_.jpg");
    }
    else if (pic_id == 19) {
      persistent_path = Path.Combine(persistent_path, "map19_.jpg");
    }
    else if (pic_id == 21) {
      persistent_path = Path.Combine(persistent_path, "map21_.jpg");
    }
    else if (pic_id == 24) {
      persistent_path = Path.Combine(persistent_path, "map24_.jpg");
    } else {
      persistent_path = Path.Combine(persistent_path, "map" + pic_id + ".jpg");
    }
    Texture2D new_texture = null;
    if (!System.IO.File.Exists(persistent_path)) {
      Debug.LogWarning("[Intro] [GetMapBackground] Error. Cannot load map background from persistent data by link [" + persistent_path + "]");
    }
    else {
      // This placeholder texture is destroyed and replaced by the texture loaded through WWW from
      // the local file, once the load is done.
      new_texture = new Texture2D(256,256,TextureFormat.DXT1,false);
      WWW map_background_web = new WWW("file://" + persistent_path);
      while (!map_background_web.isDone) { }
      Destroy(new_texture);
      new_texture = map_background_web.textureNonReadable;
      map_background_web.Dispose();
    }
    return new_texture;
  }
  
  /// <summary>
  /// Creates no widget; it only adds one slice's height to the running totals. notLoaded forces the
  /// height to zero, so the slice counts toward mapNotLoadedHeight. The last slice counts
  /// lastMapPart of a full one, and a present slice adds its height minus one.
  /// </summary>
  private void AddMapBackgroundFake(int num, bool notLoaded = false) {
    float width = map_tex_width;
    float height = map_tex_height;
    width *= AppConfig.Instance.pixelSize;
    height *= AppConfig.Instance.pixelSize;
    if (AppConfig.Instance.pixelSize == 0.5f) {
      width *= 2;
      height *= 2;
    }
    if (width < AppConfig.Instance.screenWidth) {
      float coefficient = (AppConfig.Instance.screenWidth / width);
      coefficient *= 1.2f;// запас
      width *= coefficient;
      height *= coefficient;
    }
    if (notLoaded) {
      height = 0.0f;
    }
    if (num == _parts_quantity) {
      height *= lastMapPart;
      if (height == 0.0f) {
        mapNotLoadedHeight += map_tex_height * lastMapPart;
      }
    }
    else {
      if (height == 0.0f) {
        mapNotLoadedHeight += map_tex_height;
      }
    }
    if (height != 0.0f) {
      mapHeightReal += (height - 1);
    }
  }
  
  /// <summary>
  /// Builds the widget for slice num, from the bundled texture for slice 1 or the persistent file
  /// otherwise. A missing texture leaves the height at zero and creates nothing. In that case, when
  /// addGlobalSize is true, the slice counts toward mapNotLoadedHeight.
  /// </summary>
  private void AddMapBackground(int num, bool addGlobalSize = true) {
    Texture2D map_background = null;
    if (num == 1) {
      map_background = (Texture2D)Resources.Load("MapBackgrounds/" + retinaProAtlasController.realDeviceName + "/map01", typeof(Texture2D));
    }
    else {
      map_background = GetMapBackground(num);
    }
    float widthUI = 0.0f;
    float heightUI = 0.0f;
    if (map_background != null) {
      widthUI = (map_background.width * AppConfig.Instance.pixelSize);
      heightUI = (map_background.height * AppConfig.Instance.pixelSize);
      if (AppConfig.Instance.pixelSize == 0.5f) {
        widthUI *= 1.5f;
        heightUI *= 1.5f;
      }
      if (widthUI < AppConfig.Instance.screenWidth) {
        float coefficient = (AppConfig.Instance.screenWidth / widthUI);
        coefficient *= 1.2f;// запас
        widthUI *= coefficient;
        heightUI *= coefficient;
      }
    } 
    if (map_background == null && num == _parts_quantity) {
      heightUI *= lastMapPart;
      if (heightUI == 0.0f) {
        if (addGlobalSize) {
          mapNotLoadedHeight += map_tex_height * lastMapPart;
        }
      }
    }
    else {
      if (heightUI == 0.0f) {
        if (addGlobalSize) {
          mapNotLoadedHeight += map_tex_height;
        }
      }
    }
    if (heightUI != 0.0f) {
      Vector3 pos = new Vector3(0.0f, 0.0f, 0.0f);
      // Slice n sits n − 1 slice heights above slice 1. The last slice is moved down by half the
      // difference between a full slice and its own height, so its lower edge meets the slice
      // below. Each slice from 2 up is moved one more unit down per seam, overlapping its
      // neighbours by one unit.
      pos.y = ((num - 1) * map_tex_height) + mapPositionCorrector;
      if (num == _parts_quantity) {
        pos.y += (-map_tex_height * 0.5f + heightUI * 0.5f);
      }
      if (num > 1) {
        pos.y -= (num - 2);
      }
      // z follows the slice number, so each slice has its own depth.
      pos.z = num;
      UITexture newMap = NGUITools.AddWidget<UITexture>(texture_container);
      // Each widget gets its own material, which UpdateSlices destroys together with the widget.
      newMap.material = new Material(Shader.Find("Unlit/Transparent Colored"));
      newMap.material.mainTexture = map_background;
      newMap.transform.localScale = new Vector3(widthUI, heightUI, 0);
      newMap.transform.localPosition = pos;
      if (_map_backgrounds.ContainsKey(num)) {
        _map_backgrounds.Remove(num);
      }
      _map_backgrounds.Add(num, newMap);
      if (addGlobalSize) {
        // Skipped for slices built from UpdateSlices, because CreateMapNew already counted them.
        mapHeightReal += (heightUI - 1);
      }
    }
  }
  
  /// <summary>
  /// Derives the coordinate scales from the slice height, so it must run after map_tex_height is
  /// set. All three containers are shifted down by the same offset, which CreateMapNew,
  /// ThrowTreasure and the band test add back.
  /// </summary>
  private void FindPlaceHolders() {
    float psd_height = 944;
    placeHoldersMulty = map_tex_height / psd_height;
    
    Debug.Log("[Intro] [FindPlaceHolders] currentDeviceName = " + retinaProAtlasController.currentDeviceName);
    // The factor that converts JSON level coordinates differs slightly per device atlas name.
    if (retinaProAtlasController.currentDeviceName == "android600") {
      mapMulty = 0.7043f * placeHoldersMulty;
    } else if (retinaProAtlasController.currentDeviceName == "android1200") {
      mapMulty = 0.704f * placeHoldersMulty;
    } else {
      mapMulty = 0.705f * placeHoldersMulty;
    }
    
    _levels = new Dictionary<int, LevelPlaceholder>();
    _gates = new Dictionary<string, Gate>();
    _chests = new Dictionary<string, Chest>();
    levelsContainer.localPosition += new Vector3(0, -mapContainersCorrector * placeHoldersMulty, -1);
    gatesContainer.localPosition += new Vector3(0, -mapContainersCorrector * placeHoldersMulty, -1);
    chestsContainer.localPosition += new Vector3(0, -mapContainersCorrector * placeHoldersMulty, -1);
  }

  /// <summary>
  /// Runs after max_level has been incremented. The previous max level gets its normal look, and a
  /// new placeholder for the new max level is created at its JSON position, replacing any
  /// friend-photo placeholder there. All gates are then hidden.
  /// </summary>
  void EnableNextLevel()
  {
    TextAsset jsonLevelFile = Resources.Load("levels") as TextAsset;
    JSONObject levels = new JSONObject(jsonLevelFile.text);
    foreach (JSONObject level in levels["levels"].list)
    {
      int levelNum = (int)level["num"].n;

      if (levelNum == PlayerModel.Instance.player.max_level - 1)
      {
        // The old max level's area may not be built when the current level is far below it.
        if (_levels.ContainsKey(levelNum)) {
          _levels[levelNum].LookNormal();
        }
      }
      else if (levelNum == PlayerModel.Instance.player.max_level)
      {
        GameObject level_ph = NGUITools.AddChild(levelsContainer.gameObject, levelPlaceHolder_pf);
        Vector3 position = new Vector3(level["x"].n, level["y"].n, 0) * mapMulty;
        position.z = -1;
        level_ph.transform.localPosition = position;
        LevelPlaceholder placeholder = level_ph.GetComponent<LevelPlaceholder>();
        if (_levelsFriends.ContainsKey(levelNum) && _levelsFriends[levelNum].gameObject != null) {
          Destroy(_levelsFriends[levelNum].gameObject);
        }
        // Overwrites any earlier entry for this level number.
        _levels[levelNum] = placeholder;
        placeholder.SetLevelId(levelNum);
        placeholder.MouseClick += this.StartLevel;
        placeholder.LookNew();
      }
    }


    if (_gates.Count > 0)
    {
      foreach (KeyValuePair<string, Gate> kvp in _gates)
      {
        NGUITools.SetActive(kvp.Value.gameObject, false);
      }
    }
  }
  
  /// <summary>
  /// Builds every remaining area in one direction, 0.1 seconds apart. The counters are moved past
  /// the end before the loop, so later calls in that direction return at once. Downward from
  /// levelsAddedBottom 3, it builds areas 2 and 1 and leaves 0. Upward from levelsAddedTop 4 with
  /// max area 6, it builds 5 and 6 and leaves 7.
  /// </summary>
  IEnumerator AddCreateLevelPlaceholdersByPack(int direction) {
    float startDelay = 0.1f;
    int maxLevelNum = PlayerModel.Instance.player.max_level;
    // Ceiling of max_level / 13. Level 27 gives 2, and since 26 ≠ 27 it becomes area 3.
    int maxAreaNum = maxLevelNum / 13;
    if (maxAreaNum * 13 != maxLevelNum) {
      maxAreaNum++;
    }
    
    if (direction < 0 && levelsAddedBottom <= 1) {
      yield break;
    }  
    if (direction > 0 && levelsAddedTop >= maxAreaNum) {
      yield break;
    }
    
    TextAsset jsonLevelFile = Resources.Load("levels") as TextAsset;
    JSONObject levels = new JSONObject(jsonLevelFile.text);
    int startAreaNum = 0;
    int endAreaNum = 0;
    if (direction < 0) {
      startAreaNum = levelsAddedBottom - 1;
      endAreaNum = 0;
      levelsAddedBottom = endAreaNum;
    }
    else {
      startAreaNum = levelsAddedTop + 1;
      endAreaNum = maxAreaNum + 1;
      levelsAddedTop = endAreaNum;
    }
    
    int workAreaNum = startAreaNum;
    while (workAreaNum != endAreaNum) {
      CreatePackLevels(workAreaNum, levels);
      yield return new WaitForSeconds(startDelay);
      workAreaNum += direction;
    }
  }
  
  /// <summary>
  /// On the first map load, the map focuses on the max level instead of the last played one, and
  /// the flag is cleared. It builds up to four areas on each side of the focused area, clamped to 1
  /// and the max area, one per frame from the top down. Focused area 3 with max area 5 builds 5
  /// down to 1.
  /// </summary>
  IEnumerator CreateLevelPlaceholdersByPack() {
    TextAsset jsonLevelFile = Resources.Load("levels") as TextAsset;
    JSONObject levels = new JSONObject(jsonLevelFile.text);
    currentLevelNum = PlayerModel.Instance.player.current_level;
    if (AppConfig.Instance.mapFirstLoad) {
      currentLevelNum = PlayerModel.Instance.player.max_level;
      AppConfig.Instance.mapFirstLoad = false;
    }
    int currentAreaNum = currentLevelNum / 13;
    if (currentAreaNum * 13 != currentLevelNum) {
      currentAreaNum++;
    }
    int maxLevelNum = PlayerModel.Instance.player.max_level;
    int maxAreaNum = maxLevelNum / 13;
    if (maxAreaNum * 13 != maxLevelNum) {
      maxAreaNum++;
    }
    int startAreaNum = currentAreaNum - 4;
    int endAreaNum = currentAreaNum + 4;
    if (startAreaNum < 1) {
      startAreaNum = 1;
    }
    if (endAreaNum > maxAreaNum) {
      endAreaNum = maxAreaNum;
    }
    
    levelsAddedBottom = startAreaNum;
    levelsAddedTop = endAreaNum;
    for (int workAreaNum = endAreaNum; workAreaNum >= startAreaNum; workAreaNum--) {
      CreatePackLevels(workAreaNum, levels);
      // If the focused level got no placeholder, the highest built one stands in, which releases
      // the wait in CreateMapNew.
      if (workAreaNum == startAreaNum && _current_level_placeholder == null) {
        _current_level_placeholder = _max_level_placeholder;
      }
      yield return new WaitForEndOfFrame();
    }
    
    
    // After one more second, friends' photos are placed on locked levels above max_level as
    // disabled placeholders. They are kept in _levelsFriends so EnableNextLevel can remove the one
    // at a newly opened level.
    yield return new WaitForSeconds(1f);
    
    for (int n = PlayerModel.Instance.player.max_level + 1; n <= levels["levels"].list.Count; n++) {
      if (PlayerModel.Instance.friendsToLevels.ContainsKey(n)) {
        string photo_path = PlayerModel.Instance.friendsToLevels[n].photo_Path;
        GameObject level_ph = NGUITools.AddChild(levelsContainer.gameObject, levelPlaceHolder_pf);
        LevelPlaceholder placeholder = level_ph.GetComponent<LevelPlaceholder>();
        // Only the first placeholder for a level is recorded.
        if (!_levelsFriends.ContainsKey(n)) {
          _levelsFriends[n] = placeholder;
        }
        // JSON entries are in level order: level n is at index n − 1.
        JSONObject level = levels["levels"].list[n-1];
        Vector3 position = new Vector3(level["x"].n, level["y"].n, 0) * mapMulty;
        position.z = -1;
        level_ph.transform.parent = levelsContainer;
        level_ph.transform.localPosition = position;
        placeholder.SetLevelId(n);
        placeholder.LookDisabled();
        placeholder.ShowPhoto(photo_path, PlayerModel.Instance.friendsToLevels[n]);
      }
    }  
  }
  
  /// <summary>
  /// Builds area workAreaNum: levels area × 13 − 12 through area × 13, capped at max_level (area 2
  /// is levels 14 to 26). A pack prefab is added off-screen, and its placeholders are reparented
  /// into levelsContainer one per level, in order.
  /// </summary>
  private void CreatePackLevels(int workAreaNum, JSONObject levels) {
    int startLevel = workAreaNum * 13 - 12;
    int finishLevel = workAreaNum * 13;
    if (finishLevel > PlayerModel.Instance.player.max_level) {
      finishLevel = PlayerModel.Instance.player.max_level;
    }
    GameObject pack = NGUITools.AddChild(levelsContainer.gameObject, placeholdersPack_pf);
    pack.transform.localPosition = new Vector3(Screen.width*2, 0, 0);
    PlaceholdersPackManager ppm = pack.GetComponent<PlaceholdersPackManager>();
    int levelPlaceholderCounter = 0;
    for (int levelNum = startLevel; levelNum <= finishLevel; levelNum++) {
      LevelPlaceholder placeholder = ppm.levels[levelPlaceholderCounter];
      placeholder.tr.parent = levelsContainer;
      // A level missing from the JSON keeps the pack's position, and the miss is only logged.
      if (levels["levels"].list.Count > levelNum - 1) {
        JSONObject level = levels["levels"].list[levelNum - 1];
        Vector3 position = new Vector3(level["x"].n, level["y"].n, 0) * mapMulty;
        position.z = -1;
        placeholder.tr.localPosition = position;
      }
      else {
        Debug.LogWarning("Level " + levelNum + " is not in levels.txt file");
      }
      NGUITools.SetActive(placeholder.gameObject, true);
      _levels[levelNum] = placeholder;
      placeholder.SetLevelId(levelNum);
      placeholder.MouseClick += this.StartLevel;

      // Stars are stored at index level − 1. A max level with stars is already beaten; if the
      // level batching limit equals max_level, the more-levels sign goes above it. An unbeaten max
      // level looks new, and after an advance from level 2 up it is hidden while the balloon
      // plays.
      if (levelNum == PlayerModel.Instance.player.max_level) {
        if (PlayerModel.Instance.player.stars.ContainsKey(levelNum - 1)) {
          placeholder.ShowStars(PlayerModel.Instance.player.stars[levelNum - 1]);
          placeholder.LookNormal();
          if (AppConfig.Instance.LEVEL_BATCHING_MAX > 0 && AppConfig.Instance.LEVEL_BATCHING_MAX == PlayerModel.Instance.player.max_level) {
            JSONObject level = levels["levels"].list[levelNum - 1];
            Vector3 position = new Vector3(level["x"].n, level["y"].n, 0) * mapMulty;
            position.z = -1;
            NGUITools.SetActive(moreLevelsSign, true);
            moreLevelsSign.transform.localPosition = position + new Vector3(0, 150.0f, 0) * mapMulty;
          }
        }
        else {
          placeholder.LookNew();
          if (LevelModel.Instance.has_advanced_level && levelNum >= 2) {
            NGUITools.SetActive(placeholder.gameObject, false);
            StartCoroutine(ShowBaloon(levelNum));
          }
        }
      }
      else {
        if (PlayerModel.Instance.player.stars.ContainsKey(levelNum - 1)) {
          placeholder.ShowStars(PlayerModel.Instance.player.stars[levelNum - 1]);
        }
        placeholder.LookNormal();
      }
      

      // The current level shows the player's photo, which takes precedence over a friend's.
      if (levelNum == currentLevelNum) {
        string photo_path = PlayerModel.Instance.player.photo_Path;
        placeholder.ShowPhoto(photo_path, PlayerModel.Instance.player);
        _current_level_placeholder = placeholder;
      }
      else if (PlayerModel.Instance.friendsToLevels.ContainsKey(levelNum)) {
        string photo_path = PlayerModel.Instance.friendsToLevels[levelNum].photo_Path;
        placeholder.ShowPhoto(photo_path, PlayerModel.Instance.friendsToLevels[levelNum]);
      }
      // Tracks the highest level id built so far.
      if (_max_level_placeholder == null) {
        _max_level_placeholder = placeholder;
      }
      else if (_max_level_placeholder.level_id < placeholder.level_id) {
        _max_level_placeholder = placeholder;
      }
      levelPlaceholderCounter++;
    }
  }

  /// <summary>
  /// Walks the gate entries and stops at the first number beyond the known areas. For an owned
  /// area, the next area is claimed automatically when the max level is that area's last level, has
  /// at least one star, and the next area is not yet owned.
  /// </summary>
  void CreateGates()
  {
    if (PlayerModel.Instance.player.max_level < 1)
    {
      PlayerModel.Instance.player.max_level = 1;
    }

    _gates = new Dictionary<string, Gate>();
    TextAsset jsonGateFile = Resources.Load("gates") as TextAsset;

    JSONObject gates = new JSONObject(jsonGateFile.text);
    foreach (JSONObject gate in gates["gates"].list)
    {
      int num = (int)gate["num"].n;
      if (AppModel.Instance.areas_library.Count < num)
      {
        break;
      }
      // Gate numbers count from 1, so area num is at index num − 1 and the following area at index
      // num.
      AreaVO area = AppModel.Instance.areas_library[num - 1];
      if (area.owned)
      {
        AreaVO nextArea = null;
        if (AppModel.Instance.areas_library.Count > num)
        {
          nextArea = AppModel.Instance.areas_library[num];
        }

        bool nextAreaAlreadyUnlocked = false;

        if (nextArea != null && nextArea.owned)
        {
          nextAreaAlreadyUnlocked = true;
        }
        else
        {
          nextAreaAlreadyUnlocked = false;
        }

        if (area.levels_library.Count > 0 && PlayerModel.Instance.player.max_level == area.levels_library[area.levels_library.Count - 1].number && PlayerModel.Instance.player.stars.ContainsKey(PlayerModel.Instance.player.max_level - 1) && PlayerModel.Instance.player.stars[PlayerModel.Instance.player.max_level - 1] > 0 && !nextAreaAlreadyUnlocked)
        {
          ClaimArea(null);
        }
      }
    }
  }

  /// <summary>
  /// A chest is shown for each entry whose number is within the treasure list and whose area is
  /// owned, and it opens once overall stars reach its threshold. After a treasure win, the first
  /// chest with a threshold within 3 of the player's total throws its reward, and the loop stops.
  /// With 28 stars, a 30-star chest qualifies (27 to 33).
  /// </summary>
  private void CreateChests()
  {
    TextAsset jsonChestFile = Resources.Load("chests") as TextAsset;
    JSONObject chests = new JSONObject(jsonChestFile.text);
    foreach (JSONObject chest in chests["chests"].list)
    {
      int num = (int)chest["num"].n;
      
      if (num <= AppConfig.Instance.TREASURES.Count && AppModel.Instance.areas_library[num-1].owned)
      {
        GameObject chestObject = NGUITools.AddChild(levelsContainer.gameObject, chest_pf);
        Vector3 position = new Vector3(chest["x"].n, chest["y"].n, 0) * mapMulty;
        position.z = -1;
        chestObject.transform.localPosition = position;
        Chest chestCom = chestObject.GetComponent<Chest>();
        chestCom.Description(AppConfig.Instance.TREASURES[num - 1].stars);
        chestCom.Unlock();
        
        if (PlayerModel.Instance.player.overall_stars >= AppConfig.Instance.TREASURES[num - 1].stars)
        {
          chestCom.Open();
        }

        if (LevelModel.Instance.is_treasure_won)
        {
          TreasureVO treasure = AppConfig.Instance.TREASURES[num - 1];
          if (treasure.stars - 3 <= PlayerModel.Instance.player.overall_stars && treasure.stars + 3 >= PlayerModel.Instance.player.overall_stars)
          {
            StartCoroutine(ThrowTreasure(chestCom, treasure));
            break;
          }
        }
      }
    }
  }
  
  /// <summary>
  /// Waits a second, then starts the balloon with the new max level's placeholder and the one
  /// before it; both must already be in _levels. The advance flag is then cleared.
  /// </summary>
  IEnumerator ShowBaloon(int maxLevelNum) {
    yield return new WaitForSeconds(1f);
    GameObject baloon = NGUITools.AddChild(levelsContainer.gameObject, baloon_pf);
    BaloonManager bm = baloon.GetComponent<BaloonManager>();
    bm.StartBaloon(_levels[maxLevelNum].tr, _levels[maxLevelNum - 1].tr);
    LevelModel.Instance.has_advanced_level = false;
  }


  /// <summary>
  /// Plays the chest sound, then throws one coin object per 15 coins and one cash object per cash
  /// unit from the chest. It then pans the map to the chest with the same container offset as
  /// CreateMapNew. For example, 90 coins give 6 objects, each credited 15 when collected.
  /// </summary>
  IEnumerator ThrowTreasure(Chest chest, TreasureVO treasure) {
    yield return new WaitForSeconds(1f);
    if (_pop_ups_controller_cs.Audio_Source) {
      _pop_ups_controller_cs.Audio_Source.PlayOneShot(AppConfig.Instance.GetClipByName("chest"));
    }
    Vector3 point = chest.transform.localPosition;
    float coins = treasure.coins / 15;
    for (int i = 0; i < coins; i++)
      ThrowCoins(15, point, false);

    float cash = treasure.cash;
    for (int i = 0; i < cash; i++)
      ThrowCash(1, point, false);
      
    Vector3 center_point = new Vector3(0.0f, 0.0f, 0.0f);
    center_point.x = -chest.gameObject.transform.localPosition.x;
    center_point.y = -chest.gameObject.transform.localPosition.y;
    center_point.y += mapContainersCorrector * placeHoldersMulty;
    ZoomToPoint(center_point);
  }

  /// <summary>
  /// Each coin runs a tween chain. First it hops 40–60 right and 20–40 up over 0.1 s;
  /// OnThrowCoinFinished then hops it 40–60 right and 20–40 down, and OnThrowCoinOut makes it
  /// clickable. Each handler unsubscribes itself before subscribing the next, so onFinished only
  /// ever holds the current step.
  /// </summary>
  void ThrowCoins(int coins, Vector3 point, bool spent = true)
  {
    GameObject award = NGUITools.AddChild(levelsContainer.gameObject, coin_pf);
    _coins_award.Add(award);
    award.transform.localPosition = point;
    Vector3 to = new Vector3(UnityEngine.Random.Range(point.x + 40, point.x + 60), UnityEngine.Random.Range(point.y + 20, point.y + 40), 0);
    TweenPosition tw = award.GetComponent<TweenPosition>();
    if (tw != null)
    {
      tw.duration = 0.1f;
      tw.delay = 0.0f;
      tw.method = UITweener.Method.EaseIn;
      tw.from = point;
      tw.to = to;
      tw.onFinished += this.OnThrowCoinFinished;
      tw.Reset();
      tw.enabled = true;
    }
    else
    {
      OnThrowCoinFinished(null);
    }
  }

  void OnThrowCoinFinished(UITweener tween)
  {
    TweenPosition tw = tween.gameObject.GetComponent<TweenPosition>();
    Vector3 from = tw.gameObject.transform.localPosition;
    Vector3 to = new Vector3(UnityEngine.Random.Range(from.x + 40, from.x + 60), UnityEngine.Random.Range(from.y - 20, from.y - 40), 0);
    if (tw != null)
    {
      tween.onFinished -= this.OnThrowCoinFinished;
      tw.duration = 0.1f;
      tw.delay = 0.0f;
      tw.method = UITweener.Method.EaseIn;
      tw.from = from;
      tw.to = to;
      tw.onFinished += this.OnThrowCoinOut;
      tw.Reset();
      tw.enabled = true;
    }
    else
    {
      OnThrowCoinOut(null);
    }
  }

  /// <summary>
  /// Each coin schedules one automatic collection after 5 seconds, and a click collects that coin
  /// at once. Automatic collection takes the oldest coin left, so every coin is eventually
  /// collected, and surplus calls find the list empty.
  /// </summary>
  void OnThrowCoinOut(UITweener tween)
  {
    if (tween != null)
    {
      tween.onFinished -= this.OnThrowCoinOut;
      ClickSender cs = tween.gameObject.GetComponent<ClickSender>();
      cs.click_sender_event = new ClickSenderEvent();
      cs.click_sender_event.clicked_game_object = tween.gameObject;
      cs.MouseClick += this.CollectCoins;
      Invoke("CollectCoinsInvoke", 5.0f);
    }
  }


  void CollectCoinsInvoke()
  {
    this.CollectCoins(null);
  }

  /// <summary>
  /// A click collects a coin only if it is still in the list, so no coin is collected twice. With
  /// no event, the oldest waiting coin is taken. The coin fades out over one second while moving
  /// half the screen width left and half the screen height up, in pixelSize units.
  /// </summary>
  void CollectCoins(ClickSenderEvent cse)
  {
    GameObject go = null;
    if (cse != null)
    {
      go = _coins_award.Remove(cse.clicked_game_object) ? cse.clicked_game_object : null;
    }
    else if (_coins_award.Count > 0)
    {
      go = _coins_award[0];
      _coins_award.RemoveAt(0);
    }
    if (go != null)
    {
      TweenPosition tw = go.GetComponent<TweenPosition>();

      Vector3 from = tw.gameObject.transform.localPosition;
      float x =
        (from.x -
         (Screen.width * 0.5f * AppConfig.Instance.pixelSize)
        );
      float y =
        (from.y +
         (Screen.height * 0.5f * AppConfig.Instance.pixelSize)
         );
      Vector3 to = new Vector3(x, y, 0);

      TweenAlpha.Begin(go, 1.0f, 0);

      if (tw != null)
      {
        tw.duration = 1f;
        tw.method = UITweener.Method.EaseIn;
        tw.from = from;
        tw.to = to;
        tw.onFinished += this.OnCollectCoinsFinish;
        tw.Reset();
        tw.enabled = true;
      }
      else
      {
        OnCollectCoinsFinish(null);
      }
    }
  }

  void OnCollectCoinsFinish(UITweener tween)
  {
    if (tween != null)
    {
      tween.onFinished -= this.OnCollectCoinsFinish;
      // Each collected coin object is credited with 15, matching the bundle size in ThrowTreasure.
      PlayerModel.Instance.player.coins += 15;
      PlayerModel.Instance.Updated();
    }
  }

  /// <summary>
  /// Same tween chain as the coins, but the object is added to the map root rather than
  /// levelsContainer, and collection is scheduled after 5.1 seconds.
  /// </summary>
  void ThrowCash(int cash, Vector3 point, bool spent = true)
  {
    GameObject award = NGUITools.AddChild(base.gameObject, cash_pf);
    _cash_award.Add(award);
    award.transform.localPosition = point;
    Vector3 to = new Vector3(UnityEngine.Random.Range(point.x + 40, point.x + 60), UnityEngine.Random.Range(point.y + 20, point.y + 40), 0);
    TweenPosition tw = award.GetComponent<TweenPosition>();
    if (tw != null)
    {
      tw.duration = 0.1f;
      tw.delay = 0.0f;
      tw.method = UITweener.Method.EaseIn;
      tw.from = point;
      tw.to = to;
      tw.onFinished += this.OnThrowCashIn;
      tw.Reset();
      tw.enabled = true;
    }
    else
    {
      OnThrowCashIn(null);
    }
  }

  void OnThrowCashIn(UITweener tween)
  {
    TweenPosition tw = tween.gameObject.GetComponent<TweenPosition>();
    Vector3 from = tw.gameObject.transform.localPosition;
    Vector3 to = new Vector3(UnityEngine.Random.Range(from.x + 40, from.x + 60), UnityEngine.Random.Range(from.y - 20, from.y - 40), 0);
    if (tw != null)
    {
      tween.onFinished -= this.OnThrowCashIn;
      tw.duration = 0.1f;
      tw.delay = 0.0f;
      tw.method = UITweener.Method.EaseIn;
      tw.from = from;
      tw.to = to;
      tw.onFinished += this.OnThrowCashOut;
      tw.Reset();
      tw.enabled = true;
    }
    else
    {
      OnThrowCashOut(null);
    }
  }

  void OnThrowCashOut(UITweener tween)
  {
    if (tween != null)
    {
      tween.onFinished -= this.OnThrowCashOut;
      ClickSender cs = tween.gameObject.GetComponent<ClickSender>();
      cs.click_sender_event = new ClickSenderEvent();
      cs.click_sender_event.clicked_game_object = tween.gameObject;
      cs.MouseClick += this.CollectCash;
      Invoke("CollectCashInvoke", 5.1f);
    }
  }


  void CollectCashInvoke()
  {
    this.CollectCash(null);
  }

  /// <summary>
  /// The target is the HUD's position relative to the map root, moved left by 0.2 of the HUD
  /// background's width and down 10 units. Each collected object adds one cash.
  /// </summary>
  void CollectCash(ClickSenderEvent cse)
  {
    GameObject go = null;
    if (cse != null)
    {
      go = _cash_award.Remove(cse.clicked_game_object) ? cse.clicked_game_object : null;
    }
    else if (_cash_award.Count > 0)
    {
      go = _cash_award[0];
      _cash_award.RemoveAt(0);
    }
    if (go != null)
    {
      HUD hud_cs = hud.GetComponent<HUD>();

      float x = (hud.gameObject.transform.localPosition.x - this.gameObject.transform.localPosition.x) - 0.8f * hud_cs.bg.gameObject.transform.localScale.x / 4;
      float y = (hud.gameObject.transform.localPosition.y - this.gameObject.transform.localPosition.y) - 10;
      Vector3 to = new Vector3(x, y, 0);

      TweenPosition tw = go.GetComponent<TweenPosition>();
      Vector3 from = tw.gameObject.transform.localPosition;

      TweenAlpha.Begin(go, 1.0f, 0);

      if (tw != null)
      {
        tw.duration = 1f;
        tw.method = UITweener.Method.EaseIn;
        tw.from = from;
        tw.to = to;
        tw.onFinished += this.OnCollectCashFinish;
        tw.Reset();
        tw.enabled = true;
      }
      else
      {
        OnCollectCashFinish(null);
      }
    }
  }

  void OnCollectCashFinish(UITweener tween)
  {
    if (tween != null)
    {
      tween.onFinished -= this.OnCollectCashFinish;
      PlayerModel.Instance.player.cash += 1;
      PlayerModel.Instance.Updated();
    }
  }

  /// <summary>
  /// Tweens the root's local position to point over 0.4 s with linear easing. iTween calls
  /// PlayerCanContinue on this object when it finishes.
  /// </summary>
  void ZoomToPoint(Vector3 point)
  {
    Hashtable ht = new Hashtable();
    ht.Add("position", point);
    ht.Add("islocal", true);
    ht.Add("time", 0.4f);
    ht.Add("easetype", iTween.EaseType.linear);
    ht.Add("oncomplete", "PlayerCanContinue");
    ht.Add("oncompletetarget", this.gameObject);
    iTween.MoveTo(this.gameObject, ht);
  }

  void PlayerCanContinue()
  {

  }

  /// <summary>
  /// Fetched and configured on first use by either server call, then shared by both.
  /// </summary>
  private RemoteManager _remote_manager;

  /// <summary>
  /// Requests the lives state with no parameters. The reply arrives in OnRefreshLivesSuccess or
  /// OnRefreshLivesFail.
  /// </summary>
  public void UpdateLivesFromServer() {
    Debug.Log("[UpdateLivesFromServer]");
    if (_remote_manager == null) {
      _remote_manager = gameObject.GetComponent<RemoteManager>();
      _remote_manager.AddHeader("Content-Type", "application/x-amf");
      _remote_manager.AddHeader("Accept-Encoding", "gzip,deflate,sdch");
      _remote_manager.url = AppConfig.Instance.GATEWAY_URL;
    }
    Amf.Amf3Array parameters = new Amf.Amf3Array();
    AMFRequest request = new AMFRequest(
      AppConfig.Instance.LIVE_SERVICE, 
      AppConfig.Instance.GET_LIVES_METHOD, 
      parameters
    );
    request.successHandler += OnRefreshLivesSuccess;
    request.failHandler += OnRefreshLivesFail;
    _remote_manager.Call(request);
  }

  /// <summary>
  /// lives arrives as a fraction: the whole part is the count, and the fraction is the part of the
  /// current refill already elapsed. With 2.25 and LIFE_REFILL_TIME 1800, 450 has passed, so the
  /// next life is due 1350 after current_time. freeLives stays 0 if it doesn't parse, and
  /// PlayerModel is notified even when data is null.
  /// </summary>
  void OnRefreshLivesSuccess(object data) {
    if (data != null) {
      object content = ((AMFResponse)data).body.Content;
      double lives = Math.Floor((double)Amf.Resolver.Resolve(content, new string[] { "lives" })); 
      PlayerModel.Instance.player.lives = (int)lives;
      PlayerModel.Instance.player.life_slots = (int)Amf.Resolver.Resolve(content, new string[] { "lifeSlots" });

      if (PlayerModel.Instance.player.lives < PlayerModel.Instance.player.life_slots)
      {
        double time = ((double)Amf.Resolver.Resolve(content, new string[] { "lives" }) - (int)lives) * AppConfig.Instance.LIFE_REFILL_TIME;
        time = AppConfig.Instance.LIFE_REFILL_TIME - time;
        time = Math.Round(time);
        time = ChronoModel.Instance.current_time + time;
        ChronoModel.Instance.life_refill_time = (int)time;
      }
      else
      {
        ChronoModel.Instance.life_refill_time = 0;
      }
      
      int freeLivesInt;
      string freeLives = Amf.Resolver.Resolve(content, new string[] { "freeLives" }).ToString();
      Int32.TryParse(freeLives, out freeLivesInt);
      ChronoModel.Instance.SetUnlimitedLivesTime(freeLivesInt);
      
      ChronoModel.Instance.InitTimer();
    }
    PlayerModel.Instance.Updated();  
  }
  
  void OnRefreshLivesFail(object data) {
    AppConfig.Instance.popupsController.ShowPanel("connection_problem"); 
  }

  void UnlockArea(ClickSenderEvent cse)
  {
    _pop_ups_controller_cs.ShowPanel("unlock_area");
  }

  /// <summary>
  /// If level batching is off, or its limit in whole areas of 13 is above the max level's area, and
  /// a next area exists, it asks the store service to claim that area. Areas are numbered from 1,
  /// so the next one is at index lvl.area; a limit of 52 allows claims while lvl.area is below 4.
  /// Otherwise it shows a message and puts the more-levels sign above the max level.
  /// </summary>
  void ClaimArea(ClickSenderEvent cse)
  {
    // update last level area 
    LevelVO lvl = AppModel.Instance.levels_library[PlayerModel.Instance.player.max_level - 1];

    AreaVO nextArea = null;
    if ((AppConfig.Instance.LEVEL_BATCHING_MAX == 0 || AppConfig.Instance.LEVEL_BATCHING_MAX / 13 > lvl.area) && AppModel.Instance.areas_library.Count > lvl.area) {
      nextArea = AppModel.Instance.areas_library[lvl.area];
    } else {
      _pop_ups_controller_cs.ShowPanel("simple_message");
      TextAsset jsonLevelFile = Resources.Load("levels") as TextAsset;
      JSONObject levels = new JSONObject(jsonLevelFile.text);
      JSONObject level = levels["levels"].list[PlayerModel.Instance.player.max_level - 1];
      Vector3 position = new Vector3(level["x"].n, level["y"].n, 0) * mapMulty;
      position.z = -1;
      NGUITools.SetActive(moreLevelsSign, true);
      moreLevelsSign.transform.localPosition = position + new Vector3(0, 150.0f, 0) * mapMulty;
      return; 
    }
    
    if (_remote_manager == null)
    {
      _remote_manager = gameObject.GetComponent<RemoteManager>();
      _remote_manager.AddHeader("Content-Type", "application/x-amf");
      _remote_manager.AddHeader("Accept-Encoding", "gzip,deflate,sdch");
      _remote_manager.url = AppConfig.Instance.GATEWAY_URL;
    }


    Amf.Amf3Array parameters = new Amf.Amf3Array();
    parameters.DenseArray.Add(nextArea.number);

    AMFRequest request = new AMFRequest(
      AppConfig.Instance.STORE_SERVICE,
      AppConfig.Instance.CLAIM_AREA_METHOD,
      parameters
    );
    if (_pop_ups_controller_cs.Audio_Source) {
      _pop_ups_controller_cs.Audio_Source.PlayOneShot(AppConfig.Instance.GetClipByName("locationUnlock"));
    }
    request.successHandler += OnClaimAreaSuccess;
    request.failHandler += OnClaimAreaFail;
    _remote_manager.Call(request);
  }

  /// <summary>
  /// Appends the returned levels numbered above the last known one to the level list and to their
  /// area, indexed by area − 1. Then, with or without data, the max level's next area is marked
  /// owned and max_level is incremented. Finally, listeners are notified, EnableNextLevel builds
  /// the new level and Panels runs.
  /// </summary>
  void OnClaimAreaSuccess(object data) {
    if (PlayerModel.Instance.player.max_level < 1)
    {
      PlayerModel.Instance.player.max_level = 1;
    }
    
    if (data != null)
    {
      object content = ((AMFResponse)data).body.Content;
      Amf.Amf3Array nextLevels = (Amf.Amf3Array)Amf.Resolver.Resolve(content, new string[] { "nextAreaLevels" });
      int count = nextLevels.DenseArray.Count;
      LevelVO lvl = null;
      LevelVO last_level = null;
      if (AppModel.Instance.levels_library.Count > 0) {
        last_level = AppModel.Instance.levels_library[AppModel.Instance.levels_library.Count-1];
      }
      for (int n = 0; n < count; n++)
      {
        Amf.Amf3Object lvl_data = (Amf.Amf3Object)nextLevels.DenseArray[n];
        lvl = new LevelVO();
        lvl.FillData(lvl_data);

        if (last_level == null || lvl.number > last_level.number) {
          AppModel.Instance.levels_library.Add(lvl);

          AreaVO area = AppModel.Instance.areas_library[lvl.area - 1];
          if (area != null)
          {
            area.levels_library.Add(lvl);
          }
        }
      }
    }

    // Read before the increment, because this level identifies the area being opened.
    LevelVO maxLevel = AppModel.Instance.levels_library[PlayerModel.Instance.player.max_level - 1];
    AreaVO maxLevelArea = AppModel.Instance.areas_library[maxLevel.area];
    maxLevelArea.owned = true;
    PlayerModel.Instance.player.max_level++;
    PlayerModel.Instance.Updated();
    EnableNextLevel();
    Panels();
  }

  void OnClaimAreaFail(object data) {
    AppConfig.Instance.popupsController.ShowPanel("connection_problem");
  }



  /// <summary>
  /// Makes level_id the current level in both models; it indexes levels_library from 1. The level's
  /// data is initialized if its mode is still empty. With lives left, or an unlimited-lives time
  /// above -1, the pre-level panel opens (the tablet variant for screens at least 800 high or
  /// exactly 768); otherwise the lives panel opens.
  /// </summary>
  void StartLevel(int level_id)
  {
    Debug.Log("[Intro] [StartLevel] level_id = " + level_id);
    if (!_double_touch)
    {
      if (_pop_ups_controller_cs.Audio_Source) {
        _pop_ups_controller_cs.Audio_Source.PlayOneShot(AppConfig.Instance.GetClipByName("locationClick"));
      }
      LevelModel.Instance.current_level = level_id;
      LevelModel.Instance.level = AppModel.Instance.levels_library[level_id - 1];
      PlayerModel.Instance.player.current_level = level_id;

      if (string.IsNullOrEmpty(LevelModel.Instance.level.mode)) {
        LevelModel.Instance.level.InitLevelData();
      }

      if (PlayerModel.Instance.player.lives > 0 || ChronoModel.Instance.unlimited_lifes_time > -1)
      {
          if(AppConfig.Instance.screenHeight >= 800 || AppConfig.Instance.screenHeight == 768)
          {
              _pop_ups_controller_cs.ShowPanel("pre_level_puzzle_tablet");
          }else
          {
              _pop_ups_controller_cs.ShowPanel("pre_level_puzzle");          
          }
      }
      else
      {
        _pop_ups_controller_cs.ShowPanel("life");
      }
    }
  }

  void OnDisable()
  {
    AppModel.Instance.DataUpdate -= AppModelUpdated;
  }

  /// <summary>
  /// Only min_depth is set; max_depth is left unchanged.
  /// </summary>
  public void SetDepth(int my_depth)
  {
    min_depth = my_depth;
  }
}
