/*
 * Base for scene components. On Awake a scene registers itself as the SceneOpener's current scene,
 * which is how DialogOpener finds the scene to send to the background and back. It tracks
 * IsForeground, offers a back-key hook, runs delayed actions by coroutine and can show the
 * forced-update dialog. GameSceneComponent adjusts pieces that exist only on the main menu and
 * does nothing on other scenes.
 */
using System;
using System.Collections;
using UnityEngine;
using Zenject;

public class BaseGameScene : MonoBehaviour
{
    [Inject]
    protected GameManager gameManager;

    [Inject]
    protected SceneOpener sceneController;

    public GameSceneComponent GameSceneComponent { get; set; }

    public bool IsForeground { get; private set; } = true;

    protected bool isCallingShowDialogUpdate;

    protected DialogConfirmation dialogForceUpdateNewVersion;

    protected GameManager GameManager
    {
        get { return gameManager; }
    }

    void Awake()
    {
        // sceneController must already be injected when Awake runs; the newest scene to wake
        // becomes current.
        sceneController.CurrentGameScene = this;
    }

    public virtual void OnBackButtonPressed()
    {
    }

    public virtual void OnBecomeForeground()
    {
        IsForeground = true;
    }

    public virtual void OnBecomeBackground()
    {
        IsForeground = false;
    }

    public void CloseCurrentDialog(string data)
    {
        // Current is the newest open dialog; a dialog with CanBeClosedIndirectly false, such as
        // the forced-update one, ignores this call.
        var dialog = gameManager.DIALOG_OPENER.Current;
        if (dialog != null && dialog.CanBeClosedIndirectly)
            dialog.OnCloseClicked(data);
    }

    public void CallActionDelay(Action action, float delay)
    {
        StartCoroutine(CallAfter(action, delay));
    }

    IEnumerator CallAfter(Action action, float delay)
    {
        // WaitForSeconds counts scaled game time, not wall time.
        yield return new WaitForSeconds(delay);
        action();
    }

    public void StopMusic()
    {
        AudioController.StopMusic();
    }

    /// <summary>Shown once a scene: the update is required, so only quitting or updating leaves it.</summary>
    protected IEnumerator ShowDialogUpdateNewVersion()
    {
        isCallingShowDialogUpdate = true;
        // The flag is set before the one-frame wait, so it is already true while the dialog is
        // pending.
        yield return null;
        dialogForceUpdateNewVersion = gameManager.CreateConfirmationDialog(string.Empty,
            MyLocalizationManager.LoadKey("_DIALOG_TITLE_NEW_VERSION"), MyLocalizationManager.LoadKey("_DIALOG_CONTENT_NEW_VERSION"),
            data => gameManager.OpenAppStore());
        // With indirect closing off, CloseCurrentDialog cannot dismiss it.
        dialogForceUpdateNewVersion.CanBeClosedIndirectly = false;
    }
}

/// <summary>Keeps the scene's ad, no-ads and leaderboard pieces in step with the user's state.</summary>
public class GameSceneComponent
{
    readonly BaseGameScene scene;

    public GameSceneComponent(BaseGameScene scene)
    {
        this.scene = scene;
    }

    public void UpdateNoAdsButton()
    {
        var menu = scene as MainMenuScene;
        if (menu != null)
            menu.btnNoAds.interactable = !AccountManager.Instance.IsNoAdsVersion;
    }

    public void UpdateLeaderboardButton()
    {
        var menu = scene as MainMenuScene;
        if (menu != null)
            menu.leaderboardIcon.gameObject.SetActive(AgeGatePolicy.IsSocialNetworksAvailable);
    }

    public void UpdateAds(bool show)
    {
        // Dispatched by method name to the scene's components rather than called directly.
        scene.SendMessage(show ? "ShowNativeBanner" : "HideNativeBanner");
    }
}
