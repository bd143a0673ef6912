// Stand-in for the analytics SDKs: each event is recorded in the log, nothing is sent.
using UnityEngine;

public class AnalyticsManager : MonoBehaviour
{
	void Record(string name, object value = null) => Debug.Log("Analytics: " + name + (value == null ? "" : " " + value));

	public void OnInternetConnectChanged(bool connected) => Record("internet_connect_changed", connected);
}
