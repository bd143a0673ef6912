// Stand-in for the ad SDKs (the ads manager, MoPub, the Tapdaq promo): loads at once, shows
// nothing, and raises the loaded, shown and dismissed events so the callers go on.
using System;
using UnityEngine;

public class AdsManager : MonoBehaviour
{
	public const int NATIVE_ADS_MAIN_MENU_INDEX = 0;

	public bool IsAdsManagerInited, IsInterstitialLoaded, MPXPromoReady, isTapdaqXPromoShown, isBannerShown;
	public Action<string> onActionBannerLoadedEvent, onActionInterstitialShownEvent, onActionInterstitialDismissedEvent;

	public void InitAndPreload()
	{
		IsAdsManagerInited = IsInterstitialLoaded = MoPubAndroid.IsSdkInitialized = true;
		Debug.Log("Ads: initialised");
	}

	public void LoadXPromotion() => MPXPromoReady = true;

	public void ShowXPromotion(string placement)
	{
		Debug.Log("Ads: promo shown at " + placement);
		isTapdaqXPromoShown = true;
	}

	/// <summary>The banner is loaded when this frame's updates are done.</summary>
	public void LoadBanner(int index) => Invoke(nameof(BannerLoaded), 0f);

	void BannerLoaded() => onActionBannerLoadedEvent?.Invoke("banner");

	public void ShowLoadedBanner(int index)
	{
		isBannerShown = true;
		Debug.Log("Ads: banner shown");
	}

	public void HideLoadedBanner(int index) => isBannerShown = false;
	public void DestroyBanner(int index) => isBannerShown = false;
	public void LoadInterstitial(bool show, bool foreground) => ShowInterstitial();

	public void ShowInterstitial()
	{
		Debug.Log("Ads: interstitial shown");
		onActionInterstitialShownEvent?.Invoke("interstitial");
		onActionInterstitialDismissedEvent?.Invoke("interstitial");
	}
}

public static class MoPubAndroid
{
	public static bool IsSdkInitialized;
}

public class PTXPromo
{
	public static PTXPromo m_fullScreenPlacement;
	public bool IsShowing;
	public void CloseButtonClicked() => IsShowing = false;
}
