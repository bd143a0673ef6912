using UnityEngine;

/// <summary>
/// The host's part of the game: what Unity's prefabs and scenes would hold. The tests build their
/// scenes through this class too.
/// </summary>
public static class Scenes
{
	/// <summary>Builds the GameCore prefab, instantiates it and keeps it across scenes.</summary>
	public static void Start()
	{
		Host.Reset();
		var prefab = Host.Prefab(new GameObject("GameCore"));
		prefab.AddComponent<AnalyticsManager>();
		prefab.AddComponent<NetworkManager>();
		prefab.AddComponent<MyImageController>();
		prefab.AddComponent<MyImageLoader>().m_IsSplash = true;
		Host.Build(() => Object.DontDestroyOnLoad(Object.Instantiate(prefab)));
		Host.Frame();
	}
}
