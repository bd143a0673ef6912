// Stand-in for sign-in (the game's ServicesManager over Google Play Games): there is no account on
// this device, so a sign-in fails; localUser.authenticated is the switch for a signed-in user.
using System;
using System.Collections;
using UnityEngine;

namespace UnityEngine.SocialPlatforms
{
	public class LocalUser
	{
		public string id = "";
		public bool authenticated;
	}
}

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static PlayGamesPlatform Instance = new PlayGamesPlatform();
		public UnityEngine.SocialPlatforms.LocalUser localUser = new UnityEngine.SocialPlatforms.LocalUser();
	}
}

public class ServicesManager
{
	public static ServicesManager Instance = new ServicesManager();
	public bool SingleSignOn, isSigningServer, hasSignedInBefore;

	/// <summary>The game server's session from an earlier sign-in.</summary>
	public bool isAccessTokenValid() => hasSignedInBefore;

	public void SelfSignInCallBack(bool success) => isSigningServer = false;

	public void SignIn(Action<bool> callback)
	{
		Debug.Log("SignIn: no account on this device");
		callback(false);
	}

	/// <summary>Asks the user to sign in, with the menu's sign-in dialog.</summary>
	public void ShowRequiredSignIn()
	{
		var gameManager = UnityEngine.Object.FindObjectOfType<GameManager>();
		gameManager.DIALOG_OPENER.OpenDialog(gameManager.MainMenuScene.prefabSignIn);
	}

	public IEnumerator checkInternetConnection(Action<bool> callback)
	{
		yield return null;
		callback(Application.internetReachability != NetworkReachability.NotReachable);
	}

	public void showConnectionError(Action<string> retry) => Debug.Log("SignIn: connection error");
}
