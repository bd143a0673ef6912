using System;
using UnityEngine;

/// <summary>
/// Turns the keyboard into a Genesis key mask per player (bit i is keys[i] held) and calls back
/// when a mask changes.
/// </summary>
public class GameInputController : MonoBehaviour
{
	static readonly KeyCode[] keys = { KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.A, KeyCode.S, KeyCode.D, KeyCode.Return };

	public static GameInputController Instance { get; private set; }
	public int[] PlayerKeys = new int[2];
	public bool isEnableUpdate = true;
	Action cbInputHasChange;

	void Awake()
	{
		Instance = this;
	}

	public void SetCBInputHasChange(Action callback)
	{
		cbInputHasChange = callback;
	}

	void Update()
	{
		if (!isEnableUpdate)
			return;
		var mask = 0;
		for (var i = 0; i < keys.Length; i++)
		{
			if (Input.GetKey(keys[i]))
				mask |= 1 << i;
		}
		if (mask != PlayerKeys[0])
		{
			PlayerKeys[0] = mask;
			if (cbInputHasChange != null)
				cbInputHasChange();
		}
	}
}
