using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneOpener : MonoBehaviour
{
    /// <summary>The scene that registered itself on Awake; null while none has.</summary>
    public BaseGameScene CurrentGameScene;

    public void OpenScene(string sceneName)
    {
        CurrentGameScene = null;
        SceneManager.LoadScene(sceneName);
    }
}
