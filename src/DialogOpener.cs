using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The open dialogs, newest last. Opening the first puts the scene in the background; closing the
/// last brings it to the foreground.
/// </summary>
public class DialogOpener
{
    readonly List<BaseGameDialog> dialogs = new List<BaseGameDialog>();

    public BaseGameDialog Current
    {
        get { return dialogs.Count > 0 ? dialogs[dialogs.Count - 1] : null; }
    }

    public BaseGameScene Scene
    {
        get { return Object.FindObjectOfType<SceneOpener>().CurrentGameScene; }
    }

    public BaseGameDialog OpenDialog(BaseGameDialog prefab, string data = null)
    {
        // Dialogs of a scene that has closed are gone.
        dialogs.RemoveAll(open => open == null);
        var dialog = Object.Instantiate(prefab);
        dialog.data = data;
        dialog.opener = this;
        dialogs.Add(dialog);
        var scene = Scene;
        if (dialogs.Count == 1 && scene != null)
            scene.OnBecomeBackground();
        return dialog;
    }

    internal void Close(BaseGameDialog dialog, bool closeAll)
    {
        foreach (var open in closeAll ? dialogs.ToArray() : new[] { dialog })
        {
            if (dialogs.Remove(open))
                Object.Destroy(open.gameObject);
        }
        var scene = Scene;
        if (dialogs.Count == 0 && scene != null && !scene.IsForeground)
            scene.OnBecomeForeground();
    }
}
