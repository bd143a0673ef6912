using UnityEngine;

public class SaveManager : MonoBehaviour
{
	/// <summary>The game screen that saves and loads, set by PhoenixManager.Awake.</summary>
	public PhoenixManager phoenixManager;
}
