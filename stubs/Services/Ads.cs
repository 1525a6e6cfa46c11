// Plain stand-in of the Google Mobile Ads SDK (namespace GoogleMobileAds.Api): only what bcAds calls.
// A request loads at once, Show/Hide only change state, and on a phone a shown interstitial
// closes by itself after 3 seconds of game time, as a user would close it.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    public enum AdPosition { Top }

    public class AdRequest
    {
        internal readonly List<string> testDevices = new List<string>();

        public class Builder
        {
            private readonly AdRequest request = new AdRequest();

            public Builder AddTestDevice(string deviceId)
            {
                request.testDevices.Add(deviceId);
                return this;
            }

            public AdRequest Build()
            {
                return request;
            }
        }
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class BannerView
    {
        internal static readonly List<BannerView> live = new List<BannerView>();
        internal static BannerView last;

        internal readonly string adUnitId;
        internal readonly AdSize size;
        internal readonly AdPosition position;
        internal bool loaded, shown, destroyed;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            this.adUnitId = adUnitId;
            size = adSize;
            this.position = position;
            live.Add(this);
            last = this;
        }

        /// <summary>
        /// Marks the banner loaded at once and raises nothing, unlike the real SDK, which fetches
        /// the ad over the network.
        /// </summary>
        public void LoadAd(AdRequest request) { loaded = true; }
        public void Show() { shown = true; }
        public void Hide() { shown = false; }

        public void Destroy()
        {
            destroyed = true;
            shown = false;
            live.Remove(this);
        }
    }

    public class InterstitialAd
    {
        internal const float closeAfterSeconds = 3f;
        internal static readonly List<InterstitialAd> live = new List<InterstitialAd>();
        internal static InterstitialAd last;
        // Set by a test to make every load fail instead.
        internal static bool failLoads;

        internal readonly string adUnitId;
        internal bool loaded, shown, closed, destroyed;

        public event EventHandler<EventArgs> AdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;
        public event EventHandler<EventArgs> AdClosed;

        public InterstitialAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
            live.Add(this);
            last = this;
        }

        /// <summary>
        /// Raises AdLoaded, or AdFailedToLoad when failLoads is set, before LoadAd returns, so only
        /// handlers attached before the call hear it. The real SDK fetches the ad over the network
        /// and raises these events later.
        /// </summary>
        public void LoadAd(AdRequest request)
        {
            if (failLoads)
            {
                AdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No ad to show" });
                return;
            }
            loaded = true;
            AdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoaded()
        {
            return loaded && !destroyed;
        }

        public void Show()
        {
            if (!IsLoaded() || shown)
            {
                return;
            }
            shown = true;
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                EngineHost.Later(closeAfterSeconds, Close);
            }
        }

        // What the user's tap on the close button does.
        internal void Close()
        {
            if (!shown || closed || destroyed)
            {
                return;
            }
            closed = true;
            AdClosed?.Invoke(this, EventArgs.Empty);
        }

        public void Destroy()
        {
            destroyed = true;
            live.Remove(this);
        }
    }
}
