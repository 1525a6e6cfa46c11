/*
 * Shows the store's items as a vertical list of buttons and sends clicks to the Store object found
 * at startup. Rows are created lazily the first time CopyStoreItemsToUI runs and are only
 * refreshed after that, so repeated refreshes reuse the same objects. Other code calls the static
 * RefreshItems and PlayPurchaseSnd, which find the menu in the scene and act only while it is
 * active in the hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;

public class StoreMenu : MonoBehaviour
{
    Store store;
    GameOptions options;

    public GameObject itemScrollContent;

    /// <summary>
    /// One row per store item, filled in by CopyStoreItemsToUI; each entry stays null until that
    /// slot's row is built.
    /// </summary>
    GameObject[] itemUIObj = new GameObject[Store.NUM_STORE_ITEMS];

    void Awake()
    {
        store = FindObjectOfType(typeof(Store)) as Store;
        options = FindObjectOfType(typeof(GameOptions)) as GameOptions;
    }


    public AudioClip clickSnd;
    void PlayClickSnd()
    {
        AudioSource.PlayClipAtPoint(clickSnd, Vector3.zero, options.soundVolume);
    }

    public AudioClip purchaseSnd;
    public float purchaseSndVolume = 0.6f;
    /// <summary>
    /// Purchase sound volume is the game volume times purchaseSndVolume, e.g. 0.8 * 0.6 = 0.48;
    /// nothing plays if GameOptions was not found.
    /// </summary>
    void InstancePlayPurchaseSnd()
    {
        if (options != null)
        {
            AudioSource.PlayClipAtPoint(purchaseSnd, Vector3.zero, options.soundVolume * purchaseSndVolume);
        }
    }
    /// <summary>
    /// Static so purchase code can trigger it without a reference; it does nothing when the menu is
    /// missing or hidden.
    /// </summary>
    public static void PlayPurchaseSnd()
    {
        StoreMenu sm = FindObjectOfType(typeof(StoreMenu)) as StoreMenu;
        if (sm != null && sm.gameObject.activeInHierarchy)
        {
            sm.InstancePlayPurchaseSnd();
        }
    }

    float storeItemSpacing = 105;

    public static void RefreshItems()
    {
        StoreMenu sm = FindObjectOfType(typeof(StoreMenu)) as StoreMenu;
        if (sm != null && sm.gameObject.activeInHierarchy)
        {
            sm.CopyStoreItemsToUI();
        }
    }

    void CopyStoreItemsToUI()
    {
        for (int i = 0; i < Store.NUM_STORE_ITEMS; i++)
        {
            if (itemUIObj[i] == null)
            {
                GameObject itemBtn = Instantiate(Resources.Load("UI/MainMenu/StoreItem")) as GameObject;
                itemBtn.transform.SetParent(itemScrollContent.transform, true);
                itemBtn.name = "StoreItem_" + i;

                RectTransform itemRect = itemBtn.GetComponent<RectTransform>();

                // Rows go downward 105 units apart from y = 950: row 0 at 950, row 2 at 740.
                Vector3 newPos = new Vector3(0, 950 - (storeItemSpacing * i), 0);
                itemRect.anchoredPosition = newPos;
                itemRect.localScale = Vector3.one;

                int selectIdx = i;
                itemBtn.GetComponent<Button>().onClick.RemoveAllListeners();
                itemBtn.GetComponent<Button>().onClick.AddListener(() => { this.OnStoreItemClick(selectIdx); });

                itemUIObj[i] = itemBtn;
            }

            // Data is copied on every call, so ownership and price changes show after a refresh.
            SetStoreItemData(itemUIObj[i], store.storeItems[i]);
        }
    }

    void SetStoreItemData(GameObject storeObj, StoreItem itemData)
    {
        Text titleTxt = storeObj.transform.FindChild("TitleTxt").gameObject.GetComponent<Text>();
        Text descriptionTxt = storeObj.transform.FindChild("DescriptionTxt").gameObject.GetComponent<Text>();
        Text priceTxt = storeObj.transform.FindChild("PriceTxt").gameObject.GetComponent<Text>();
        Image itemIcon = storeObj.transform.FindChild("ItemIcon").gameObject.GetComponent<Image>();

        titleTxt.text = itemData.name;
        descriptionTxt.text = itemData.description;
        // Paid items read Buy above the green price, free items show just the price; owned items
        // are overwritten to Owned below.
        priceTxt.text = (itemData.free ? string.Empty : "Buy") + "\n<color=#2F4>" + itemData.price + "</color>";
        itemIcon.sprite = itemData.image;

        if (itemData.owned)
        {
            priceTxt.text = "Owned";
        }
    }

    public void OnStoreItemClick(int idx)
    {
        // Unowned paid items start a purchase and unowned free ones unlock directly; owned ones
        // only show a dialog.
        if (!store.storeItems[idx].owned)
        {
            PlayClickSnd();
            if (!store.storeItems[idx].free)
            {
                store.PurchaseProduct(idx);
            }
            else
            {
                store.UnlockPurchase(idx);
            }
        }
        else
        {
            PlayClickSnd();
            MainMenu.ShowDialog("Already Owned", "You already own : \n\n" + store.storeItems[idx].name);
        }
    }

    public void OnRestorePurchasesClick()
    {
        PlayClickSnd();
        store.RestorePurchases();
    }
}
