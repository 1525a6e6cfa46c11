/*
 * Keeps the store catalogue, which items are owned, and whether ads are off. Owned items persist
 * in PlayerPrefs as a "|"-joined list of indices behind a 10-character hash prefix; Awake loads
 * them before Start sets up the IAP plugin. When Android billing is reported as supported, the
 * non-free products are requested, and the reply fills in prices and unlocks items the store
 * already lists as bought. Purchases and restores end in UnlockPurchase, which saves and refreshes
 * the store menu.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

// Used to save the store info in prefs
[Serializable]
public class StoreItem {
	public string androidSku;
	public string iosProductId;
	public bool owned;
	public bool free;
	public int localKey;
	public string name;
	public string price;
	public string description;
	public Sprite image;
}


public class Store : MonoBehaviour {
	/// <summary>
	/// Values index storeItems; PURCHASE_MAX equals NUM_STORE_ITEMS and CheckOwned treats it as
	/// never owned.
	/// </summary>
	public enum ePurchase {
		HAT_PACK_1 = 0,
		RED_PANDA,
		EARLY_UNLOCK_W2_W3,
		PURCHASE_MAX
	};
	public const int NUM_STORE_ITEMS = 3;

	public StoreItem[] storeItems = new StoreItem[NUM_STORE_ITEMS];
	public bool doLogging = true;
	public static bool adsDisabled = false;

	private string kLocalKey = "IP";
	private string kCatString = "MonkeyInTheMiddLe";

	private string waitingForPurchaseTitle = "Pending...";
	private bool isAndroidBillingSupported;
	private bcAds adSys;

	void Awake() {

		adSys = FindObjectOfType(typeof(bcAds)) as bcAds;

		LoadLocalPurchases();
	}

	public void ClearLocalPurchases() {
		for (int i = 0; i < NUM_STORE_ITEMS; i++) {
			storeItems[i].owned = false;
		}
		SetAdsDisabled();
	}

	public void SaveLocalPurchases() {
		string purchaseString = string.Empty;

		// With items 0 and 2 owned the list is "|0|2", and the first 10 characters of the hash of
		// that text plus kCatString are put in front.
		for (int i = 0; i < NUM_STORE_ITEMS; i++) {
			if (storeItems[i].owned) {
				purchaseString += "|" + i;
			}
		}

		// Prevent people from changing purchases MD5 hash appended to front of string
		string md5str = bcUtil.CalculateMD5Hash(purchaseString + kCatString);
		purchaseString = md5str.Substring(0,10) + purchaseString;

		PlayerPrefs.SetString(kLocalKey, purchaseString);
		PlayerPrefs.Save();
		SetAdsDisabled();
	}

	public void LoadLocalPurchases() {
		ClearLocalPurchases();

		string purchaseString = PlayerPrefs.GetString(kLocalKey);

		// A saved string with no purchases is only the 10-character prefix, so it fails this test
		// and everything stays unowned, as it does on a hash mismatch.
		if (purchaseString.Length > 10) {
			string md5str = purchaseString.Substring(0,10);
			string md5str2 = bcUtil.CalculateMD5Hash(purchaseString.Substring(10) + kCatString).Substring(0,10);

			if (md5str == md5str2) {
				// Splitting gives the hash prefix as the first element, so the loop starts at 1;
				// non-numeric or out-of-range entries are skipped.
				string[] properties = purchaseString.Split('|');
				for (int i = 1; i < properties.Length; i++) {
					int idx = 0;					
					if (Int32.TryParse(properties[i], out idx) && idx >= 0 && idx < NUM_STORE_ITEMS) {
						storeItems[idx].owned = true;
					}
				}
			}
		}

		SetAdsDisabled();
	}

	private void SetAdsDisabled() {
		// Owning the hat pack or the red panda turns ads off; the early unlock alone does not.
		// adSys may not have been found, hence the null check.
		adsDisabled = CheckOwned(ePurchase.HAT_PACK_1) || CheckOwned(ePurchase.RED_PANDA);

		if (adsDisabled && adSys != null) {
			adSys.Shutdown();
		}
	}

	/// <summary>
	/// BINTURONG is available from the start and RED_PANDA needs its purchase; a nonzero
	/// showDebugInfo pref makes every character available.
	/// </summary>
	public bool IsCharacterOwned(CharacterType type) {
		if (type == CharacterType.BINTURONG) {
			return true;
		}

		if (type == CharacterType.RED_PANDA && CheckOwned(Store.ePurchase.RED_PANDA)) {
			return true;
		}

		if (PlayerPrefs.GetInt("showDebugInfo") != 0) {
			return true;
		}
		return false;
	}

	public bool CheckOwned(ePurchase id) {
		if (id == ePurchase.PURCHASE_MAX) {
			return false;
		}
		return storeItems[(int)id].owned;
	}

	/// <summary>
	/// -1 is what FindProductIdx returns when nothing matches; an item already owned gets no sound,
	/// refresh or save.
	/// </summary>
	public void UnlockPurchase(int idx) {
		if (idx == -1) {
			Debug.Log("Invalid purchase index");
			return;
		}

		if (!storeItems[idx].owned) {
			storeItems[idx].owned = true;
			StoreMenu.RefreshItems();
			StoreMenu.PlayPurchaseSnd();
			SaveLocalPurchases();
		}
	}

	// Given product ID finds the index
	private int FindProductIdx(string productId) {
		// Only androidSku is compared, so an iOS product id matches only when it equals the
		// Android SKU.
		for (int i = 0; i < storeItems.Length; i++) {
			string id = storeItems[i].androidSku;
			if (id == productId) {
				return i;
			}
		}
		return -1;
	}

	void Start() {
		InitAppStore();
	}

	/// <summary>
	/// Resuming retries the product fetch only when billing is supported, no list has arrived and
	/// none is in flight, so requests do not stack.
	/// </summary>
	void OnApplicationPause(bool paused) {
		if (!paused) {
			if (doLogging) {
				Debug.Log ("Application Store Resume. hasProductListFromStore=" + hasProductListFromStore + " gettingProductList=" + gettingProductList);
			}
			// refetch products
			if (!hasProductListFromStore && !gettingProductList && isAndroidBillingSupported) {
				GetProducts();
			}
		}
	}

	void OnEnable() {
		GoogleIABManager.billingSupportedEvent += AndroidBillingSupported;
		GoogleIABManager.billingNotSupportedEvent += AndroidBillingNotSupported;
	}

	void OnDisable() {
		GoogleIABManager.billingSupportedEvent -= AndroidBillingSupported;
		GoogleIABManager.billingNotSupportedEvent -= AndroidBillingNotSupported;
	}

	void AndroidBillingSupported() {
		isAndroidBillingSupported = true;
		GetProducts();
	}

	void AndroidBillingNotSupported(string reason) {
		Debug.Log("AndroidBillingNotSupported : " + reason);
		isAndroidBillingSupported = false;
	}

	void InitAppStore() {
		string key = "GOOGLE_PLAY_LICENSE_KEY";

		IAP.init(key); // key is optional but needed if you want to use IAP.restoreTransactions.
	}

	bool gettingProductList;
	bool hasProductListFromStore;
	private void GetProducts() {
		// Get non free products from the store

		// How many secret purchases do we really have
		// C# be lame, no 'countif'
		int numProducts = 0;
		// Counting first and then filling keeps both arrays in store order and aligned: with item
		// 1 free they hold items 0 and 2, and entry k of one pairs with entry k of the other.
		for (int i = 0; i < storeItems.Length; i++) {
			if (!storeItems[i].free) {
				numProducts++;
			}
		}

		string[] productIdAndroid = new string[numProducts];
		string[] productIdIos = new string[numProducts];
		int ctr = 0;

		for (int i = 0; i < storeItems.Length; i++) {
			if (!storeItems[i].free) {
				productIdAndroid[ctr] = storeItems[i].androidSku;
				productIdIos[ctr] = storeItems[i].iosProductId;
				ctr++;
			}
		}
		if (doLogging) {
			Debug.Log("GetProducts " + productIdIos.Length);
		}
		// Set before the request so a resume during it does not start a second one;
		// OnReceivedProducts clears it.
		gettingProductList = true;
		IAP.requestProductData(productIdIos, productIdAndroid, OnReceivedProducts);
	}

	private string GetPriceString(string price, string currencyCode) {
		// "0.99" in USD becomes "$0.99"; other currencies get their code after the price in a
		// rich-text size tag, as in "0,99 <size=14>EUR</size>".
		if (currencyCode == "USD") {
			if (!price.StartsWith("$")) {
				return "$" + price;
			} else {
				return price;
			}

		} else {
			return price + " <size=14>" + currencyCode + "</size>";
		}
	}

	void OnReceivedProducts(List<IAPProduct> products) {
		gettingProductList = false;

		// On null, hasProductListFromStore stays false, so PurchaseProduct stays blocked and the
		// next resume retries.
		if (products == null) {
			Debug.LogWarning("Error retreiving products");
			return;
		}

		hasProductListFromStore = true;

		if (doLogging) {
			Debug.Log("Product list received " + products.Count);
		}

		for (int i = 0; i < products.Count; i++) {
			if (doLogging) {
				Debug.Log(string.Empty + i + ".  " + products[i]);
			}

			int idx = FindProductIdx(products[i].productId);

			if (idx >= 0) {
				// This is also a kind of verification that the idx identified
				// Is cool to do here, but might want to do further verification in the future
				storeItems[idx].price = GetPriceString(products[i].price, products[i].currencyCode);
			}
		}

		// Check for existing purchases
		for (int i = 0; i < IAP.androidPurchasedItems.Count; i++) {
			// Items the Android store lists as bought are unlocked here; UnlockPurchase ignores
			// those already owned.
			int idx = FindProductIdx(IAP.androidPurchasedItems[i].productId);

			if (idx >= 0) {
				UnlockPurchase(idx);
			}
		}
		if (doLogging) {
			Debug.Log("AP.androidPurchasedItems " + IAP.androidPurchasedItems.Count);
		}

		StoreMenu.RefreshItems();
	}

	public void PurchaseProduct(int idx) {
		if (!isAndroidBillingSupported) {
			Debug.Log("Billing not supported");
			MainMenu.ShowDialog("Cannot purchase", "Billing not supported.");
			return;
		}

		string productId = storeItems[idx].androidSku;
		if (!hasProductListFromStore) {
			Debug.Log("Did not receive product list");
			MainMenu.ShowDialog("Purchase not completed", "Failed to get product list from store. Is this device connected to the internet?");
		} else {
			// The pending dialog's title is kept in waitingForPurchaseTitle so OnPurchaseComplete
			// can hide it by the same title on success.
			MainMenu.ShowDialog(waitingForPurchaseTitle, "contacting store");
			IAP.purchaseNonconsumableProduct(productId, OnPurchaseComplete);
		}
	}

	private void OnPurchaseComplete(string productId, bool didSucceed, string error) {
		if (didSucceed) {
			if (doLogging) {
				Debug.Log("purchasing product " + productId + " result: " + didSucceed);
			}
			MainMenu.HideDialog(waitingForPurchaseTitle);
			UnlockPurchase(FindProductIdx(productId));
		} else {
			if (doLogging) {
				Debug.Log("purchase error: " + error);
			}
			MainMenu.ShowDialog("Purchase not completed", error);
		}
	}

	public void RestorePurchases() {
		IAP.restoreTransactions(OnRestorePurchaseComplete, OnRestoreCallComplete);
	}

	private void OnRestorePurchaseComplete(string productId) {
		if (doLogging) {
			Debug.Log("restored purchased product: " + productId);
		}
		UnlockPurchase(FindProductIdx(productId));
	}

	private void OnRestoreCallComplete(bool success) {
		if (success) {
			MainMenu.ShowDialog("Restore Success", "Restored purchases will be added to your inventory.");
		} else {
			MainMenu.ShowDialog("Restore Call Failed", "Could not complete restore purchases action.");
		}
	}
}
