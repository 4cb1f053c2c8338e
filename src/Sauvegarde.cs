using System.IO;
using UnityEngine;

/// <summary>
/// Loads the save from one file in Application.persistentDataPath, or starts a new one, and
/// writes it back.
/// </summary>
public class Sauvegarde : MonoBehaviour {

	public static Sauvegarde instance;

	public SaveData save;

	void Awake()
	{
		instance = this;
		save = File.Exists(Fichier()) ? JsonUtility.FromJson<SaveData>(File.ReadAllText(Fichier())) : new SaveData();
	}

	public void Save()
	{
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllText(Fichier(), JsonUtility.ToJson(save));
	}

	string Fichier()
	{
		return Path.Combine(Application.persistentDataPath, "save.json");
	}
}

[System.Serializable]
public class SaveData {

	public int totalTotem;
	public int active_skin;
	public int nbGame;
	public int bestScore;
}
