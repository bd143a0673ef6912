using UnityEngine;

public static class GameConfigs
{
	public static readonly string[] romLanguages = { "en", "jp" };
	public static string selectedRomName = "ROMs/R_" + romLanguages[0];
	/// <summary>Work RAM address of the high score, in decimal, read as one BCD byte.</summary>
	public static string[] hiScoreAddress = { "16752640" };
	public static bool isDecimal = true;

	public static bool FirstLaunch
	{
		get { return PlayerPrefs.GetInt("key_first_launch", 1) == 1; }
		set { PlayerPrefs.SetInt("key_first_launch", value ? 1 : 0); }
	}
}
