/*
 * Implements the ads contract with interstitial and rewarded wrappers, each loading from a queue
 * of ad networks. Interstitials are gated by a minimum delay measured with Time.time, and the show
 * time is recorded only when an ad actually plays. Rewarded ads are shown only once loaded, and
 * OnUpdate forwards each frame to the rewarded wrapper alone. Banner calls do nothing.
 * DisableInterstitialAds drops the interstitial wrapper, so every later interstitial query reports
 * not loaded.
 */
using System;
using UnityEngine;
using Dordevel;

/// <summary>
/// Wraps interstitial and rewarded ads; every constructor and SetValues builds fresh wrappers and
/// starts loading them at once, but SetValues leaves disabled interstitials disabled.
/// </summary>
public class AdsManager : AbstractAdsManager
{
    private float _lastTimeInterstitialShown;
    float InterstitialMinimalDelay;
    int NativeMinimalShowRate;

    DordevelInterstitialWrapper _interstitial;
    DordevelRewardedWrapper _rewarded;
    DordevelBannerWrapper _banner;
    DordevelNativeWrapper _native;
    DordevelAds _dordevelAds;

    public bool IsInterstitialLoaded => _interstitial != null && _interstitial.IsLoaded;
    public override bool IsInterstitialLoadedMethod()
    {
        return _interstitial != null && _interstitial.IsLoaded;
    }
    public bool IsRewardedVideoLoaded => _rewarded != null && _rewarded.IsLoaded;
    public override bool IsRewardedVideoLoadedMethod()
    {
        return _rewarded != null && _rewarded.IsLoaded;
    }
    public bool IsRewardedVideoShowing => _rewarded != null && _rewarded.IsShowing;
    public override bool IsRewardedVideoShowingMethod()
    {
        return _rewarded != null && _rewarded.IsShowing;
    }

    public override void DisableInterstitialAds()
    {
        // SetValues uses this null to decide whether to rebuild the interstitial wrapper, so
        // SetValues does not recreate interstitials once they are disabled.
        _interstitial = null;
    }

    public AdsManager()
    {
        // These are the defaults when no values are given: a 5 second gap between interstitials
        // and a native rate of 20.
        InterstitialMinimalDelay = 5;
        NativeMinimalShowRate = 20;

        _interstitial = new DordevelInterstitialWrapper(SettingsSDK.GetAdsNetworksQueue(SettingsSDK.AdTypes.Interstitial));
        _interstitial.Load();

        _rewarded = new DordevelRewardedWrapper(SettingsSDK.GetAdsNetworksQueue(SettingsSDK.AdTypes.Rewarded));
        _rewarded.Load();
    }

    public AdsManager(float InterstitialMinimalDelay, int NativeMinimalShowRate)
    {
        this.InterstitialMinimalDelay = InterstitialMinimalDelay;
        this.NativeMinimalShowRate = NativeMinimalShowRate;

        _interstitial = new DordevelInterstitialWrapper(SettingsSDK.GetAdsNetworksQueue(SettingsSDK.AdTypes.Interstitial));
        _interstitial.Load();

        _rewarded = new DordevelRewardedWrapper(SettingsSDK.GetAdsNetworksQueue(SettingsSDK.AdTypes.Rewarded));
        _rewarded.Load();
    }

    /// <summary>
    /// Same as the two-value constructor, but the network queues come from the caller rather than
    /// from SettingsSDK.
    /// </summary>
    public AdsManager(float InterstitialMinimalDelay, int NativeMinimalShowRate, System.Collections.Generic.List<AdNetwork> interstitialQueue, System.Collections.Generic.List<AdNetwork> rewardedQueue)
    {
        this.InterstitialMinimalDelay = InterstitialMinimalDelay;
        this.NativeMinimalShowRate = NativeMinimalShowRate;

        _interstitial = new DordevelInterstitialWrapper(interstitialQueue);
        _interstitial.Load();

        _rewarded = new DordevelRewardedWrapper(rewardedQueue);
        _rewarded.Load();
    }

    /// <summary>
    /// Replaces the wrappers, so any ad already loaded is discarded and loading restarts; disabled
    /// interstitials stay disabled.
    /// </summary>
    public override void SetValues(float InterstitialMinimalDelay, int NativeMinimalShowRate)
    {
        this.InterstitialMinimalDelay = InterstitialMinimalDelay;
        this.NativeMinimalShowRate = NativeMinimalShowRate;

        if (_interstitial != null)
        {
            _interstitial = new DordevelInterstitialWrapper(SettingsSDK.GetAdsNetworksQueue(SettingsSDK.AdTypes.Interstitial));
            _interstitial.Load();
        }

        _rewarded = new DordevelRewardedWrapper(SettingsSDK.GetAdsNetworksQueue(SettingsSDK.AdTypes.Rewarded));
        _rewarded.Load();
    }


    /// <summary>
    /// Both banner methods are empty, so calls to them through the base type have no effect here.
    /// </summary>
    public override void HideBanner()
    {
    }

    public override void ShowBanner()
    {
    }

    public override void ShowInterstitial()
    {
        // Returning here leaves the recorded show time unchanged, so a blocked attempt does not
        // restart the delay.
        if (!CheckInterstitialDelay())
        {
            return;
        }

        if (_interstitial != null && _interstitial.IsLoaded)
        {
            _interstitial.Show();
            SetInterstitialShownTime();
        }
    }

    public override void ShowRewarded(Action onComplete, Action onClose)
    {
        if (_rewarded != null && _rewarded.IsLoaded)
        {
            // When the ad is not loaded, nothing is shown and this method invokes neither
            // callback.
            _rewarded.Show(onComplete, onClose);

        }
    }

    private bool CheckInterstitialDelay()
    {
        // A value under 0.5 counts as never shown, since the field starts at 0. Otherwise, with a
        // 5 second delay and a show at 10, a call at 14 fails (10 < 9 is false) and a call at 15.1
        // passes (10 < 10.1).
        if (_lastTimeInterstitialShown < 0.5f || _lastTimeInterstitialShown < Time.time - InterstitialMinimalDelay)
        {
            return true;
        }
        return false;
    }

    private void SetInterstitialShownTime()
    {
        _lastTimeInterstitialShown = Time.time;
    }

    public override void OnUpdate()
    {        
        // Only the rewarded wrapper receives per-frame updates.
        if(_rewarded != null)
        {
            _rewarded.OnUpdate();
        }

    }
}
