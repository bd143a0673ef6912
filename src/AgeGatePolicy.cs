/*
 * Two age-gate flags stored as PlayerPrefs ints; both read false until set, since the default is
 * 0.
 */
using UnityEngine;

public static class AgeGatePolicy
{
    public static bool IsSocialNetworksAvailable
    {
        get { return PlayerPrefs.GetInt("key_social_available", 0) == 1; }
        set { PlayerPrefs.SetInt("key_social_available", value ? 1 : 0); }
    }

    public static bool IsAdsAvailable
    {
        get { return PlayerPrefs.GetInt("key_ads_available", 0) == 1; }
        set { PlayerPrefs.SetInt("key_ads_available", value ? 1 : 0); }
    }
}
