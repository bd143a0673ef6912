/*
 * Log helpers over Unity's Debug. The tagged forms write "TAG: message" and do not consult
 * tagsList.
 */
using UnityEngine;

public static class PhoenixDebug
{
	/// <summary>The tags the game logs under; empty until Initialise.</summary>
	public static string tagsList = string.Empty;

	public static void Initialise()
	{
		tagsList = "PHX,ADS,IAP,ROM,TAPDAQ";
	}

	public static void Log(string message)
	{
		Debug.Log(message);
	}

	public static void Log(string tag, string message)
	{
		Debug.Log(tag + ": " + message);
	}

	public static void LogError(string message)
	{
		Debug.LogError(message);
	}

	public static void LogError(string tag, string message)
	{
		Debug.LogError(tag + ": " + message);
	}
}
