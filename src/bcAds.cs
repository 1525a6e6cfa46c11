/*
 * Manages one top banner and one interstitial ad through Google Mobile Ads, and does nothing when
 * the static Store.adsDisabled flag is set. RequestAdmobBanner creates and loads the banner once,
 * and ShowBanner and HideBanner toggle it along with a static visibility flag. For the
 * interstitial, RequestAdmobInterstitial creates and loads it and marks it REQUESTED, and
 * ShowInterstitial displays it once it has loaded and the cooldown has passed. A close or a failed
 * load goes through DestroyInterstitialAd, which resets the state, runs the stored close callback
 * once and may request the next ad.
 */
using UnityEngine;
using GoogleMobileAds.Api;
using System;

public class bcAds : MonoBehaviour
{
    private string TopBannerId_Android = "YOUR_ADMOB_BANNER_UNIT_ID";
    private string InterstitialId_Android = "YOUR_ADMOB_INTERSTITIAL_UNIT_ID";

    /// <summary>
    /// When bUseTestId is true, both the banner and the interstitial requests use this id in place
    /// of their own unit ids.
    /// </summary>
    private string TestId = "ca-app-pub-3940256099942544/6300978111";
    private bool bUseTestId = false;

	private string testDeviceId = "YOUR_TEST_DEVICE_ID";
	private BannerView bannerView;
	private InterstitialAd interstitial;
    /// <summary>
    /// Static, so every instance shares it and IsBannerShowing can be called without an instance.
    /// </summary>
    private static bool bannerShowing = false;
	/// <summary>
	/// Cooldown in seconds of Time.time between interstitials, and also the upper bound that
	/// GetTimeTilNextInterstitial returns.
	/// </summary>
	public float minTimeInterstitial = 120.0f;
	/// <summary>
	/// Starts at zero, so the first ShowInterstitial passes the time check at once because
	/// Time.time is at least 0.
	/// </summary>
	private float nextInterstitialTime = 0.0f;

    public delegate void OnAdClosed();
    public delegate void OnAdShown();
    /// <summary>
    /// Set only when an interstitial is actually shown, and held until DestroyInterstitialAd runs
    /// it.
    /// </summary>
    private OnAdClosed adClosedFunc;

    /// <summary>
    /// NONE means no ad object exists, REQUESTED means a load has started and the ad has not been
    /// shown, and SHOWN means it is on screen until it is destroyed.
    /// </summary>
    enum InterstitialState
    {
        NONE = 0,
        REQUESTED = 1,
        SHOWN = 2,
    };

    private InterstitialState intState = InterstitialState.NONE;

    #region AD_INIT

    public void RequestAdmobBanner()
    {
        if (AdsEnabled())
        {
            string bannerId = TopBannerId_Android;
            if (bUseTestId)
            {
                bannerId = TestId;
            }
            // The banner is built at most once, so later calls neither replace it nor reload it
            // while bannerView exists.
            if (bannerView == null)
            {
                this.bannerView = new BannerView(bannerId, AdSize.SmartBanner, AdPosition.Top);
                AdRequest request = new AdRequest.Builder()
                    .AddTestDevice(testDeviceId)
                    .Build();
                this.bannerView.LoadAd(request);
            }
        }
    }

    public static bool AdsEnabled()
    {
        if (Store.adsDisabled)
        {
            return false;
        }

        return true;
    }

    public static bool IsBannerShowing()
    {
        return bannerShowing;
    }

    public void HideBanner()
    {
        if (this.bannerView != null)
        {
            this.bannerView.Hide();
            bannerShowing = false;
        }
    }

    public void ShowBanner()
    {
        if (this.bannerView != null)
        {
            if (AdsEnabled())
            {
                this.bannerView.Show();
                bannerShowing = true;
            }
        }
    }

	public void RequestAdmobInterstitial()
	{
        // Only one interstitial exists at a time, so a call while one is loading, loaded or shown
        // does nothing.
        if (AdsEnabled() && this.interstitial == null)
        {
            string intId = InterstitialId_Android;
            if (bUseTestId)
            {
                intId = TestId;
            }

            this.interstitial = new InterstitialAd(intId);
            // The handlers are attached before LoadAd so that a failed load is seen by
            // HandleInterstitialAdFailedToLoad.
            this.interstitial.AdClosed += this.HandleInterstitialAdClosed;
            this.interstitial.AdFailedToLoad += this.HandleInterstitialAdFailedToLoad;
            this.interstitial.AdLoaded += this.HandleInterstitialAdLoaded;
            AdRequest request = new AdRequest.Builder()
                .AddTestDevice(testDeviceId)
                .Build();
            this.interstitial.LoadAd(request);
            // REQUESTED is set before the load finishes, which is why ShowInterstitial also checks
            // IsLoaded.
            intState = InterstitialState.REQUESTED;
        }
	}

	public void ShowInterstitial(OnAdShown showFunc, OnAdClosed closedFunc)
	{
        if (AdsEnabled())
        {
            if (Time.time >= nextInterstitialTime)
            {
                // REQUESTED guards against showing the same ad twice; the state returns to NONE
                // only through DestroyInterstitialAd.
                if (this.interstitial != null && this.interstitial.IsLoaded() && intState == InterstitialState.REQUESTED)
                {
                    intState = InterstitialState.SHOWN;

                    this.interstitial.Show();
                    // Stored after Show(); DestroyInterstitialAd invokes it, and OnGameDestroyed
                    // clears it.
                    adClosedFunc = closedFunc;
                    if (showFunc != null)
                    {
                        showFunc();
                    }

                    // For example, with minTimeInterstitial 120 and Time.time 300, the next
                    // interstitial is allowed at 420.
                    ResetInterstitialTime();

                    // On any other platform, the ad is torn down right after Show, so closedFunc
                    // runs at once and the next ad is requested.
                    if (Application.platform != RuntimePlatform.IPhonePlayer && Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.WP8Player )
                    {
                        DestroyInterstitialAd(true);
                    }
                }
                else if(this.interstitial == null)
                {
                        RequestAdmobInterstitial();
                }
            }
        }
	}

    void HandleInterstitialAdLoaded(object sender, EventArgs e)
    {
        Debug.Log("Ad Loaded");
    }

    void HandleInterstitialAdFailedToLoad(object sender, AdFailedToLoadEventArgs e)
    {
        // Passing false means no new request is made here, so the next load starts when
        // ShowInterstitial finds interstitial null.
        DestroyInterstitialAd(false);
    }

    void HandleInterstitialAdClosed(object sender, System.EventArgs e)
    {
        DestroyInterstitialAd(true);
    }

    /// <summary>
    /// Shared teardown for ad close, load failure and the non-mobile show path.
    /// </summary>
    void DestroyInterstitialAd(bool loadNext)
    {
        if (this.interstitial != null)
        {
            this.interstitial.Destroy();
            this.interstitial = null;
        }

        intState = InterstitialState.NONE;

        // adClosedFunc is cleared before the call, so it runs once for the ad that was shown.
        if (this.adClosedFunc != null)
		{
			OnAdClosed closedFunc = this.adClosedFunc;
			this.adClosedFunc = null;
			closedFunc();
		}

        if (loadNext)
        {
            RequestAdmobInterstitial();
        }
    }

	public bool IsInterstitialActive()
	{
		return intState == InterstitialState.SHOWN;
	}

	public void ResetInterstitialTime()
	{
		this.nextInterstitialTime = Time.time + this.minTimeInterstitial;
	}

	public void SetTimeToNextInterstitial(float timeSec)
	{
		this.nextInterstitialTime = Time.time + timeSec;
	}

	/// <summary>
	/// Returns minTimeInterstitial before any time has been set, and otherwise the remaining
	/// seconds clamped to 0 through minTimeInterstitial. With min 120 and next 420, Time.time 400
	/// gives 20 and Time.time 500 gives 0.
	/// </summary>
	public float GetTimeTilNextInterstitial()
	{
		float ret = this.minTimeInterstitial;
		if (this.nextInterstitialTime != 0.0f)
		{
			ret = Mathf.Clamp((this.nextInterstitialTime - Time.time), 0.0f, this.minTimeInterstitial);
		}
		
		return ret;
	}

	#endregion

	/// <summary>
	/// Destroys both ads and clears the banner flag, but leaves intState and adClosedFunc as they
	/// are.
	/// </summary>
	public void Shutdown()
	{
		if (this.bannerView != null)
        {
            this.bannerView.Destroy();
            this.bannerView = null;
        }

        if (this.interstitial != null)
        {
            this.interstitial.Destroy();
            this.interstitial = null;
        }

        bannerShowing = false;
	}


    /// <summary>
    /// After this, a later ad close still tears the ad down but runs no caller callback.
    /// </summary>
    public void OnGameDestroyed()
    {
        adClosedFunc = null;
    }

	void Update()
	{

	}
}
