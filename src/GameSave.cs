using System.IO;
using UnityEngine;

public class GameSave
{
	public static readonly GameSave Instance = new GameSave();

	/// <summary>A save to load when the game screen starts; it clears it once loaded.</summary>
	public string CurFilePath;
	public string CurrentSaveLanguage = GameConfigs.romLanguages[0];

	public string GetSlotPath(int slot)
	{
		Directory.CreateDirectory(Application.persistentDataPath);
		return Path.Combine(Application.persistentDataPath, "save_" + CurrentSaveLanguage + "_" + slot + ".sav");
	}

	public void Delete(int slot)
	{
		File.Delete(GetSlotPath(slot));
	}
}
