/*
 * Defines the base that every ads backend extends: setup through SetValues, loaded and showing
 * queries, interstitial, rewarded and banner display, and an OnUpdate hook for per-frame work. It
 * also holds public state fields and the AdsState enum.
 */
using System;
using UnityEngine;

public abstract class AbstractAdsManager
{
    /// <summary>
    /// Starts at None, and nothing in this class changes it.
    /// </summary>
    public AdsState adsState = AdsState.None;
    [HideInInspector]
    public bool IsInterstitialLoaded = false;
    [HideInInspector]
    public bool IsRewardedVideoLoaded = false;
    [HideInInspector]
    public bool IsRewardedVideoShowing = false;


    public abstract void SetValues(float InterstitialMinimalDelay, int NativeMinimalShowRate);
    public abstract bool IsInterstitialLoadedMethod();
    public abstract bool IsRewardedVideoLoadedMethod();
    public abstract bool IsRewardedVideoShowingMethod();
    public abstract void DisableInterstitialAds();
    public abstract void ShowInterstitial();
    public abstract void ShowRewarded(Action onComplete, Action onClose);
    public abstract void ShowBanner();
    public abstract void HideBanner();
    public abstract void OnUpdate();

    [HideInInspector]
    public enum AdsState
    {
        None, Inited, Initializing, Failed, Loading, Ready, Expired
    }
}
