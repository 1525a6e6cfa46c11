/*
 * Wraps the Facebook Unity SDK for login, profile and friends data, app requests and feed posts.
 * Awake starts FB.Init, and OnInitComplete or LoginCallback reaches OnLoggedInFB when a session
 * exists. OnLoggedInFB stores the user id in GameOptions and requests the user's fields plus up to
 * 100 friends in one Graph call. FriendsCallbackFB parses that response into static caches that
 * the synchronous getters read for UI, then refreshes the profile and main menus. ScoresCallback
 * keeps other users' score entries sorted from high to low.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class bcFaceBook : MonoBehaviour 
{
    //----------
	// Private Vars
    private struct FriendData
    {
        string name;
        string id;
        int medalCount;
    }
	/// <summary>
	/// Static caches shared by all instances; they stay null until the matching callback fills
	/// them.
	/// </summary>
	private static List<object> friendMedalScores = null;
	private static List<object> friends = null;
	private static Dictionary<string, string> profile = null;
	/// <summary>
	/// Found in Awake, and OnLoggedInFB uses it without a null check, so a GameOptions must be in
	/// the scene by then.
	/// </summary>
	private GameOptions options = null;
    /// <summary>
    /// Set by DoLogin and cleared in LoginCallback, so a second FB.Login is blocked while one is
    /// pending.
    /// </summary>
    private bool loginInProgress = false;

    //----------
    // Public Vars
    public bool doLogging = false;
    //-------
    public string FriendSelectorTitle = "Add Rival to Binturun";
    public string FriendSelectorMessage = "Test Message";
    public string FriendSelectorData = "{}";
    /// <summary>
    /// Comma-separated ids; an empty string sends no exclusion list (null) to FB.AppRequest.
    /// </summary>
    public string FriendSelectorExcludeIds = string.Empty;
    private string[] FriendFilterTypes = new[] { "None (default)", "app_users" };
    /// <summary>
    /// Index 0 adds no filter, and the default 1 adds "app_users".
    /// </summary>
    private int FriendFilterSelection = 1;

    void Awake()
    {
        options = FindObjectOfType(typeof(GameOptions)) as GameOptions;
        loginInProgress = false;
        // Init starts here so the SDK is ready before DoLogin, which requires FB.IsInitialized.
        DoInit();
    }

    //---------------------
    // Public Methods
    private void UpdateMainMenu()
    {
        // Both menus are optional; each is found by type and refreshed only if present.
        ProfileMenu profileMenu = FindObjectOfType(typeof(ProfileMenu)) as ProfileMenu;
        if (profileMenu != null)
        {
            profileMenu.UpdateFacebookUI();
        }

        MainMenu mainMenu = FindObjectOfType(typeof(MainMenu)) as MainMenu;
        if (mainMenu != null)
        {
            mainMenu.UpdateFacebookUI();
        }
    }


    public bool IsLoggedIn()
    {
        return FB.IsLoggedIn;
    }

    //---------------------
    // FB Methods
    public void DoInit()
    {
        FB.Init(OnInitComplete, OnHideUnity);
    }

    private void OnInitComplete()
    {
        if (doLogging)
        {
            Debug.Log("FB.Init completed: Is user logged in? " + FB.IsLoggedIn);
        }
        if (FB.IsLoggedIn)
        {
            OnLoggedInFB();
        }
    }

    private void OnHideUnity(bool isGameShown)
    {
        if (doLogging)
        {
            Debug.Log("Is game showing? " + isGameShown);
        }
        if (!isGameShown)
        {
            // Pauses game time while the SDK's UI covers the game and restores it to 1 when the
            // game is shown again.
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;
        }
    }

    public void DoLogin()
    {
        // The call is ignored silently unless the SDK is initialized, no user is logged in and no
        // login is pending.
        if (FB.IsInitialized && (!FB.IsLoggedIn) && (!loginInProgress) )
        {
            if (doLogging)
            {
                Debug.Log("Try facebook Login");
            }
            loginInProgress = true;
            FB.Login("user_friends,publish_actions", LoginCallback);
        }
    }

    public void DoLogout() 
    {
        if (FB.IsLoggedIn)
        {
            FB.Logout();
            UpdateMainMenu();
        }
    }

    private void LoginCallback(FBResult result)
    {
        // The flag is cleared first so any outcome allows a retry; errors and cancellations are
        // only logged.
        loginInProgress = false;
        if (result.Error != null)
        {
            Debug.Log("Error Response:\n" + result.Error);
        }
        else if (!FB.IsLoggedIn)
        {
            Debug.Log("Login cancelled by Player");
        }
        else
        {
            OnLoggedInFB();
        }
    }

    /// <summary>
    /// Reached both from init with an existing session and from a fresh login, so this work runs on
    /// each startup that has a saved session.
    /// </summary>
    private void OnLoggedInFB()
    {
        if (doLogging)
        {
            Debug.Log("Login was successful! ID: " + FB.UserId);
        }
        options.SetOnlineFacebookId(FB.UserId);
        options.SetFacebookEnabled(true);

        // Request player info and friends
        string query = "/v2.0/me?fields=id,first_name,last_name,score,friends.limit(100).fields(first_name,last_name,score,id)";
        // The single response holds the user's own fields and a nested friends list, and
        // FriendsCallbackFB parses it twice.
        FB.API(query, Facebook.HttpMethod.GET, FriendsCallbackFB);

        // Load up the high scores offline from playerprefs versus facebook

        HighScores highscores = FindObjectOfType(typeof(HighScores)) as HighScores;
        if (highscores != null)
        {
            // High scores come from PlayerPrefs as ScoreType.LOCAL, not from this Graph response.
            highscores.LoadHighscoresFromPrefs(ScoreType.LOCAL);
        }

        CharacterCustomization customization = FindObjectOfType(typeof(CharacterCustomization)) as CharacterCustomization;
        if (customization != null)
        {
            customization.AwardHatFromSpecialEvent(UnlockType.FACEBOOK_CONNECT);
        }
    }

    private void FriendsCallbackFB(FBResult result)
    {
        if (result.Error != null)
        {
            Debug.LogError(result.Error);
            return;
        }

        profile = DeserializeJSONProfile(result.Text);
        if (doLogging)
        {
            // DeserializeJSONProfile adds first_name only when the response has it, while this
            // indexer expects the key.
            Debug.Log("My first name is " + profile["first_name"]);
        }

        friends = DeserializeJSONFriends(result.Text);
        if (doLogging)
        {
            Debug.Log("friends who play game found " + friends.Count);
        }

        foreach (var entry in friends)
        {
            var dict = (Dictionary<string, object>)entry;
            // For example, "Ann" and "Lee" give "Ann L."; the name is only used for logging.
            string name = dict["first_name"].ToString() + " " + dict["last_name"].ToString()[0] + ".";
            if (doLogging)
            {
                Debug.Log("My friend is " + name + " has id " + dict["id"]);
            }
        }

        UpdateMainMenu();
    }

	//---------------------
	// Synchonous getters for UI
	public string GetUserName()
	{
		if (FB.IsLoggedIn && profile != null)
		{
			return profile["first_name"].ToString();
		}
		return string.Empty;
	}

	public int GetFriendCount()
	{
		if (FB.IsLoggedIn && friends != null)
		{
			return friends.Count;
		}
		return 0;
	}

	/// <summary>
	/// Writes through the ref parameters and returns true. When not logged in, with no friend list
	/// or with idx out of range, it returns false and leaves them untouched. Names over 14
	/// characters are shortened, so "Alexandra Montgomery" (20) becomes "Alexandra M.". medalCount
	/// is always set to 1.
	/// </summary>
	public bool GetFriendData(int idx, ref string fbName, ref string fbId, ref int medalCount)
	{
		if (FB.IsLoggedIn && friends != null && idx >= 0 && idx < friends.Count)
        {
			Dictionary<string, object> entry = (Dictionary<string, object>)friends[idx];
			fbName = entry["first_name"].ToString() + " " + entry["last_name"].ToString();
			if (fbName.Length > 14)
			{
				fbName = entry["first_name"].ToString() + " " + entry["last_name"].ToString()[0] + ".";
			}
			fbId = entry["id"].ToString();
			medalCount = 1;
			return true;
		}
		return false;
	}

	//---------------------
	// Utility methods to de-serialize JSON
	public static List<object> DeserializeJSONFriends(string response)
    {
        // Takes the invitable_friends data, then appends the friends data; a missing key
        // contributes nothing, so with neither key the list is empty.
        var dict = Facebook.MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
		object invite_dict;
		List<object> result = new List<object>();
		if (dict.TryGetValue ("invitable_friends", out invite_dict)) {
			// This reuses the parsed list itself, so AddRange below appends into it.
			result = (List<object>)((Dictionary<string, object>)invite_dict)["data"];
		}

		if (dict.TryGetValue ("friends", out invite_dict)) {
			result.AddRange((List<object>)((Dictionary<string, object>)invite_dict)["data"]);
		}
		return result;
    }

    public static Dictionary<string, string> DeserializeJSONProfile(string response)
    {
        // Copies only first_name, so a response without it yields an empty dictionary.
        var dict = Facebook.MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
		object firstName;
		Dictionary<string, string> result = new Dictionary<string, string>();
		if (dict.TryGetValue ("first_name", out firstName)) {
			result ["first_name"] = (string)(firstName);
		}

        return result;
    }

	public static List<object> DeserializeScores(string response)
	{
		var dict = Facebook.MiniJSON.Json.Deserialize(response) as Dictionary<string, object>;
		object scores;
		List<object> result = new List<object>();
		// Returns the "data" array, or an empty list when the key is absent.
		if (dict.TryGetValue ("data", out scores)) {
			result = (List<object>)scores;
		}

		return result;	
	}

    //---------------------
    // Public methodes

    public void ShowFriendSelector()
    {

        if (FB.IsLoggedIn)
        {
            // Each request can go to one recipient.
            var maxRecipients = 1;

            // For example, "12,34" becomes ["12", "34"].
            var excludeIds = (FriendSelectorExcludeIds == string.Empty) ? null : FriendSelectorExcludeIds.Split(',');
            var filters = new List<object>();
            if (FriendFilterSelection > 0)
            {
                filters.Add(FriendFilterTypes[FriendFilterSelection]);
            }

            FB.AppRequest(
                FriendSelectorMessage,
                null,
                (filters.Count > 0) ? filters : null,
                excludeIds,
                maxRecipients,
                FriendSelectorData,
                FriendSelectorTitle,
                Callback
            );
        }
    }

    protected void Callback(FBResult result)
    {
        // Only logs the response text.
        Debug.Log("Got Callback" + result.Text );
    }

    //----------
    // Other methods
    static public void PostToWall( string iTunesURL, string linkName, string linkCaption, string imageSrc )
    {
        FB.Feed(
            string.Empty,
            iTunesURL,
            linkName,
            linkCaption,
            string.Empty,
            imageSrc,
            string.Empty,
            string.Empty,
            string.Empty,
            string.Empty,
            null,
            PostToWallCallback
        );
    }

    static void PostToWallCallback(FBResult result)
	{
		// Check for errors:
		if (result.Error != null)
		{
			Debug.LogError(result.Error);
			return;
		}
    }
    //----------
    // Operators
	private int getScoreFromEntry(object obj)
	{
		var entry = (Dictionary<string, object>)obj;
		// Convert.ToInt32 accepts whichever boxed numeric type the JSON parser produced.
		return System.Convert.ToInt32(entry["score"]);
	}
    
    //--------------------------------
    // Scores
	private void ScoresCallback(FBResult result)
	{
		if (result.Error != null)
		{
			Debug.LogError(result.Error);
			return;
		}
		if (doLogging)
		{
			Debug.Log("ScoresCallback" + result.Text);
		}
		
		// Rebuilt from scratch on each response, keeping every entry whose user id differs from
		// the logged-in user's.
		friendMedalScores = new List<object>();
		var scores = DeserializeScores(result.Text);
		foreach (var entryMe in scores)
		{
			var scoreObj = (Dictionary<string, object>)entryMe;
			var userObj = (Dictionary<string, object>)scoreObj["user"];
			string theId = (string)userObj["id"];
			if (theId != FB.UserId)
			{
				friendMedalScores.Add(scoreObj);
			}
		}
		
		// Sort the scores
		friendMedalScores.Sort((object firstObj, object secondObj) =>
		                       { 
			// Negating the comparison sorts in descending order, so scores 5, 9 and 7 become 9, 7
			// and 5.
			return -getScoreFromEntry(firstObj).CompareTo(getScoreFromEntry(secondObj));
		});
		UpdateMainMenu();
	}
}
