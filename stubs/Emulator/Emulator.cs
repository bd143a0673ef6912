// Stand-in for the native Sega Genesis emulator core. It runs no CPU: it keeps the ROM bytes and a
// 64 KiB work RAM, reads and writes them, saves and loads state to a file, counts frames, holds a
// blank frame buffer and texture, the last input per player, and rewind as a list of saved states.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public interface IReWindFeature
{
	void SetupGameReWind(int seconds);
	bool RenderFrameRewindBuffer();
	void LoadGameReWindState();
}

public interface ISixButtonControll
{
	void EnableSixButtonControll(bool enable);
}

public interface ILocalMultiplayerFeature
{
	void SendQuitMessage();
	void ClientReconnect();
}

public abstract class Emulator
{
	public byte[] rom = new byte[0];
	public byte[] ram;
	public int frameCount, renderCount;
	public int[] input = new int[2];
	public bool paused, soundEnabled, soundContext, inBackground, destroyed;
	Texture2D texture;
	byte[] frameBuffer;

	public void Init()
	{
		ram = new byte[0x10000];
		frameBuffer = new byte[320 * 224 * 2];
		texture = new Texture2D(320, 224, TextureFormat.RGB565);
	}

	public void StartGame(byte[] data, int size) => rom = data.Take(size).ToArray();
	public void EnableSound(bool enable) => soundEnabled = enable;
	public void UpdateSoundContext(bool active) => soundContext = active;
	public Texture GetCurrentTexture() => texture;
	public byte[] GetFrameBuffer() => frameBuffer;
	public void RegisterDelegate() => Debug.Log("Genesis: delegate registered");
	public void Destroyed() => destroyed = true;
	public void OnPause() => paused = true;
	public void OnResume() => paused = false;
	public void OnEnterBackGround() => inBackground = true;
	public void OnEnterForeGround() => inBackground = false;
	public void Render() => renderCount++;

	public void UpdateInput(GameInputController controller)
	{
		for (var i = 0; i < input.Length; i++) UpdateInput(i, controller.PlayerKeys[i]);
	}

	public void UpdateInput(int player, int keys)
	{
		if (input[player] != keys) Debug.Log("Genesis: player " + (player + 1) + " keys " + keys);
		input[player] = keys;
	}

	/// <summary>Runs one frame; nothing runs while paused.</summary>
	public virtual void UpdateSinglePlayer()
	{
		if (!paused) frameCount++;
	}

	protected byte[] State() => BitConverter.GetBytes(frameCount).Concat(ram).ToArray();

	protected void Restore(byte[] state)
	{
		frameCount = BitConverter.ToInt32(state, 0);
		Array.Copy(state, 4, ram, 0, ram.Length);
	}

	public bool SaveGame(string path)
	{
		File.WriteAllBytes(path, State());
		return true;
	}

	public void LoadGame(string path, int dataSize) => Restore(File.ReadAllBytes(path));

	/// <summary>Work RAM is at 0xFF0000; shorts are big-endian, and decimal values are BCD.</summary>
	public int GetValueAt(uint address, bool isShort, bool isDecimal)
	{
		var a = (int)(address & 0xFFFF);
		var value = isShort ? ram[a] << 8 | ram[a + 1] : ram[a];
		if (!isDecimal) return value;
		var result = 0;
		for (var shift = isShort ? 12 : 4; shift >= 0; shift -= 4) result = result * 10 + (value >> shift & 0xF);
		return result;
	}

	public void WriteValueAt(uint address, uint value, bool isShort)
	{
		var a = (int)(address & 0xFFFF);
		if (isShort) ram[a++] = (byte)(value >> 8);
		ram[a] = (byte)value;
	}

	public int GetByteAt(uint address) => ram[address & 0xFFFF];
	public void WriteByteAt(uint address, uint value) => ram[address & 0xFFFF] = (byte)value;
	public byte GetRomAt(uint address) => rom[address];
	public void WriteRomAt(uint address, byte value) => rom[address] = value;
}

public class SegaGenesis : Emulator, IReWindFeature, ISixButtonControll, ILocalMultiplayerFeature
{
	public bool sixButtons;
	public List<byte[]> rewind;
	int rewindLimit;

	/// <summary>Keeps a state every 10 frames, as many as fit in the rewind time.</summary>
	public override void UpdateSinglePlayer()
	{
		base.UpdateSinglePlayer();
		if (rewind == null || paused || frameCount % 10 != 0) return;
		rewind.Add(State());
		if (rewind.Count > rewindLimit) rewind.RemoveAt(0);
	}

	public void SetupGameReWind(int seconds)
	{
		rewindLimit = seconds * 6;
		rewind = new List<byte[]>();
	}

	/// <summary>Shows the newest state left and drops it; false when only the oldest is left.</summary>
	public bool RenderFrameRewindBuffer()
	{
		if (rewind.Count <= 1) return false;
		Restore(rewind[rewind.Count - 1]);
		rewind.RemoveAt(rewind.Count - 1);
		return true;
	}

	public void LoadGameReWindState()
	{
		if (rewind.Count > 0) Restore(rewind[0]);
		rewind.Clear();
	}

	public void EnableSixButtonControll(bool enable) => sixButtons = enable;
	public void SendQuitMessage() => Debug.Log("Genesis: quit message sent");
	public void ClientReconnect() => Debug.Log("Genesis: client reconnect");
}
