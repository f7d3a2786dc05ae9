// Replacement for the maker's SDK (Dordevel): DordevelLocator hands on the game's AdsManager; the ad wrappers are a plain stand-in
// for the ad service: an ad loads at once, and showing one prints what is shown.
using System;
using System.Collections.Generic;

namespace Dordevel
{
    public enum AdNetwork { StandIn }

    public static class SettingsSDK
    {
        public enum AdTypes { Interstitial, Rewarded, Banner, Native }

        public static List<AdNetwork> GetAdsNetworksQueue(AdTypes type) => new List<AdNetwork> { AdNetwork.StandIn };
    }

    public static class DordevelLocator
    {
        private static AbstractAdsManager plugin;

        public static AbstractAdsManager getPlugin() => plugin ??= new AdsManager();
    }

    public class DordevelInterstitialWrapper
    {
        private readonly List<AdNetwork> queue;

        public DordevelInterstitialWrapper(List<AdNetwork> queue) => this.queue = queue;

        public bool IsLoaded { get; private set; }

        public void Load() => IsLoaded = true;

        public void Show() => Console.WriteLine($"[ads] interstitial shown ({queue[0]})");
    }

    public class DordevelRewardedWrapper
    {
        private readonly List<AdNetwork> queue;

        public DordevelRewardedWrapper(List<AdNetwork> queue) => this.queue = queue;

        public bool IsLoaded { get; private set; }
        public bool IsShowing { get; private set; }

        public void Load() => IsLoaded = true;

        public void Show(Action onComplete, Action onClose)
        {
            Console.WriteLine($"[ads] rewarded video shown ({queue[0]})");
            onComplete?.Invoke();
            onClose?.Invoke();
        }

        public void OnUpdate() { }
    }

    public class DordevelBannerWrapper { }

    public class DordevelNativeWrapper { }

    public class DordevelAds { }
}
