/*
 * Builds the game's objects in code. Start resets the host, registers the MainMenu and Loading
 * builders by name and makes one persistent GameCore copy carrying every manager. Each scene
 * builder creates a root object, adds the scene component and fills its fields with children made
 * by Child, Label and Dialog. Dialog makes a dialog template whose title is its name without the
 * "Dialog" prefix, registers it with Host.Prefab and returns it without showing it. MainMenu looks
 * up the SceneOpener on the GameCore copy, so Start has to run before that scene is built.
 */
using Disconnectmaster;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part of the game: what Unity's prefabs and scenes would hold. The tests build their
/// scenes through this class too.
/// </summary>
public static class Scenes
{
	/// <summary>Registers the scenes, then builds the GameCore prefab, instantiates it and keeps it.</summary>
	public static void Start()
	{
		// Host.Reset runs before anything is registered or built, so a repeated Start begins from
		// the host's reset state.
		Host.Reset();
		// The builder methods are stored under the names Host.LoadScene takes; they are not called
		// here.
		Host.scenes["MainMenu"] = MainMenu;
		Host.scenes["Loading"] = Loading;
		Host.Build(() =>
		{
			var core = new GameObject("GameCore");
			core.AddComponent<AnalyticsManager>();
			core.AddComponent<NetworkManager>();
			core.AddComponent<MyImageController>();
			core.AddComponent<MyImageLoader>().m_IsSplash = true;
			core.AddComponent<FirebaseManager>();
			var gameManager = core.AddComponent<GameManager>();
			// The GameManager's dialog templates are built with the matching T, because its Create
			// methods cast each opened copy to DialogConfirmation, DialogLoading or DialogRateUs.
			gameManager.prefabConfirmation = Dialog<DialogConfirmation>("DialogConfirmation");
			gameManager.prefabLoading = Dialog<DialogLoading>("DialogLoading");
			gameManager.prefabRateUs = Dialog<DialogRateUs>("DialogRateUs");
			core.AddComponent<GameInputController>();
			core.AddComponent<SaveManager>();
			core.AddComponent<CheatManager>();
			core.AddComponent<MultiplayerManager>();
			core.AddComponent<SceneOpener>();
			core.AddComponent<IAPManager>();
			core.AddComponent<AccountManager>();
			core.AddComponent<AdsManager>();
			core.AddComponent<WebviewManager>();
			core.AddComponent<FacebookManager>();
			// core is only the template: Host.Prefab registers it, Instantiate makes the live
			// copy, and DontDestroyOnLoad keeps that copy and its managers across scene loads.
			Object.DontDestroyOnLoad(Object.Instantiate(Host.Prefab(core)));
		});
	}

	/// <summary>The main menu: its buttons, alerts, news web view and dialog prefabs.</summary>
	static void MainMenu()
	{
		var menu = new GameObject("MainMenu").AddComponent<MainMenuScene>();
		menu.gameObject.AddComponent<MainMenuAnimator>().backgroundMusic = new AudioClip { name = "MainMenuMusic" };
		// FindObjectOfType gives null when no SceneOpener exists, which is why the GameCore copy
		// must already be built.
		menu.sceneOpener = Object.FindObjectOfType<SceneOpener>();
		menu.webviewNews = Child<RectTransform>(menu.gameObject, "WebviewNews").gameObject;
		// NewsWebview and IconLoading are made for their place in the hierarchy only; no field
		// keeps them.
		Child<RectTransform>(menu.webviewNews, "NewsWebview");
		Child<RectTransform>(menu.webviewNews, "IconLoading");
		// Hidden after its children are added, so PrintScreen skips the whole news view until
		// something activates it.
		menu.webviewNews.SetActive(false);
		menu.signUpButton = Child<Button>(menu.gameObject, "BtnSignUp").gameObject;
		menu.gridXPromoButton = Child<RectTransform>(menu.gameObject, "GridXPromo").gameObject;
		menu.leaderboardText = Label(menu.gameObject, "BtnLeaderboard", "Leaderboard");
		menu.leaderboardIcon = Child<Image>(menu.leaderboardText.gameObject, "LeaderboardIcon");
		menu.settingsText = Label(menu.gameObject, "BtnSettings", "Settings");
		menu.noAdText = Label(menu.gameObject, "BtnNoAds", "No ads");
		// Only the no-ads label gets a Button, so GameSceneComponent.UpdateNoAdsButton can toggle
		// it and PrintScreen can mark it (disabled).
		menu.btnNoAds = menu.noAdText.gameObject.AddComponent<Button>();
		menu.alertNoAds = Child<RectTransform>(menu.btnNoAds.gameObject, "AlertNoAds").gameObject;
		menu.newsText = Label(menu.gameObject, "BtnNews", "News");
		menu.alertNews = Child<RectTransform>(menu.newsText.gameObject, "AlertNews").gameObject;
		menu.prefabAgeGate = Dialog<BaseGameDialog>("DialogAgeGate");
		menu.prefabSetting = Dialog<DialogSettings>("DialogSettings");
		menu.prefabEmail = Dialog<BaseGameDialog>("DialogEmail");
		menu.prefabLeaderBoard = Dialog<BaseGameDialog>("DialogLeaderBoard");
		// The only menu dialog given a sceneMessage; the other templates leave it null.
		menu.prefabStartGame = Dialog<BaseGameDialog>("DialogStartGame", "StartNewGame");
		menu.prefabSaveLoad = Dialog<BaseGameDialog>("DialogSaveLoad");
		menu.prefabSignIn = Dialog<BaseGameDialog>("DialogSignIn");
		menu.prefabRemoveAds = Dialog<DialogRemoveAds>("DialogRemoveAds");
		menu.prefabDorbetorForever = Dialog<DialogDorbetorForever>("DialogDorbetorForever");
		menu.prefabSubscribeNews = Dialog<DialogSubscribeNews>("DialogSubscribeNews");
		menu.prefabDialogControl = Dialog<BaseGameDialog>("DialogControl");
		menu.prefabDialogControllerMapping = Dialog<BaseGameDialog>("DialogControllerMapping");
		menu.prefabDialogGraphicSettings = Dialog<BaseGameDialog>("DialogGraphicSettings");
		menu.prefabDialogCredits = Dialog<BaseGameDialog>("DialogCredits");
	}

	/// <summary>The game screen.</summary>
	static void Loading()
	{
		var phoenix = new GameObject("Phoenix").AddComponent<PhoenixManager>();
		phoenix.mainTexture = Child<RawImage>(phoenix.gameObject, "Screen");
		phoenix.txtFPS = Child<Text>(phoenix.gameObject, "FPS");
	}

	/// <summary>A dialog prefab with its title and content texts, and its buttons' labels.</summary>
	static T Dialog<T>(string name, string sceneMessage = null) where T : BaseGameDialog
	{
		var dialog = new GameObject(name).AddComponent<T>();
		dialog.sceneMessage = sceneMessage;
		dialog.txtTitle = Child<Text>(dialog.gameObject, "Title");
		dialog.txtContent = Child<Text>(dialog.gameObject, "Content");
		// Substring cuts by length only: "DialogRateUs" gives "RateUs", and a name shorter than
		// six characters would throw.
		dialog.txtTitle.text = name.Substring("Dialog".Length);
		// A DialogSubscribeNews template also passes this test, since it derives from
		// DialogConfirmation, and so gets OK and Close buttons too.
		if (dialog is DialogConfirmation confirmation)
		{
			confirmation.txtConfirm = Label(dialog.gameObject, "BtnConfirm", "OK");
			confirmation.txtClose = Label(dialog.gameObject, "BtnClose", "Close");
		}
		if (dialog is DialogLoading loading)
			loading.button = Label(dialog.gameObject, "BtnCancel", "Cancel").gameObject;
		// The template is returned uninstantiated; DialogOpener.OpenDialog makes the copies that
		// appear on screen.
		Host.Prefab(dialog.gameObject);
		return dialog;
	}

	static Text Label(GameObject parent, string name, string text)
	{
		var label = Child<Text>(parent, name);
		label.text = text;
		return label;
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform);
		// GetComponent comes first, so a component the new object already carries is returned
		// instead of a second one being added.
		return go.GetComponent<T>() ?? go.AddComponent<T>();
	}
}
