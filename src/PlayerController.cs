/*
 * Drives a Unity pole-vault runner. A press swings the held pole down. Holding once the pole is
 * grounded charges a jump, and releasing launches the player along an AnimationCurve whose length
 * and height come from the charge time. Update sends each frame through pole handling, then to
 * flight, to a one-frame landing that scores saltos and passed zones, or to BumpTapis, which runs
 * the bumper arc after three safe-zone mat landings in a row. Coroutines handle the timed parts:
 * saltos, walking back to x = 0, picking up the next pole, pulling the player onto it and
 * footsteps. Scores and game-over state live on GameManager.instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerController : MonoBehaviour {

	/// <summary>
	/// Set true when EndTargetingTime launches and cleared by the landing branch of Update; it
	/// gates pole input and mat scoring.
	/// </summary>
	private bool enLAir;
	/// <summary>
	/// Set on each charging frame by TargetingTime, so a touch release only counts as a launch
	/// after a charge has begun; cleared at launch.
	/// </summary>
	private bool isPressed;
	private bool toucheTapis;
	/// <summary>
	/// Set by a "passZone" trigger and cleared on landing; a mat hit only advances nbTapisTouche
	/// while it is set.
	/// </summary>
	private bool onSafeZone;

	public int pointSaut = 100;
	public int pointTapis = 200;
	public int pointSalto = 100;
	public int pointPiece = 200;

	/// <summary>
	/// Seconds the current charge has been held; drives pole color, jump length and height, and the
	/// overcharge game over. Reset to 0 on landing.
	/// </summary>
	public float timer;

	/// <summary>
	/// Time into the current flight, used as the x of curve; flight continues while it is at most
	/// Longueur.
	/// </summary>
	public float timerExec;
	/// <summary>
	/// Maps flight time to player height; EndTargetingTime adds three keys and landing removes them
	/// all.
	/// </summary>
	public AnimationCurve curve;

	public float poleRotationSpeed;
	public Vector3 poleOffset;
	public Vector3 poleRotation;
	public float poleImpulsionDelay;

	/// <summary>
	/// Duration of the flight curve, in the same units as timerExec, set from the charge at launch.
	/// </summary>
	public float Longueur;

	public float longueurMax;
	public float longueurMin;

	public float hauteurMax;
	public float hauteurMin;

	public float polevaulterRotationSpeed;

	public float timeToPickPole;
	private float tempTimePickPole;

	public GameObject polePrefab;
	/// <summary>
	/// Full charge time, reset to poleImpulsionDelay in Awake and after each launch; 80% of it is
	/// the overcharge limit.
	/// </summary>
	public float timerSautPerche;

	private GameObject pole;
	private Animator poleAnimator;
	public GameObject poleBone;
	/// <summary>
	/// Pivot for the pole's tilt while charging, captured on the first charging frame.
	/// </summary>
	private Vector3 poleGroundCollisionPosition;

	/// <summary>
	/// Starting Euler rotation, restored on landing, after the bumper and during WalkBack.
	/// </summary>
	private Vector3 initialRotation;

	public static float test;

	private bool firstPole = true;

	/// <summary>
	/// Consecutive mat landings made after passing a zone; three trigger the bumper.
	/// </summary>
	private int nbTapisTouche;
	private float yInitial;

	/// <summary>
	/// Time into the bumper arc curveB, from 0 up to temps.
	/// </summary>
	private float timerB;

	public int temps;
	private bool active;

	public GameObject piece;

	private AnimationCurve curveB;

	/// <summary>
	/// Coins are laid out starting this many intervals before the arc's midpoint.
	/// </summary>
	private const int DIVISE = 3;

	public float interval;

	public int hauteur;

	private float intervalUse;

	public float terrainMin;

	public bool tapisJackpot;

	public Animator playerAnimator;
	public IKController playerIKController;

	public float poleFrequency;
	public float polemaxHauteur;

	private bool isSalto;
	public float tempsSalto;
	private float tempsSaltoCoroutine;
	public float TempsMonter;

	public float taux;

	/// <summary>
	/// 1 for an obstacle hit, 2 for touching ground mid-salto, 3 for overcharging the pole.
	/// </summary>
	private int typeGameOver;

	/// <summary>
	/// Set by GeneratePole and cleared at launch; Update only swings a pole down while it is set.
	/// </summary>
	private bool poleGenerated;

	private Pole poleScript;
	private bool canSalto;

	private bool planterPerche_son;
	private bool son_step;

	public float delaySonCourse;

	public float maxAngleWhenTargeting;

	public SkinnedMeshRenderer skin_renderer;
	public Material[] skin_material;

	public GameObject bone_head;
	public GameObject[] skin_head;

	public float hauteurStartFailMin;
	public float hauteurStartFailMax;

	public Vector3 pivotOffset;

	/// <summary>
	/// Points per salto added on landing: two saltos give 4.
	/// </summary>
	private const int POINT_SALTO = 2;

	private Material poleMat;

	/// <summary>
	/// Empty child placed one unit above the player at setup; saltos rotate the player around it.
	/// </summary>
	private GameObject tempRotObject;

	/// <summary>
	/// Runs after Awake, so the pole is created only once counters and timerSautPerche are set.
	/// </summary>
	void Start()
	{
		GeneratePole();
		SetTempRotationObject();
	}

	private void SetTempRotationObject()
	{
		tempRotObject = new GameObject("tempRotObject");

		tempRotObject.transform.parent = this.transform;
		tempRotObject.transform.position = new Vector3(transform.position.x, (transform.position.y)+1, 0.0f);
	}

	/// <summary>
	/// Resets per-game counters on GameManager, applies the saved skin, clears jump state and
	/// starts the footstep loop. poleImpulsionDelay must be non-zero, since it later divides the
	/// tilt rate and, through timerSautPerche, the color and jump ratios.
	/// </summary>
	void Awake()
    {
		GameManager.instance.saltoTotaux = 0;
		GameManager.instance.nbMat = 0;
		GameManager.instance.nbBumper = 0;
		GameManager.instance.nbMatTouche = 0;
		GameManager.instance.SaveDataNbGame();
		GameManager.instance.nbTotem = 0;

		PutSkin();

		canSalto = false;
		onSafeZone = false;
		enLAir = false;
		nbTapisTouche = 0;
		toucheTapis = false;
		isPressed = false;
		curve = new AnimationCurve();
		timer = 0;
		Longueur = 0;
		timerExec = 0;
		timerSautPerche = poleImpulsionDelay;
		initialRotation = transform.rotation.eulerAngles;

		tapisJackpot = false;
		timerB = 0;
		curveB = new AnimationCurve();
		active = false;

		planterPerche_son = true;

		son_step = true;
		StartCoroutine("SonRun");
	}

    // Update is called once per frame
    void Update()
    {
		// Makes the three pole blocks below exclusive: at most one of press, release or swing-back
		// acts per frame.
		bool poleHandled = false;
		if (!GameManager.instance.gameOver && !tapisJackpot)
		{
			if ((Input.touchCount == 1 || Input.GetKey(KeyCode.Space)))
			{
				// While held and grounded, isInHand is cleared every frame. Until the pole reports
				// ground contact it swings down around the player at 90 × poleRotationSpeed
				// degrees per second; after that the press charges the jump.
				if (!enLAir && poleScript != null)
				{
					poleScript.isInHand = false;
					if (!poleScript.hasTouchedTHeGround && !poleScript.isInHand && !poleScript.isPicking && poleGenerated)
					{
						pole.transform.RotateAround(transform.position, Vector3.forward, -90 * Time.deltaTime * poleRotationSpeed);
					}
					else if (poleScript.hasTouchedTHeGround)
					{
						TargetingTime();
					}
					poleHandled = true;
				}
			}
		}
		if (!poleHandled && !GameManager.instance.gameOver && poleScript != null && !tapisJackpot)
		{
			// A touch release counts only after charging set isPressed; Space counts on its key-up
			// frame. Launching needs the pole grounded.
			if ((Input.touchCount == 0 && isPressed) || Input.GetKeyUp(KeyCode.Space))
			{
				if (!enLAir && poleScript.hasTouchedTHeGround)
				{
					EndTargetingTime();
					poleHandled = true;
				}
			}
		}
		// With no input, a pole not yet grounded swings back up until its rotation's quaternion x
		// reaches that of poleRotation, unless it is being picked up or has hit an obstacle.
		if (!poleHandled && !GameManager.instance.gameOver && !tapisJackpot && poleScript != null && !enLAir && !poleScript.hasTouchedTHeGround)
		{
			if (pole.transform.rotation.x < Quaternion.Euler(poleRotation).x && !poleScript.isPicking && !poleScript.hasTouchedObstacle)
			{
				pole.transform.RotateAround(transform.position, Vector3.forward, 90 * Time.deltaTime * poleRotationSpeed);
			}
		}
		// Flight lasts while timerExec ≤ Longueur. Before the first jump both are 0, so this runs
		// for one frame, and later frames fall through to BumpTapis.
		if (!GameManager.instance.gameOver && timerExec <= Longueur)
		{
			// A salto needs canSalto, which waitSalto sets 0.1 s after flight starts, and pole ==
			// null, which EndTargetingTime ensures.
			if (!isSalto && canSalto)
			{
				if (Input.GetKeyDown(KeyCode.Space) || Input.touchCount == 1)
				{
					if (pole == null)
					{
						GameManager.instance.hauteurDebutSalto = this.transform.position.y;
						if (enLAir)
						{
							StartCoroutine("Salto");
						}
					}
				}
			}
			else if (!canSalto)
			{
				StartCoroutine("waitSalto");
			}
			// hasJumped stays true from launch until the next charge begins.
			if (hasJumped)
			{
				playerHasJumped();
			}

			timerExec += Time.deltaTime;
		}
		else if (!GameManager.instance.gameOver && enLAir)
		{
			// Runs on the first frame after timerExec passes Longueur. While a bumper is pending,
			// WalkBack is not started, so BumpTapis can run the arc from here.
			if (!tapisJackpot)
			{
				playerAnimator.SetBool("HasTouchedGround", true);
				transform.rotation = Quaternion.Euler(initialRotation);
				StartCoroutine("WalkBack");
			}
			
			// The land sound is skipped on a mat, which OnTriggerEnter flags and OnTriggerExit
			// clears.
			if (!toucheTapis) {
				SoundManager.instance.Play(SoundManager.instance.land, SoundManager.instance.FXAudioSource);
			}

			enLAir = false;
			canSalto = false;
			onSafeZone = false;
			timer = 0;

			// Example: 2 saltos and 3 passed zones with pointSaut 100 add 2×2 + 100×3 = 304
			// points. salto and travel then reset for the next jump.
			GameManager.instance.score += POINT_SALTO * GameManager.instance.salto;

			GameManager.instance.saltoTotaux += GameManager.instance.salto;

			Dictionary<string, object> props = new Dictionary<string, object>
			{
				{"nombre de salto par saut", GameManager.instance.salto}
			};
			AmplitudeHelper.Instance.LogEvent("nombre de salto", props);

			GameManager.instance.salto = 0;

			if (GameManager.instance.travel > 0)
			{
				GameManager.instance.score += pointSaut * GameManager.instance.travel;
				GameManager.instance.nbTotem += GameManager.instance.travel;

				GameManager.instance.nbMat += GameManager.instance.travel;
				GameManager.instance.travel = 0;

			}

			// Keys are removed from the last index down so the remaining indices stay valid,
			// leaving curve empty for the next launch.
			if (curve.length > 0)
			{
				for (int i = curve.length - 1; i >= 0; i--)
				{
					curve.RemoveKey(i);
				}
			}
		}
		else
		{
			BumpTapis();
		}
	}

	/// <summary>
	/// Sets the player's height from curve at the current flight time. Past the midpoint, or during
	/// a salto, timerExec is also multiplied by taux each frame, so a taux above 1 shortens what
	/// remains. After a quarter of the flight, the player eases back toward initialRotation unless
	/// spinning.
	/// </summary>
	void playerHasJumped()
	{
		if (timerExec <= Longueur / 2 && !isSalto)
		{
			transform.position = new Vector3(transform.position.x, curve.Evaluate(timerExec), 0);
		}
		else
		{
			transform.position = new Vector3(transform.position.x, curve.Evaluate(timerExec), 0);
			timerExec *= taux;
		}
		if (!isSalto && timerExec > Longueur / 4)
		{
			transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(initialRotation), polevaulterRotationSpeed * Time.deltaTime);
		}
	}

    /// <summary>
    /// Creates the next pole and wires it to this player. The first pole appears at poleOffset
    /// already in hand. Later ones appear lying at a fixed point with their collider off and are
    /// raised by pickPole. Nothing happens once the game is over.
    /// </summary>
    private void GeneratePole()
    {
		if (!GameManager.instance.gameOver)
		{
			if (firstPole)
			{
				firstPole = false;
				pole = Instantiate(polePrefab, poleOffset, Quaternion.Euler(poleRotation));
				poleScript = pole.GetComponent<Pole>();
				poleScript.isInHand = true;
			}
			else
			{
				pole = Instantiate(polePrefab, new Vector3(3.8f, 0,-0.22f), Quaternion.Euler(new Vector3(90,-90,0)));
				pole.GetComponent<BoxCollider>().enabled = false;
				poleScript = pole.GetComponent<Pole>();
				StartCoroutine("pickPole");
			}
			poleMat = pole.GetComponentInChildren<Renderer>().material;
			poleScript.rotationSpeed = poleRotationSpeed;
			poleScript.playerInstance = this;
			// The tag lookup finds the new pole's bone because EndTargetingTime untags the old one
			// while that pole lingers for 4 s.
			poleBone = GameObject.FindGameObjectWithTag("poleBone");
			poleAnimator = pole.GetComponent<Animator>();
			pole.GetComponent<Pole>().poleFrequency = poleFrequency;
			pole.GetComponent<Pole>().maxHauteur = polemaxHauteur;
			pole.GetComponent<Pole>().initialPosition = poleOffset;

			poleGenerated = true;

			playerIKController.ikActive = false;
		}	
	}

	/// <summary>
	/// Runs each frame the press is held with the pole grounded. The first frame, while jumpReady
	/// is false, stops footsteps, latches the player to the pole for IK and animation, and starts
	/// RotatePersoPrepareJump. Every frame then advances timer, recolors the pole and tilts it.
	/// </summary>
	private void TargetingTime()
	{
		if(son_step)
		{
			son_step = false;
			StopCoroutine("SonRun");
		}

		if (planterPerche_son) {
			SoundManager.instance.Play (SoundManager.instance.stickpole, SoundManager.instance.FXAudioSource);
			planterPerche_son = false;
		}

		if (!jumpReady)
		{
			jumpReady = true;

			playerIKController.IKStuckPole = poleScript.IKStuckPole;
			playerIKController.StuckToPole = true;

			poleGroundCollisionPosition = pole.transform.position;

			playerAnimator.SetBool("IsLaunching", true);

			hasJumped = false;
			poleAnimator.SetBool("HasJumped", false);
			poleAnimator.SetBool("JumpReady", true);
			playerAnimator.SetBool("HasJumped", false);
			playerAnimator.SetBool("HasTouchedGround", false);

			// Started once a charge, after hasJumped is cleared, so one routine moves the player.
			StartCoroutine("RotatePersoPrepareJump");
		}

		isPressed = true;
		ChangePoleColor();
		timer += Time.deltaTime;

		// The pole tilts about its ground point until 80% of timerSautPerche. Holding past that
		// ends the game: with timerSautPerche 2, that happens after 1.6 s.
		if (!GameManager.instance.gameOver && timer < timerSautPerche - (timerSautPerche / 5))
		{
			pole.transform.RotateAround(poleGroundCollisionPosition, Vector3.forward, -(maxAngleWhenTargeting / poleImpulsionDelay) * Time.deltaTime * poleRotationSpeed);
		}

		if (timer > timerSautPerche - (timerSautPerche / 5))
		{
			typeGameOver = 3;
			GameOver();
		}
	}

	/// <summary>
	/// Feeds two shader floats from the charge. With timerSautPerche 2.1 the split is at 1 s. At
	/// 0.5 s, _Lerp1 is 0.5 and _Lerp2 is 0. At 1.5 s, _Lerp1 is about 0.71 and _Lerp2 is 1.
	/// </summary>
	private void ChangePoleColor()
	{
		if (!hasJumped)
		{
			if (timer < timerSautPerche / 2.1f)
			{
				poleMat.SetFloat("_Lerp1", timer / (timerSautPerche / 2.1f));
				poleMat.SetFloat("_Lerp2", 0f);
			}
			else
			{
				poleMat.SetFloat("_Lerp1", timer / timerSautPerche);
				poleMat.SetFloat("_Lerp2", 1f);
			}
		}
	}

	/// <summary>
	/// Launches from a charge of timer seconds. The first call per charge releases the pole, which
	/// drifts with the obstacles and is destroyed after 4 s, and clears every reference to it.
	/// curve then gets start, peak and landing keys, and flight restarts at timerExec 0.
	/// </summary>
	private void EndTargetingTime()
	{
		planterPerche_son = true;
		SoundManager.instance.Play (SoundManager.instance.jump, SoundManager.instance.FXAudioSource);

		Dictionary<string, object> props = new Dictionary<string, object>
		{
			{"temps de chargement", timer}
		};
		AmplitudeHelper.Instance.LogEvent("timing saut", props);

		if (!hasJumped)
		{
			hasJumped = true;

			poleGenerated = false;
			// Example: longueurMin 2, longueurMax 4 and timer 0.5 of timerSautPerche 2 give t =
			// 0.25 and Longueur 2.5.
			Longueur = Mathf.Lerp(longueurMin, longueurMax, timer / timerSautPerche);

			transform.parent = null;

			playerIKController.StuckToPole = false;
			playerIKController.ikActive = false;
			playerIKController.poleBone = null;

			playerAnimator.SetBool("HasJumped", true);
			playerAnimator.SetBool("IsLaunching", false);

			jumpReady = false;
			poleAnimator.SetBool("JumpReady", false);
			poleAnimator.SetBool("HasJumped", true);

			MovePlatform movePlatform = pole.AddComponent<MovePlatform>();
			movePlatform.backgroundSpeed = GameManager.instance.vitesseObstacle;
			Destroy(pole, 4f);
			pole = null;
			// Untagging keeps later tag lookups from finding this pole's parts before it is
			// destroyed.
			poleBone.tag = "Untagged";
			poleScript.faceToStick.tag = "Untagged";
			poleScript.IKStuckPole.tag = "Untagged";
			poleBone = null;
			poleScript = null;
			timerSautPerche = poleImpulsionDelay;
		}

		// A charge under half of timerSautPerche gives a full jump peaking at Longueur/2. A longer
		// charge, up to the 80% limit, shrinks Longueur from half toward a sixth. With t = 0.6,
		// min 2 and max 4, Longueur is 3.2 and then Lerp(1.6, 0.53, 0.6) ≈ 0.96, while the peak
		// falls from hauteurStartFailMax toward hauteurStartFailMin.
		if (timer < timerSautPerche / 2)
		{
			curve.AddKey(Longueur / 2, Mathf.Lerp(hauteurMin, hauteurMax, timer/timerSautPerche));
			curve.AddKey(Longueur, 0);
		}
		else
		{
			Longueur = Mathf.Lerp(Longueur / 2, Longueur / 6, timer / timerSautPerche);
			curve.AddKey(Longueur / 2, Mathf.Lerp(hauteurStartFailMax, hauteurStartFailMin, timer/timerSautPerche));
			curve.AddKey(Longueur, 0);
		}
		enLAir = true;
		isPressed = false;
		// The start key is the current height, so flight begins where the player stands.
		curve.AddKey(0, transform.position.y);
		timerExec = 0;
		
	}
	

    /// <summary>
    /// Mats score only in flight and feed the bumper count. Obstacles always end the game; the
    /// ground ends it only mid-salto. Coins score, and pass zones add travel and are checked
    /// against the saved totem record.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "tapis" && enLAir)
        {
			if (effect != null)
			{
				GameObject g = Instantiate(effect[GameManager.instance.worldType], transform.position, Quaternion.identity);
				MovePlatform movePlatform = g.AddComponent<MovePlatform>();
				movePlatform.backgroundSpeed = GameManager.instance.vitesseObstacle;
				Destroy(g, 4);
			}
            
            GameManager.instance.score += pointTapis;

            toucheTapis = true;
            if (onSafeZone == true)
            {
                nbTapisTouche++;
            }
            else
            {
                nbTapisTouche = 0;
            }

            // Example: passing a zone and landing on a mat on three jumps in a row sets
            // tapisJackpot. A mat landing without a zone resets the count to 0.
            if (nbTapisTouche == 3)
            {
                tapisJackpot = true;
                nbTapisTouche = 0;
            }

			GameManager.instance.nbMatTouche ++;
        }
        else if (other.gameObject.tag == "obstacle")
        {
			
			Dictionary<string, object> props = new Dictionary<string, object>
			{
				{"taille totem", other.transform.localScale.y},
	            {"Hauteur joueur", transform.position.y},
				{"Xpos du joueur", transform.position.x},
				{"Monde", GameManager.instance.worldType},
				{"Score", GameManager.instance.score},
				{"perche en main", poleScript != null ? poleScript.isInHand : false}
			};
			AmplitudeHelper.Instance.LogEvent("obstacle percuté", props);

			typeGameOver = 1;
            GameOver();
        }
        else if (other.gameObject.tag.Equals("ground") && isSalto)
        {
            typeGameOver = 2;
            GameOver();
        }
        else if (other.gameObject.tag.Equals("piece"))
        {
            GameManager.instance.score += pointPiece;
        }
        else if (other.gameObject.tag.Equals("passZone"))
        {
            onSafeZone = true;
            GameManager.instance.travel += 1;

			// nbTotem grows only when a jump or bumper ends, so the marker appears for each zone
			// passed once an earlier jump has already beaten the saved total.
			if (GameManager.instance.nbTotem > Sauvegarde.instance.save.totalTotem)
			{
				GameObject record = Instantiate(AVictoir, this.transform.position, Quaternion.identity);
				MovePlatform movePlatform = record.AddComponent<MovePlatform>();
				movePlatform.backgroundSpeed = GameManager.instance.vitesseObstacle;
				record.SetActive(true);
				Destroy(record, 4f);
			}

			// Fires when this zone brings the pending count one past the record: totalTotem 10,
			// nbTotem 9 and travel now 2 give 11.
			if (GameManager.instance.travel + GameManager.instance.nbTotem == Sauvegarde.instance.save.totalTotem + 1)
			{
				SoundManager.instance.Play(SoundManager.instance.nearRecord,SoundManager.instance.FXAudioSource);
			}
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "tapis")
        {
            toucheTapis = false;
        }
    }

    /// <summary>
    /// The first frame with tapisJackpot builds curveB (terrainMin at 0, hauteur at temps/2,
    /// terrainMin at temps), lays five coins, allows saltos and clears obstacles ahead. The player
    /// then follows curveB until timerB reaches temps. The last frame scores like a landing and
    /// starts WalkBack.
    /// </summary>
    void BumpTapis()
    {
        if (!GameManager.instance.gameOver)
        {
            if (tapisJackpot && active == false)
            {
                curveB.AddKey(0, terrainMin);
                curveB.AddKey(temps / 2, hauteur);
                curveB.AddKey(temps, terrainMin);

                // temps is an int, so temps/2 truncates (5 gives 2). The coins sit at temps/2
                // offset by −2 to +2 intervals: temps 4 and interval 0.3 give 1.4, 1.7, 2.0, 2.3
                // and 2.6.
                intervalUse = (temps/2) - (DIVISE*interval);

                for (int i = 0; i < 5; i++)
                {
                    intervalUse += interval;
                    // Each coin is set ahead by |vitesse| times its curve time and half a unit
                    // above the arc.
                    GameObject obj = Instantiate(piece, new Vector3(transform.position.x + Mathf.Abs(GameManager.instance.vitesse) * intervalUse, curveB.Evaluate(intervalUse) + 0.5f, 0), Quaternion.identity);
                    obj.tag = "piece";
                    MovePlatform movePlatform = obj.AddComponent<MovePlatform>();
                    movePlatform.temps = 0;
                    movePlatform.backgroundSpeed = 1;
                    obj.SetActive(true);
                }
                
                active = true;
                canSalto = true;
                DestroyFrontObstacles();
            }

            if (active && timerB < temps)
            {
                if (!isSalto && canSalto)
                {
                    if (Input.GetKeyDown(KeyCode.Space) || Input.touchCount == 1)
                    {
                        if (!jumpReady && pole == null)
                        {
                            GameManager.instance.hauteurDebutSalto = this.transform.position.y;
                            StartCoroutine("Salto");
                        }
                    }
                }
                transform.position = new Vector3(transform.position.x, curveB.Evaluate(timerB), transform.position.z);
                timerB += Time.deltaTime;            
            }
            else if (active && timerB >= temps)
            {
				playerAnimator.SetBool("HasTouchedGround", true);
				canSalto = false;
                transform.position = new Vector3(transform.position.x, curveB.Evaluate(temps), transform.position.z);
                active = false;
				// Removes the three keys added at the start, highest index first, so the next
				// bumper begins with an empty curve.
				for (int i = 2; i >= 0; i--)
                {
                    curveB.RemoveKey(i);
                }

                GameManager.instance.score += pointSaut * GameManager.instance.travel;
                GameManager.instance.nbTotem += GameManager.instance.travel;
                GameManager.instance.saltoTotaux += GameManager.instance.salto;
                GameManager.instance.score += POINT_SALTO * GameManager.instance.salto;

				Dictionary<string, object> props = new Dictionary<string, object>
				{
					{"nombre de salto par saut", GameManager.instance.salto}
				};
				AmplitudeHelper.Instance.LogEvent("nombre de salto", props);


				GameManager.instance.travel = 0;
                GameManager.instance.salto = 0;
				GameManager.instance.nbBumper++;
                

                if (!GameManager.instance.gameOver)
                {
                    StartCoroutine("WalkBack");
                }

                timerB = 0;
                tapisJackpot = false;
                onSafeZone = false;
                transform.rotation = Quaternion.Euler(initialRotation);
            }
        }
    }

    /// <summary>
    /// Casts from (0, 0.5, 0) along (100, 0.5, 0), close to +x, for 100 units. It destroys the
    /// "level"-tagged parent of every hit except the player.
    /// </summary>
    void DestroyFrontObstacles()
    {
        RaycastHit[] hits = Physics.RaycastAll(new Vector3(0, 0.5f,0), new Vector3(100, 0.5f, 0), 100);

        foreach (RaycastHit hit in hits)
        {
            if (hit.collider.gameObject.tag != "player" && hit.collider.gameObject.transform.parent != null && hit.collider.gameObject.transform.parent.tag == "level")
            {
                Destroy(hit.collider.gameObject.transform.parent.gameObject);
            }
        }
    }

    /// <summary>
    /// Shows a death marker for 1 s, freezes the player animation and logs the run totals. It then
    /// stops world speed and spawning, saves, sets gameOver and calls EndGame a second later.
    /// scorePremierePartie is set only while it is 0.
    /// </summary>
    void GameOver()
    {
		GameObject mort = Instantiate(AMort, this.transform.position, Quaternion.identity);
		mort.SetActive(true);
		Destroy(mort, 1f);

		if (GameManager.instance.scorePremierePartie == 0)
		{
			GameManager.instance.scorePremierePartie = GameManager.instance.score;
		}
		playerAnimator.speed = 0;

		Dictionary<string, object> props = new Dictionary<string, object>
		{
			{"totem passés", GameManager.instance.nbTotem},
			{"nombre de piece recuperer dans la partie", GameManager.instance.piece},
			{"nombre total de salto au cours d'une partie", GameManager.instance.saltoTotaux},
			{"nombre total de tapis passés", GameManager.instance.nbMat},
			{"nombre total de tapis pris par le joueur", GameManager.instance.nbMatTouche},
			{"nombre de bumper theorique", GameManager.instance.nbMat / 3},
			{"nombre de bumper executés par le joueur", GameManager.instance.nbBumper},
			{"mort en salto", isSalto},
			{"score", GameManager.instance.score},
			{"score de la premiere partie", GameManager.instance.scorePremierePartie},
			{"envirronement de deces", GameManager.instance.worldType}
		};
		AmplitudeHelper.Instance.LogEvent("Game Over", props);

		GameManager.instance.vitesse = 0;
		SpawnObstacle.active = false;
        
        switch (typeGameOver)
        {
            case 1:
                break;
            case 2:
                break;
            case 3:
                break;
            default:
                break;
        }

		GameManager.instance.SaveDataJ();
		GameManager.instance.SaveDataTotemTotal();

		GameManager.instance.gameOver = true;
		StopCoroutine("SonRun");
        StartCoroutine("waitingGameOver");
    }

    IEnumerator waitingGameOver()
    {
        yield return new WaitForSeconds(1);
        GameManager.instance.EndGame();
    }

    /// <summary>
    /// Spins the player a full turn around tempRotObject in tempsSalto seconds; tempsSalto 0.5
    /// gives 720 degrees per second. The animator flag drops for the last 0.3 s. When at most one
    /// frame remains, a salto is counted if the x Euler angle is above 0.
    /// </summary>
    IEnumerator Salto()
    {
        isSalto = true;
        tempsSaltoCoroutine = tempsSalto;
		playerAnimator.SetBool("Salto",true);

		while (true)
        {

			if(tempsSaltoCoroutine <= 0.3f){
				playerAnimator.SetBool("Salto",false);
			}
			if (tempsSaltoCoroutine <= Time.deltaTime)
            {
                if (transform.rotation.eulerAngles.x > 0)
                {
					isSalto = false;
                    GameManager.instance.salto++;

					Dictionary<string, object> props = new Dictionary<string, object>
					{
						{"hauteur du debut du salto", GameManager.instance.hauteurDebutSalto}
					};
					AmplitudeHelper.Instance.LogEvent("hauteur du salto", props);

					StopCoroutine("Salto");
					yield return null;
					continue;
				}

			}
            
            if(transform.rotation.eulerAngles.x < 0 && tempsSaltoCoroutine > tempsSalto / 2)
            {
                transform.rotation = Quaternion.Euler(initialRotation);
            }
            else if (timerExec <= Longueur / 2)
            {
                transform.RotateAround(tempRotObject.transform.position, Vector3.back,  (360 / tempsSalto) * Time.deltaTime);
            }
            else
            {
                transform.RotateAround(tempRotObject.transform.position, Vector3.back, (360 / tempsSalto) * Time.deltaTime);
            }
            tempsSaltoCoroutine -= Time.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Enables salto input a tenth of a second after it starts.
    /// </summary>
    IEnumerator waitSalto()
    {
        yield return new WaitForSeconds(0.1f);
        canSalto = true;
    }

	bool walkBack;

    /// <summary>
    /// Moves along x by vitesse × vitesseObstacle per second until x is 0 or less, easing rotation
    /// back. It then snaps to the origin and spawns the next pole. delay is x / 0.5, so from x = 3
    /// the rotation blend reaches 1 after 6 s.
    /// </summary>
    IEnumerator WalkBack(){
		walkBack = true;
        float timer = 0;
        float dist = transform.position.x;
        float delay = dist / 0.5f;
        while (true){
            if (transform.position.x > 0){
                transform.position += new Vector3(GameManager.instance.vitesse * GameManager.instance.vitesseObstacle * Time.deltaTime, 0, 0);
               transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(initialRotation), timer/ delay);
            }else{
                transform.position = Vector3.zero;
                transform.rotation = Quaternion.Euler(initialRotation);
                GeneratePole();
				walkBack = false;
				StopCoroutine("WalkBack");
            }
            timer += Time.deltaTime;
            yield return null;
        }
    }

	public float accelerateurDePriseDePole;

	/// <summary>
	/// Until tempTimePickPole, which advances at accelerateurDePriseDePole times real time, reaches
	/// timeToPickPole, the pole lerps toward poleOffset and turns about x at 7.5 × polePickSpeed
	/// degrees per second. It then snaps to its held pose, enables its collider, is marked in hand,
	/// and footsteps resume.
	/// </summary>
	IEnumerator pickPole(){
        poleScript.isPicking = true;
		tempTimePickPole = 0f;
        float poleSpeedMulitplier = 7.5f * polePickSpeed;

        while (true)
        {
            // isPicking is reasserted each frame, so Update's pole swings stay blocked until
            // pickup ends.
            if(!poleScript.isPicking){
                poleScript.isPicking = true;
            }

			if (tempTimePickPole < timeToPickPole)
			{
				if (pole.transform.position.y < poleOffset.y)
				{
					pole.transform.position = Vector3.Lerp(pole.transform.position, poleOffset, polePickSpeed * Time.deltaTime);
				}

				if (pole.transform.rotation.x < Quaternion.Euler(poleRotation).x)
				{
					pole.transform.Rotate(Vector3.right * poleSpeedMulitplier * Time.deltaTime);
				}
			}
			else
			{
				pole.transform.rotation = Quaternion.Euler(poleRotation);
				pole.transform.position = poleOffset;
				pole.GetComponent<BoxCollider>().enabled = true;
				StopCoroutine("pickPole");
				poleScript.isPicking = false;
				pole.GetComponent<Pole>().isInHand = true;

				if(!son_step)
				{
					son_step = true;
					StartCoroutine("SonRun");
				}
			}
            tempTimePickPole += Time.deltaTime * accelerateurDePriseDePole;
            yield return null;
        }
    }

	public float polePickSpeed;

	public Vector3 stickToPoleOffset;
	public Vector3 endStickToPoleOffset;

	/// <summary>
	/// For the first half of timerSautPerche, slerps the player from its start to poleBone plus
	/// stickToPoleOffset. Afterwards it records its position once and slerps to poleBone plus
	/// endStickToPoleOffset over another half, while turning toward yaw 90. It stops once hasJumped
	/// is set.
	/// </summary>
	IEnumerator RotatePersoPrepareJump()
	{
		Vector3 tempsPos = transform.position;
		Vector3 tempsPos2 = Vector3.zero;
		bool done = false;
		
		float timer2 = 0;
		while (true)
		{
			if (!hasJumped)
			{
				if (timer > timerSautPerche / 2)
				{
					if(!done)
					{
						tempsPos2 = transform.position;
						done = true;
					}
					transform.position = Vector3.Slerp(tempsPos2, poleBone.transform.position + endStickToPoleOffset, timer2 / (timerSautPerche / 2f));
					timer2 += Time.deltaTime;
				}
				else
				{
					tempsPos2 = transform.position;
					transform.position = Vector3.Slerp(tempsPos, poleBone.transform.position + stickToPoleOffset, timer / (timerSautPerche / 2f));
				}
				transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(new Vector3(0, 90, 0)), (timer / timerSautPerche) * Time.deltaTime);
			}
			else
			{
				StopCoroutine("RotatePersoPrepareJump");
			}
			yield return null;
		}
	}

	/// <summary>
	/// Each loop waits delaySonCourse twice, so steps sound every 2 × delaySonCourse seconds; after
	/// game over it only waits.
	/// </summary>
	IEnumerator SonRun()
	{
		while(true)
		{
			if(!GameManager.instance.gameOver)
			{
				SoundManager.instance.Play (SoundManager.instance.footSteps [Random.Range (0, SoundManager.instance.footSteps.Length)], SoundManager.instance.FXAudioSource);
				yield return new WaitForSeconds (delaySonCourse);
			}
            yield return new WaitForSeconds (delaySonCourse);
		}
	}
    void OnDestroy()
    {
		AmplitudeHelper.Instance.EndSession ();
	}

	/// <summary>
	/// Uses saved skin index 0 to 8 as the body material. Skins 2, 3, 4, 7 and 8 also attach
	/// skin_head[0] to [4] to the head bone. Any other index leaves the look unchanged.
	/// </summary>
	void PutSkin()
	{
		for(int i=0;i<9;i++)
		{
			if(Sauvegarde.instance.save.active_skin == i)
			{
				skin_renderer.material = skin_material[i];

				Dictionary<string,object> props = new Dictionary<string,object>{
					{"type de skin",skin_material[i].name}
				};
				AmplitudeHelper.Instance.LogEvent("skin",props);

				switch(i)
				{
				case 2:
					GameObject g = Instantiate (skin_head [0], bone_head.transform.position, skin_head [0].transform.rotation);
					g.transform.parent = bone_head.transform;
					break;
				case 3:
					GameObject g1 = Instantiate (skin_head [1], bone_head.transform.position, skin_head [1].transform.rotation);
					g1.transform.parent = bone_head.transform;
					break;
				case 4:
					GameObject g2 = Instantiate (skin_head [2], bone_head.transform.position, skin_head [2].transform.rotation);
					g2.transform.parent = bone_head.transform;
					break;
				case 7:
					GameObject g3 = Instantiate (skin_head [3], bone_head.transform.position, skin_head [3].transform.rotation);
					g3.transform.parent = bone_head.transform;
					break;
				case 8:
					GameObject g4 = Instantiate (skin_head [4], bone_head.transform.position, skin_head [4].transform.rotation);
					g4.transform.parent = bone_head.transform;
					break;
				}

				break;
			}
		}
	}

	public GameObject AVictoir;
	public GameObject AMort;


	/// <summary>
	/// hasJumped is true from launch until the next charge; jumpReady is true from the first
	/// charging frame until launch.
	/// </summary>
	bool hasJumped;
	bool jumpReady;

	/// <summary>
	/// Mat hit effects, indexed by GameManager.instance.worldType.
	/// </summary>
	public GameObject[] effect;
}
