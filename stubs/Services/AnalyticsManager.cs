// Stand-in for the analytics SDKs: each event is recorded in the log, nothing is sent.
using UnityEngine;

public class AnalyticsManager : MonoBehaviour
{
	void Record(string name, object value = null) => Debug.Log("Analytics: " + name + (value == null ? "" : " " + value));

	public void OnInternetConnectChanged(bool connected) => Record("internet_connect_changed", connected);
	public void EmulationBoot() => Record("emulation_boot");
	public void LeaderboardOpen() => Record("leaderboard_open");
	public void BuyNoAdsAfPurchase(OnePF.Purchase purchase, string sku, string orderId) => Record("buy_no_ads", sku + " " + orderId);
	public void sendAppsFlyerAdViewEvent(string result, string placement, string extra) => Record("ad_view", result + " " + placement);
}
