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

	public PlayingMode ModePlay = PlayingMode.None;
	public bool SOUND_ENABLE = true;
}
