using UnityEngine;

/// <summary>
/// The player's IK targets: while StuckToPole the hands hold IKStuckPole; the engine's animator
/// solves them.
/// </summary>
public class IKController : MonoBehaviour {

	public bool ikActive;
	public bool StuckToPole;
	public GameObject IKStuckPole;
	public GameObject poleBone;
}
