using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A dialog opened by the DialogOpener. The close button (and the back key, when the dialog can
/// be closed indirectly) calls OnCloseClicked. A dialog whose prefab names a sceneMessage has a
/// button that sends it, with the dialog's data, to the scene that opened it.
/// </summary>
public class BaseGameDialog : MonoBehaviour
{
    public Text txtTitle;
    public Text txtContent;
    public string sceneMessage;
    [NonSerialized] public string data;
    [NonSerialized] public bool CanBeClosedIndirectly = true;
    [NonSerialized] public bool ClosePreviousDialogs;
    public Action<string> closeAction;
    public Action<GameObject> onClosePopDialogAction;
    internal DialogOpener opener;

    public void Setup(string title, string content)
    {
        txtTitle.text = title;
        txtContent.text = content;
    }

    /// <summary>"CLOSE_PREVIOUS_DIALOGS" closes every open dialog, as ClosePreviousDialogs does.</summary>
    public void OnCloseClicked(string data = null)
    {
        opener.Close(this, ClosePreviousDialogs || data == "CLOSE_PREVIOUS_DIALOGS");
        if (closeAction != null)
            closeAction(data);
        if (onClosePopDialogAction != null)
            onClosePopDialogAction(gameObject);
    }

    public void OnSceneButtonClicked()
    {
        var scene = opener.Scene;
        Close();
        scene.SendMessage(sceneMessage, data);
    }

    protected void Close()
    {
        opener.Close(this, ClosePreviousDialogs);
    }
}

/// <summary>Confirmation, yes/no and retry dialogs: a confirm button and a close button.</summary>
public class DialogConfirmation : BaseGameDialog
{
    public Text txtConfirm;
    public Text txtClose;
    public Action<string> confirmAction;
    [NonSerialized] public string confirmData;

    public void SetButtons(string confirmText, string closeText)
    {
        txtConfirm.text = confirmText;
        txtClose.text = closeText;
    }

    public void OnConfirmClicked()
    {
        Close();
        if (confirmAction != null)
            confirmAction(confirmData);
    }
}

/// <summary>The email field's text goes to the subscribe action; the dialog stays open meanwhile.</summary>
public class DialogSubscribeNews : DialogConfirmation
{
    public void OnSubscribeClicked(string email)
    {
        confirmAction(email);
    }
}

public class DialogLoading : BaseGameDialog
{
    public GameObject button;

    public void SetActiveButton(bool active)
    {
        button.SetActive(active);
        CanBeClosedIndirectly = active;
    }

    public void FinishedLoading(string data)
    {
        Close();
    }
}

public class DialogRateUs : BaseGameDialog
{
    public Action<string> rateAction;
    public Action<string> feedbackAction;
    public Action<string> laterAction;

    public void OnRateClicked()
    {
        Close();
        rateAction(null);
    }

    public void OnFeedbackClicked()
    {
        Close();
        feedbackAction(null);
    }

    public void OnLaterClicked()
    {
        Close();
        laterAction(null);
    }
}

public class DialogRemoveAds : BaseGameDialog
{
    public Action RemoveAdsThisGame;
    public Action RemoveAdsAllGames;

    public void OnBtnThisGameClicked()
    {
        RemoveAdsThisGame();
    }

    public void OnBtnAllGamesClicked()
    {
        RemoveAdsAllGames();
    }
}

/// <summary>The premium offer shown on first launch.</summary>
public class DialogDorbetorForever : BaseGameDialog
{
    public Action RemoveAdsThisGame;
    IAPManager iapManager;

    public void SetupIAPManager(IAPManager manager)
    {
        iapManager = manager;
    }

    public void OnBtnBuyClicked()
    {
        RemoveAdsThisGame();
    }

    public void PurchaseSuccess()
    {
        OnCloseClicked();
    }
}

public class DialogSettings : BaseGameDialog
{
    public Action<GameObject> onBtnFBInvitedClicked;
    [NonSerialized] public AudioClip music;
    [NonSerialized] public List<EnumCollection.SettingsType> settingsTypes;

    public void Preconfigure(BaseGameScene scene, AudioClip music, string title, List<EnumCollection.SettingsType> settingsTypes)
    {
        this.music = music;
        this.settingsTypes = settingsTypes;
        txtTitle.text = title;
    }

    public void OnBtnFBInviteClicked()
    {
        onBtnFBInvitedClicked(gameObject);
    }
}
