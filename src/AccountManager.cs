/*
 * Answers account questions for the menu and scenes. Sign-in comes from Google Play Games, paid
 * status from the IAPManager's purchases, and the other flags from PlayerPrefs ints, where only a
 * stored 1 reads as true. Awake publishes the instance, and iapManager is filled by Zenject
 * injection, so the purchase properties need both to have happened first.
 */
using GooglePlayGames;
using UnityEngine;
using Zenject;

/// <summary>The user's standing: sign-in, purchases, the local save and news, kept in PlayerPrefs.</summary>
public class AccountManager : MonoBehaviour
{
    public static AccountManager Instance { get; private set; }

    [Inject]
    private IAPManager iapManager;

    public bool isSubscriptionAllowed = true;
    public bool isProductionAllowed = true;

    public bool IsReadyToPromptForCloudSaveTransfer { get; set; }

    void Awake()
    {
        // The last AccountManager to wake replaces any earlier one as Instance.
        Instance = this;
    }

    public bool IsAuthenticated
    {
        get { return PlayGamesPlatform.Instance.localUser.authenticated; }
    }

    /// <summary>Set by the menu once a purchase has been claimed on this device.</summary>
    public bool IsLocalPaidUser
    {
        get { return PlayerPrefs.GetInt("KEY_IS_ENABLE_ANDROID_LOCAL_IAP", 0) == 1; }
    }

    public bool IsPremiumUser
    {
        get { return iapManager.GetPurchase("RemoveAdsThisGame") != null; }
    }

    public bool IsSubscribeUser
    {
        get { return iapManager.GetPurchase("RemoveAdsAllGames") != null; }
    }

    public bool IsPaidUser
    {
        // Any single source is enough: a local flag of 1 with no purchases still gives true.
        get { return IsLocalPaidUser || IsPremiumUser || IsSubscribeUser; }
    }

    public bool IsNoAdsVersion
    {
        get { return IsPaidUser; }
    }

    public bool IsUnderAge
    {
        get { return PlayerPrefs.GetInt("key_is_under_age", 0) == 1; }
    }

    public bool HasLocalSaveForReconnect
    {
        get { return PlayerPrefs.GetInt("key_has_local_save", 0) == 1; }
        set { PlayerPrefs.SetInt("key_has_local_save", value ? 1 : 0); }
    }

    public bool IsNewNews
    {
        get { return PlayerPrefs.GetInt("key_is_new_news", 0) == 1; }
        set { PlayerPrefs.SetInt("key_is_new_news", value ? 1 : 0); }
    }

    public bool HasRequestedToHideSubscribeDialog
    {
        get { return PlayerPrefs.GetInt("key_hide_subscribe", 0) == 1; }
        set { PlayerPrefs.SetInt("key_hide_subscribe", value ? 1 : 0); }
    }

    /// <summary>The news feed is the game server's, which this build does not reach.</summary>
    public void LoadNewsUpdate()
    {
        PhoenixDebug.Log("NEWS", "no news server configured");
    }
}
