/*
 * Boots the game, loads the MainMenu scene and calls its button handlers directly, then reads the
 * dialog on top of GameManager's opener and the captured log. Boot sets the launch flag,
 * PlayerPrefs flags and reachability between Scenes.Start and the scene load, so the menu sees
 * them when it starts. Host.Frames advances time to reach delayed dialogs, and Host.addresses
 * routes host names to local servers.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using GooglePlayGames;
using UnityEngine;
using Xunit;

public class MainMenuTests : GameTest
{
	MainMenuScene menu;

	/// <summary>
	/// Each test starts signed out, never signed in before, and on the English ROM.
	/// </summary>
	public MainMenuTests()
	{
		PlayGamesPlatform.Instance.localUser.authenticated = false;
		ServicesManager.Instance.hasSignedInBefore = false;
		GameConfigs.selectedRomName = "ROMs/R_en";
	}

	static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
	/// <summary>
	/// The dialog currently on top, or null when none is open.
	/// </summary>
	static BaseGameDialog Top => Find<GameManager>().DIALOG_OPENER.Current;
	static string Key(string key) => MyLocalizationManager.LoadKey(key);

	void Boot(bool online = true, bool firstLaunch = false, params string[] flags)
	{
		Scenes.Start();
		GameConfigs.FirstLaunch = firstLaunch;
		foreach (var flag in flags) PlayerPrefs.SetInt(flag, 1);
		if (!online) Host.reachability = NetworkReachability.NotReachable;
		Host.LoadScene("MainMenu");
		Host.Frame();
		menu = Find<MainMenuScene>();
	}

	[Fact]
	public void FirstLaunchOffersPremiumTurnsOnTheAgeGateAndShowsTheBannerAfter()
	{
		var deeplinks = 0;
		EventManager.StartListening("StartJoinOnlineMultiplayer", () => deeplinks++);
		Boot(firstLaunch: true, flags: "key_is_new_news");
		// Starting and stopping a listener leaves a loopback port with nothing listening, so the
		// deep-link join fails.
		var closed = new TcpListener(IPAddress.Loopback, 0);
		closed.Start();
		closed.Stop();
		Application.absoluteURL = "phoenix://join?domain=127.0.0.1&port=" + ((IPEndPoint)closed.LocalEndpoint).Port;
		Assert.True(Find<AdsManager>().IsAdsManagerInited);
		Assert.True(menu.alertNoAds.activeSelf && menu.alertNews.activeSelf && menu.signUpButton.activeSelf);
		// After 1.1 seconds the premium dialog is on top and first launch has turned both age-gate
		// permissions on; one second later the join event has fired once.
		Host.Frames(1.1f);
		Assert.IsType<DialogDorbetorForever>(Top);
		Assert.True(AgeGatePolicy.IsSocialNetworksAvailable && AgeGatePolicy.IsAdsAvailable && !GameConfigs.FirstLaunch);
		Host.Frames(1);
		Assert.Equal(1, deeplinks);
		Until(() => Log.Contains("Join online multiplayer FAILED"));
		// The failed join leaves the same menu in place, and closing the premium dialog brings up
		// the banner.
		Assert.Same(menu, Find<MainMenuScene>());
		Top.OnCloseClicked();
		Assert.True(Find<AdsManager>().isBannerShown);
	}

	[Fact]
	public void OfflineBootShowsTheNoInternetNoticeAndUnderAgeHidesSignUp()
	{
		Boot(online: false, flags: "key_is_under_age");
		Assert.False(menu.signUpButton.activeSelf);
		// An offline boot shows the no-internet notice within 2.6 seconds.
		Host.Frames(2.6f);
		Assert.Equal(Key("_BOOT_NO_INTERNET_TITLE"), Top.txtTitle.text);
	}

	[Fact]
	public void NewGamePassesTheInterstitialOnlineAndOpensAtOnceOffline()
	{
		foreach (var online in new[] { true, false })
		{
			Boot(online);
			menu.OnBtnStartClicked();
			Top.OnSceneButtonClicked();
			Assert.Equal(GameManager.PlayingMode.Single, Find<GameManager>().ModePlay);
			// The log spans both passes, so a count still at 1 shows that the offline pass logs no
			// ad view.
			Assert.Equal(1, Count(Log, "Analytics: ad_view successful_view launch_game"));
			Host.Frame();
			Assert.NotNull(Find<PhoenixManager>());
		}
	}

	[Fact]
	public void RateUsOpensTheStoreOrTheFeedbackPageThenTheStartDialogAndRatingSkipsTheInterstitial()
	{
		Boot();
		// A count of 2 in this key brings up rate-us. Feedback shows the news webview, and hiding
		// it reveals the start dialog.
		PlayerPrefs.SetInt("key_rate_us_count_MainMenu", 2);
		menu.OnBtnStartClicked();
		((DialogRateUs)Top).OnFeedbackClicked();
		Assert.True(menu.webviewNews.activeSelf);
		Find<WebviewManager>().Hide();
		Assert.Equal("StartGame", Top.txtTitle.text);
		Top.OnCloseClicked();
		Host.Frames(0.3f);
		// At a count of 5 the dialog shows again. Rating opens the store, stops further prompts,
		// and lets the game start without the launch_game ad view.
		PlayerPrefs.SetInt("key_rate_us_count_MainMenu", 5);
		menu.OnBtnStartClicked();
		((DialogRateUs)Top).OnRateClicked();
		Assert.Contains("OpenURL: market://", Log);
		Assert.Equal("StartGame", Top.txtTitle.text);
		Assert.False(Find<GameManager>().ShouldShowRateUsDialog(GameManager.RateUsPlacement.MainMenu));
		Top.OnSceneButtonClicked();
		Assert.DoesNotContain("launch_game", Log);
	}

	[Fact]
	public void ALocalSaveOfAPaidUserResumesOrStartsOver()
	{
		foreach (var resume in new[] { true, false })
		{
			Boot(true, false, "key_has_local_save", "KEY_IS_ENABLE_ANDROID_LOCAL_IAP");
			// Slot -1 gets 4 + 0x10000 zero bytes. Resuming keeps the file and makes it the
			// pending load; starting over deletes it.
			var path = GameSave.Instance.GetSlotPath(-1);
			File.WriteAllBytes(path, new byte[4 + 0x10000]);
			menu.OnBtnStartClicked();
			if (resume) ((DialogConfirmation)Top).OnConfirmClicked();
			else Top.OnCloseClicked();
			Assert.Equal(resume, File.Exists(path));
			Assert.Equal(resume ? path : null, GameSave.Instance.CurFilePath);
			Host.Frames(0.1f);
			Assert.NotNull(Find<PhoenixManager>());
			File.Delete(path);
		}
	}

	[Fact]
	public void RemoveAdsFailsUnpaidAndAnOwnedProductClampsTheUserRole()
	{
		// Offline, the button only reports no internet. Online, the all-games purchase fails with
		// the IAP error and leaves no loading dialog.
		Boot(online: false);
		menu.OnNoAdsButtonClicked(null);
		Assert.Equal(Key("_DIALOG_TITLE_NO_INTERNET"), Top.txtTitle.text);
		Boot();
		menu.OnNoAdsButtonClicked(null);
		var removeAds = (DialogRemoveAds)Top;
		removeAds.OnBtnAllGamesClicked();
		Assert.Null(GameManager.mLoadingDialog);
		Assert.Equal(Key("_IAP_ERROR_TITLE"), Top.txtTitle.text);
		Top.OnCloseClicked();

		// Once the product is owned, the this-game purchase succeeds. Confirming sets the local
		// IAP flag, disables the button, hides the banner and shows the remove-ads note, and
		// confirming that closes every dialog.
		Find<IAPManager>().MakeOwned("RemoveAdsThisGame");
		removeAds.OnBtnThisGameClicked();
		Assert.Equal(Key("_DIALOG_TITLE_PURCHASE_NO_ADS_SUCCESS"), Top.txtTitle.text);
		((DialogConfirmation)Top).OnConfirmClicked();
		Assert.Equal(1, PlayerPrefs.GetInt("KEY_IS_ENABLE_ANDROID_LOCAL_IAP"));
		Assert.False(menu.btnNoAds.interactable || Find<AdsManager>().isBannerShown);
		Assert.Equal(Key("_DIALOG_CONTENT_REMOVE_ADS_THIS_GAME"), Top.txtContent.text);
		((DialogConfirmation)Top).OnConfirmClicked();
		Assert.Null(Top);

		// Buying an owned product again gives the already-owned message.
		menu.purchaseItem("RemoveAdsThisGame");
		Assert.Equal(Key("_DIALOG_CONTENT_PURCHASE_NO_ADS_ERROR_ALREADY_OWNED"), Top.txtContent.text);
	}

	[Fact]
	public void SettingsOpenConfiguredAndInviteReachesFacebook()
	{
		Boot();
		menu.OnBtnSettingsClicked();
		var settings = (DialogSettings)Top;
		Assert.Equal("MainMenuMusic", settings.music.name);
		Assert.Equal(Key("_SETTINGS_TITLE"), settings.txtTitle.text);
		Assert.Equal(5, settings.settingsTypes.Count);
		settings.OnBtnFBInviteClicked();
		Assert.Contains("Facebook: invite", Log);
	}

	[Fact]
	public void LeaderboardNeedsTheNetworkAndASignedInUser()
	{
		Boot(online: false);
		menu.OnBtnSocialClicked(null);
		Assert.Equal(Key("_DIALOG_TITLE_NO_INTERNET"), Top.txtTitle.text);
		Boot();
		// Online but signed out gives the sign-in dialog; once signed in, it gives the
		// leaderboard.
		menu.OnBtnSocialClicked(null);
		Assert.Equal("SignIn", Top.txtTitle.text);
		Top.OnCloseClicked();
		PlayGamesPlatform.Instance.localUser.authenticated = true;
		menu.OnBtnSocialClicked(null);
		Assert.Equal("LeaderBoard", Top.txtTitle.text);
	}

	[Fact]
	public void EmailOpensItsDialogAndNewsClearsItsAlert()
	{
		Boot(true, false, "key_is_new_news");
		menu.OnBtnEmailClicked();
		Assert.Equal("Email", Top.txtTitle.text);
		Assert.True(menu.alertNews.activeSelf);
		menu.OnBtnNewsClicked(null);
		Assert.False(menu.alertNews.activeSelf);
		Assert.Contains("OpenURL: " + Find<WebviewManager>().LinkNews, Log);
	}

	[Fact]
	public void NewsletterSignUpReachesTheServiceOnceAndShowsItsErrorAfter()
	{
		var server = new NewsletterServer();
		Boot(online: false);
		menu.OnBtnSignUpPressed();
		Assert.Equal(Key("_DIALOG_TITLE_NO_INTERNET"), Top.txtTitle.text);
		Boot();
		Host.addresses["us10.api.mailchimp.com"] = "127.0.0.1:" + server.Port;
		// One address subscribes twice. The first try closes the dialog; the second leaves the
		// service's Member Exists error on top, and afterwards HasRequestedToHideSubscribeDialog
		// is set.
		foreach (var first in new[] { true, false })
		{
			Host.Frames(0.3f);
			menu.OnBtnSignUpPressed();
			((DialogSubscribeNews)Top).OnSubscribeClicked("sam@example.com");
			Until(() => GameManager.mLoadingDialog == null);
			Assert.Contains("sam@example.com", server.members);
			Assert.Equal(first, Top == null);
		}
		Assert.True(Find<AccountManager>().HasRequestedToHideSubscribeDialog);
		Assert.Equal("Member Exists", Top.txtContent.text);
		// With the server stopped, closing the error uncovers the subscribe dialog, and a new
		// address then fails with the refused-connection message.
		server.Stop();
		Top.OnCloseClicked();
		((DialogSubscribeNews)Top).OnSubscribeClicked("kim@example.com");
		Until(() => GameManager.mLoadingDialog == null);
		Assert.Contains("refused", Top.txtContent.text);
	}

	[Fact]
	public void BackKeyHidesTheWebviewClosesDialogsAndAsksToExit()
	{
		Boot(flags: "IS_NEW_VERSION_AVAILABLE");
		Host.Frames(0.5f);
		Assert.Equal(Key("_DIALOG_TITLE_NEW_VERSION"), Top.txtTitle.text);
		// Escape on the new-version dialog quits outright.
		Host.Frame(KeyCode.Escape);
		Assert.True(Host.quit);

		Boot();
		menu.OnBtnEmailClicked();
		// Escape closes an open dialog. With none open, 0.3 seconds later, it asks to exit, and
		// confirming quits and moves the task to the back.
		Host.Frame(KeyCode.Escape);
		Assert.Null(Top);
		Host.Frames(0.3f);
		Host.Frame(KeyCode.Escape);
		Assert.Equal(Key("_DIALOG_TITLE_EXIT_GAME"), Top.txtTitle.text);
		((DialogConfirmation)Top).OnConfirmClicked();
		Assert.True(Host.quit);
		Assert.Contains("Android: task moved to back", Log);
	}

	[Fact]
	public void TabCyclesTheRomLanguageForTheNextGame()
	{
		Boot(online: false);
		// Two presses go from R_en to R_jp, and the next game loads that ROM. The last press, made
		// while playing, must not throw.
		Host.Frame(KeyCode.Tab);
		Host.Frame(KeyCode.Tab);
		Assert.Equal("ROMs/R_jp", GameConfigs.selectedRomName);
		menu.StartPhoenix();
		Host.Frames(0.1f);
		Assert.Contains("LOAD ROM: ROMs/R_jp", Log);
		Host.Frame(KeyCode.Tab);
	}

	[Fact]
	public void CloudSavePromptAsksOnceThenUploadsOrSignsIn()
	{
		PlayGamesPlatform.Instance.localUser.authenticated = true;
		foreach (var tokenValid in new[] { true, false })
		{
			ServicesManager.Instance.hasSignedInBefore = tokenValid;
			Boot(true, false, "key_has_local_save", "KEY_IS_ENABLE_ANDROID_LOCAL_IAP");
			// Signed in with a local save, boot asks about the save. After confirming, a valid
			// token leads to the uploadLocalSave dialog; otherwise it leads to one sign-in attempt
			// that finds no account, so the log count across passes goes 0 then 1.
			Assert.Equal(Key("_DIALOG_TITLE_CONNECTION_DETECTED"), Top.txtTitle.text);
			((DialogConfirmation)Top).OnConfirmClicked();
			Host.Frames(1);
			Assert.Equal(tokenValid ? "uploadLocalSave" : null, Top?.data);
			Assert.Equal(tokenValid ? 0 : 1, Count(Log, "SignIn: no account"));
		}
	}

	[Fact]
	public void NewVersionDialogShowsOnce()
	{
		Boot(flags: "IS_NEW_VERSION_AVAILABLE");
		Host.Frames(1);
		Assert.Equal(Key("_DIALOG_TITLE_NEW_VERSION"), Top.txtTitle.text);
		Top.OnCloseClicked();
		Host.Frames(1);
		Assert.Null(Top);
	}

	[Fact]
	public void UpdatingOpensTheStoreWithoutCountingAsARating()
	{
		Boot(flags: "IS_NEW_VERSION_AVAILABLE");
		Host.Frames(0.5f);
		((DialogConfirmation)Top).OnConfirmClicked();
		Assert.Contains("OpenURL: market://", Log);
		// A count of 2 still brings the rate-us prompt, so updating did not count as rating.
		PlayerPrefs.SetInt("key_rate_us_count_MainMenu", 2);
		Assert.True(Find<GameManager>().ShouldShowRateUsDialog(GameManager.RateUsPlacement.MainMenu));
	}
}
