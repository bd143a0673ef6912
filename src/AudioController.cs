using UnityEngine;

public enum SFX_ID
{
    SELECT,
    OPEN,
    CLOSE
}

/// <summary>Sound goes to the log: this build has no audio device.</summary>
public static class AudioController
{
    public static void PlaySfx(SFX_ID id)
    {
        Debug.Log("Audio: sfx " + id);
    }

    public static void StopMusic()
    {
        Debug.Log("Audio: music stopped");
    }
}
