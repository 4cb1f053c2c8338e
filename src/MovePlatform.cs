using UnityEngine;

/// <summary>
/// Moves its object with the world along x at backgroundSpeed times the world's speed, once temps
/// seconds have passed.
/// </summary>
public class MovePlatform : MonoBehaviour {

	public float backgroundSpeed;
	public float temps;

	void Update()
	{
		if (temps > 0)
		{
			temps -= Time.deltaTime;
			return;
		}
		transform.position += new Vector3(GameManager.instance.vitesse * backgroundSpeed * Time.deltaTime, 0, 0);
	}
}
