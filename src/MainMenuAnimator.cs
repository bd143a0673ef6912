/*
 * Holds the main menu's background music clip, set by the menu builder.
 */
using UnityEngine;

public class MainMenuAnimator : MonoBehaviour
{
    public AudioClip backgroundMusic;
}
