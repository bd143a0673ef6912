/*
 * Asks Android's wifi system service through JNI whether the device's Wi-Fi hotspot is on, logging
 * and returning false if the call throws.
 */
using UnityEngine;

public class WiFiAPManager : MonoBehaviour {

	public static bool IsWiFiAPEnabled() {
		using AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		using (AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
			try {
				using (var manager = activity.Call<AndroidJavaObject>("getSystemService", "wifi")) {
					return manager.Call<bool> ("isWifiApEnabled");
				}
			} catch(System.Exception e) {
				Debug.LogError (e.Message);
			}
		}
		return false;
	}
}
