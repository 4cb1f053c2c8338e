/*
 * Each test builds the example's scene from scratch, drives it with Example.Play steps, and checks
 * GameManager's figures, the scene, the save file and the printed text. In that text, sounds
 * appear as "sound: " lines and analytics events as "analytics: " lines. The constructor redirects
 * the console and sets a new temp save folder before any Build; Dispose clears the engine and
 * deletes that folder. The engine, the console and the static instances are shared, so the
 * assembly attribute runs the tests one at a time. Frames last 0.02 s, so "hold 20" is 0.4 s.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the game as the example does, on the engine stand-in, one job or rule a test.
/// </summary>
public class JobTests : IDisposable
{
	// Lowers the pole to the ground and charges for 0.4 s; the next frame without a key releases.
	static readonly string[] Charge = { "hold 20", "pole ground", "hold 20" };

	readonly StringWriter output = new StringWriter();
	readonly string folder = Directory.CreateTempSubdirectory().FullName;

	public JobTests()
	{
		Console.SetOut(output);
		// This must come before Build, because Sauvegarde reads the save from this path as soon as
		// it is added.
		Engine.SetDataPath(folder);
	}

	public void Dispose()
	{
		// Clear runs OnDestroy and empties the scene; SpawnObstacle.active is static and keeps its
		// value after it.
		Engine.Clear();
		Directory.Delete(folder, true);
	}

	[Fact]
	public void StartCountsTheGamePutsTheSkinAndStartsFootstepsAndThePole()
	{
		// Written before Build so Sauvegarde loads nbGame 4 and skin 2; 40 frames later one more
		// game has been counted.
		Save("{\"nbGame\":4,\"active_skin\":2}");
		Example.Build();
		Play("wait 40");
		Assert.Equal(5, Saved.nbGame);
		Assert.Equal("skin2", Player.skin_renderer.material.name);
		Assert.Equal(Player.bone_head.transform, Engine.scene.Single(g => g.name == "head0(Clone)").transform.parent);
		Assert.Contains("analytics: skin {type de skin: skin2}", output.ToString());
		Assert.Equal(2, Sounds("footStep"));
		Assert.Equal(new Vector3(1, 1, 0), PoleInPlay.transform.position);
		Assert.True(PoleInPlay.GetComponent<Pole>().isInHand);
		Assert.Equal(1, Engine.scene.Single(g => g.name == "tempRotObject").transform.position.y, 3);
	}

	[Fact]
	public void LoweredPoleSwingsBackWhenLetGoUnlessAnObstacleHoldsIt()
	{
		Example.Build();
		Play("hold 20");
		float lowered = PoleInPlay.transform.position.y;
		Assert.True(lowered < 0.5f);
		Play("wait 30");
		// Precision 1 compares after rounding to one decimal, so 0.6 s after the release the pole
		// is back near y = 1.
		Assert.Equal(1, PoleInPlay.transform.position.y, 1);
		// "pole obstacle" sets Pole.hasTouchedObstacle, and with it the lowered pole stays where
		// it is through the next 30 frames.
		Play("hold 20", "pole obstacle");
		lowered = PoleInPlay.transform.position.y;
		Play("wait 30");
		Assert.Equal(lowered, PoleInPlay.transform.position.y, 3);
	}

	[Fact]
	public void ChargingBendsThePoleSlidesOntoItAndStopsFootsteps()
	{
		Example.Build();
		Play("hold 20", "pole ground");
		Vector3 ground = PoleInPlay.transform.position, bone = GameObject.FindGameObjectWithTag("poleBone").transform.position;
		Material material = PoleInPlay.GetComponentInChildren<Renderer>().material;
		int footsteps = Sounds("footStep");
		Play("hold 15");
		// One slide from where the charge began, not a new one each frame.
		Assert.Equal(Vector3.Lerp(Vector3.zero, GameObject.FindGameObjectWithTag("poleBone").transform.position + Player.stickToPoleOffset, Player.timer / 0.5f).x, Body.position.x, 3);
		Assert.Equal(1, Sounds("stickpole"));
		// After 15 charging frames _Lerp1 is 0.588 and _Lerp2 is still 0; 15 frames more bring
		// them to 0.58 and 1, and stickpole still plays only once.
		Assert.Equal(0.28f * 2.1f, material.GetFloat("_Lerp1"), 3);
		Assert.Equal(0, material.GetFloat("_Lerp2"));
		Play("hold 15");
		Assert.Equal(0.58f, material.GetFloat("_Lerp1"), 3);
		Assert.Equal(1, material.GetFloat("_Lerp2"));
		Assert.Equal(1, Sounds("stickpole"));
		Assert.Equal(footsteps, Sounds("footStep"));
		// The planted pole keeps its position while its bone sinks by more than 0.2.
		Assert.Equal(ground, PoleInPlay.transform.position);
		Assert.True(GameObject.FindGameObjectWithTag("poleBone").transform.position.y < bone.y - 0.2f);
		Assert.True(Body.position.x > 1);
		Assert.True(Player.playerAnimator.GetBool("IsLaunching"));
	}

	[Fact]
	public void HoldingPastFourFifthsOfTheChargeIsGameOver()
	{
		Example.Build();
		// Counting from the ground contact, 38 frames are 0.76 s and 41 are 0.82 s, so the limit
		// falls between them.
		Play("hold 20", "pole ground", "hold 38");
		Assert.False(Game.gameOver);
		Play("hold 3");
		Assert.True(Game.gameOver);
	}

	[Fact]
	public void EarlyReleaseVaultsTheFullArcAndThePoleScrollsAway()
	{
		Example.Build();
		Play(Charge);
		GameObject pole = PoleInPlay;
		// This first frame without space is the release: GetKeyUp is true because space was held
		// on the frame before.
		Play("wait 1");
		// A 0.4 s charge gives a length of 1.4, and the arc's value at half of it, 0.7, is 2.8.
		Assert.Equal(1.4f, Player.Longueur, 3);
		Assert.Equal(2.8f, Player.curve.Evaluate(0.7f), 3);
		Assert.Contains("sound: jump", output.ToString());
		Assert.Contains("analytics: timing saut {temps de chargement: 0.4", output.ToString());
		float x = pole.transform.position.x;
		Play("wait 24");
		// The body's height follows the curve one frame, 0.02 s, behind timerExec.
		Assert.Equal(Player.curve.Evaluate(Player.timerExec - 0.02f), Body.position.y, 3);
		Assert.True(Body.position.y > 2);
		// The planted pole scrolls with the world: 24 frames × 0.02 s × 5 units a second = 2.4.
		Assert.Equal(x - 2.4f, pole.transform.position.x, 3);
		// The pole is still present 199 frames after the release frame and is gone after the
		// 200th, which is 4 s later.
		Play("wait 175");
		Assert.Contains(pole, Engine.scene);
		Play("wait 1");
		Assert.DoesNotContain(pole, Engine.scene);
	}

	[Fact]
	public void LateReleaseVaultsAShorterLowerArc()
	{
		Example.Build();
		// 30 frames of charge (0.6 s) give a length of 0.48 and a height of 0.9 at its half, 0.24.
		Play("hold 20", "pole ground", "hold 30", "wait 1");
		Assert.Equal(0.48f, Player.Longueur, 3);
		Assert.Equal(0.9f, Player.curve.Evaluate(0.24f), 3);
	}

	[Fact]
	public void SaltoTurnsOnceAndScoresTwoAtLanding()
	{
		Example.Build();
		// One held frame in flight starts the salto; 10 frames later the body's up axis points
		// down.
		Vault("hold 1", "wait 10");
		Assert.True((Body.rotation * new Vector3(0, 1, 0)).y < 0);
		Play("wait 15");
		Assert.Equal(1, Game.salto);
		Play("wait 40");
		// At landing the salto counter returns to 0, the score gains 2 and saltoTotaux gains 1.
		Assert.Equal(0, Game.salto);
		Assert.Equal(2, Game.score);
		Assert.Equal(1, Game.saltoTotaux);
	}

	[Fact]
	public void GroundDuringASaltoIsGameOver()
	{
		Example.Build();
		Vault("enter ground");
		Assert.False(Game.gameOver);
		Play("hold 1", "enter ground");
		Assert.True(Game.gameOver);
	}

	[Fact]
	public void LandingScoresPassZonesWalksBackAndPicksUpTheNextPole()
	{
		Example.Build();
		Vault("enter passZone", "wait 55");
		Assert.Equal(100, Game.score);
		Assert.Equal(1, Game.nbTotem);
		Assert.Equal(1, Game.nbMat);
		Assert.Equal(1, Sounds("land"));
		float x = Body.position.x;
		Play("wait 2");
		// Walking back with the world: 2 frames × 0.02 s × 5 units a second = 0.2.
		Assert.Equal(x - 0.2f, Body.position.x, 3);
		int footsteps = Sounds("footStep");
		// With a hand angle under the ground pole's, the pickup does not turn the pole away from it.
		Player.poleRotation = new Vector3(10, -90, 0);
		Play("wait 20");
		// rotation.x is the quaternion's x component, not an angle.
		Assert.Equal(0.5f, PoleInPlay.transform.rotation.x, 3);
		Play("wait 40");
		Assert.Equal(Vector3.zero, Body.position);
		Assert.True(PoleInPlay.GetComponent<Pole>().isInHand);
		Assert.Equal(new Vector3(1, 1, 0), PoleInPlay.transform.position);
		Assert.True(Sounds("footStep") > footsteps);
	}

	[Fact]
	public void ContactsInFlightScoreMatsCoinsAndPassZonesAndObstaclesEndTheGame()
	{
		Example.Build();
		Vault("enter passZone", "enter tapis", "enter piece");
		Assert.Equal(1, Game.travel);
		Assert.Equal(1, Game.nbMatTouche);
		Assert.Equal(400, Game.score);
		Assert.Equal(1, Count("tapisEffect0(Clone)"));
		Play("enter obstacle");
		Assert.True(Game.gameOver);
	}

	[Fact]
	public void AMatWithNoPassZoneBeforeItRestartsTheStreak()
	{
		Example.Build();
		Vault("enter passZone", "enter tapis", "enter tapis", "wait 60", "exit tapis", "wait 60");
		Vault("enter tapis", "enter passZone", "enter tapis", "enter tapis");
		// In the second flight the first mat comes before the pass zone, so the two mats after it
		// do not set tapisJackpot.
		Assert.False(Player.tapisJackpot);
	}

	[Fact]
	public void PassZonesNearAndPastTheRecordPlayTheSoundAndShowTheEffect()
	{
		Example.Build();
		Vault("enter passZone");
		// A second pass zone in the same flight plays no further nearRecord and shows no record
		// effect.
		Assert.Equal(1, Sounds("nearRecord"));
		Play("enter passZone");
		Assert.Equal(1, Sounds("nearRecord"));
		Assert.Equal(0, Count("record(Clone)"));
		Play("wait 120");
		Vault("enter passZone");
		Assert.True(Engine.scene.Single(g => g.name == "record(Clone)").activeSelf);
		Assert.Equal(1, Sounds("nearRecord"));
	}

	[Fact]
	public void ThirdMatOfAStreakBouncesOverCoinsAndClearsTheLevelAhead()
	{
		Example.Build();
		// A collider with no parent in the lane, then one more level chunk behind it.
		new GameObject("loose").AddComponent<BoxCollider>().transform.position = new Vector3(10, 0.5f, 0);
		GameObject totem = new GameObject("totem");
		totem.AddComponent<BoxCollider>().transform.position = new Vector3(30, 0.5f, 0);
		totem.transform.parent = new GameObject("level") { tag = "level" }.transform;
		Vault("enter passZone", "enter tapis", "enter tapis", "enter tapis", "wait 60");
		// Five coin copies appear, and no object named level remains, including the chunk behind
		// the parentless collider.
		Assert.Equal(5, Count("piece(Clone)"));
		Assert.Equal(0, Count("level"));
		Transform coin = Engine.scene.Last(g => g.name == "piece(Clone)").transform;
		float x = coin.position.x;
		Play("wait 10");
		// Coins scroll at 5 units a second, so 10 frames (0.2 s) move one by 1 unit toward -x.
		Assert.Equal(x - 1, coin.position.x, 3);
		Play("hold 1", "wait 25");
		Assert.Equal(1, Game.salto);
		Assert.True(Body.position.y > 2);
		Play("wait 70");
		Assert.Equal(1, Game.nbBumper);
		Assert.Equal(702, Game.score);
		Play("wait 60");
		Assert.True(PoleInPlay.GetComponent<Pole>().isInHand);
	}

	[Fact]
	public void GameOverStopsTheWorldSavesAndEndsTheGameASecondLater()
	{
		Save("{\"bestScore\":50}");
		Example.Build();
		// An earlier test may have left this static false, and Engine.Clear does not reset it.
		SpawnObstacle.active = true;
		Vault("enter passZone", "enter tapis", "wait 60", "exit tapis", "wait 60", "enter obstacle");
		Assert.True(Game.gameOver);
		Assert.True(Engine.scene.Single(g => g.name == "mort(Clone)").activeSelf);
		Assert.Equal(300, Game.scorePremierePartie);
		Assert.Equal(0, Player.playerAnimator.speed);
		Assert.Contains("analytics: Game Over {totem passés: 1", output.ToString());
		Assert.Equal(0, Game.vitesse);
		Assert.False(SpawnObstacle.active);
		// The save's best score of 50 is replaced by this game's 300.
		Assert.Equal(300, Saved.bestScore);
		Assert.Equal(1, Saved.totalTotem);
		Vector3 pole = PoleInPlay.transform.position;
		Play("hold 20");
		Assert.Equal(pole, PoleInPlay.transform.position);
		Assert.DoesNotContain("Game Over: score", output.ToString());
		Play("wait 30");
		// EndGame's log appears more than 20 frames but no more than 50 frames (1 s) after the
		// obstacle.
		Assert.Contains("Game Over: score 300, totems 1, best score 300, totem record 1", output.ToString());
	}

	[Fact]
	public void DestroyingThePlayerEndsTheAnalyticsSession()
	{
		Example.Build();
		UnityEngine.Object.Destroy(Example.player);
		// Destroy only queues the object; the object and its scripts' OnDestroy go at the end of
		// the next frame.
		Assert.DoesNotContain("analytics: session ended", output.ToString());
		Play("wait 1");
		Assert.Contains("analytics: session ended", output.ToString());
	}

	static GameManager Game => GameManager.instance;
	static PlayerController Player => Example.player.GetComponent<PlayerController>();
	static Transform Body => Example.player.transform;
	/// <summary>
	/// The prefab's tree is out of the scene, so the tag finds only an instantiated pole's bone;
	/// its parent is the pole root, and the result is null while no pole is in play.
	/// </summary>
	static GameObject PoleInPlay => GameObject.FindGameObjectWithTag("poleBone")?.transform.parent.gameObject;

	static void Play(params string[] steps)
	{
		foreach (string step in steps)
		{
			Example.Play(step);
		}
	}

	/// <summary>
	/// Charge, then 5 frames so the player is in the air before the given steps.
	/// </summary>
	static void Vault(params string[] inFlight) => Play(Charge.Concat(new[] { "wait 5" }).Concat(inFlight).ToArray());

	static int Count(string name) => Engine.scene.Count(g => g.name == name);

	/// <summary>
	/// This counts over all output so far, so "footStep" matches footStep1 and footStep2 alike.
	/// </summary>
	int Sounds(string clip) => Regex.Matches(output.ToString(), "sound: " + clip).Count;

	/// <summary>
	/// This reads the file, so it shows only what Sauvegarde.Save last wrote.
	/// </summary>
	SaveData Saved => JsonUtility.FromJson<SaveData>(File.ReadAllText(Path.Combine(folder, "save.json")));

	void Save(string json) => File.WriteAllText(Path.Combine(folder, "save.json"), json);
}
