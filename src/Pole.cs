using UnityEngine;

/// <summary>
/// The pole's state, set by the player that holds it; its trigger tells when it meets the ground
/// or an obstacle.
/// </summary>
public class Pole : MonoBehaviour {

	public bool isInHand;
	public bool isPicking;
	public bool hasTouchedTHeGround;
	public bool hasTouchedObstacle;

	public float rotationSpeed;
	public PlayerController playerInstance;
	public float poleFrequency;
	public float maxHauteur;
	public Vector3 initialPosition;

	public GameObject IKStuckPole;
	public GameObject faceToStick;

	void OnTriggerEnter(Collider other)
	{
		if (other.gameObject.tag == "ground")
		{
			hasTouchedTHeGround = true;
		}
		else if (other.gameObject.tag == "obstacle")
		{
			hasTouchedObstacle = true;
		}
	}
}
