// Stand-ins for outside SDKs: Facebook, Firebase, push notifications, the in-app web view and the
// movie player. Each only logs what it is asked to do.
using System;
using System.Collections;
using UnityEngine;

public class FacebookManager : MonoBehaviour
{
	public void OnInvite() => Debug.Log("Facebook: invite");
}

public class FirebaseManager : MonoBehaviour
{
	public IEnumerator SubscribeTopics()
	{
		Debug.Log("Firebase: topics subscribed");
		yield break;
	}

	public void SubscribeUserPayingStatus() => Debug.Log("Firebase: paying status subscribed");
}

public static class PushNotificationManager
{
	public static bool IsNotificationEnabled = true;
}

/// <summary>The in-app web view: shows nothing; Hide closes the page as its close button would.</summary>
public class WebviewManager : MonoBehaviour
{
	public string LinkContact = "https://support.phoenix.example/contact";
	public string LinkNews = "https://news.phoenix.example/";
	public Action<bool> onEnableIconLoading;
	Action onClose;

	public void Show(string url, RectTransform rect, bool a, bool b, bool c, Action onClose)
	{
		Debug.Log("Webview: show " + url);
		this.onClose = onClose;
	}

	public void Hide()
	{
		Debug.Log("Webview: hide");
		var close = onClose;
		onClose = null;
		close?.Invoke();
	}
}

public class MediaPlayerCtrl : MonoBehaviour
{
	public void Pause() { }
}
