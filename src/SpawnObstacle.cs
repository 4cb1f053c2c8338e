using UnityEngine;

/// <summary>
/// The obstacle spawner's switch: game over clears active so that no more obstacles come.
/// </summary>
public class SpawnObstacle : MonoBehaviour {

	public static bool active = true;
}
