/*
 * Main builds the scene, passes each line of the file named by args[0] to Play, and finally clears
 * the engine, which runs the OnDestroy of every awoken script as quitting would. Build adds the
 * managers first, so Sauvegarde, GameManager and SoundManager are awake and have set their static
 * instances before any player script runs. The player stays inactive while its controller's fields
 * are filled, and activating it then runs its Awake methods with every field set. Play turns one
 * step into input and frames, or into a trigger message, and prints GameManager's figures; the
 * static player field, replaced by each Build, links Build, Play and the tests.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Does the engine's part: builds what the game's scene holds, then plays the steps of a file,
/// frame by frame.
/// </summary>
public static class Example {

	public static GameObject player;

	public static void Main(string[] args)
	{
		Build();
		foreach (string line in File.ReadAllLines(args[0]))
		{
			Play(line);
		}
		Engine.Clear();
	}

	public static void Build()
	{
		// Build can be called again: this empties the scene and resets time to frame 0, the input
		// and the queued coroutines and destroys.
		Engine.Clear();
		GameObject managers = new GameObject("managers");
		// Sauvegarde's Awake reads save.json from Application.persistentDataPath as soon as it is
		// added, so the data path must be set before Build.
		managers.AddComponent<Sauvegarde>();
		GameManager gameManager = managers.AddComponent<GameManager>();
		// The world moves at vitesse × vitesseObstacle = -5 units a second, which is 0.1 toward -x
		// in each 0.02 s frame; the tests expect exactly these steps.
		gameManager.vitesse = -5;
		gameManager.vitesseObstacle = 1;
		SoundManager sound = managers.AddComponent<SoundManager>();
		// Each clip is named so that the AudioSource prints it as "sound: " and its name, the text
		// that the tests count.
		sound.land = new AudioClip { name = "land" };
		sound.stickpole = new AudioClip { name = "stickpole" };
		sound.jump = new AudioClip { name = "jump" };
		sound.nearRecord = new AudioClip { name = "nearRecord" };
		sound.footSteps = new[] { new AudioClip { name = "footStep1" }, new AudioClip { name = "footStep2" } };
		sound.FXAudioSource = managers.AddComponent<AudioSource>();

		// The level chunk that the jackpot's ray clears: its obstacle stands in the lane ahead.
		GameObject level = new GameObject("level") { tag = "level" };
		level.transform.position = new Vector3(20, 0, 0);
		Child(level, "totem", new Vector3(0, 0.5f, 0)).AddComponent<BoxCollider>().tag = "obstacle";

		player = new GameObject("player") { tag = "player" };
		player.SetActive(false);
		// A 90° turn about y points the player's forward (0, 0, 1) along +x, toward the level
		// ahead.
		player.transform.rotation = Quaternion.Euler(new Vector3(0, 90, 0));
		PlayerController controller = player.AddComponent<PlayerController>();
		controller.playerAnimator = player.AddComponent<Animator>();
		controller.playerIKController = player.AddComponent<IKController>();
		controller.skin_renderer = player.AddComponent<SkinnedMeshRenderer>();
		controller.bone_head = Child(player, "bone_head", new Vector3(0, 1.7f, 0));
		controller.skin_material = Enumerable.Range(0, 9).Select(i => new Material { name = "skin" + i }).ToArray();
		// MakePrefab takes each head out of the scene, so only the copies made with Instantiate
		// are in play.
		controller.skin_head = Enumerable.Range(0, 5).Select(i => Engine.MakePrefab(new GameObject("head" + i))).ToArray();
		controller.effect = new[] { Engine.MakePrefab(new GameObject("tapisEffect0")), Engine.MakePrefab(new GameObject("tapisEffect1")) };
		// Templates stay in the scene but inactive, so FindGameObjectWithTag skips them;
		// Instantiate copies activeSelf, so each copy stays hidden until the game activates it.
		controller.piece = Template("piece");
		controller.AMort = Template("mort");
		controller.AVictoir = Template("record");
		controller.polePrefab = PolePrefab();
		controller.poleRotationSpeed = 1;
		controller.poleOffset = new Vector3(1, 1, 0);
		controller.poleRotation = new Vector3(0, -90, 0);
		controller.poleImpulsionDelay = 1;
		controller.longueurMin = 1;
		controller.longueurMax = 2;
		controller.hauteurMin = 2;
		controller.hauteurMax = 4;
		controller.hauteurStartFailMin = 0.5f;
		controller.hauteurStartFailMax = 1.5f;
		controller.polevaulterRotationSpeed = 5;
		controller.timeToPickPole = 1;
		controller.accelerateurDePriseDePole = 2;
		controller.polePickSpeed = 2;
		controller.temps = 2;
		controller.interval = 0.2f;
		controller.hauteur = 5;
		controller.terrainMin = 0;
		controller.poleFrequency = 1;
		controller.polemaxHauteur = 0.1f;
		controller.tempsSalto = 0.45f;
		controller.taux = 1.01f;
		controller.delaySonCourse = 0.25f;
		controller.maxAngleWhenTargeting = 45;
		controller.stickToPoleOffset = new Vector3(-0.3f, 0, 0);
		controller.endStickToPoleOffset = new Vector3(-0.3f, 0.5f, 0);
		player.SetActive(true);
	}

	/// <summary>
	/// The parent is set before the position, so the world point, which is the parent's position
	/// plus its rotation applied to localPosition, is stored as a local offset. For example, level
	/// (20, 0, 0) with (0, 0.5, 0) gives (20, 0.5, 0). Setting the position first would leave the
	/// child at localPosition in world space, because changing the parent keeps the world position.
	/// </summary>
	static GameObject Child(GameObject parent, string name, Vector3 localPosition)
	{
		GameObject child = new GameObject(name);
		child.transform.parent = parent.transform;
		child.transform.position = parent.transform.position + parent.transform.rotation * localPosition;
		return child;
	}

	static GameObject Template(string name)
	{
		GameObject template = new GameObject(name);
		template.SetActive(false);
		return template;
	}

	/// <summary>
	/// IKStuckPole and faceToStick point at the pole's own children, so Instantiate points each
	/// copy's fields at that copy's children. The poleBone tag is how Play and the tests find the
	/// pole in play: MakePrefab removes this whole tree from the scene, so only a copy's bone can
	/// be found.
	/// </summary>
	static GameObject PolePrefab()
	{
		GameObject pole = new GameObject("pole");
		Pole script = pole.AddComponent<Pole>();
		pole.AddComponent<Animator>();
		pole.AddComponent<BoxCollider>();
		// This Material is not in the pole's tree, so every copy's renderer keeps the same
		// Material, and floats set on it are shared.
		Child(pole, "poleMesh", Vector3.zero).AddComponent<SkinnedMeshRenderer>().material = new Material { name = "poleMat" };
		Child(pole, "poleBone", new Vector3(0, 1, 0)).tag = "poleBone";
		script.IKStuckPole = Child(pole, "IKStuckPole", new Vector3(0, 0.8f, 0));
		script.faceToStick = Child(pole, "faceToStick", new Vector3(0, 1.2f, 0));
		return Engine.MakePrefab(pole);
	}

	/// <summary>
	/// Plays one step: hold, touch or wait N frames, or the player's (enter, exit) or the pole's
	/// (pole) trigger meeting an object with that tag; then prints the game's figures.
	/// </summary>
	public static void Play(string line)
	{
		// Text after '#' is dropped and runs of spaces are split, so "hold 20  # note" gives
		// [hold, 20]; a blank line returns without a frame or a print.
		string[] words = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
		{
			return;
		}
		// A second word that is not an integer gives -1, so "wait x" runs no frame but still sets
		// the input and prints.
		int frames = words.Length == 2 && int.TryParse(words[1], out int n) ? n : -1;
		switch (words.Length == 2 ? words[0] : "")
		{
			case "hold":
			case "touch":
			case "wait":
				// hold presses space with no touch, touch gives one touch without space, and wait
				// releases both. The input stays until the next of these steps, and GetKeyUp is
				// true on the first frame after a hold.
				Engine.SetInput(words[0] == "hold", words[0] == "touch" ? 1 : 0);
				for (int i = 0; i < frames; i++)
				{
					Engine.Frame();
				}
				break;
			case "enter":
				player.SendMessage("OnTriggerEnter", Contact(words[1]));
				break;
			case "exit":
				player.SendMessage("OnTriggerExit", Contact(words[1]));
				break;
			case "pole":
				// With no pole in play the ?. skips the message and the step only prints.
				GameObject.FindGameObjectWithTag("poleBone")?.transform.parent.gameObject.SendMessage("OnTriggerEnter", Contact(words[1]));
				break;
			default:
				Console.WriteLine("unknown step: " + line);
				return;
		}
		GameManager g = GameManager.instance;
		// Invariant formatting keeps '.' as the decimal sign; Time.time is frame × 0.02, so t=0.80
		// after 40 frames.
		Console.WriteLine(FormattableString.Invariant($"t={Time.time:F2} position={player.transform.position} score={g.score} travel={g.travel} salto={g.salto} totems={g.nbTotem} mats={g.nbMat} matsTouched={g.nbMatTouche} bumpers={g.nbBumper} gameOver={g.gameOver}"));
	}

	// An object with that tag, out of the lane, that stands only for the contact.
	static Collider Contact(string tag)
	{
		// Each call leaves one more object in the scene until Engine.Clear. Its unit box spans z
		// 9.5 to 10.5, away from the z = 0 line of the player, level and pole.
		GameObject contact = new GameObject(tag) { tag = tag };
		contact.transform.position = new Vector3(0, 0, 10);
		return contact.AddComponent<BoxCollider>();
	}
}
