// Stand-in for the Google Mobile Ads SDK (namespace GoogleMobileAds.Api): the ad service.
// No network: LoadAd loads at once and raises OnAdLoaded; Show plays the loaded ad at once and
// raises opening, started, rewarded and closed, in that order, after which a new LoadAd is needed.
// Reward and AdFailedToLoadEventArgs are the game's own files under src/GoogleMobileAds/Api; they
// are compiled into this assembly (see Vendors.csproj) because the events below are typed by them.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string _appId)
        {
        }
    }

    public sealed class AdRequest
    {
        private AdRequest()
        {
        }

        public sealed class Builder
        {
            public HashSet<string> Keywords { get; } = new HashSet<string>();

            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public sealed class RewardBasedVideoAd
    {
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdStarted;
        public event EventHandler<Reward> OnAdRewarded;
        public event EventHandler<EventArgs> OnAdClosed;
#pragma warning disable CS0067 // an offline ad never sends the player out of the application
        public event EventHandler<EventArgs> OnAdLeavingApplication;
#pragma warning restore CS0067

        private bool loaded;

        /// <summary>Number of ads shown so far.</summary>
        public int ShownCount { get; private set; }

        private RewardBasedVideoAd()
        {
        }

        public void LoadAd(AdRequest _request, string _adUnitId)
        {
            if (_request == null)
            {
                OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "Invalid request" });
                return;
            }

            loaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            if (!loaded) return;

            loaded = false;
            ShownCount++;
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            OnAdStarted?.Invoke(this, EventArgs.Empty);
            OnAdRewarded?.Invoke(this, new Reward { Type = "reward", Amount = 1 });
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
    }
}
