/*
 * Runs a character customization menu. OnShow builds the color swatches, the hat scroller entries
 * and a world-space character preview, then calls OnUpdate. OnUpdate keeps the preview and the
 * highlighted hat in step with the saved options and the scroll position. Button and slider
 * handlers write changes through GameOptions and then refresh the preview, the checkmark or the
 * hat text. Hats are listed owned first, then unowned, and hatIndex maps each scroller slot back
 * to its hat. Awake must run before OnShow, and OnShow before OnUpdate, because both rely on the
 * looked-up components and the preview.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;

public class CharacterMenu : MonoBehaviour
{
    [System.Serializable]
    public class CharacterBtns
    {
        /// <summary>
        /// Not serialized; OnShow fills these at runtime and reuses them on later shows.
        /// </summary>
        [NonSerialized] public GameObject[] hats = new GameObject[CharacterCustomization.MAX_HATS];
        [NonSerialized] public Image[] colors = new Image[CharacterCustomization.MAX_CHAR_COLORS];

        public Text characterType;
        public Button prevBtn;
        public Button nextBtn;
        public Slider brightnessSlider;
        public ScrollRect hatScroller;
        public GameObject hatScrollContent;
        public GameObject colorBtns;
        public Text hatDesc;
        public Text hatsText;
        public GameObject colorCheck;
        public GameObject charStoreBtn;
        public Text charStoreDesc;
        public GameObject hatStoreBtn;
        public Text hatStoreDesc;
    }

    /// <summary>
    /// Spacing between hat entries; the scroll-to-slot math in OnUpdate divides by this too.
    /// </summary>
    private const int hatScrollStep = 150;
    /// <summary>
    /// Converts the normalized scroll position to pixels, e.g. 0.5 * 2400 = 1200, and 1200 / 150 =
    /// slot 8.
    /// </summary>
    private const int hatScrollWidth = 2400;
    private const int hatScrollStart = -1225;

    public CharacterBtns menuObjects;
    public AudioClip clickSnd;
    /// <summary>
    /// Scroller slot to hatArray index. Hat IDs passed to IsHatOwned and SetCharHat are this index
    /// + 1, because OnRemoveHatClick uses 0 for no hat.
    /// </summary>
    public int[] hatIndex = new int[CharacterCustomization.MAX_HATS];

    /// <summary>
    /// The character the preview displays; OnUpdate rebuilds the preview only when
    /// newShownCharacter differs from it.
    /// </summary>
    private CharacterType shownCharacter = CharacterType.NONE;
    private CharacterType newShownCharacter = CharacterType.NONE;
    /// <summary>
    /// Both start at -1 so the first OnUpdate always differs and selects a hat.
    /// </summary>
    private int selectedHatIdx = -1;
    private int lastScrolledHatIdx = -1;
    private GameObject charPreviewObj;
    private bcCharacter charPreview;
    private Animator charAnim;
    private CharacterCustomization charCustom;
    private GameOptions options;
    private float charPreviewScale = 1.8f;
    private Color selectedHatTextColor = new Color(.5f, .8f, .8f);

    void Awake()
    {
        options = UnityEngine.Object.FindObjectOfType(typeof(GameOptions)) as GameOptions;
        charCustom = UnityEngine.Object.FindObjectOfType(typeof(CharacterCustomization)) as CharacterCustomization;
    }

    public void OnShow()
    {
        // Runs before the list is built so newly awarded hats land in the owned group.
        charCustom.AwardHatsFromPurchases();

        newShownCharacter = options.characterType;

        // set up colors
        for (int c = 0; c < 9; ++c)
        {
            // Looked up and tinted only once; later shows reuse the cached Image.
            if (menuObjects.colors[c] == null)
            {
                menuObjects.colors[c] = menuObjects.colorBtns.transform.FindChild("ColorBtn" + c).gameObject.GetComponent<Image>();
                menuObjects.colors[c].color = charCustom.charColors[c];
            }
        }
        UpdateColorCheckmark();

        // set up hats
        for (int h = 0; h < CharacterCustomization.MAX_HATS; ++h)
        {
            if (menuObjects.hats[h] == null)
            {
                // One entry per possible hat, created once and repositioned on every show.
                menuObjects.hats[h] = Instantiate(Resources.Load("UI/MainMenu/Hat")) as GameObject;
                menuObjects.hats[h].transform.SetParent(menuObjects.hatScrollContent.transform,true);
                menuObjects.hats[h].name = "Hat" + h;
            }
        }

        int count = 0;

        // first loop through hats we own, then list the ones we don't
        for (int stage = 0; stage < 2; ++stage)
        {
            for (int h = 0; h < CharacterCustomization.MAX_HATS; ++h)
            {
                if (!charCustom.hatArray[h].enabled)
                    continue;

                bool owned = charCustom.IsHatOwned(h + 1);
                if ((stage == 0 && owned) || (stage == 1 && !owned))
                {
                    // Copied per entry so each listener captures its own slot, not the final
                    // count. RemoveAllListeners keeps repeat shows from stacking handlers.
                    var innerIdx = count;
                    menuObjects.hats[count].GetComponent<Button>().onClick.RemoveAllListeners();
                    menuObjects.hats[count].GetComponent<Button>().onClick.AddListener(() => { OnHatClick(innerIdx); });
                    hatIndex[count] = h;
                    RectTransform rect = menuObjects.hats[count].GetComponent<RectTransform>();
                    // Entries sit in a row from the start offset, e.g. slot 2 at x = -1225 + 300 =
                    // -925.
                    rect.anchoredPosition = new Vector3(hatScrollStart + hatScrollStep * count, 5, 0);
                    rect.localScale = Vector3.one;

                    Image[] images = menuObjects.hats[count].GetComponentsInChildren<Image>();
                    // Index 1 is the hat picture, the second Image found after the entry's own.
                    // Unowned hats are drawn as a dim translucent grey.
                    if (images.Length > 1)
                    {
                        images[1].sprite = charCustom.hatSprites[h];
                        images[1].SetNativeSize();
                        images[1].color = owned ? charCustom.hatArray[h].color : new Color(.25f, .25f, .25f, .25f);
                    }

                    Text txt = menuObjects.hats[count].GetComponentInChildren<Text>();
                    txt.text = charCustom.hatArray[h].name;
                    
                    ++count;
                }
            }
        }

        menuObjects.hatDesc.text = string.Empty;
        menuObjects.hatStoreBtn.SetActive(false);

        // Reads as "N / M owned".
        menuObjects.hatsText.text = string.Empty + charCustom.GetNumOwnedHats(true) + " / " + charCustom.GetTotalHats() + " owned";
        
        menuObjects.brightnessSlider.value = options.characterCustom.value;

        // create character preview
        if (charPreviewObj == null)
        {
            charPreviewObj = Instantiate(Resources.Load("Char/CharacterBase")) as GameObject;
            charPreview = charPreviewObj.AddComponent(typeof(bcCharacter)) as bcCharacter;
            charPreview.DoInitialization();
            charAnim = charPreviewObj.GetComponent<Animator>();

            // The rect's center works out to the screen center: (w/2 - 150 + 150, h/2 - 100 +
            // 100).
            Rect r = new Rect(Screen.width / 2 - hatScrollStep, Screen.height / 2 - 100, 300, 200);
            Vector2 pos = Camera.main.ScreenToWorldPoint(r.center);
            charPreviewObj.transform.position = pos;
            charPreviewObj.transform.localScale *= 2f;
        }
        charPreview.ShowCharacter(true);

        OnUpdate();
    }

    public void OnUpdate()
    {
        var isShown = shownCharacter == options.characterType;

        if (newShownCharacter != shownCharacter)
        {
            shownCharacter = newShownCharacter;
            isShown = shownCharacter == options.characterType;
            charPreview.SetCharType(newShownCharacter);
            // A character other than the one in options gets the default look, shown translucent
            // with a store prompt.
            charPreview.SetCustomization(isShown ? options.characterCustom : CharacterCustomization.defaultCustomization, true, charCustom);
            charAnim.SetBool("Start", true);
            // Applied on every character change, on top of the doubling from creation.
            charPreviewObj.transform.localScale *= charPreviewScale;

            if (!isShown)
            { 
                charPreview.SetAlpha(.8f);
                menuObjects.charStoreBtn.SetActive(true);
                menuObjects.charStoreDesc.text = bcCharacter.characterNames[(int)newShownCharacter] + "\navailable in store";
                menuObjects.characterType.text = string.Empty;
            }
            else
            {
                menuObjects.characterType.text = bcCharacter.characterNames[(int)newShownCharacter];
                charPreview.SetAlpha(1);
                menuObjects.charStoreBtn.SetActive(false);
            }

            // Next and Prev are disabled at the ends of characterNames, matching the bounds checks
            // in their handlers.
            menuObjects.nextBtn.interactable = (int)newShownCharacter + 1 < bcCharacter.characterNames.Length;
            menuObjects.prevBtn.interactable = (int)newShownCharacter > 0;
        }

        // Reapplied every update with false so color and brightness changes show right away.
        charPreview.SetCustomization(isShown ? options.characterCustom : CharacterCustomization.defaultCustomization, false, charCustom);

        float scrollPos = menuObjects.hatScroller.horizontalNormalizedPosition * hatScrollWidth;
        int curHatScrollIdx = Mathf.RoundToInt(scrollPos/hatScrollStep);
        // The nearest slot to the scroll position, clamped to the valid hat slots. The selection
        // changes only when this slot changes.
        curHatScrollIdx = Mathf.Clamp(curHatScrollIdx, 0, CharacterCustomization.MAX_HATS - 1);
        if (curHatScrollIdx != lastScrolledHatIdx)
        {
            lastScrolledHatIdx = curHatScrollIdx;
            UpdateSelectedHat(curHatScrollIdx);
        }
    }

    /// <summary>
    /// Resets the old label to black, highlights the new one and refreshes its description. The
    /// caller passes a scroller slot, not a hat index.
    /// </summary>
    private void UpdateSelectedHat(int newIdx)
    {
        if (newIdx != selectedHatIdx)
        {
            if (selectedHatIdx >= 0)
            {
                menuObjects.hats[selectedHatIdx].GetComponentInChildren<Text>().color = Color.black;
            }
            if (newIdx >= 0)
            {
                menuObjects.hats[newIdx].GetComponentInChildren<Text>().color = selectedHatTextColor;
            }
            UpdateHatDescription(hatIndex[newIdx]);
            selectedHatIdx = newIdx;
        }
    }


    private void UpdateHatDescription(int hatIdx)
    {
        if (hatIdx >= 0)
        {
            // PURCHASE_MAX counts as no purchase. The store button appears only for a purchasable
            // hat that isn't owned, and it takes over the description text.
            if (charCustom.hatArray[hatIdx].purchase != Store.ePurchase.PURCHASE_MAX && !charCustom.IsHatOwned(hatIdx + 1))
            {
                menuObjects.hatStoreBtn.SetActive(true);
                menuObjects.hatStoreDesc.text = charCustom.hatArray[hatIdx].description;
                menuObjects.hatDesc.text = string.Empty;
            }
            else
            {
                menuObjects.hatStoreBtn.SetActive(false);
                menuObjects.hatDesc.text = charCustom.hatArray[hatIdx].description;
            }
        }
    }

    public void OnHatClick(int scrollerHatIdx)
    {
        int hatIdx = hatIndex[scrollerHatIdx];
        // The click sound plays only when SetCharHat returns true.
        if (options.SetCharHat(hatIdx+1))
        {
            PlayClickSnd();
        }

        UpdateSelectedHat(scrollerHatIdx);
        UpdateHatDescription(hatIdx);
    }

    public void OnHide()
    {
        // OnHide can run before any OnShow has created the preview.
        if (charPreviewObj != null)
            charPreview.ShowCharacter(false);
    }

    public void OnNextCharacter()
    {
        PlayClickSnd();

        // Steps one entry through characterNames; at the end it still plays the click but changes
        // nothing.
        int newIndex = (int)shownCharacter + 1;
        if (newIndex < bcCharacter.characterNames.Length)
        {
            newShownCharacter = (CharacterType)newIndex;
            options.SetCharacter(newShownCharacter);
            OnUpdate();
        }
    }

    public void OnPrevCharacter()
    {
        PlayClickSnd();

        int newIndex = (int)shownCharacter - 1;
        if (newIndex >= 0)
        {
            newShownCharacter = (CharacterType)newIndex;
            options.SetCharacter(newShownCharacter);
            OnUpdate();
        }
    }

    public void OnRemoveHatClick()
    {
        PlayClickSnd();

        // A hatIdx of 0 means no hat, so there is nothing to remove.
        if (options.characterCustom.hatIdx > 0)
        {
            options.SetCharHat(0);
        }
    }

    public void OnColorClick(int colorIdx)
    {
        // Keeps the current brightness value and changes only the color.
        if (options.SetCharColor(colorIdx, options.characterCustom.value))
        {
            PlayClickSnd();
        }
        UpdateColorCheckmark();
    }

    public void UpdateColorCheckmark()
    {
        // update color check
        RectTransform checkRect = menuObjects.colorCheck.GetComponent<RectTransform>();
        int idx = options.characterCustom.colorIdx;
        // Swatches form a three-column grid 46 apart, e.g. idx 4 gives x = 43, y = -49.
        float x = -3 + 46*(idx%3);
        float y = -3 - 46 * (idx / 3);
        checkRect.transform.localPosition = new Vector2(x, y);
    }


    public void OnDragValue(int idx)
    {
        // The parameter is unused. The slider value is truncated to an int and saved with the
        // current color.
        int val = (int)menuObjects.brightnessSlider.value;
        options.SetCharColor(options.characterCustom.colorIdx, val);
    }

    private void PlayClickSnd()
    {
        // Plays at the world origin at the volume set in options.
        AudioSource.PlayClipAtPoint(clickSnd, Vector3.zero, options.soundVolume);
    }
}
