/*
 * Runs a Sega Genesis emulator inside a Unity scene and connects it to input, rendering, saves and
 * cheats. Awake creates and initializes the emulator, picks an updater for the play mode and
 * starts it on a highest-priority background thread. Start loads the ROM, restores any pending
 * save, sets up rewind, binds the output texture and marks the console Playing. Each frame, Update
 * renders under lockPhoenixObj, shows the updater's FPS text and plays back rewind. OnDestroy
 * stops and joins that thread before tearing the emulator down.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using System.Globalization;
using Disconnectmaster;

public partial class PhoenixManager : MonoBehaviour
{
	/// <summary>
	/// Lifecycle value held in State: Initing from Awake until Start finishes, Playing or Pausing
	/// through PauseGame and ResumeGame, and Idle after OnDestroy.
	/// </summary>
	public enum ConsoleState
	{
		Idle = 0,
		Initing = 1,
		Playing = 2,
		Pausing = 3,
		Shutdowning = 4
	}

	public ConsoleState State { get; internal set; }

	[Inject] private GameInputController inputController;
	[Inject] private SaveManager saveManager;
	
	private Emulator emulator = null;

	public RawImage mainTexture;
	public Text txtFPS;
	public bool isUsingClassicFilter;

	public CheatManager cheatManager;

	/// <summary>
	/// Update takes this lock around emulator rendering and rewind-buffer access.
	/// </summary>
	object lockPhoenixObj = new object();

	private const int TARGET_FPS_HIGH = 60;
	private const int TARGET_FPS_MED = 45;
	private const int TARGET_FPS_LOW = 30;

	/// <summary>
	/// Set in Awake: 60 from GetCappedFPS when the updater thread is used, otherwise 65.
	/// </summary>
	private int WRAPPER_TARGET_FPS = TARGET_FPS_HIGH;

	private Thread phoenixThread = null;
	private PhoenixUpdater updater = null;
	/// <summary>
	/// While true, Awake starts the updater thread, OnDestroy joins it and Update skips
	/// UpdateSinglePlayer.
	/// </summary>
	private bool usePhoenixThread = true;
	private bool isPaused = false;

	/// <summary>
	/// Update is the background thread's body. OnDestroy sets threadShouldStop, and the main thread
	/// copies fpsMessage into txtFPS.
	/// </summary>
	public abstract class PhoenixUpdater
	{
		public bool threadShouldStop = false;
		public abstract void Update();
		public string fpsMessage = string.Empty;
	}

	GameManager gameManager;

	/// <summary>
	/// Set by PlayReWindVideo. Update then plays buffered rewind frames, loads the rewind state and
	/// resumes.
	/// </summary>
	bool isPlayingRewindVideo = false;

	public void PlayReWindVideo()
	{
		isPlayingRewindVideo = true;
	}

	// Use this for initialization
	void Awake ()
	{
		// Set the initial state
		State = ConsoleState.Initing;

		gameManager = FindObjectOfType<GameManager> ();

		emulator = new SegaGenesis ();

		// The emulator is initialized before the updater thread below is given it.
		emulator.Init ();


		if (usePhoenixThread) {
			WRAPPER_TARGET_FPS = GetCappedFPS ();

			PhoenixDebug.LogError("TARGET FPS = " + WRAPPER_TARGET_FPS);
			Application.targetFrameRate = WRAPPER_TARGET_FPS;
		} else {
			WRAPPER_TARGET_FPS = 65;
			Application.targetFrameRate = 65;

		}

		if (usePhoenixThread) {

			// Single, local multiplayer and any other non-online mode use the single-player
			// updater. Online mode uses the multiplayer updater and signals readiness.
			if (gameManager.ModePlay == GameManager.PlayingMode.Single || gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Local) {
				updater = new PhoenixUpdateSingle (this, emulator);
			} else if (gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Online) {
				updater = new PhoenixUpdateMultiPlayer (this, MultiplayerManager.Instance, emulator);

				MultiplayerManager.Instance.sendReady ();
			} else {
				updater = new PhoenixUpdateSingle (this, emulator);
			}

			// The thread starts at the end of Awake, so it is running before Start loads the ROM.
			phoenixThread = new Thread (updater.Update);
			phoenixThread.Priority = System.Threading.ThreadPriority.Highest;

			phoenixThread.Start ();

		}

		inputController.enabled = true;
		// Registers the input callback; OnDestroy clears it again with null.
		inputController.SetCBInputHasChange (CBInputHasChange);

		// enable button when touch for sony xperia
		if (InControl.TouchManager.Instance != null)
			InControl.TouchManager.Instance.enableControlsOnTouch = true;

		saveManager.phoenixManager = this;
	}

	void OnEnable()
	{
		if (cheatManager == null)
		{
			cheatManager = FindObjectOfType<CheatManager>();
		}
	}

	public void CBInputHasChange()
	{
		// Local modes feed every controller straight into the emulator. Online mode sends only
		// PlayerKeys[0] through MultiplayerManager.
		if (gameManager.ModePlay == GameManager.PlayingMode.Single
			|| gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Local) {

			emulator.UpdateInput (inputController);
		} else {
			MultiplayerManager.Instance.sendInput (inputController.PlayerKeys [0]);
		}

	}

	// Use this for initialization
	void Start ()
	{
		PhoenixDebug.LogError("PHX", "LOAD ROM: " + GameConfigs.selectedRomName);
		// The ROM is stored as a TextAsset under Resources, named by selectedRomName.
		TextAsset asset = Resources.Load<TextAsset>(GameConfigs.selectedRomName);
		var bytes = asset.bytes;
		PhoenixDebug.Log("PHX", "Data: " + bytes.Length);
		emulator.StartGame(bytes, bytes.Length);
		PhoenixDebug.Log("PHX", "Sound enabled: " + gameManager.SOUND_ENABLE);
		emulator.EnableSound (gameManager.SOUND_ENABLE);

		// A pending save path is loaded once and then cleared so later scenes do not reload it.
		if (!string.IsNullOrEmpty(GameSave.Instance.CurFilePath))
		{
			this.LoadGame(GameSave.Instance.CurFilePath);
			GameSave.Instance.CurFilePath = null;
		}

		// Rewind is set up only for emulators that support it, and only outside multiplayer modes.
		if (!IsInMultiplayerMode ()) {

			var rewind =  emulator as IReWindFeature;
			if (rewind != null) 
			{
				rewind.SetupGameReWind(15);
			}
		}

		emulator.UpdateSoundContext (true);

		mainTexture.texture = emulator.GetCurrentTexture ();

		EventManager.TriggerEvent ("ChangeFilter");


		if (IsInMultiplayerMode ()) {
			emulator.RegisterDelegate ();
		}

		// Set last, because Update only renders while Playing.
		this.State = ConsoleState.Playing;
	}

	void OnDestroy ()
	{

		// The stop flag comes before Join, and Join blocks until the thread exits, so
		// emulator.Destroyed never runs while the updater is still using the emulator.
		if (usePhoenixThread) {

			updater.threadShouldStop = true;
			phoenixThread.Join ();

		}

		emulator.Destroyed ();
		inputController.SetCBInputHasChange (null);

		gameManager.ModePlay = GameManager.PlayingMode.None;

		this.State = ConsoleState.Idle;
	}

	// Update is called once per frame
	void Update ()
	{

		// This branch comes before the State check, so rewind plays even while paused. While
		// RenderFrameRewindBuffer returns true, Update returns early and skips normal rendering.
		// Once it returns false, the saved rewind state is loaded and ResumeGame runs, which acts
		// only from Pausing.
		if (isPlayingRewindVideo) {
			PhoenixDebug.Log ("PhoenixManager:: isPlayingRewindVideo = true");

			var rewind =  emulator as IReWindFeature;
			if (rewind != null) 
			{
				lock (lockPhoenixObj) {
					if (rewind.RenderFrameRewindBuffer ())
						return;

					isPlayingRewindVideo = false; 
				}

				if (isPlayingRewindVideo == false) {
					lock(lockPhoenixObj)
					{
						rewind.LoadGameReWindState ();
					}
					PhoenixDebug.Log("PhoenixManager:: LoadGameReWindStateJenesis is done !!!");
					ResumeGame ();
				}

			}
			else
			{
				// Without rewind support the request is dropped and the game resumes.
				isPlayingRewindVideo = false;
				ResumeGame();
			}

		}

		

		if (this.State != ConsoleState.Playing) {
			return;
		}

		if (!usePhoenixThread) {
			emulator.UpdateSinglePlayer ();
		}

		lock (lockPhoenixObj) {
			emulator.Render ();
		}

		// FPS update
		if (txtFPS.isActiveAndEnabled) {
			// fpsMessage is written by the updater thread and read here.
			txtFPS.text = updater.fpsMessage;
		}
	}

	public void SetInputControllerStatus(bool status)
	{
		inputController.enabled = status;
	}

	/// <summary>
	/// Returns the fixed high rate of 60 whatever the device.
	/// </summary>
	public int GetCappedFPS()
	{
		return TARGET_FPS_HIGH;
	}

	public void SetFPS(int fps)
	{
		Application.targetFrameRate = fps;

		PhoenixDebug.Log ("PHX","FPS = " + fps);
	}

	public byte[] GetRawImgData ()
	{
		return emulator.GetFrameBuffer ();
	}

	/// <summary>
	/// Saves synchronously, then passes the emulator's result to the callback if one is given.
	/// </summary>
	public void SaveGame (string filePath, SaveStateCompleted callback)
	{
		var res = emulator.SaveGame (filePath);
		if (callback != null) 
		{
			callback(res);
		}
	}

	public void LoadGame (string filePath)
	{
		int dataSize = 1421567762;

		emulator.LoadGame (filePath, dataSize);

	}

	
	/// <summary>
	/// Acts only from Playing. ResumeGame is the counterpart and acts only from Pausing.
	/// </summary>
	public void PauseGame ()
	{
		if (this.State == ConsoleState.Playing) {
			this.State = ConsoleState.Pausing;

			emulator.OnPause ();
		}
	}

	public bool IsPauseGame()
	{
		return this.State == ConsoleState.Pausing;
	}

	public void ResumeGame ()
	{
		if (this.State == ConsoleState.Pausing) {
			this.State = ConsoleState.Playing;

			emulator.OnResume ();

			PhoenixDebug.Log ("PHX", "Sound enabled: " + gameManager.SOUND_ENABLE);
			// Resuming reapplies the sound setting from GameManager.
			emulator.EnableSound (gameManager.SOUND_ENABLE);
		}
	}

	/// <summary>
	/// Reads the high score only while Playing or Pausing, and only when exactly one address is
	/// configured. Otherwise, or if the conversion throws, it returns 0.
	/// </summary>
	public int GetLocalGenesisHighScore ()
	{
		if (this.State == ConsoleState.Playing || this.State == ConsoleState.Pausing) {
			try {
				if (GameConfigs.hiScoreAddress.Length == 1) {
					return emulator.GetValueAt (Convert.ToUInt32 (GameConfigs.hiScoreAddress [0]), false, GameConfigs.isDecimal);
				}
			} catch (Exception ex) {
				PhoenixDebug.Log ("PHX", "Phoenix GetHighScore error: " + ex.ToString ());
			}
		}

		return 0;
	}

	#region Implemented interruption delegates
	public void AudioSessionInterruptionBegan(string empty)
	{
		emulator.UpdateSoundContext (false);
	}

	public void AudioSessionInterruptionEnd(string empty)
	{
		emulator.UpdateSoundContext (true);
	}
	#endregion


	/// <summary>
	/// Applies only to emulators without ILocalMultiplayerFeature. Losing focus pauses the
	/// emulator, and regaining it resumes only when State is Playing. State itself is left
	/// unchanged.
	/// </summary>
	void OnApplicationFocus (bool focusStatus)
	{
		isPaused = !focusStatus;

		var emu_local_multi = emulator as ILocalMultiplayerFeature;

		if (emu_local_multi == null) 
		{
			if (!isPaused && this.State == ConsoleState.Playing) {
				emulator.OnResume ();
			} else {
				emulator.OnPause ();
			}
		}
	}

	public void SetButtonLayout(int buttonLayout)
	{
		var six_button_controll = emulator as ISixButtonControll;

		if (six_button_controll != null)
		{
			// A layout of 6 enables six-button control; any other value disables it.
			six_button_controll.EnableSixButtonControll(buttonLayout == 6);
		}

	}

	public void SendQuitMessage()
	{
		var emu_local_multi = emulator as ILocalMultiplayerFeature;
		if (emu_local_multi != null) 
		{
			emu_local_multi.SendQuitMessage ();
		}
				
	}

	public bool IsInMultiplayerMode()
	{
		if (gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Online
			|| gameManager.ModePlay == GameManager.PlayingMode.Multiplayer_Local) {
			return true;
		}

		return false;
	}

	public void ClientReconnect()
	{
		var emu_local_multi = emulator as ILocalMultiplayerFeature;
		if (emu_local_multi != null) 
		{
			emu_local_multi.ClientReconnect ();
		}
	}

	public void OnEnterBackGround()
	{
		emulator.OnEnterBackGround ();

		emulator.UpdateSoundContext (false);
	}

	public void OnEnterForeGround()
	{
		emulator.OnEnterForeGround ();

		emulator.UpdateSoundContext (true);
	}

	public int GetValueAtAddress(uint address, bool isShort, bool isDecimal)
	{
		return emulator.GetValueAt(address, isShort, isDecimal);
	}

	public void SetValueAtAddress(uint address, uint value, bool isShort)
	{
		emulator.WriteValueAt(address, value, isShort);
	}

	public int GetByteAtAddress(uint address)
	{
		return emulator.GetByteAt(address);
	}

	public void SetByteAtAddress(uint address, uint value)
	{
		emulator.WriteByteAt(address, value);
	}

	public void ApplyCheat(CheatManager.Cheat cheat, bool revert = false)
	{
		if (cheatManager == null)
		{
			cheatManager = FindObjectOfType<CheatManager>();
		}

		if (cheat != null)
		{
			foreach (var item in cheat.code)
			{
				// The key is a hex address and the value holds at least four hex digits. For
				// "12AB", first is 0x12 and second is 0xAB, so address receives 0xAB and address+1
				// receives 0x12.
				uint address = uint.Parse(item.Key, NumberStyles.HexNumber);
				int first = int.Parse(item.Value.Substring(0, 2), NumberStyles.HexNumber);
				int second = int.Parse(item.Value.Substring(2, 2), NumberStyles.HexNumber);

				// In revert mode the original bytes at address and address+1 are stored, the cheat
				// is written and restores are scheduled. If either address is already pending, the
				// code is skipped as a duplicate.
				if(revert && !this.revertList.ContainsKey(address) && !this.revertList.ContainsKey(address + 1))
				{
					//original value before change
					var value = emulator.GetRomAt(address);
					var value2 = emulator.GetRomAt(address + 1);
					this.revertList.Add(address, value);
					this.revertList.Add(address + 1, value2);

					emulator.WriteRomAt(address, Convert.ToByte(second));
					emulator.WriteRomAt(address + 1, Convert.ToByte(first));
					StartCoroutine(this.RevertROMValue(cheat.description, address, value));
					StartCoroutine(this.RevertROMValue(cheat.description,address + 1, value2));
					Debug.Log("CHEAT APPLIED: " + cheat.description);
				}
				else if (!revert)
				{
					// Non-revert cheats are written permanently, with no record of the original
					// bytes.
					emulator.WriteRomAt(address, Convert.ToByte(second));
					emulator.WriteRomAt(address + 1, Convert.ToByte(first));
					Debug.Log("CHEAT APPLIED: " + address + " | " + second);
					Debug.Log("CHEAT APPLIED: " + address + " | " + first);
				}
				else
				{
					Debug.Log("DUPLICATE CHEAT, NOT APPLIED: " + cheat.description);
				}
			}
		}
	}
	/// <summary>
	/// Uses the same byte order as ApplyCheat, with no revert tracking or duplicate check.
	/// </summary>
	public void ApplyQuickCheat(string addressString, string valueString, string description = "")
	{
		uint address = uint.Parse(addressString, NumberStyles.HexNumber);
		int first = int.Parse(valueString.Substring(0, 2), NumberStyles.HexNumber);
		int second = int.Parse(valueString.Substring(2, 2), NumberStyles.HexNumber);
		emulator.WriteRomAt(address, Convert.ToByte(second));
		emulator.WriteRomAt(address + 1, Convert.ToByte(first));
		Debug.Log("CHEAT APPLIED: " + description + " | " + addressString + " | " + valueString);
	}

	/// <summary>
	/// Maps a ROM address to its original byte. An entry means a timed revert is still pending for
	/// that address.
	/// </summary>
	Dictionary<uint, byte> revertList = new Dictionary<uint, byte>();
	/// <summary>
	/// Waits 30 seconds of scaled game time, then restores address and address+1 from revertList,
	/// not from the value argument, and removes both keys. If the key is already gone, nothing is
	/// written.
	/// </summary>
	IEnumerator RevertROMValue(string description, uint address, byte value)
	{
		yield return new WaitForSeconds(30.0f);

		if (this.revertList.ContainsKey(address))
		{
			emulator.WriteRomAt(address, revertList[address]);
			emulator.WriteRomAt(address + 1, revertList[address+1]);
			this.revertList.Remove(address);
			this.revertList.Remove(address + 1);
			Debug.Log("CHEAT REVERTED: " + description);
		}
	}
}
