/*
 * Keeps one persistent controller over the Prime31 Android Facebook plugin and the player's
 * Facebook state. Login either starts a read-permission login or goes straight on; the
 * session-opened event then leads to RequestMyData, which stores the user in PlayerModel and
 * version-suffixed PlayerPrefs keys and raises onUserAuthenticated. Friend loading fills the
 * friends maps in two chained graph requests. Gifts are sent as game requests whose JSON payload
 * UpdateGifts later parses back into pending gifts. Several failed graph calls end in FbLogout,
 * which resets the player to guest and reloads the start scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Prime31;
 
public class FacebookController : MonoBehaviour
{	
    /// <summary>
    /// Overwritten by Init whenever the instance is created through Instance.
    /// </summary>
    public string FBAPPID;
    /// <summary>
    /// RequestMyData always passes true.
    /// </summary>
    public delegate void OnUserAuthenticatedDelegate (bool hideLoader = true);
    public delegate void OnLoginFailedDelegate (string error);
    public delegate void OnShareDoneDelegate ();
    public event OnUserAuthenticatedDelegate onUserAuthenticated;
    public event OnLoginFailedDelegate onLoginFailed;
    public event OnShareDoneDelegate onShareDone;
	
	/// <summary>
	/// Set only by the Instance getter, and cleared by OnDestroy only when the destroyed object is
	/// the one held here.
	/// </summary>
	private static FacebookController _instance;

	private string _userId = string.Empty;
	private string _firstName = string.Empty;
	public string UserId{
		get { return _userId; }
		set { _userId = value; }
	}
	public string FirstName{
		get { return _firstName; }
		set { _firstName = value; }
	}
	
	private bool askPublishPermissions = false;
	/// <summary>
	/// Created in Init and set to null in OnDestroy; DoCompleteLevelCall adds to it and
	/// ProcessPendingRequests empties it straight away.
	/// </summary>
	private List<FBPostRequest> pendingPosts;

	/// <summary>
	/// AddComponent runs OnEnable, which subscribes to the plugin events, before Init runs. Init is
	/// called only from here, so the list and the plugin setup depend on the controller being
	/// obtained through this getter. DontDestroyOnLoad keeps the controller alive through the scene
	/// load in FbLogout.
	/// </summary>
	public static FacebookController Instance {
		get {
			if (_instance == null) {
				GameObject newGameObject = new GameObject("_FacebookController");
				DontDestroyOnLoad(newGameObject);
				_instance = newGameObject.AddComponent<FacebookController>();	 
				_instance.Init();
			}            
			return _instance;
		}
	}
	 
	/// <summary>
	/// The identity check stops a second copy from clearing the live singleton when that copy is
	/// destroyed.
	/// </summary>
	private void OnDestroy() {
		pendingPosts = null;
		if(_instance == this) {
			_instance = null;
		}
	}

	private void Init() {
		FBAPPID = "YOUR_FACEBOOK_APP_ID";		
        pendingPosts = new List<FBPostRequest>();
		FacebookAndroid.init(true);
	}	

	/// <summary>
	/// On an error the player is logged out, which reloads the start scene. Each entry becomes a
	/// UserVO marked as a friend and is merged into both maps. Invitable friends are requested only
	/// after this list has been handled, so an error or a missing list stops the chain.
	/// </summary>
	public void GetFBFriends() {
		Debug.Log ("[FacebookController] [GetFBFriends]");
		
		Facebook.instance.graphRequest("/me/friends?fields=id,name,picture", HTTPVerb.GET, (string error, object obj) =>
		{
			if (error != null)
			{
				AppModel.Instance.SendStats_error("facebook", "[FacebookController] [GetFBFriends] Request error. Message = " + error);
				FbLogout();
				return;
			}

			if (obj == null)
			{
				Debug.LogWarning("[FacebookController] [GetFBFriends] Answer object is NULL");
				return;
			}

			Dictionary<string, object> answer = obj as Dictionary<string, object>;

			IList data = answer["data"] as IList;
			if (data == null)
			{
				Debug.LogWarning("[FacebookController] [GetFBFriends] LIST is NULL");
				return;
			}
			Debug.LogWarning("[FacebookController] [GetFBFriends] LIST=" + data.Count);

			if (PlayerModel.Instance.facebook_friends == null)
			{
				PlayerModel.Instance.facebook_friends = new Dictionary<string, UserVO>();
			}
			if (PlayerModel.Instance.friends == null)
			{
				PlayerModel.Instance.friends = new Dictionary<string, UserVO>();
			}

			for (int i = 0; i < data.Count; i++)
			{
				Dictionary<string, object> entry = data[i] as Dictionary<string, object>;

				UserVO fr = new UserVO();
				fr.is_friend = true;
				fr.user_id = entry["id"].ToString();
				fr.username = entry["name"].ToString();

				// The photo URL sits two levels down, under picture, then data, then url.
				Dictionary<string, object> picture = entry["picture"] as Dictionary<string, object>;
				Dictionary<string, object> picture_data = picture["data"] as Dictionary<string, object>;

				fr.photo_Path = picture_data["url"].ToString();
				// A friend already there from an earlier load is replaced, so each friend is in once.
				PlayerModel.Instance.facebook_friends[fr.user_id] = fr;

				this.AddToFriendsIfNotExists(fr);
			}
			Debug.Log("total installed friends = " + PlayerModel.Instance.friends.Count);

			Instance.GetFBInvitableFriends();
		});
	}
	
	
	/// <summary>
	/// Unlike GetFBFriends, an error here is only reported and does not log out. Entries are also
	/// marked as friends and are written by ID into facebook_friends and random_friends, replacing
	/// earlier ones, while the friends map is left alone.
	/// </summary>
	private void GetFBInvitableFriends() {
		Debug.Log ("[FacebookController] [GetFBFriends]");
		
		Facebook.instance.graphRequest("/me/invitable_friends?fields=id,name,picture", HTTPVerb.GET, (string error, object obj) =>
		{
			if (error != null)
			{
				AppModel.Instance.SendStats_error("facebook", "[FacebookController] [GetFBFriends] Request error. Message = " + error);
				return;
			}

			if (obj == null)
			{
				Debug.LogWarning("[FacebookController] [GetFBFriends] Answer object is NULL");
				return;
			}

			Dictionary<string, object> answer = obj as Dictionary<string, object>;

			IList data = answer["data"] as IList;
			if (data == null)
			{
				Debug.LogWarning("[FacebookController] [GetFBFriends] LIST is NULL");
				return;
			}
			Debug.LogWarning("[FacebookController] [GetFBFriends] LIST=" + data.Count);

			if (PlayerModel.Instance.facebook_friends == null)
			{
				PlayerModel.Instance.facebook_friends = new Dictionary<string, UserVO>();
			}
			if (PlayerModel.Instance.random_friends == null)
			{
				PlayerModel.Instance.random_friends = new Dictionary<string, UserVO>();
			}

			for (int i = 0; i < data.Count; i++)
			{
				Dictionary<string, object> entry = data[i] as Dictionary<string, object>;

				UserVO fr = new UserVO();
				fr.is_friend = true;
				fr.user_id = entry["id"].ToString();
				fr.username = entry["name"].ToString();

				Dictionary<string, object> picture = entry["picture"] as Dictionary<string, object>;
				Dictionary<string, object> picture_data = picture["data"] as Dictionary<string, object>;
				fr.photo_Path = picture_data["url"].ToString();

				PlayerModel.Instance.facebook_friends[fr.user_id] = fr;
				PlayerModel.Instance.random_friends[fr.user_id] = fr;
			}
			Debug.Log("total NOT installed friends = " + PlayerModel.Instance.random_friends.Count);
		});
	}
	
	/// <summary>
	/// A new ID is added. For a known ID the existing UserVO stays in place and only its photo path
	/// is refreshed, so fields set elsewhere on that object survive. The caller must make sure the
	/// friends map is not null.
	/// </summary>
	private void AddToFriendsIfNotExists(UserVO fr) {
		if(!PlayerModel.Instance.friends.ContainsKey(fr.user_id)) {
			PlayerModel.Instance.friends.Add(fr.user_id, fr);
		} else {
			PlayerModel.Instance.friends[fr.user_id].photo_Path = fr.photo_Path;
		}
	}
	
	
	public string GetAccessToken(){
		return FacebookAndroid.getAccessToken();
	}

	public bool isSessionValid() {
		return FacebookAndroid.isSessionValid();
	}
	
	public bool isPublishAllowed() {
		// A missing key counts as not allowed.
		return PlayerPrefs.HasKey("publishAllowed") && PlayerPrefs.GetInt("publishAllowed")==1;
	}
	
	/// <summary>
	/// Returns early when there is no session or when the flag is already 1, so a stored 1 is never
	/// checked again. Otherwise it scans the session permissions for publish_actions and stores 1
	/// or 0.
	/// </summary>
	private void CheckPublishPermissions () {
		if(!isSessionValid() || isPublishAllowed()) return;
		
		int publishAllowed = 0;
		List<object> perms = FacebookAndroid.getSessionPermissions();
		foreach(object perm in perms) {
			if((string)perm == "publish_actions") {
		    	publishAllowed = 1;
		    	break;
		    }
		}
		PlayerPrefs.SetInt("publishAllowed", publishAllowed);
	}
	
	public string FacebookFriendsURL() {
		return "https://www.dicegame.example/return_fb_friends.php?access_token="+GetAccessToken ();
	}
	
	/// <summary>
	/// UserId must already be set by RequestMyData; before that it is empty and the path gets an
	/// empty segment between the two slashes.
	/// </summary>
	public string LeaderboardURL() {
		return "https://www.dicegame.example/fb_graph3/index.php/leaderboard/get_leaderboard/"+UserId+"/"+GetAccessToken ();
	}

	/// <summary>
	/// The same five handlers are removed in OnDisable, so the two lists must stay matched or a
	/// disabled controller would keep receiving plugin callbacks.
	/// </summary>
	void OnEnable () {
		FacebookManager.sessionOpenedEvent += OnSessionOpenedEvent;
		FacebookManager.loginFailedEvent += OnLoginFailedEvent;
		FacebookManager.preLoginSucceededEvent += OnPreLoginSucceededEvent;
		FacebookManager.graphRequestCompletedEvent += OnGraphRequestCompletedEvent;
		FacebookManager.graphRequestFailedEvent += OnFacebookCustomRequestFailed;
	}

	void OnDisable() {
		FacebookManager.sessionOpenedEvent -= OnSessionOpenedEvent;
		FacebookManager.loginFailedEvent -= OnLoginFailedEvent;
		FacebookManager.preLoginSucceededEvent -= OnPreLoginSucceededEvent;
		FacebookManager.graphRequestCompletedEvent -= OnGraphRequestCompletedEvent;
		FacebookManager.graphRequestFailedEvent -= OnFacebookCustomRequestFailed;
	}

	/// <summary>
	/// Without a valid session the result comes back later through sessionOpenedEvent or
	/// loginFailedEvent. With one, the session handler is called directly and goes on to
	/// RequestMyData.
	/// </summary>
	public void Login() {
		Debug.Log ("FbController:: Login");
		
		if(!FacebookAndroid.isSessionValid()) {
			string[] perms = new string[] {"public_profile", "email", "user_friends"};
			FacebookAndroid.loginWithReadPermissions(perms);
		} else {
			OnSessionOpenedEvent();
		}
	}	

	public void Logout() {
		FacebookAndroid.logout();
	}
	
	/// <summary>
	/// Clears the stored identity under the same version-suffixed keys that RequestMyData writes,
	/// then destroys the named model objects so the start scene begins without them. This
	/// controller is not in that list and survives the reload.
	/// </summary>
	public void FbLogout() {	
		Logout();
		PlayerModel.Instance.fb_token = "_";
		AppModel.Instance.user_type = "guest";
		PlayerPrefs.SetString("s_t_type"+AppConfig.Instance.app_version, "guest" );
		PlayerPrefs.SetString("s_t_user_id"+AppConfig.Instance.app_version, string.Empty );
		PlayerPrefs.SetString("s_t_first_name"+AppConfig.Instance.app_version, string.Empty );
		
		GameObject.Destroy(GameObject.Find("AppConfig"));
		GameObject.Destroy(GameObject.Find("AppModel"));
		GameObject.Destroy(GameObject.Find("ChronoModel"));
		GameObject.Destroy(GameObject.Find("LevelModel"));
		GameObject.Destroy(GameObject.Find("PlayerModel"));
		GameObject.Destroy(GameObject.Find("TextUtil"));
		
		Application.LoadLevel("Start");
	}
	
	/// <summary>
	/// An error logs the player out, while a null result is only reported. On success the ID and
	/// first name go into this controller, the player record and PlayerPrefs. For example, with
	/// app_version "1.2" the ID is stored under "s_t_user_id1.2". The access token is saved and
	/// user_type becomes "fb" before onUserAuthenticated fires.
	/// </summary>
	public void RequestMyData() {
		Debug.Log("FbController:: RequestMyData");

		Facebook.instance.getMe((string error, FacebookMeResult result) =>
		{
			if (error != null)
			{
				AppModel.Instance.SendStats_error("facebook", "Request for user's data is failed! - error: " + error);
				Debug.Log("FbController:: RequestMyData -- Request for user's data is failed! - error: " + error);
				FbLogout();
				return;
			}
			if (result == null)
			{
				AppModel.Instance.SendStats_error("facebook", "'me' Graph Request failed: result=" + result);
				Debug.Log("FbController:: RequestMyData -- 'me' Graph Request failed: result=" + result);
				return;
			}

			_userId = result.id;
			_firstName = result.first_name;

			Debug.Log("[FacebookController] [RequestMyData] set _userId to [" + _userId + "] " + _firstName);

			PlayerModel.Instance.player.user_id = _userId;
			PlayerModel.Instance.player.username = _firstName;
			AppModel.Instance.user_type = "fb";
			PlayerModel.Instance.fb_token = GetAccessToken();
			PlayerPrefs.SetString("s_t_type"+AppConfig.Instance.app_version, "fb" );
			PlayerPrefs.SetString("s_t_user_id"+AppConfig.Instance.app_version, _userId );
			PlayerPrefs.SetString("s_t_first_name"+AppConfig.Instance.app_version, _firstName );

			if (onUserAuthenticated != null)
			{
				onUserAuthenticated(true);
			}
		});
	}
	
	/// <summary>
	/// The quote is built from levelId, so level "12" ends the text with "level 12".
	/// </summary>
	public void PostFriendPassed(string levelId, string friendID) {
        FacebookShareContent content = new FacebookShareContent ();
        content.contentURL = "https://apps.facebook.com/solitairetales/";
        content.quote = "Catch up - I just passed you in level " + levelId;
        FacebookAndroid.showFacebookShareDialog (content);
    }
	
	public void ShowInviteFriends () {
        FacebookShareContent content = new FacebookShareContent ();
        content.contentURL = "https://apps.facebook.com/solitairetales/";
        content.quote = "Unravel the mystery of the cards! Play Solitaire Tales!";
        FacebookAndroid.showFacebookShareDialog (content);
    }
	
	/// <summary>
	/// Opens the same share dialog as ShowInviteFriends.
	/// </summary>
	public void InviteGivenFriend (string fbUserId) {
        FacebookShareContent content = new FacebookShareContent ();
        content.contentURL = "https://apps.facebook.com/solitairetales/";
        content.quote = "Unravel the mystery of the cards! Play Solitaire Tales!";
        FacebookAndroid.showFacebookShareDialog (content);
    }
	
	/// <summary>
	/// Picks a fixed object ID by comparing gift_name with the AppConfig gift constants; a name
	/// that matches none leaves the ID empty. The recipients are comma-separated, so "a,b" becomes
	/// two recipients.
	/// </summary>
	public void SendGift(string friend_to_invite, string gift_name) {
		
		string objectID = string.Empty;
		
		if(gift_name == AppConfig.Instance.GIFT_LIFE)
			objectID = "828279687248306";
		
		if(gift_name == AppConfig.Instance.GIFT_ELF)
			objectID = "956082911122863";
		
		if(gift_name == AppConfig.Instance.GIFT_DWARF)
			objectID = "924610890894213";
		
		if(gift_name == AppConfig.Instance.GIFT_WIZARD)
			objectID = "840608919319982";
		
		List<string> recipients = new List<string> (friend_to_invite.Split(','));
		FacebookGameRequestContent content = new FacebookGameRequestContent ();
		content.requestActionType = FacebookGameRequestActionType.Send;
		content.recipients = recipients;
		content.title = "Send Free Gifts to Your Friends";
		content.message = "Unravel the mystery of the cards! Play Solitaire Tales";
		// Carries the gift name and a quantity of 1 as JSON; UpdateGifts reads them back from
		// data.gift and data.qty.
		content.data = "{\"data\": {\"gift\": \""+gift_name+"\", \"qty\": 1 } }";
		content.frictionlessRequestsEnabled = true;
		
		content.objectId = objectID;
		
		FacebookAndroid.showGameRequestDialog (content);
    }
	
	
	/// <summary>
	/// Fetches the player's app requests; an error logs the player out, a null answer is ignored,
	/// and anything else is passed to UpdateGifts.
	/// </summary>
	public void GetActualGifts() {
		string token = FacebookAndroid.getAccessToken();
		Facebook.instance.graphRequest("me/apprequests?access_token="+token, HTTPVerb.GET, (string error, object obj) =>
			{
				if(error != null) {		
					FbLogout();
					return;
				}
				if(obj == null) {					
					return;
				}
				Dictionary<string, object> answer = obj as Dictionary<string, object>;	
				
				Debug.Log("[FacebookController] [GetActualGifts] OBJ = "+obj.ToString ()+"|");
				
				UpdateGifts(answer);		
			});
	}
	
	
    /// <summary>
    /// Runs only for players signed in through Facebook. The post is queued and then sent at once
    /// through the pending queue.
    /// </summary>
    public void DoCompleteLevelCall(int levelId, int score, int stars) {

		if(AppModel.Instance.user_type != "fb") return;
		
		WWWForm form = new WWWForm();
		form.AddField("token"    , GetAccessToken ());			
		form.AddField("level_id" , levelId);
		form.AddField("score"    , score);
		form.AddField("stars"    , stars);
		
		string url = "https://api.gameservice.example/service_og_post.php/complete_level";

        pendingPosts.Add(new FBPostRequest(url, form));
        ProcessPendingRequests();
    }

    /// <summary>
    /// Each coroutine already holds its URL and form, so clearing the list afterwards does not stop
    /// the posts in flight.
    /// </summary>
    private void ProcessPendingRequests() {
        if (pendingPosts.Count > 0) {
            for (int i = 0; i < pendingPosts.Count; ++i) {
                StartCoroutine(DoRequestByWWW(pendingPosts[i].Url, pendingPosts[i].Data));
            }
            pendingPosts.Clear();
        }
    }
	
	public void DeleteAppRequest(string request_id) {
		
		Debug.Log ("[FacebookController] [DeleteAppRequest] request_id = "+request_id);
		
		Dictionary<string,object> data = new Dictionary<string, object> ();
		data ["access_token"] = GetAccessToken();
		data ["method"] = "delete";
		
		Facebook.instance.graphRequest ("/"+request_id, HTTPVerb.POST, data, (string error, object obj) =>
		{
			if(error != null) {
				return;
			}
			
			if(obj == null) {
				return;
			}
			
			Debug.Log ("[FacebookController] [DeleteAppRequest] request_id = "+request_id+" COMPLETE!");
		});
	}
	
    /// <summary>
    /// Posts a completed-level action whose level object URL ends in levelId. Unlike
    /// DoCompleteLevelCall, it does not check user_type.
    /// </summary>
    public void DoResultsGraphCall(int levelId, int score, int stars) {

        string LevelObjectLocator = "https://www.cardgame.example/fb_graph3/index.php/og_lander/level/" + levelId;
		
		WWWForm form = new WWWForm();
		form.AddField("access_token", GetAccessToken ());
		form.AddField( "level", LevelObjectLocator );
		form.AddField( "stars", stars );
		form.AddField( "score", score );

		string url = "https://graph.facebook.com/me/solitairetales:complete";

		StartCoroutine(DoRequestByWWW(url, form));
		
		Debug.Log ("[DoResultsGraphCall] end");
	}
	
	
	/// <summary>
	/// Passing a form makes WWW send a POST; the coroutine only waits for it to finish and does not
	/// read the response.
	/// </summary>
	private IEnumerator DoRequestByWWW(string url, WWWForm postData) {
		WWW www = new WWW(url, postData);
		yield return www;
	}
	
	
	/// <summary>
	/// With an invalid session, Login finds no valid session and starts a fresh read-permission
	/// login.
	/// </summary>
	void OnSessionOpenedEvent() {
		Debug.Log("[OnSessionOpenedEvent] Is session valid: "+FacebookAndroid.isSessionValid());
		if(FacebookAndroid.isSessionValid()) {
			RequestMyData();
		} else {
			this.Login();
		}
	}
	
	void OnPreLoginSucceededEvent() {
	}
	
	/// <summary>
	/// Passes only the error message on to subscribers.
	/// </summary>
	void OnLoginFailedEvent( P31Error error ) {
	
		Debug.LogWarning("[FacebookController] [OnLoginFailedEvent] msg = '"+error.message+"'");
	
		if(onLoginFailed != null) {
			onLoginFailed(error.message);
		}
	}
	
	void OnGraphRequestCompletedEvent( object obj ) {
	
	}
	
	/// <summary>
	/// Every failed graph request reported by the plugin raises onShareDone.
	/// </summary>
	void OnFacebookCustomRequestFailed(P31Error error) {
		if(onShareDone != null) {
			onShareDone();
		}
	}	

	/// <summary>
	/// The pending list is replaced before any check, so an answer without data leaves an empty
	/// list. A request is kept only when its recipient ID equals the player's user_id and it
	/// carries a data payload. That payload is a JSON string parsed with SimpleJSON.
	/// </summary>
	public void UpdateGifts(Dictionary < string, object > answer) {
		
		PlayerModel.Instance.gifts_pending = new List<GiftVO>();
		
		if (!answer.ContainsKey("data") ) {
			Debug.LogWarning ("[FacebookController] [UpdateGifts] answer does NOT have 'data' key");
			return;
		}

		IList requests = answer["data"] as IList;
		Debug.Log ("[FacebookController] [UpdateGifts] list="+requests.Count);
		
		foreach (Dictionary<string, object> requestInfo in requests) {
			
			if (!requestInfo.ContainsKey("to") ) {
				Debug.LogWarning ("[FacebookController] [UpdateGifts] requestData does NOT have 'to' key");
				continue;
			}
			
			Dictionary<string, object> to = requestInfo["to"] as Dictionary<string, object>;
			if(to["id"].ToString() != PlayerModel.Instance.player.user_id) {
				continue;
			}
			
			if (!requestInfo.ContainsKey("data") ) {
				Debug.LogWarning ("[FacebookController] [UpdateGifts] requestData does NOT have 'data' key");
				continue;
			}
			
			SimpleJSON.JSONNode giftdata = SimpleJSON.JSON.Parse(requestInfo ["data"].ToString ());
			
			GiftVO gift = new GiftVO ();
			
			Dictionary<string,object> from = requestInfo["from"] as Dictionary<string, object>;
			string user_id = from["id"].ToString();
			string user_name = from["name"].ToString();
			
			// A sender not known to PlayerModel becomes a new UserVO with only the ID and name
			// from the request.
			UserVO friend = PlayerModel.Instance.GetUser(user_id);

			if(friend == null) {
				friend = new UserVO();
				friend.user_id = user_id;
				friend.username = user_name;
			}
			
			gift.sender = friend;
			
			gift.label = (string) giftdata["data"]["gift"];
			// Entries with an empty gift name are dropped before any other field is filled.
			if(string.IsNullOrEmpty(gift.label)) {
				Debug.LogWarning ("[FacebookController] [UpdateGifts] JSON data Error. giftdata[data][gift] is NULL or empty");
				continue;
			}
			
			// The lowercased label is matched against the gift constants. A payload written by
			// SendGift with gift "X" gives label "x" and quantity 1, because qty is read as a
			// string and parsed.
			gift.label = gift.label.ToLower ();
			gift.request_id = requestInfo["id"] as string;
			gift.quantity = Int32.Parse((string)giftdata["data"]["qty"]);
			
			// A label that matches no constant leaves the display name unset, but the gift is
			// still added.
			if(gift.label == AppConfig.Instance.GIFT_DWARF) {
				gift.name = TextUtil.Instance.GetText("booster_"+AppConfig.BOOST_DWARF);	
			} else 
			if(gift.label == AppConfig.Instance.GIFT_ELF) {	
				gift.name = TextUtil.Instance.GetText("booster_"+AppConfig.BOOST_ELF);
			} else
			if(gift.label == AppConfig.Instance.GIFT_LIFE) {
				gift.name = TextUtil.Instance.GetText("gift_life");
			} else
			if(gift.label == AppConfig.Instance.GIFT_WIZARD) {
				gift.name = TextUtil.Instance.GetText("booster_"+AppConfig.BOOST_WIZARD);
			}			
			
			PlayerModel.Instance.gifts_pending.Add(gift);
			
		}
		
		// The gifts button updates its count from the rebuilt list, but only when one is
		// registered.
		if(AppConfig.Instance.giftsButton != null) {
			AppConfig.Instance.giftsButton.SetCount();
		}
	}
}
