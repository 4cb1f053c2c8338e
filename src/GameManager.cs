using UnityEngine;

/// <summary>
/// Holds the running game's figures and the world's speed, keeps the save's counts and ends the
/// game.
/// </summary>
public class GameManager : MonoBehaviour {

	public static GameManager instance;

	public int score;
	public int salto;
	public int saltoTotaux;
	public int travel;
	public int nbTotem;
	public int nbMat;
	public int nbMatTouche;
	public int nbBumper;
	public int piece;
	public int scorePremierePartie;
	public float hauteurDebutSalto;
	public int worldType;
	public bool gameOver;

	// The world scrolls along x at vitesse x vitesseObstacle per second; vitesse is negative, so
	// toward -x.
	public float vitesse;
	public float vitesseObstacle;

	void Awake()
	{
		instance = this;
	}

	public void SaveDataNbGame()
	{
		Sauvegarde.instance.save.nbGame++;
		Sauvegarde.instance.Save();
	}

	public void SaveDataJ()
	{
		if (score > Sauvegarde.instance.save.bestScore)
		{
			Sauvegarde.instance.save.bestScore = score;
		}
		Sauvegarde.instance.Save();
	}

	/// <summary>
	/// totalTotem is the record of totems passed in one game.
	/// </summary>
	public void SaveDataTotemTotal()
	{
		if (nbTotem > Sauvegarde.instance.save.totalTotem)
		{
			Sauvegarde.instance.save.totalTotem = nbTotem;
		}
		Sauvegarde.instance.Save();
	}

	/// <summary>
	/// Shows the game's summary where the game-over screen would be.
	/// </summary>
	public void EndGame()
	{
		Debug.Log("Game Over: score " + score + ", totems " + nbTotem + ", best score " + Sauvegarde.instance.save.bestScore + ", totem record " + Sauvegarde.instance.save.totalTotem);
	}
}
