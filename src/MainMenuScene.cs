/*
 * Drives the main menu screen. On start it initialises ads, wires webview and sign-in callbacks,
 * and launches coroutines that wait for ad and service readiness before loading the native banner,
 * the cross-promotion and the first-launch dialog. Update polls every frame for the update flag,
 * back/cancel input, a Tab key that cycles the ROM language, a cloud-save transfer prompt,
 * age-gate changes and a news refresh every 120 seconds. Button handlers open dialogs through
 * gameManager.DIALOG_OPENER and share lockAllButtons, which stays set for 0.2 seconds after a
 * press so repeated presses are ignored. Purchase steps share GameManager.mLoadingDialog as a
 * single loading dialog: each step closes it before opening the next, and the chain ends in
 * ClampUserRole, which refreshes ads and alerts.
 */
using GooglePlayGames;
using MyClasses;
using OnePF;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

public class MainMenuScene : BaseGameScene
{
    [Inject]
    protected AnalyticsManager _analyticsManager;

    [Inject]
    protected AdsManager _adManager;

    [Inject]
    protected AccountManager _accManager;

    [Inject]
    protected WebviewManager _webviewManager;

    [Inject]
    protected FacebookManager _facebookManager;

    [Inject]
    protected GameInputController _inputController;
    /// <summary>
    /// Not injected; Start fills it from ServicesManager.Instance when it is still null, so it is
    /// only usable from Start onward.
    /// </summary>
    protected ServicesManager _servicesManager;
    /// <summary>
    /// Dialog prefabs passed to DIALOG_OPENER.OpenDialog. Some handlers cast the opened instance to
    /// a concrete dialog type, so those prefabs must carry that component or the cast throws.
    /// </summary>
    public BaseGameDialog prefabAgeGate;
    public BaseGameDialog prefabSetting;
    public BaseGameDialog prefabEmail;
    public BaseGameDialog prefabLeaderBoard;

    public BaseGameDialog prefabStartGame;

    public BaseGameDialog prefabSaveLoad;

    public BaseGameDialog prefabSignIn;
    public BaseGameDialog prefabRemoveAds;

    public BaseGameDialog prefabDorbetorForever;
    public BaseGameDialog prefabSubscribeNews;
    public BaseGameDialog prefabDialogControl;
    public BaseGameDialog prefabDialogControllerMapping;
    public BaseGameDialog prefabDialogGraphicSettings;
    public BaseGameDialog prefabDialogCredits;
    public SceneOpener sceneOpener;

    public GameObject webviewNews;

    public GameObject signUpButton;

    public GameObject gridXPromoButton;

    public Image leaderboardIcon;

    public Text settingsText;
    public Text leaderboardText;

    public GameObject alertNoAds;
    public GameObject alertNews;
    public Text noAdText;
    public Text newsText;
    [NonSerialized] public bool hideDorbetorForever;

    /// <summary>
    /// Set only on first launch in WaitThenLoadAllAds; ClampUserRole forwards purchase success to
    /// it when it is non-null.
    /// </summary>
    DialogDorbetorForever dialogDorbetorForever;

    /// <summary>
    /// Becomes true only after ShowNativeBanner passes all its checks. CRRefreshNativeAds waits on
    /// it and RefreshBanner tests it, so no reload is requested while the banner is hidden.
    /// </summary>
    public bool isShowingNativeBanner;

    /// <summary>
    /// Set by the back, start and sign-up handlers and cleared by a delayed action 0.2 s later;
    /// while it is true those handlers return at once.
    /// </summary>
    public bool lockAllButtons;

    /// <summary>
    /// Set in the non-first-launch branch of WaitThenLoadAllAds just before it is tested there.
    /// </summary>
    public bool isReadyToShowXPromo;
    /// <summary>
    /// Only written by onBtnRouterClicked.
    /// </summary>
    public bool isShowingRouterPage;

    /// <summary>
    /// Found by child name under webviewNews in Start; toggled by OnEnableIconLoading.
    /// </summary>
    GameObject webViewIconLoading;

    RectTransform webViewRectTrans;

    DialogLoading dialogLoadingSync;

    DialogConfirmation dialogNoAdsPurchaseSuccess;

    DialogConfirmation dialogRemoveAdConfirmed;

    /// <summary>
    /// Built on the first settings open from every value of the enum, then reused for later opens.
    /// </summary>
    List<EnumCollection.SettingsType> enabledSettingsTypeList;
    /// <summary>
    /// Snapshot of the age-gate social flag; Update compares it against the live value to notice
    /// changes.
    /// </summary>
    bool isLastSocialAvailable;

    /// <summary>
    /// Time.time deadline for the next news load. OnEnable puts it 0.5 s ahead and Update moves it
    /// 120 s past each load; e.g. a load at 10.6 s sets it to 130.6 s.
    /// </summary>
    float timeUpdateAlert = 0;

    /// <summary>
    /// PlayerPrefs keys; key_email_filled is written by OnSubscribe, the other two by the
    /// properties below.
    /// </summary>
    private const string key_game_loaded = "key_game_loaded";
    private const string key_age_avaliable = "key_age_avaliable";
    private const string key_email_filled = "key_email_filled";

    GameObject ageGatePanel;

    [Inject]
    private IAPManager iapManager;

    public Button btnNoAds;

    DialogRemoveAds dialogRemoveAds;

    DialogSubscribeNews dialogSubscribe;

    /// <summary>
    /// Shape of the JSON error body returned by the subscribe request. JsonUtility fills public
    /// fields by matching names, and only title is read.
    /// </summary>
    [Serializable]
    public class MailChimpResult
    {
        public string type;
        public string title;
        public string status;
        public string detail;
        public string instance;
    }
    /// <summary>
    /// PlayerPrefs has no bool type, so the flag is stored as 1 or 0; any stored value above 0
    /// reads true, and an absent key reads false.
    /// </summary>
    public bool IsGameLoaded
    {
        get
        {
            return PlayerPrefs.GetInt(key_game_loaded, 0) > 0;
        }
        set
        {
            PlayerPrefs.SetInt(key_game_loaded, value ? 1 : 0);
        }
    }
    public bool IsAgeAvaliable
    {
        get
        {
            return PlayerPrefs.GetInt(key_age_avaliable, 0) > 0;
        }
        set
        {
            PlayerPrefs.SetInt(key_age_avaliable, value ? 1 : 0);
        }
    }
    /// <summary>
    /// Defaults to true (default 1), so the no-ads alert shows until OnNoAdsButtonClicked clears it
    /// for good.
    /// </summary>
    public bool IsNoAdsAlert
    {
        get
        {
            return PlayerPrefs.GetInt("no_ads_alert", 1) > 0;
        }
        set
        {
            PlayerPrefs.SetInt("no_ads_alert", value ? 1 : 0);
        }
    }

    /// <summary>
    /// The order matters: ad initialisation and the GameSceneComponent must exist before the button
    /// updates and the banner coroutine use them.
    /// </summary>
    private void Start()
    {
        // While a new version is flagged and the update dialog is not already being shown, the
        // update coroutine starts and every later setup step in Start is skipped.
        if (PlayerPrefs.GetInt("IS_NEW_VERSION_AVAILABLE", 0) == 1 && !isCallingShowDialogUpdate)
        {
            StartCoroutine(ShowDialogUpdateNewVersion());
            return;
        }

        // InitialiseAds checks IsAdsManagerInited again itself, so on a first launch with ads
        // already initialised nothing happens.
        if (GameConfigs.FirstLaunch || !_adManager.IsAdsManagerInited)
        {
            InitialiseAds();
        }

        if (_servicesManager == null)
        {
            _servicesManager = ServicesManager.Instance;
        }

        // The component is created lazily here and in Update, whichever reaches it first.
        if (GameSceneComponent == null)
        {
            GameSceneComponent = new GameSceneComponent(this);
        }
        GameSceneComponent.UpdateNoAdsButton();
        GameSceneComponent.UpdateLeaderboardButton();

        RefreshAlert();


        // Loading the banner waits inside this coroutine until the ad SDKs report that they are
        // ready.
        StartCoroutine(CheckAdsInitBeforeLoadAds());

        // Taken here so Update reacts only to later changes of the age-gate flag.
        isLastSocialAvailable = AgeGatePolicy.IsSocialNetworksAvailable;

        if (gameManager == null)
            gameManager = GameObject.FindObjectOfType<GameManager>();

        if (_accManager == null)
            _accManager = AccountManager.Instance;

        // Both lookups need children with exactly these names under webviewNews; a missing
        // "NewsWebview" throws on GetComponent.
        if (webViewRectTrans == null)
            webViewRectTrans = MyUtilities.FindChildObject(webviewNews, "NewsWebview")
                .GetComponent<RectTransform>();

        if (webViewIconLoading == null)
            webViewIconLoading = MyUtilities.FindChildObject(webviewNews, "IconLoading");

        // The webview manager calls back through this delegate to show or hide the loading icon.
        if (_webviewManager != null)
            _webviewManager.onEnableIconLoading = OnEnableIconLoading;

        // The single sign-on request is consumed once: it is cleared, and isSigningServer is set
        // so WaitThenLoadAllAds holds while no current scene is registered and the sign-in is
        // still pending.
        if (_servicesManager.SingleSignOn)
        {
            _servicesManager.SingleSignOn = false;
            _servicesManager.isSigningServer = true;
            StartCoroutine(WaitThenSignInGenesis());
        }
        PhoenixDebug.Log("TAPDAQ", "FIRST TIME LAUNCH GAME: " + GameConfigs.FirstLaunch);
        StartCoroutine(WaitThenLoadAllAds());
        UpdateSignUpButtonVisibility();


        if (PushNotificationManager.IsNotificationEnabled)
        {
            GameManager.FirebaseManager.StartCoroutine(GameManager.FirebaseManager.SubscribeTopics());
        }

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        // The cloud-save transfer prompt is armed only for an authenticated account; Update
        // disarms it when it shows the prompt.
        _accManager.IsReadyToPromptForCloudSaveTransfer = _accManager.IsAuthenticated;
        // Invoke calls the method by its name string, so renaming TriggerEventDeeplinking stops
        // the event from firing without a compile error.
        Invoke("TriggerEventDeeplinking", 2f);
        // OnEnable disables the injected _inputController; input through the Instance is turned
        // back on here.
        GameInputController.Instance.enabled = true;
        GameInputController.Instance.isEnableUpdate = true;
    }

    /// <summary>
    /// Polls every 0.5 s until both the ads manager and the SDK report that they are initialised;
    /// there is no timeout, so the banner flow waits as long as needed.
    /// </summary>
    IEnumerator CheckAdsInitBeforeLoadAds()
    {
        while (!_adManager.IsAdsManagerInited || !MoPubAndroid.IsSdkInitialized)
            yield return new WaitForSeconds(0.5f);

        // The cross-promotion is not loaded on first launch, since the first-launch dialog takes
        // that moment, or after it has already been shown.
        if (!GameConfigs.FirstLaunch && !_adManager.isTapdaqXPromoShown)
        {
            _adManager.LoadXPromotion();
        }
        // The callback is assigned before LoadNativeBanner so the load result reaches
        // onActionBannerLoadedEvent.
        _adManager.onActionBannerLoadedEvent = onActionBannerLoadedEvent;
        LoadNativeBanner();
        StartCoroutine(CRRefreshNativeAds());
    }

    /// <summary>
    /// Pauses the first MediaPlayerCtrl in the scene; FindObjectOfType returns null when there is
    /// none, so one must be present.
    /// </summary>
    private void SetSoundMute()
    {
        FindObjectOfType<MediaPlayerCtrl>().Pause();
    }

    /// <summary>
    /// Guards on IsAdsManagerInited so repeated calls do not start initialisation twice.
    /// </summary>
    public void InitialiseAds()
    {
        if (!_adManager.IsAdsManagerInited)
        {
            _adManager.InitAndPreload();
        }
    }

    private void TriggerEventDeeplinking()
    {
        EventManager.TriggerEvent("StartJoinOnlineMultiplayer");
    }

    /// <summary>
    /// The default "none" leaves every setting unchanged. Any other code is stored and turned into
    /// a resource path; for a code X the path is "ROMs/R_X".
    /// </summary>
    public void ChangeRomLanguage(string romCode = "none")
    {
        if (romCode != "none")
        {
            PlayerPrefs.SetString("key_rom_language", romCode);
            GameConfigs.selectedRomName = "ROMs/R_" + romCode;
            GameSave.Instance.CurrentSaveLanguage = romCode;
            PhoenixDebug.LogError("ROM", "ChangeRomLanguage ROM: " + GameConfigs.selectedRomName + "-romCode=" + romCode);
        }
    }

    /// <summary>
    /// Endless loop. While the banner is hidden it checks once a second; once the banner shows it
    /// waits 10 s and calls RefreshBanner, which reloads only if the banner is still showing, so a
    /// visible banner is reloaded about every 10 s.
    /// </summary>
    IEnumerator CRRefreshNativeAds()
    {
        while (true)
        {
            while (!isShowingNativeBanner)
            {
                yield return new WaitForSeconds(1.0f);
            }
            yield return new WaitForSeconds(10.0f);
            RefreshBanner();
        }
    }

    /// <summary>
    /// On first activation OnEnable runs before Start, so gameManager must already be set here;
    /// Start's FindObjectOfType fallback comes too late for this line.
    /// </summary>
    void OnEnable()
    {
        if (PhoenixDebug.tagsList == string.Empty)
        {
            PhoenixDebug.Initialise();
        }
        _inputController.enabled = false;
        // The first news check happens 0.5 s after the menu is enabled, then every 120 s from
        // Update.
        timeUpdateAlert = Time.time + 0.5f;
        gameManager.MainMenuScene = this;
        // Local paid users cannot press the no-ads button, and RefreshAlert then keeps its alert
        // hidden as well.
        if (AccountManager.Instance.IsLocalPaidUser)
        {
            btnNoAds.interactable = false;
        }
        gridXPromoButton.SetActive(true);
    }
    void Update()
    {
        // This is checked every frame; the isCallingShowDialogUpdate guard is what keeps a new
        // coroutine from starting each frame.
        if (PlayerPrefs.GetInt("IS_NEW_VERSION_AVAILABLE", 0) == 1 && !isCallingShowDialogUpdate)
        {
            StartCoroutine(ShowDialogUpdateNewVersion());
        }

        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetButtonDown("Cancel"))
        {
            OnBackButtonPressed();
        }

        // Tab cycles the ROM language: find the stored code's index, take the next one and wrap to
        // 0. With languages [a, b, c] and stored c, idx 2 gives i = 3, which is above 2, so i
        // becomes 0 and a is chosen. A stored code that is not found leaves i at 0. romLanguages
        // must hold at least one entry.
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            int romNum = GameConfigs.romLanguages.Length;
            string romCode = PlayerPrefs.GetString("key_rom_language", string.Empty);
            int i = 0;
            for (int idx = 0; idx < romNum; idx++)
            {
                if (GameConfigs.romLanguages[idx].Equals(romCode))
                {
                    i = idx + 1;
                    if (i > romNum - 1)
                    {
                        i = 0;
                    }
                    break;
                }
            }
            romCode = GameConfigs.romLanguages[i];
            Debug.LogError("ROM language = " + romCode);
            ChangeRomLanguage(romCode);
        }

        // Asks to transfer the local save to the cloud. The flag is cleared before the dialog
        // opens, so the prompt shows once per arming rather than every frame.
        if (NetworkManager.Instance.IsConnect && _accManager.HasLocalSaveForReconnect && _accManager.IsAuthenticated && _accManager.IsPaidUser && _accManager.IsReadyToPromptForCloudSaveTransfer)
        {
            _accManager.IsReadyToPromptForCloudSaveTransfer = false;
            string dialogTitle = MyLocalizationManager.LoadKey("_DIALOG_TITLE_CONNECTION_DETECTED");
            string dialogContent = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_CONNECTION_DETECTED");
            string dialogLeftButton = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_OK");
            string dialogRightButton = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_CANCEL");
            gameManager.CreateYesNoDialog(string.Empty, dialogTitle, dialogContent, dialogLeftButton, dialogRightButton, onClickSyncSave, null, true, true);
        }

        // When the age gate turns social features on or off, the leaderboard button is refreshed
        // and the snapshot is updated so this runs once per change.
        if (isLastSocialAvailable != AgeGatePolicy.IsSocialNetworksAvailable)
        {
            if (GameSceneComponent == null)
            {
                GameSceneComponent = new GameSceneComponent(this);
            }
            GameSceneComponent.UpdateLeaderboardButton();
            isLastSocialAvailable = AgeGatePolicy.IsSocialNetworksAvailable;
        }

        // News is loaded only while online and at most once per 120 s; the deadline moves only
        // when a load is actually requested.
        if (Time.time > timeUpdateAlert && NetworkManager.Instance.IsConnect)
        {
            timeUpdateAlert = Time.time + 120f;
            AccountManager.Instance.LoadNewsUpdate();
        }
        // Runs every frame so the alert badges follow flag changes made elsewhere.
        RefreshAlert();
    }

    /// <summary>
    /// Handles one back press, checked in this priority: an open news webview is hidden; an open
    /// forced-update dialog quits the app; in the foreground a full-screen promo is closed or the
    /// exit dialog opens; otherwise the top dialog is closed. lockAllButtons drops presses for 0.2
    /// s.
    /// </summary>
    public override void OnBackButtonPressed()
    {
        if (lockAllButtons)
            return;

        lockAllButtons = true;

        if (webviewNews != null && webviewNews.activeInHierarchy)
        {
            _webviewManager.Hide();
        }
        else if (dialogForceUpdateNewVersion != null)
        {
            // With a forced update pending, back quits instead of leaving the user in the menu.
            Application.Quit();
        }
        else if (IsForeground)
        {
            if (PTXPromo.m_fullScreenPlacement != null && PTXPromo.m_fullScreenPlacement.IsShowing)
            {
                // close promo banner else show dialog quit
                PTXPromo.m_fullScreenPlacement.CloseButtonClicked();
            }
            else
            {
                string dialogTitle = MyLocalizationManager.LoadKey("_DIALOG_TITLE_EXIT_GAME");
                string dialogContent = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_EXIT_GAME");
                string dialogLeftButton = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_YES");
                string dialogRightButton = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_NO");
                gameManager.CreateYesNoDialog(string.Empty, dialogTitle, dialogContent, dialogLeftButton, dialogRightButton, onClickExit, null, true, true);
            }
        }
        else
        {
            CloseCurrentDialog("BUTTON_ACTION_CLOSE");
        }

        CallActionDelay(() =>
        {
            lockAllButtons = false;
        }, 0.2f);
    }

    /// <summary>
    /// The flag and the callback are cleared first, so a banner load that finishes after disable
    /// cannot show the banner again; the main-menu banner slot is then hidden and destroyed.
    /// </summary>
    private void OnDisable()
    {
        isShowingNativeBanner = false;
        _adManager.HideLoadedBanner(AdsManager.NATIVE_ADS_MAIN_MENU_INDEX);
        _adManager.onActionBannerLoadedEvent = null;
        _adManager.DestroyBanner(AdsManager.NATIVE_ADS_MAIN_MENU_INDEX);
    }

    /// <summary>
    /// Uses Android JNI: the current activity is moved to the back, then the process kills itself
    /// by its own pid.
    /// </summary>
    private void onClickExit(string data)
    {
        AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        activity.Call<bool>("moveTaskToBack", true);
        AndroidJavaObject myProcess = new AndroidJavaClass("android.os.Process");
        int myPid = myProcess.CallStatic<int>("myPid");
        myProcess.CallStatic("killProcess", myPid);
    }


    /// <summary>
    /// With a valid access token the save/load dialog opens in "uploadLocalSave" mode; otherwise a
    /// sign-in starts with the self sign-in callback.
    /// </summary>
    private void onClickSyncSave(string data)
    {
        if (ServicesManager.Instance.isAccessTokenValid())
        {
            gameManager.DIALOG_OPENER.OpenDialog(prefabSaveLoad, "uploadLocalSave");
        }
        else
        {
            ServicesManager.Instance.SignIn(ServicesManager.Instance.SelfSignInCallBack);
        }
    }
    /// <summary>
    /// Clears the no-ads alert for good, then: offline shows a dialog that retries this handler;
    /// the remove-ads dialog opens when either purchase type is allowed and not yet owned; an error
    /// shows when neither type is allowed. When the allowed types are all owned, e.g. subscription
    /// allowed and owned and one-time purchase not allowed, nothing opens.
    /// </summary>
    public void OnNoAdsButtonClicked(string data)
    {
        IsNoAdsAlert = false;
        RefreshAlert();
        PhoenixDebug.Log("ADS", "ON NO ADS BUTTON CLICKED" +
                     "\n - AccountManager.Instance.isSubscriptionAllowed : " +
                     AccountManager.Instance.isSubscriptionAllowed +
                     "\n - !AccountManager.Instance.IsSubscribeUser      : " +
                     !AccountManager.Instance.IsSubscribeUser +
                     "\n - AccountManager.Instance.isProductionAllowed   : " +
                     AccountManager.Instance.isProductionAllowed +
                     "\n - !AccountManager.Instance.IsPremiumUser        : " +
                     !AccountManager.Instance.IsPremiumUser);
        if (!NetworkManager.Instance.IsConnect)
        {
            gameManager.CreateNoInternetSignInRequiredDialog(OnNoAdsButtonClicked, null, null, true);
        }
        else if ((AccountManager.Instance.isSubscriptionAllowed && !AccountManager.Instance.IsSubscribeUser) || (AccountManager.Instance.isProductionAllowed && !AccountManager.Instance.IsPremiumUser))
        {
            // The dialog's two choices are wired to the purchase methods below.
            dialogRemoveAds = (DialogRemoveAds)gameManager.DIALOG_OPENER.OpenDialog(prefabRemoveAds);
            dialogRemoveAds.RemoveAdsThisGame = RemoveAdsThisGame;
            dialogRemoveAds.RemoveAdsAllGames = RemoveAdsAllGames;
        }
        else if (!AccountManager.Instance.isSubscriptionAllowed && !AccountManager.Instance.isProductionAllowed)
        {
            gameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_IAP_ERROR_TITLE"),
                MyLocalizationManager.LoadKey("_IAP_ERROR_CONTENT"), null);
        }
    }

    /// <summary>
    /// OpenDialog may return null, in which case only the analytics call runs. The dialog cannot be
    /// closed indirectly and receives the menu's background music; a MainMenuAnimator must exist in
    /// the scene for that lookup.
    /// </summary>
    public void OnBtnSettingsClicked()
    {
        DialogSettings dialog = (DialogSettings)gameManager.DIALOG_OPENER.OpenDialog(prefabSetting);
        if (dialog != null)
        {
            dialog.CanBeClosedIndirectly = false;
            string dialogTitle = MyLocalizationManager.LoadKey("_SETTINGS_TITLE");
            if (enabledSettingsTypeList == null)
            {
                enabledSettingsTypeList = new List<EnumCollection.SettingsType>();
                // The Contains guard skips duplicates, which Enum.GetValues yields when two enum
                // names share a value.
                foreach (EnumCollection.SettingsType item in Enum.GetValues(typeof(EnumCollection.SettingsType)))
                {
                    if (!enabledSettingsTypeList.Contains(item))
                        enabledSettingsTypeList.Add(item);
                }
            }

            AudioClip mainMenuMusic = FindObjectOfType<MainMenuAnimator>().backgroundMusic;
            dialog.Preconfigure(this, mainMenuMusic, dialogTitle, enabledSettingsTypeList);

            dialog.onBtnFBInvitedClicked = Invite_Social;
        }
        _analyticsManager.EmulationBoot();
    }
    /// <summary>
    /// Offline shows a dialog that retries this handler. Signed-in users see the leaderboard;
    /// others are sent to the required sign-in.
    /// </summary>
    public void OnBtnSocialClicked(string data)
    {
        _analyticsManager.EmulationBoot();
        if (!NetworkManager.Instance.IsConnect)
        {
            gameManager.CreateNoInternetSignInRequiredDialog(OnBtnSocialClicked);
        }
        else
        {
            if (AccountManager.Instance.IsAuthenticated)
            {
                _analyticsManager.LeaderboardOpen();
                gameManager.DIALOG_OPENER.OpenDialog(prefabLeaderBoard);
            }
            else
            {
                ServicesManager.Instance.ShowRequiredSignIn();
            }
        }
    }

    public void OnBtnEmailClicked()
    {
        _analyticsManager.EmulationBoot();
        gameManager.DIALOG_OPENER.OpenDialog(prefabEmail);
    }

    /// <summary>
    /// Chooses the path into a game: a pending local save for a local paid user asks whether to
    /// resume or start over; otherwise the rate-us dialog may appear; otherwise the start dialog
    /// opens directly. Repeated taps within 0.2 s are dropped.
    /// </summary>
    public void OnBtnStartClicked()
    {
        if (lockAllButtons)
            return;

        lockAllButtons = true;

        _analyticsManager.EmulationBoot();
        if (AccountManager.Instance.HasLocalSaveForReconnect && AccountManager.Instance.IsLocalPaidUser)
        {
            string dialogTitle = MyLocalizationManager.LoadKey("_DIALOG_TITLE_HAVE_LOCAL_SAVE_NO_INTERNET");
            string dialogContent = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_HAVE_LOCAL_SAVE_NO_INTERNET");
            string dialogLeftButton = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_RESUME");
            string dialogRightButton = MyLocalizationManager.LoadKey("_DIALOG_BUTTON_START_OVER");
            gameManager.CreateYesNoDialog(string.Empty, dialogTitle, dialogContent, dialogLeftButton, dialogRightButton, ResumeLocalSave, StartOver, true, true);
        }
        else if (gameManager.ShouldShowRateUsDialog(GameManager.RateUsPlacement.MainMenu))
        {
            // Each rate-us outcome ends in the start dialog: the review choice passes "skip_ads",
            // feedback returns after its webview closes, and dismissal passes
            // "from_rate_us_dialog".
            var dialog = gameManager.CreateRateUsDialog(OpenAppStoreAndStartPhoenix, OpenFeedbackDialog, GoToActionPhase);
            dialog.onClosePopDialogAction = CloseRateUsDialog;
        }
        else
        {
            GoToActionPhase();
        }

        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.SELECT);
        }

        CallActionDelay(() =>
        {
            lockAllButtons = false;
        }, 0.2f);
    }

    /// <summary>
    /// Opens the store review page and passes "skip_ads" to the start dialog.
    /// </summary>
    private void OpenAppStoreAndStartPhoenix(string data = null)
    {
        gameManager.OpenAppStore_Review();

        GoToActionPhase("skip_ads");
    }

    private void CloseRateUsDialog(GameObject sender = null)
    {
        GoToActionPhase("from_rate_us_dialog");
    }

    /// <summary>
    /// Passes data unchanged to the start dialog, e.g. null, "skip_ads" or "from_rate_us_dialog".
    /// </summary>
    private void GoToActionPhase(string data = null)
    {
        gameManager.DIALOG_OPENER.OpenDialog(prefabStartGame, data);
    }

    /// <summary>
    /// Skips the interstitial when offline, for the no-ads version, or when data is "skip_ads";
    /// both branches play in Single mode.
    /// </summary>
    private void StartNewGame(string data = "")
    {
        if (!NetworkManager.Instance.IsConnect || AccountManager.Instance.IsNoAdsVersion || data == "skip_ads")
        {
            gameManager.ModePlay = GameManager.PlayingMode.Single;
            StartPhoenix();
        }
        else
        {
            gameManager.ModePlay = GameManager.PlayingMode.Single;
            ShowNewGameInterstitialAd();
        }
    }

    /// <summary>
    /// Both callbacks are set before showing or loading, so dismissal starts the game whether the
    /// ad was ready or loads later.
    /// </summary>
    public void ShowNewGameInterstitialAd(string data = null)
    {
        _adManager.onActionInterstitialDismissedEvent = __OnStartGameInterstitialClosed;
        _adManager.onActionInterstitialShownEvent = __OnInterstitialShown;
        if (_adManager.IsInterstitialLoaded)
            _adManager.ShowInterstitial();
        else
        {
            PhoenixDebug.Log("ADS", "MainMenu INTERSTITIAL NOT LOADED, START CALLING IN FOREGROUND");
            _adManager.LoadInterstitial(true, true);
        }
    }

    /// <summary>
    /// One-shot handler: it unhooks itself, then reports the ad view to analytics.
    /// </summary>
    public void __OnInterstitialShown(string data = null)
    {
        _adManager.onActionInterstitialShownEvent = null;
        _analyticsManager.sendAppsFlyerAdViewEvent("successful_view", "launch_game", string.Empty);
    }

    /// <summary>
    /// Both ad callbacks are cleared before StartPhoenix so a late event cannot start the game a
    /// second time.
    /// </summary>
    public void __OnStartGameInterstitialClosed(string data = null)
    {
        _adManager.onActionInterstitialShownEvent = null;
        _adManager.onActionInterstitialDismissedEvent = null;
        gameManager.ModePlay = GameManager.PlayingMode.Single;
        StartPhoenix();
    }

    /// <summary>
    /// Offline shows a dialog that retries this handler. Online, the webview is moved in front of
    /// its siblings and shows the contact page, the banner is hidden because it would overlap, and
    /// the loading icon shows until the webview reports progress. The open sound plays in both
    /// branches.
    /// </summary>
    private void OpenFeedbackDialog(string data = null)
    {
        if (!NetworkManager.Instance.IsConnect)
        {
            gameManager.CreateNoInternetDialog(string.Empty, OpenFeedbackDialog);
        }
        else
        {
            webviewNews.transform.SetAsLastSibling();
            webviewNews.SetActive(true);
            _webviewManager.Show(_webviewManager.LinkContact, webViewRectTrans, true, true, false,
                OnCloseFeedbackDialog);
            HideNativeBanner();

            OnEnableIconLoading(true);
        }

        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.OPEN);
        }
    }

    /// <summary>
    /// Closing feedback still leads on to the start dialog, so a user who came from the rate-us
    /// dialog continues into the game.
    /// </summary>
    private void OnCloseFeedbackDialog()
    {
        if (webviewNews != null)
        {
            webviewNews.SetActive(false);
        }
        OnEnableIconLoading(false);
        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.CLOSE);
        }
        GoToActionPhase();
    }

    public void onBtnRouterClicked(bool isShowRouterPage)
    {
        isShowingRouterPage = isShowRouterPage;
    }

    /// <summary>
    /// Offline shows a dialog that retries this handler; the subscribe dialog is kept in
    /// dialogSubscribe so SubscribeNews can close it after success.
    /// </summary>
    public void OnBtnSignUpPressed(string data = null)
    {
        if (lockAllButtons)
            return;
        lockAllButtons = true;
        if (!NetworkManager.Instance.IsConnect)
        {
            GameManager.CreateNoInternetDialog(string.Empty, OnBtnSignUpPressed);
        }
        else
        {
            dialogSubscribe = GameManager.CreateSubscribeDialog(string.Empty, OnSubscribe);
        }
        CallActionDelay(() =>
        {
            lockAllButtons = false;
        }, 0.2f);
    }

    /// <summary>
    /// Under-age accounts do not see the sign-up button.
    /// </summary>
    public void UpdateSignUpButtonVisibility()
    {
        if (AccountManager.Instance.IsUnderAge)
        {
            signUpButton.SetActive(false);
        }
        else
        {
            signUpButton.SetActive(true);
        }
    }

    /// <summary>
    /// Marks the news as read before opening it, so the badge clears at once; the link opens
    /// through Application.OpenURL rather than the in-app webview.
    /// </summary>
    public void OnBtnNewsClicked(string data)
    {
        _analyticsManager.EmulationBoot();
        AccountManager.Instance.IsNewNews = false;
        RefreshAlert();
        Application.OpenURL(_webviewManager.LinkNews);

        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.OPEN);
        }
    }

    /// <summary>
    /// Music and the banner are stopped and the interstitial callback is cleared before the Loading
    /// scene opens, so nothing from the menu carries over.
    /// </summary>
    public void StartPhoenix(string data = null)
    {
        PhoenixDebug.LogError("PHX", "START PHOENIX");
        StopMusic();
        HideNativeBanner();
        _adManager.onActionInterstitialDismissedEvent = null;
        sceneOpener.OpenScene("Loading");
    }


    /// <summary>
    /// Both choices clear the reconnect flag so the resume prompt does not return. StartOver
    /// deletes save slot -1 and clears the current path; ResumeLocalSave points the current path at
    /// slot -1.
    /// </summary>
    private void StartOver(string data = null)
    {
        _accManager.HasLocalSaveForReconnect = false;
        GameSave.Instance.Delete(-1);
        GameSave.Instance.CurFilePath = null;
        gameManager.ModePlay = GameManager.PlayingMode.Single;
        StartPhoenix();
    }

    private void ResumeLocalSave(string data = null)
    {
        _accManager.HasLocalSaveForReconnect = false;
        GameSave.Instance.CurFilePath = GameSave.Instance.GetSlotPath(-1);
        gameManager.ModePlay = GameManager.PlayingMode.Single;
        StartPhoenix();
    }

    /// <summary>
    /// Waits until a current scene is registered. It signs in again only for a user who signed in
    /// before and still has a valid token; otherwise it clears isSigningServer so
    /// WaitThenLoadAllAds can continue.
    /// </summary>
    public IEnumerator WaitThenSignInGenesis()
    {
        while (sceneController.CurrentGameScene == null)
        {
            yield return new WaitForSeconds(0.5f);
        }

        if (_servicesManager.hasSignedInBefore && _servicesManager.isAccessTokenValid())
            _servicesManager.SignIn(_servicesManager.SelfSignInCallBack);
        else
            _servicesManager.isSigningServer = false;
    }

    /// <summary>
    /// Waits in 0.2 s steps only while no current scene is registered and a sign-in is pending;
    /// either condition becoming false lets it continue.
    /// </summary>
    public IEnumerator WaitThenLoadAllAds()
    {
        while (sceneController.CurrentGameScene == null && _servicesManager.isSigningServer)
        {
            yield return new WaitForSeconds(0.2f);
        }

        // First launch: after 1 s the first-launch dialog opens, FirstLaunch is cleared, and the
        // age-gate flags are enabled. isTapdaqXPromoShown is set 0.2 s later, which also lets
        // ShowNativeBanner proceed, since it returns early while that flag is false.
        if (GameConfigs.FirstLaunch)
        {
            yield return new WaitForSeconds(1.0f);
            dialogDorbetorForever = (DialogDorbetorForever)gameManager.DIALOG_OPENER.OpenDialog(prefabDorbetorForever);
            dialogDorbetorForever.SetupIAPManager(iapManager);
            dialogDorbetorForever.RemoveAdsThisGame = RemoveAdsThisGame;
            GameConfigs.FirstLaunch = false;
            AgeGatePolicy.IsSocialNetworksAvailable = true;
            AgeGatePolicy.IsAdsAvailable = true;
            CallActionDelay(() =>
            {
                _adManager.isTapdaqXPromoShown = true;
            }, 0.2f);
        }
        else
        {
            // Offline at boot starts a connection check and calls NonPayerOffline with the result.
            if (!NetworkManager.Instance.IsConnect)
            {
                NetworkManager.Instance.CheckConnection(NonPayerOffline, 2.5f);
            }

            isReadyToShowXPromo = true;
            // The cross-promotion shows only once it is ready and not yet shown.
            if (_adManager.MPXPromoReady && isReadyToShowXPromo && !_adManager.isTapdaqXPromoShown)
            {
                _adManager.ShowXPromotion("MainMenu");
            }
        }
    }


    /// <summary>
    /// The live state is tested again before the dialog opens, so a connection restored during the
    /// check suppresses it.
    /// </summary>
    private void NonPayerOffline(bool online)
    {
        if (!online)
        {
            if (!NetworkManager.Instance.IsConnect)
            {
                GameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_BOOT_NO_INTERNET_TITLE"), MyLocalizationManager.LoadKey("_BOOT_NO_INTERNET_BODY"), null);
            }
        }
    }

    /// <summary>
    /// Re-arms the one-shot load callback before loading, because onActionBannerLoadedEvent clears
    /// it each time it fires.
    /// </summary>
    public void RefreshBanner()
    {
        if (isShowingNativeBanner)
        {
            _adManager.onActionBannerLoadedEvent = onActionBannerLoadedEvent;
            LoadNativeBanner();
        }
    }

    /// <summary>
    /// One-shot: the callback unhooks itself. A loaded banner is shown only when the menu is in the
    /// foreground and this is not the no-ads version; otherwise it is kept hidden.
    /// </summary>
    private void onActionBannerLoadedEvent(string arg)
    {
        _adManager.onActionBannerLoadedEvent = null;
        if (IsForeground)
        {
            if (AccountManager.Instance.IsNoAdsVersion)
            {
                HideNativeBanner();
            }
            else
            {
                ShowNativeBanner();
            }
        }
        else
        {
            HideNativeBanner();
        }
    }

    /// <summary>
    /// Hides the news webview and, except in the no-ads version, brings the banner back; the
    /// loading icon is turned off either way.
    /// </summary>
    private void OnCloseNews()
    {
        if (webviewNews != null)
        {
            webviewNews.gameObject.SetActive(false);
            if (!AccountManager.Instance.IsNoAdsVersion)
            {
                ShowNativeBanner();
            }
        }
        OnEnableIconLoading(false);
        if (gameManager.SOUND_ENABLE)
        {
            AudioController.PlaySfx(SFX_ID.CLOSE);
        }
    }


    /// <summary>
    /// Re-enables every Button under the menu, including inactive ones, and every Selectable in the
    /// active hierarchy, undoing OnBecomeBackground so the menu takes input again.
    /// </summary>
    public override void OnBecomeForeground()
    {
        base.OnBecomeForeground();

        if (AccountManager.Instance.IsNoAdsVersion)
        {
            PhoenixDebug.Log("Show banner ads at mainmenu false");
            HideNativeBanner();
        }
        else
        {
            PhoenixDebug.Log("Show banner ads at mainmenu true");
            ShowNativeBanner();
        }

        var buttons = GetComponentsInChildren<Button>(true);

        foreach (Button button in buttons)
        {
            button.enabled = true;
        }

        var selectables = GetComponentsInChildren<Selectable>();

        foreach (Selectable selectable in selectables)
        {
            selectable.enabled = true;
        }
    }

    /// <summary>
    /// Hides the banner and disables the Buttons and Selectables in the active hierarchy, so
    /// nothing behind an overlay reacts to input.
    /// </summary>
    public override void OnBecomeBackground()
    {
        base.OnBecomeBackground();
        HideNativeBanner();

        var buttons = GetComponentsInChildren<Button>();

        foreach (Button button in buttons)
        {
            button.enabled = false;
        }

        var selectables = GetComponentsInChildren<Selectable>();

        foreach (Selectable selectable in selectables)
        {
            selectable.enabled = false;
        }
    }

    /// <summary>
    /// Falls back to a lookup by object name; "GameCore(Clone)" must exist and carry a
    /// FacebookManager, or this throws.
    /// </summary>
    public void Invite_Social(GameObject sender = null)
    {
        if (_facebookManager == null)
            _facebookManager = GameObject.Find("GameCore(Clone)").GetComponent<FacebookManager>();

        _facebookManager.OnInvite();
    }

    /// <summary>
    /// Needs webViewIconLoading, which Start looks up.
    /// </summary>
    private void OnEnableIconLoading(bool status)
    {
        webViewIconLoading.SetActive(status);
    }

    /// <summary>
    /// Offline shows the sign-in-required dialog; otherwise the one-time purchase starts only when
    /// no loading dialog is open, so a purchase already in progress is not started twice.
    /// </summary>
    public void RemoveAdsThisGame()
    {
        if (!NetworkManager.Instance.IsConnect)
        {
            gameManager.CreateNoInternetSignInRequiredDialog(OnNoAdsButtonClicked, null, null, true);
        }
        else if (GameManager.mLoadingDialog == null)
            purchaseItem("RemoveAdsThisGame");
    }

    /// <summary>
    /// Buys the subscription when no loading dialog is open. A press while one is open only closes
    /// that dialog, so the next press starts the purchase.
    /// </summary>
    public void RemoveAdsAllGames()
    {
        if (!NetworkManager.Instance.IsConnect)
        {
            gameManager.CreateNoInternetSignInRequiredDialog(OnNoAdsButtonClicked, null, null, true);
        }
        else if (GameManager.mLoadingDialog == null)
            purchaseItem("RemoveAdsAllGames", true);
        else if (GameManager.mLoadingDialog != null)
        {
            GameManager.mLoadingDialog.FinishedLoading(string.Empty);
            GameManager.mLoadingDialog = null;
        }
    }

    /// <summary>
    /// Any open loading dialog is closed before a new one opens, keeping one shared instance; its
    /// button is disabled so the user cannot dismiss it while the store works.
    /// </summary>
    public void purchaseItem(string productID, bool isSubscription = false)
    {
        PhoenixDebug.Log("IAP", "purchaseItem CALLED");
        if (GameManager.mLoadingDialog != null)
        {
            GameManager.mLoadingDialog.FinishedLoading(string.Empty);
            GameManager.mLoadingDialog = null;
        }
        GameManager.mLoadingDialog = gameManager.CreateLoadingDialog(string.Empty,
                MyLocalizationManager.LoadKey("_DIALOG_PURCHASE_NO_ADS_PROCESSING"));
        GameManager.mLoadingDialog.SetActiveButton(false);
        if (!isSubscription)
        {
            iapManager.purchaseProduct(productID, OnPurchaseSuccessed, OnPurchaseFailed);
        }
        else
        {
            iapManager.purchaseSubscription(productID, OnPurchaseSuccessed, OnPurchaseFailed);
        }
    }

    /// <summary>
    /// The loading dialog is closed first. A null purchase ends there with no further dialog;
    /// otherwise a second loading dialog opens and stays until ClampUserRole closes it.
    /// </summary>
    void OnPurchaseSuccessed(Purchase purchaseInfo)
    {
        PhoenixDebug.Log("IAP", "OnPurchaseSuccess CALLED");
        PhoenixDebug.Log("IAP", "OnPurchaseSuccessed: " + purchaseInfo);
        if (GameManager.mLoadingDialog != null)
        {
            GameManager.mLoadingDialog.FinishedLoading(string.Empty);
            GameManager.mLoadingDialog = null;
        }
        if (purchaseInfo != null)
        {
            GameManager.mLoadingDialog = gameManager.CreateLoadingDialog(string.Empty,
                MyLocalizationManager.LoadKey("_DIALOG_PURCHASE_NO_ADS_PROCESSING"));
            GameManager.mLoadingDialog.SetActiveButton(false);

            FinishedPurchase(purchaseInfo);
        }
    }

    /// <summary>
    /// Confirming and closing the success dialog both call ClampUserRole with the SKU as data, so
    /// the role update runs whichever way the user leaves.
    /// </summary>
    private void FinishedPurchase(Purchase purchaseInfo)
    {
        if (_analyticsManager != null)
        {
            _analyticsManager.BuyNoAdsAfPurchase(purchaseInfo, purchaseInfo.Sku, purchaseInfo.OrderId);
        }

        GameManager.FirebaseManager.SubscribeUserPayingStatus();
        string dialogTitle =
            MyLocalizationManager.LoadKey("_DIALOG_TITLE_PURCHASE_NO_ADS_SUCCESS");
        string dialogContent =
                MyLocalizationManager.LoadKey("_DIALOG_CONTENT_PURCHASE_NO_ADS_SUCCESS");
        dialogNoAdsPurchaseSuccess = GameManager.CreateConfirmationDialog(string.Empty, dialogTitle, dialogContent, null);
        dialogNoAdsPurchaseSuccess.confirmAction = ClampUserRole;
        dialogNoAdsPurchaseSuccess.closeAction = ClampUserRole;
        dialogNoAdsPurchaseSuccess.confirmData = purchaseInfo.Sku;
    }

    /// <summary>
    /// The loading dialog is closed first. A message that contains "Item Already Owned" gets its
    /// own dialog; any other failure shows the general IAP error.
    /// </summary>
    void OnPurchaseFailed(int error, string message)
    {
        PhoenixDebug.LogError("IAP", "OnPurchaseFailed: eror: " + error + " ; message: " + message);
        if (GameManager.mLoadingDialog != null)
        {
            GameManager.mLoadingDialog.FinishedLoading(string.Empty);
            GameManager.mLoadingDialog = null;
        }

        if(message.Contains("Item Already Owned"))
        {
            GameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_TITLE_PURCHASE_NO_ADS_ERROR"), MyLocalizationManager.LoadKey("_DIALOG_CONTENT_PURCHASE_NO_ADS_ERROR_ALREADY_OWNED"), null);
        }
        else{
            gameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_IAP_ERROR_TITLE"),
                MyLocalizationManager.LoadKey("_IAP_ERROR_CONTENT"), null);
        }

        
    }

    /// <summary>
    /// Three outcomes: an empty message cannot be bought, a message with "ERROR:" is shown as-is,
    /// and any other message is taken as a payment id and passed on to ClampUserRole through the
    /// success dialog.
    /// </summary>
    void _OnCheckPayment(string msg)
    {
        PhoenixDebug.Log("IAP", "_OnCheckPayment CALLED - PAYMENT ID: " + msg);
        iapManager.selectedSku = null;
        if (string.IsNullOrEmpty(msg))
        {                       //msg = null -> can not buy this item
            GameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_TITLE_PURCHASE_NO_ADS_ERROR"),
                MyLocalizationManager.LoadKey("_DIALOG_CONTENT_PURCHASE_NO_ADS_ERROR_CANT_BUY"), null);

        }
        else if (msg.Contains("ERROR:"))
        {
            //purchase false
            //handle error here
            GameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_DIALOG_TITLE_PURCHASE_NO_ADS_ERROR"),
                msg, null);

        }
        else
        {
            //purchase true -> handle success here
            GameManager.FirebaseManager.SubscribeUserPayingStatus();
            string dialogTitle =
            MyLocalizationManager.LoadKey("_DIALOG_TITLE_PURCHASE_NO_ADS_SUCCESS");
            string dialogContent =
                    MyLocalizationManager.LoadKey("_DIALOG_CONTENT_PURCHASE_NO_ADS_SUCCESS");
            dialogNoAdsPurchaseSuccess = GameManager.CreateConfirmationDialog(string.Empty, dialogTitle, dialogContent, null);
            dialogNoAdsPurchaseSuccess.confirmAction = ClampUserRole;
            dialogNoAdsPurchaseSuccess.closeAction = ClampUserRole;
            dialogNoAdsPurchaseSuccess.confirmData = msg;
        }
    }

    /// <summary>
    /// Closes the loading dialog left open by OnPurchaseSuccessed, tells the first-launch dialog,
    /// sets the local IAP flag, shows the confirmation, hides ads and refreshes the no-ads button
    /// and alert. The dialog content stays empty when the account is neither premium nor
    /// subscribed. GameSceneComponent must already exist, which Start ensures.
    /// </summary>
    private void ClampUserRole(string paymentID)
    {
        PhoenixDebug.Log("IAP", "ClampUserRole: " + paymentID);
        if (GameManager.mLoadingDialog != null)
        {
            PhoenixDebug.Log("IAP", "ClampUserRole - GameManager.mLoadingDialog != null - CLOSING mLoadingDialog");
            GameManager.mLoadingDialog.FinishedLoading(string.Empty);
            GameManager.mLoadingDialog = null;
        }

        if (dialogDorbetorForever != null)
        {
            dialogDorbetorForever.PurchaseSuccess();
        }

        // The flag is set to 1 only once; later calls just log that it was already set.
        if (PlayerPrefs.GetInt("KEY_IS_ENABLE_ANDROID_LOCAL_IAP", 0) == 0)
        {
            PlayerPrefs.SetInt("KEY_IS_ENABLE_ANDROID_LOCAL_IAP", 1);
            PhoenixDebug.Log("IAP", "ClampUserRole:: Clamp User role successful . Congratulation !");
        }
        else
        {
            PhoenixDebug.Log("IAP", "ClampUserRole:: User is already a Premium User !");
        }


        //==============Turn Off Ads by Reset Role==============//
        string dialogContent = String.Empty;
        if (AccountManager.Instance.IsPremiumUser)
        {
            dialogContent = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_REMOVE_ADS_THIS_GAME");
        }
        else if (AccountManager.Instance.IsSubscribeUser)
        {
            dialogContent = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_REMOVE_ADS_ALL_GAME");
        }
        // Records the current Play Games local user id under "previously_clamped_user".
        PlayerPrefs.SetString("previously_clamped_user", PlayGamesPlatform.Instance.localUser.id);
        //Show user purchase UI
        dialogRemoveAdConfirmed = GameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_REMOVE_ADS_TITLE"), dialogContent, CloseAllDialogsAfterBuyingNoAdsSuccess);
        GameSceneComponent.UpdateAds(false);
        GameSceneComponent.UpdateNoAdsButton();
        RefreshAlert();
    }

    /// <summary>
    /// Error replies are split at the last colon; e.g. "ERROR:120" gives "120", which shows the
    /// seat-in-use dialog. Any other id first checks connectivity, then ClampUser_Error chooses the
    /// message.
    /// </summary>
    private void ClampUserRoleCallback(string msg)
    {
        PhoenixDebug.Log("IAP", "ClampUserRoleCallback.msg: " + msg);
        if (msg.Contains("ERROR:"))
        {
            //show error: can not update user
            string errorId = msg.Substring(msg.LastIndexOf(":") + 1);
            PhoenixDebug.Log("IAP", "Cannot upgrade User's Role");
            if (errorId == "120")
            {
                //Show error dialog: seat is already in used
                string dialogTitle =
                            MyLocalizationManager.LoadKey("_DIALOG_TITLE_UPDATE_USER_ERROR_ALREADY_USE");
                string dialogContent =
                        MyLocalizationManager.LoadKey("_DIALOG_CONTENT_UPDATE_USER_ERROR_ALREADY_USE");
                GameManager.CreateConfirmationDialog(string.Empty, dialogTitle, dialogContent, null);

            }
            else
            {
                StartCoroutine(ServicesManager.Instance.checkInternetConnection(ClampUser_Error));
            }

        }
        else
        {
            //==============Turn Off Ads by Reset Role==============//
            string dialogContent = String.Empty;
            if (AccountManager.Instance.IsPremiumUser)
            {
                dialogContent = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_REMOVE_ADS_THIS_GAME");
            }
            else if (AccountManager.Instance.IsSubscribeUser)
            {
                dialogContent = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_REMOVE_ADS_ALL_GAME");
            }

            PhoenixDebug.Log("IAP", "LCLAMP USER ROLE CALLBACK" +
                           "\n - IS PREMIUM USER: " +
                           AccountManager.Instance.IsPremiumUser +
                           "\n - IS NO ADS VERSION: " +
                           AccountManager.Instance.IsNoAdsVersion);
            // A held one-time "RemoveAdsThisGame" purchase is consumed, so the store lets it be
            // bought again.
            Purchase purchaseProduct = iapManager.GetPurchase("RemoveAdsThisGame");    
            if(purchaseProduct != null){
                PhoenixDebug.LogError("IAP","COMSUME ITEM ON CLAIM");
                OpenIAB.consumeProduct(purchaseProduct);

            }
            //Show user purchase UI
            dialogRemoveAdConfirmed = GameManager.CreateConfirmationDialog(string.Empty, MyLocalizationManager.LoadKey("_REMOVE_ADS_TITLE"), dialogContent, CloseAllDialogsAfterBuyingNoAdsSuccess);
            // Closing this confirmation also closes the dialogs opened before it.
            dialogRemoveAdConfirmed.ClosePreviousDialogs = true;

            GameSceneComponent.UpdateAds(false);
            GameSceneComponent.UpdateNoAdsButton();
            RefreshAlert();
        }
    }

    /// <summary>
    /// The "CLOSE_PREVIOUS_DIALOGS" argument makes the dialog close the earlier purchase dialogs
    /// along with itself.
    /// </summary>
    private void CloseAllDialogsAfterBuyingNoAdsSuccess(string msg = "")
    {
        dialogRemoveAdConfirmed.OnCloseClicked("CLOSE_PREVIOUS_DIALOGS");
    }

    /// <summary>
    /// Offline shows the connection error; online shows the restore-purchase error.
    /// </summary>
    void ClampUser_Error(bool isConnected)
    {
        if (!isConnected)
        {
            ServicesManager.Instance.showConnectionError(null);
        }
        else
        {
            string dialogTitle = MyLocalizationManager.LoadKey("_DIALOG_TITLE_RESTORE_PURCHASE_ERROR");
            string dialogContent = MyLocalizationManager.LoadKey("_DIALOG_CONTENT_RESTORE_PURCHASE_ERROR");
            GameManager.CreateConfirmationDialog(string.Empty, dialogTitle, dialogContent, null);
        }
    }

    /// <summary>
    /// The no-ads badge shows only while the button can be pressed and the alert has not been
    /// dismissed; the news badge mirrors IsNewNews. Update calls this every frame.
    /// </summary>
    public void RefreshAlert()
    {
        alertNoAds.SetActive(btnNoAds.interactable && IsNoAdsAlert);
        alertNews.SetActive(AccountManager.Instance.IsNewNews);
    }

    /// <summary>
    /// Requires a connection and an ad-supported version. It returns without change until the
    /// cross-promotion has been shown, or while a full-screen promo is open; only then is the flag
    /// set and the main-menu slot shown.
    /// </summary>
    public void ShowNativeBanner()
    {
        if (NetworkManager.Instance.IsConnect && !AccountManager.Instance.IsNoAdsVersion)
        {
            PhoenixDebug.Log("Show banner ads ShowNativeBanner");
            if (!_adManager.isTapdaqXPromoShown || (PTXPromo.m_fullScreenPlacement != null && PTXPromo.m_fullScreenPlacement.IsShowing))
            {

                return;
            }
            PhoenixDebug.Log("Show banner ads ShowNativeBanner isTapdaqXPromoShown");

            isShowingNativeBanner = true;
            _adManager.ShowLoadedBanner(AdsManager.NATIVE_ADS_MAIN_MENU_INDEX);
        }
    }

    /// <summary>
    /// The flag is cleared first so CRRefreshNativeAds stops requesting reloads.
    /// </summary>
    public void HideNativeBanner()
    {
        isShowingNativeBanner = false;

        _adManager.HideLoadedBanner(AdsManager.NATIVE_ADS_MAIN_MENU_INDEX);
    }

    public void LoadNativeBanner()
    {
        _adManager.LoadBanner(AdsManager.NATIVE_ADS_MAIN_MENU_INDEX);
    }

    /// <summary>
    /// The email-filled flag is stored before the request, so it stays set even if the request
    /// fails.
    /// </summary>
    private void OnSubscribe(string data = null)
    {
        PlayerPrefs.SetInt(key_email_filled, 1);
        StartCoroutine(SubscribeNews(data));
    }

    /// <summary>
    /// A loading dialog with a disabled button blocks input while the request runs. Basic
    /// authentication is the Base64 of the ASCII credential string, and the body is a JSON object
    /// with the status and the email.
    /// </summary>
    IEnumerator SubscribeNews(string email)
    {
        GameManager.mLoadingDialog = gameManager.CreateLoadingDialog(string.Empty,
                MyLocalizationManager.LoadKey("_DIALOG_PURCHASE_NO_ADS_PROCESSING"));
        GameManager.mLoadingDialog.SetActiveButton(false);
        string basicAuthentication = "YOUR_MAILCHIMP_USER:YOUR_MAILCHIMP_API_KEY";
        string url = string.Format("https://{0}.api.mailchimp.com/3.0/lists/{1}/members/", "us10", "YOUR_LIST_ID");

        WWWForm form = new WWWForm();
        form.AddField("email_address", email);
        form.AddField("status", "subscribed");



        string data = "{\"status\": \"subscribed\", \"email_address\": \"" + email + "\" }";
        PhoenixDebug.Log("Form data: " + data);
        // Only the form's headers are used, with Authorization added; the form fields are not
        // sent, because the request body is the JSON bytes.
        Dictionary<string, string> headers = form.headers;

        headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(basicAuthentication));
        using WWW www = new WWW(url, Encoding.ASCII.GetBytes(data), headers);
        // Polled every 0.5 s rather than every frame.
        while (!www.isDone)
        {
            yield return new WaitForSeconds(0.5f);
        }
        PhoenixDebug.Log(www.text);
        GameManager.mLoadingDialog.FinishedLoading(string.Empty);
        GameManager.mLoadingDialog = null;
        // Success records that the subscribe dialog should stay hidden and closes the dialog
        // stored by OnBtnSignUpPressed.
        if (string.IsNullOrEmpty(www.error))
        {
            AccountManager.Instance.HasRequestedToHideSubscribeDialog = true;
            PhoenixDebug.Log(www.text);

            dialogSubscribe.OnCloseClicked();
        }
        else
        {
            // A network error may bring an empty or non-JSON body, which has no title to show.
            MailChimpResult result = null;
            try { result = JsonUtility.FromJson<MailChimpResult>(www.text); } catch (Exception) { }
            // Shows the title from the JSON body when it parses, otherwise the transport error
            // text.
            gameManager.CreateConfirmationDialog(string.Empty, result != null ? result.title : www.error, false);
            PhoenixDebug.Log(www.error);
            PhoenixDebug.Log(www.text);
        }
    }
}
