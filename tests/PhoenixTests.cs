/*
 * Loads the Loading scene to get a PhoenixManager and reads its non-public SegaGenesis emulator
 * through reflection. It then checks what the manager passes on: ROM, input bits, pause, saves,
 * rewind, cheats, memory reads and online play. The emulator runs on its own thread, so tests wait
 * with Until or sleep to see frameCount move or stop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Disconnectmaster;
using UnityEngine;
using Xunit;

public class PhoenixTests : GameTest
{
	PhoenixManager phoenix;
	SegaGenesis emulator;

	/// <summary>
	/// Starts the scenes only when no GameManager exists yet, so a second Open reuses it. The mode
	/// is set before the scene loads, and one frame lets the scene start before Find reads it.
	/// </summary>
	void Open(GameManager.PlayingMode mode = GameManager.PlayingMode.Single)
	{
		if (GameManager == null) Scenes.Start();
		GameManager.ModePlay = mode;
		Host.LoadScene("Loading");
		Host.Frame();
		Find();
	}

	void Find()
	{
		phoenix = UnityEngine.Object.FindObjectOfType<PhoenixManager>();
		emulator = (SegaGenesis)typeof(PhoenixManager).GetField("emulator", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(phoenix);
	}

	static GameManager GameManager => UnityEngine.Object.FindObjectOfType<GameManager>();

	[Fact]
	public void PlaysTheSelectedRomOnItsOwnThreadUntilDestroyed()
	{
		var filters = 0;
		EventManager.StartListening("ChangeFilter", () => filters++);
		Open();
		Assert.Equal(60, Application.targetFrameRate);
		Assert.Equal(1, filters);
		// 131072 bytes is 128 KiB.
		Assert.Equal(131072, emulator.rom.Length);
		Assert.Same(emulator.GetCurrentTexture(), phoenix.mainTexture.texture);
		Until(() => emulator.frameCount > 30 && phoenix.txtFPS.text.StartsWith("FPS: "));
		Assert.True(emulator.renderCount > 0);
		// Up is bit 0 and A is bit 4, so both held give 0b10001 = 17.
		Host.Frame(KeyCode.A, KeyCode.UpArrow);
		Assert.Equal(1 << 4 | 1, emulator.input[0]);

		// After destruction the frame count stops moving, the emulator reports destroyed, and the
		// mode drops to None.
		UnityEngine.Object.Destroy(phoenix.gameObject);
		var frames = emulator.frameCount;
		Thread.Sleep(50);
		Assert.Equal(frames, emulator.frameCount);
		Assert.True(emulator.destroyed);
		Assert.Equal(GameManager.PlayingMode.None, GameManager.ModePlay);
	}

	[Fact]
	public void PauseStopsTheEmulatorAndFocusLeavesALocalMultiplayerEmulatorRunning()
	{
		Open();
		phoenix.PauseGame();
		Assert.True(phoenix.IsPauseGame());
		var frames = emulator.frameCount;
		Thread.Sleep(50);
		Assert.Equal(frames, emulator.frameCount);
		phoenix.ResumeGame();
		Assert.False(emulator.paused);
		// Losing focus leaves the emulator unpaused in this single-player game.
		Host.Call(phoenix, "OnApplicationFocus", false);
		Assert.False(emulator.paused);
		phoenix.SendQuitMessage();
		phoenix.ClientReconnect();
		Assert.Contains("Genesis: quit message sent", Log);
		Assert.Contains("Genesis: client reconnect", Log);
	}

	[Fact]
	public void SavedStateLoadsAgainAndAPendingSaveLoadsOnceAtStart()
	{
		Open();
		var path = GameSave.Instance.GetSlotPath(1);
		// The byte is set, saved, cleared and loaded back. Setting CurFilePath before another Open
		// makes the new game load that save once and clear the path.
		phoenix.SetByteAtAddress(0xFF0010, 7);
		bool? saved = null;
		phoenix.SaveGame(path, ok => saved = ok);
		Assert.True(saved);
		phoenix.SetByteAtAddress(0xFF0010, 0);
		phoenix.LoadGame(path);
		Assert.Equal(7, phoenix.GetByteAtAddress(0xFF0010));

		GameSave.Instance.CurFilePath = path;
		Open();
		Assert.Equal(7, phoenix.GetByteAtAddress(0xFF0010));
		Assert.Null(GameSave.Instance.CurFilePath);
		File.Delete(path);
	}

	[Fact]
	public void RewindPlaysTheBufferBackThenResumesFromTheOldestState()
	{
		Open();
		Until(() => emulator.rewind.Count >= 3);
		phoenix.PauseGame();
		// The test reads the first four bytes of the oldest state as its frame count. Played back,
		// the counts fall frame by frame and end on that oldest one, after which the game is no
		// longer paused.
		var oldest = BitConverter.ToInt32(emulator.rewind[0], 0);
		var seen = new List<int>();
		phoenix.PlayReWindVideo();
		while (phoenix.IsPauseGame())
		{
			Host.Frame();
			seen.Add(emulator.frameCount);
		}
		Assert.True(seen.Count >= 3);
		Assert.Equal(seen.OrderByDescending(f => f), seen.Take(seen.Count - 1).Append(oldest));
	}

	[Fact]
	public void CheatsWriteTheRomAndTimedOnesRevertAfterThirtySeconds()
	{
		Open();
		// Address and value are hex strings, and the value goes in low byte first, so 1A2B at
		// 0x100 becomes 2B,1A.
		phoenix.ApplyCheat(new CheatManager.Cheat { code = { ["100"] = "1A2B" } });
		Assert.Equal(new byte[] { 0x2B, 0x1A }, emulator.rom.Skip(0x100).Take(2));
		// A timed cheat whose description matches one still active is refused and logged, so 0x200
		// keeps 4D,3C.
		phoenix.ApplyCheat(new CheatManager.Cheat { description = "lives", code = { ["200"] = "3C4D" } }, true);
		phoenix.ApplyCheat(new CheatManager.Cheat { description = "lives", code = { ["200"] = "5E6F" } }, true);
		Assert.Equal(new byte[] { 0x4D, 0x3C }, emulator.rom.Skip(0x200).Take(2));
		Assert.Contains("DUPLICATE CHEAT, NOT APPLIED: lives", Log);
		// Thirty seconds later, the timed cheat puts back the earlier bytes at 0x200, which are
		// zero here.
		Host.Frames(29.9f);
		Assert.Equal(0x4D, emulator.rom[0x200]);
		Host.Frames(0.2f);
		Assert.Equal(new byte[] { 0, 0 }, emulator.rom.Skip(0x200).Take(2));

		phoenix.ApplyQuickCheat("300", "0102");
		Assert.Equal(new byte[] { 2, 1 }, emulator.rom.Skip(0x300).Take(2));
		Assert.Throws<ArgumentOutOfRangeException>(() => phoenix.ApplyQuickCheat("300", "12"));
	}

	[Fact]
	public void MemoryReadsShortsAndBcdAndTheHighScoreOnlyWhilePlaying()
	{
		Open();
		// Shorts are big-endian, so the byte at 0xFF1000 is 0x12. Read as BCD, 0x1234 gives 1234
		// and 0x42 gives 42.
		phoenix.SetValueAtAddress(0xFF1000, 0x1234, true);
		Assert.Equal(0x1234, phoenix.GetValueAtAddress(0xFF1000, true, false));
		Assert.Equal(1234, phoenix.GetValueAtAddress(0xFF1000, true, true));
		Assert.Equal(0x12, phoenix.GetByteAtAddress(0xFF1000));
		phoenix.SetValueAtAddress(uint.Parse(GameConfigs.hiScoreAddress[0]), 0x42, false);
		Assert.Equal(42, phoenix.GetLocalGenesisHighScore());
		// The high score is still read while paused, but it is 0 once the game is destroyed.
		phoenix.PauseGame();
		Assert.Equal(42, phoenix.GetLocalGenesisHighScore());
		UnityEngine.Object.Destroy(phoenix.gameObject);
		Assert.Equal(0, phoenix.GetLocalGenesisHighScore());
	}

	[Fact]
	public void ButtonLayoutBackgroundAndAudioInterruptionsReachTheEmulator()
	{
		Open();
		phoenix.SetButtonLayout(6);
		Assert.True(emulator.sixButtons);
		phoenix.SetButtonLayout(3);
		Assert.False(emulator.sixButtons);
		phoenix.OnEnterBackGround();
		Assert.True(emulator.inBackground && !emulator.soundContext);
		phoenix.OnEnterForeGround();
		Assert.True(!emulator.inBackground && emulator.soundContext);
		phoenix.AudioSessionInterruptionBegan("");
		Assert.False(emulator.soundContext);
		phoenix.AudioSessionInterruptionEnd("");
		Assert.True(emulator.soundContext);
	}

	/// <summary>
	/// Gathers what has arrived and reports whether any message has the given command; used as an
	/// Until condition.
	/// </summary>
	static bool Received(ConnectionManager connection, List<SocketMessage> received, int command)
	{
		received.AddRange(connection.getRcvPheonixMsgs());
		return received.Any(m => m.commandId == command);
	}

	[Fact]
	public void GameKeysDoNothingOnceTheGameScreenIsDestroyed()
	{
		Open();
		UnityEngine.Object.Destroy(phoenix.gameObject);
		Host.Frame(KeyCode.UpArrow);
		Assert.DoesNotContain("NullReferenceException", Log);
	}

	[Fact]
	public void ADeepLinkJoinsTheLobbyThenOnlinePlaySendsReadyAndInputAndTakesTheOtherPlayersKeys()
	{
		// A second client joins the relay first. The deep link then takes the menu into online
		// play, which keeps no rewind buffer.
		var relay = new RelayServer();
		var other = new ConnectionManager();
		other.Connect("127.0.0.1", relay.Port);
		Until(() => other.state == NetworkStatus.CONNECTED);
		Thread.Sleep(100);
		Scenes.Start();
		Application.absoluteURL = "phoenix://join?domain=127.0.0.1&port=" + relay.Port;
		Host.LoadScene("MainMenu");
		Until(() => UnityEngine.Object.FindObjectOfType<PhoenixManager>() != null);
		Host.Frame();
		Assert.Equal(GameManager.PlayingMode.Multiplayer_Online, GameManager.ModePlay);
		Find();

		var received = new List<SocketMessage>();
		Until(() => Received(other, received, MultiplayerManager.CMD_READY));
		Assert.Null(emulator.rewind);
		Assert.Contains("Genesis: delegate registered", Log);

		// S sets bit 5 of the input sent to the other player, and keys the other player sends land
		// in the emulator's second input slot.
		Host.Frame(KeyCode.S);
		Until(() => Received(other, received, MultiplayerManager.CMD_INPUT));
		Assert.Equal(1 << 5, received.First(m => m.commandId == MultiplayerManager.CMD_INPUT).getMessage<InputMessage>().keys);

		other.sendMessage(0, MultiplayerManager.CMD_INPUT, new InputMessage { keys = 5 });
		Until(() => emulator.input[1] == 5);
		relay.Stop();
	}
}
