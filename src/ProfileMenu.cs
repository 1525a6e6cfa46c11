/*
 * Drives a profile screen: it shows the player name, medal, pickup and trophy progress, the rival
 * slots, the player's rival code and a Facebook friend list, and writes rival choices back into
 * the shared RivalSys data. Awake looks up the scene's service objects once, and OnShow must run
 * after that to fill the widgets from them. Friend rows and rival-code entry both lead into
 * OnRivalChanged or OnClearRivalClick, which update rivals.rivalInfo and then redraw the rival
 * names and the friend list. Typed rival codes go through an on-screen keyboard polled in Update,
 * then an online check whose callback, ParseAddRival, fills a free slot.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;


public class ProfileMenu : MonoBehaviour
{
    /// <summary>
    /// Pool of instantiated friend rows, indexed by friend position; it only grows, and unused rows
    /// are deactivated rather than destroyed.
    /// </summary>
    List<GameObject> friendBtns = new List<GameObject>();

    public ProfileBtns menuObjects;

    public AudioClip clickSnd;

    bcFaceBook facebook;
    GameOptions options;
    HighScores highscores;
    RivalSys rivals;
    Achievements achievements;
    OnlineDB onlineDb;

    void Awake()
    {
        // Each lookup returns the first active object of that type, or null if there is none; most
        // later methods use these fields without null checks, and only OnFacebookClick and
        // IsFacebookLoggedIn look bcFaceBook up again.
        facebook = FindObjectOfType(typeof(bcFaceBook)) as bcFaceBook;
        options = FindObjectOfType(typeof(GameOptions)) as GameOptions;
        highscores = FindObjectOfType(typeof(HighScores)) as HighScores;
        rivals = FindObjectOfType(typeof(RivalSys)) as RivalSys;
        achievements = FindObjectOfType(typeof(Achievements)) as Achievements;
        onlineDb = FindObjectOfType(typeof(OnlineDB)) as OnlineDB;
    }

    /// <summary>
    /// Widget references are wired in the Inspector. The rivalName and rivalClear arrays are
    /// indexed in step with rivals.rivalInfo, so both need MAX_ONLINE_GHOSTS entries assigned.
    /// </summary>
    [System.Serializable]
    public class ProfileBtns
    {
        public InputField nameField;

        public Text medalInfo;
        public Text medalPercent;

        public Text pickupInfo;
        public Text pickupPercent;

        public Text achievementInfo;


        public GameObject facebookLogin;
        public GameObject facebookLogout;
        public Text facebookUser;

        public GameObject facebookFriends;
        public GameObject facebookFriendContent;

        public Text rivalCodeText;

        public Text[] rivalName = new Text[RivalSys.MAX_ONLINE_GHOSTS];
        public GameObject[] rivalClear = new GameObject[RivalSys.MAX_ONLINE_GHOSTS];
    }

    public void OnShow()
    {
        menuObjects.nameField.text = options.playerName;

        int medalTotal = highscores.GetMedalTotal();
        int pickupTotal = highscores.GetPickupTotal();
        int medalCount = 84;
        int pickupCount = 21;

        // Integer division runs before the float conversion, so the percent is truncated: 43
        // medals gives 4300 / 84 = 51, not 51.19.
        float medalPercent = (medalTotal * 100) / medalCount;
        float pickupPercent = (pickupTotal * 100) / pickupCount;

        menuObjects.medalInfo.text = medalTotal + "<color=#AAA> / " + medalCount + " </color>";
        menuObjects.medalPercent.text = medalPercent + "%";
        menuObjects.pickupInfo.text = pickupTotal + "<color=#AAA>  /" + pickupCount + " </color>";
        menuObjects.pickupPercent.text = pickupPercent + "%";
        menuObjects.achievementInfo.text = achievements.GetNumUnlockedTrophies() + "<color=#777><size=22> / " + achievements.GetNumTrophies() + "</size></color>"; 

        UpdateRivalNames();
        UpdateFacebookUI();

        menuObjects.rivalCodeText.text = "Your rival code is : <size=30>" + options.playerRivalCode + "</size>";
    }

    public void OnHide()
    {
        // The field's text is handed to SetName before nameDirty is read, and the online profile
        // is pushed only when that flag is set.
        options.SetName(menuObjects.nameField.text);
        if (options.nameDirty)
        {
            options.UpdateOnlineProfile(options.playerName, options.characterCustom);
        }
    }

    public void UpdateRivalNames()
    {
        for (int i = 0; i < RivalSys.MAX_ONLINE_GHOSTS; i++)
        {
            // A slot counts as filled when it has either a Facebook id or an online id other than
            // -1; Facebook rivals are stored with onlineId -1 and code rivals with an empty
            // facebookId.
            if (rivals.rivalInfo[i].facebookId != string.Empty || rivals.rivalInfo[i].onlineId != -1)
            {
                menuObjects.rivalName[i].text = rivals.rivalInfo[i].name;
                menuObjects.rivalClear[i].SetActive(true);
            }
            else
            {
                menuObjects.rivalName[i].text = string.Empty;
                menuObjects.rivalClear[i].SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shows the login or logout controls and, when logged in, lays out one row per friend inside
    /// the scroll content, marking each as rival or not. It is called from OnShow and after every
    /// rival change, so the check marks stay current.
    /// </summary>
    public void UpdateFacebookUI()
    {
        menuObjects.facebookLogin.SetActive(!facebook.IsLoggedIn());
        menuObjects.facebookLogout.SetActive(facebook.IsLoggedIn());

        if (facebook.IsLoggedIn())
        {
            menuObjects.facebookLogin.SetActive(false);
            menuObjects.facebookLogout.SetActive(true);

            menuObjects.facebookUser.text = facebook.GetUserName() + "'s";

            menuObjects.facebookFriends.SetActive(true);

            string friendName = string.Empty;
            string friendId = string.Empty;
            int score = 0;

            int numFriends = facebook.GetFriendCount();
            // Rows are 40 units tall and the content is at least 250 high: 3 friends give 120,
            // raised to 250, while 10 friends give 400.
            float heightSize = numFriends * 40.0f;
            if (heightSize < 250.0f)
            {
                heightSize = 250.0f;
            }

            for (int i = 0; i < numFriends; i++)
            {
                // Friends whose data cannot be read get no row update.
                if (facebook.GetFriendData(i, ref friendName, ref friendId, ref score))
                {
                    GameObject friendBtn = null;

                    // Row objects are pooled and reused across refreshes, growing only when there
                    // are more friends than before. Rows beyond the current friend count are
                    // hidden below.
                    if (i >= friendBtns.Count)
                    {
                        friendBtns.Add(Instantiate(Resources.Load("UI/MainMenu/Friend")) as GameObject);
                    }

                    friendBtn = friendBtns[i];
                    friendBtn.SetActive(true);
                    friendBtn.transform.SetParent(menuObjects.facebookFriendContent.transform, true);
                    friendBtn.name = "Friend_" + i;

                    RectTransform friendObj = friendBtn.GetComponent<RectTransform>();

                    Vector3 newPos = new Vector3(0, 0, 0);
                    // Rows stack downward from the top of the content: with heightSize 400, row 0
                    // sits at y = 180 and row 9 at y = -180.
                    newPos.y = heightSize*0.5f -20 - (40 * i);
                    friendObj.anchoredPosition = newPos;
                    friendObj.localScale = Vector3.one;

                    Text nameText = friendBtn.transform.FindChild("Name").gameObject.GetComponent<Text>();
                    nameText.text = friendName;

                    Text scoreText = friendBtn.transform.FindChild("Score").gameObject.GetComponent<Text>();
                    scoreText.text = string.Empty;

                    // The loop variable is copied so each click listener keeps its own index
                    // rather than the final value of i.
                    int friendIdx = i;
                    // Listeners are removed first because pooled rows are reused; otherwise each
                    // refresh would add another handler to the same button.
                    friendBtn.GetComponent<Button>().onClick.RemoveAllListeners();
                    friendBtn.GetComponent<Button>().onClick.AddListener(() => { this.OnToggleRivalClick(friendIdx); });

                    // The plus icon and the check mark are mutually exclusive and show whether
                    // this friend already holds a rival slot.
                    bool isRival = rivals.IsRivalFB(friendId);
                    friendBtn.transform.FindChild("AddRivalPlus").gameObject.SetActive(!isRival);
                    friendBtn.transform.FindChild("FriendCheck").gameObject.SetActive(isRival);
                }
            }

            // Rows left over from a longer list are hidden.
            for (int i = numFriends; i < friendBtns.Count; i++)
            {
                friendBtns[i].SetActive(false);
            }

            RectTransform facebookFriendContent = menuObjects.facebookFriendContent.GetComponent<RectTransform>();
            // The content is 350 wide and heightSize tall, and is shifted down by half its height.
            facebookFriendContent.sizeDelta = new Vector3(350, heightSize);
            facebookFriendContent.anchoredPosition = new Vector3(0, -heightSize * 0.5f);
        }
        else
        {
            menuObjects.facebookLogin.SetActive(true);
            menuObjects.facebookLogout.SetActive(false);

            menuObjects.facebookUser.text = string.Empty;

            menuObjects.facebookFriends.SetActive(false);
        }
    }

    public void OnFacebookClick()
    {
        // Re-fetches the Facebook object when the field is still null, since this handler can run
        // without a usable result from Awake.
        if (facebook == null)
        {
            facebook = FindObjectOfType(typeof(bcFaceBook)) as bcFaceBook;
        }

        facebook.DoLogin();

    }

   public void OnFacebookLogoutClick()
    {
        facebook.DoLogout();
    }

    public bool IsFacebookLoggedIn()
    {
        if (facebook == null)
        {
            facebook = FindObjectOfType(typeof(bcFaceBook)) as bcFaceBook;
        }

        return facebook.IsLoggedIn();
    }

    /// <summary>
    /// Toggles a friend: if they already hold a slot it is cleared, otherwise they go into an empty
    /// slot with onlineId -1. With no empty slot nothing happens and no sound plays. The index is
    /// looked up again in the current friend list when clicked.
    /// </summary>
    public void OnToggleRivalClick(int friendIdx)
    {
        string friendName = string.Empty;
        string friendId = string.Empty;
        int score = 0;

        if (facebook.GetFriendData(friendIdx, ref friendName, ref friendId, ref score))
        {
            int slotIdx = rivals.FindSlotForRivalFB(friendId);

            if (slotIdx >= 0)
            {
                this.OnClearRivalClick(slotIdx);
            }
            else
            {
                slotIdx = rivals.FindEmptyRivalSlot();
                if (slotIdx != -1)
                {
                    OnRivalChanged(slotIdx, friendName, friendId, -1);
                }
            }
        }
    }

    public void OnClearRivalClick(int idx)
    {
        // Out-of-range indexes are ignored silently, with no sound or redraw.
        if (idx >= 0 && idx < RivalSys.MAX_ONLINE_GHOSTS)
        {
            rivals.ClearRival(idx);
            PlayClickSnd();
            UpdateRivalNames();
            UpdateFacebookUI();
        }
    }

    void OnRivalChanged(int index, string facebookName, string facebookId, int onlineId)
    {
        // Data is written, and namesDirty raised, only when the id pair differs from what the slot
        // holds; the sound and redraw happen either way.
        if (rivals.rivalInfo[index].facebookId != facebookId || rivals.rivalInfo[index].onlineId != onlineId)
        {
            rivals.namesDirty = true;
            rivals.rivalInfo[index].name = facebookName;
            rivals.rivalInfo[index].facebookId = facebookId;
            rivals.rivalInfo[index].onlineId = onlineId;
        }

        PlayClickSnd();
        UpdateRivalNames();
        UpdateFacebookUI();
    }

    void AddRivalCode(string rivalCode)
    {
        // IdFromRivalCode reports an unreadable code as -1, which stops here before any network
        // request.
        int rivalOnlineId = bcUtil.IdFromRivalCode(rivalCode);
        if (rivalOnlineId == -1)
        {
            MainMenu.ShowDialog("Add Rival Failed", "Invalid Rival Code : " + rivalCode);
            return;
        }

        MainMenu.ShowDialog("Add Rival", "In Progress...");

        WWWForm wwwForm = new WWWForm();
        wwwForm.AddField("onlineId", rivalOnlineId);
        // The id and the original code are passed through so ParseAddRival can use them in its
        // messages once the reply arrives.
        onlineDb.DoWebQuery("checkRival", wwwForm, ParseAddRival, rivalOnlineId, rivalCode);
    }

    void ParseAddRival(string[] props, int rivalOnlineId, string rivalCode, bool success)
    {
        string rivalName = string.Empty;

        if (success && OnlineDB.IsSuccessVarSet(props))
        {
            // rivalName is filled through GetPropString's ref argument while every property is
            // scanned.
            for (int i = 0; i < props.Length; i++)
            {
                if (OnlineDB.GetPropString(props[i], "NAME", ref rivalName))
                {
                }
            }

            // Duplicates are rejected before a slot is taken, so this path never puts the same
            // online id into two slots.
            int existingSlot = rivals.FindSlotForRivalId(rivalOnlineId);
            if (existingSlot != -1)
            {
                MainMenu.ShowDialog("Add Rival Failed", "The rival " + rivalName + " is already on your list.");
                Debug.Log("Rival already exists");
                return;
            }

            int slotIdx = rivals.FindEmptyRivalSlot();
            if (slotIdx == -1)
            {
                MainMenu.ShowDialog("Add Rival Failed", "No empty rival slots.");
                Debug.Log("No Empty Rival Slots");
                return;
            }
            // Code rivals are stored with an empty Facebook id and their online id.
            OnRivalChanged(slotIdx, rivalName, string.Empty, rivalOnlineId);

            MainMenu.ShowDialog("Success!", rivalName + " has been added as a rival.");
        }
        else
        {
            // Covers both a failed request and a reply without the success flag.
            MainMenu.ShowDialog("Add Rival Failed", "Invalid Rival Code : " + rivalCode);
            Debug.Log("Rival code not found");
        }
    }

    public void OnAddRivalCodeClick()
    {
        // In the Windows editor no on-screen keyboard is used; a code made from the fixed id 50 is
        // submitted directly.
        if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            AddRivalCode(bcUtil.RivalCodeFromId(50));
            return;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // On iOS the keyboard's own text field is made visible.
            TouchScreenKeyboard.hideInput = false;
        }

        // The keyboard is only opened here; its result is read in Update.
        keyboard = TouchScreenKeyboard.Open("", TouchScreenKeyboardType.Default, false, false, false, false, "Enter Rival Code to Add");
    }

    TouchScreenKeyboard keyboard;

    void Update()
    {
        // Polls the open keyboard each frame. The reference is cleared on done or cancel, so a
        // finished entry is submitted only once, and empty text is dropped.
        if (keyboard != null)
        {
            if (keyboard.done)
            {
                if (keyboard.text != string.Empty)
                {
                    AddRivalCode(keyboard.text);
                }
                keyboard = null;
            }
            else if (keyboard.wasCanceled)
            {
                keyboard = null;
            }
        }
    }

    void PlayClickSnd()
    {
        // Plays a one-shot clip at the world origin, scaled by the game's sound volume.
        AudioSource.PlayClipAtPoint(clickSnd, Vector3.zero, options.soundVolume);
    }
}
