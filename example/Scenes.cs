using Disconnectmaster;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part of the game: what Unity's prefabs and scenes would hold. The tests build their
/// scenes through this class too.
/// </summary>
public static class Scenes
{
	/// <summary>Registers the scenes, then builds the GameCore prefab, instantiates it and keeps it.</summary>
	public static void Start()
	{
		Host.Reset();
		Host.scenes["Loading"] = Loading;
		var prefab = Host.Prefab(new GameObject("GameCore"));
		prefab.AddComponent<AnalyticsManager>();
		prefab.AddComponent<NetworkManager>();
		prefab.AddComponent<MyImageController>();
		prefab.AddComponent<MyImageLoader>().m_IsSplash = true;
		prefab.AddComponent<GameManager>();
		prefab.AddComponent<GameInputController>();
		prefab.AddComponent<SaveManager>();
		prefab.AddComponent<CheatManager>();
		prefab.AddComponent<MultiplayerManager>();
		Host.Build(() => Object.DontDestroyOnLoad(Object.Instantiate(prefab)));
		Host.Frame();
	}

	/// <summary>The game screen.</summary>
	static void Loading()
	{
		var phoenix = new GameObject("Phoenix").AddComponent<PhoenixManager>();
		phoenix.mainTexture = Child<RawImage>(phoenix.gameObject, "Screen");
		phoenix.txtFPS = Child<Text>(phoenix.gameObject, "FPS");
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent.transform);
		return go.AddComponent<T>();
	}
}
