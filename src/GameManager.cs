/*
 * Holds game-wide state on the persistent GameCore: the play mode, the one DialogOpener every
 * dialog goes through, and the dialog templates. Each Create method opens a template through
 * DIALOG_OPENER, casts the copy to its dialog type and fills its texts and callbacks. The variants
 * build on each other: a no-internet sign-in dialog is a no-internet dialog, which is a
 * confirmation dialog. Rate-us counters and the rated flag are kept in PlayerPrefs.
 */
using System;
using UnityEngine;

public class GameManager : MonoBehaviour
{
	public enum PlayingMode
	{
		None,
		Single,
		Multiplayer_Local,
		Multiplayer_Online
	}

	public enum RateUsPlacement
	{
		MainMenu
	}

	const string KEY_RATED = "key_rated";
	/// <summary>
	/// The placement's enum name is appended, so MainMenu counts under key_rate_us_count_MainMenu.
	/// </summary>
	const string KEY_RATE_US_COUNT = "key_rate_us_count_";
	/// <summary>The rate-us dialog shows on every third start from a placement until the user rates.</summary>
	const int RATE_US_EVERY = 3;
	const string STORE_URL = "market://details?id=com.phoenix.genesis";

	public static DialogLoading mLoadingDialog;
	public static FirebaseManager FirebaseManager { get; private set; }

	public PlayingMode ModePlay = PlayingMode.None;
	public bool SOUND_ENABLE = true;
	public MainMenuScene MainMenuScene;
	public readonly DialogOpener DIALOG_OPENER = new DialogOpener();

	public DialogConfirmation prefabConfirmation;
	public DialogLoading prefabLoading;
	public DialogRateUs prefabRateUs;

	void Awake()
	{
		// Read from this object's own FirebaseManager component; the last GameManager to wake sets
		// the static property.
		FirebaseManager = GetComponent<FirebaseManager>();
	}

	public bool ShouldShowRateUsDialog(RateUsPlacement placement)
	{
		// Once the user has rated, the counter is neither read nor advanced.
		if (PlayerPrefs.GetInt(KEY_RATED, 0) == 1)
			return false;
		// Every call counts, including those that return false: counts 1 and 2 give false, 3 gives
		// true, 4 and 5 false, 6 true.
		var count = PlayerPrefs.GetInt(KEY_RATE_US_COUNT + placement, 0) + 1;
		PlayerPrefs.SetInt(KEY_RATE_US_COUNT + placement, count);
		return count % RATE_US_EVERY == 0;
	}

	public void OpenAppStore_Review()
	{
		// Marked as rated before the store opens, so ShouldShowRateUsDialog returns false from
		// then on.
		PlayerPrefs.SetInt(KEY_RATED, 1);
		OpenAppStore();
	}

	/// <summary>The game's store page, as for an update; unlike a review, it does not count as rating.</summary>
	public void OpenAppStore()
	{
		Application.OpenURL(STORE_URL);
	}

	public DialogRateUs CreateRateUsDialog(Action<string> rateAction, Action<string> feedbackAction, Action<string> laterAction)
	{
		// The cast throws if the opened copy is not a DialogRateUs.
		var dialog = (DialogRateUs)DIALOG_OPENER.OpenDialog(prefabRateUs);
		dialog.rateAction = rateAction;
		dialog.feedbackAction = feedbackAction;
		dialog.laterAction = laterAction;
		return dialog;
	}

	public DialogConfirmation CreateConfirmationDialog(string icon, string title, string content, Action<string> confirmAction)
	{
		var dialog = (DialogConfirmation)DIALOG_OPENER.OpenDialog(prefabConfirmation);
		// Setup overwrites both texts, so the title the template was built with is replaced, even
		// by an empty one.
		dialog.Setup(title, content);
		dialog.confirmAction = confirmAction;
		return dialog;
	}

	public DialogConfirmation CreateConfirmationDialog(string icon, string content, bool closePreviousDialogs)
	{
		// With no confirm action, OK only closes the dialog.
		var dialog = CreateConfirmationDialog(icon, string.Empty, content, null);
		dialog.ClosePreviousDialogs = closePreviousDialogs;
		return dialog;
	}

	public DialogConfirmation CreateYesNoDialog(string icon, string title, string content, string yesText, string noText,
		Action<string> yesAction, Action<string> noAction, bool canBeClosedIndirectly, bool closePreviousDialogs)
	{
		var dialog = CreateConfirmationDialog(icon, title, content, yesAction);
		dialog.SetButtons(yesText, noText);
		// The no action runs after the dialog has closed and receives the data passed to
		// OnCloseClicked.
		dialog.closeAction = noAction;
		dialog.CanBeClosedIndirectly = canBeClosedIndirectly;
		dialog.ClosePreviousDialogs = closePreviousDialogs;
		return dialog;
	}

	public DialogConfirmation CreateNoInternetDialog(string icon, Action<string> retryAction)
	{
		var dialog = CreateConfirmationDialog(icon, MyLocalizationManager.LoadKey("_DIALOG_TITLE_NO_INTERNET"),
			MyLocalizationManager.LoadKey("_DIALOG_CONTENT_NO_INTERNET"), retryAction);
		dialog.SetButtons(MyLocalizationManager.LoadKey("_DIALOG_BUTTON_RETRY"), MyLocalizationManager.LoadKey("_DIALOG_BUTTON_CANCEL"));
		return dialog;
	}

	public DialogConfirmation CreateNoInternetSignInRequiredDialog(Action<string> retryAction, Action<string> cancelAction = null,
		string retryData = null, bool closePreviousDialogs = false)
	{
		var dialog = CreateNoInternetDialog(string.Empty, retryAction);
		dialog.closeAction = cancelAction;
		// confirmData is what the retry action receives when confirm is pressed.
		dialog.confirmData = retryData;
		dialog.ClosePreviousDialogs = closePreviousDialogs;
		return dialog;
	}

	public DialogLoading CreateLoadingDialog(string icon, string content)
	{
		var dialog = (DialogLoading)DIALOG_OPENER.OpenDialog(prefabLoading);
		dialog.Setup(string.Empty, content);
		return dialog;
	}

	public DialogSubscribeNews CreateSubscribeDialog(string icon, Action<string> subscribeAction)
	{
		// This template comes from the main menu scene, so MainMenuScene must be set or this
		// throws.
		var dialog = (DialogSubscribeNews)DIALOG_OPENER.OpenDialog(MainMenuScene.prefabSubscribeNews);
		dialog.confirmAction = subscribeAction;
		return dialog;
	}
}
