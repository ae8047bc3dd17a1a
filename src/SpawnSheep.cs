using UnityEngine;

/// <summary>
/// The title screen's decoration: spawns a sheep every deleySpawn seconds at a random place along
/// rangeX until CancelInvoke is called, and each one is removed after lifeTime seconds.
/// </summary>
public class SpawnSheep : MonoBehaviour {

	public GameObject sheepPref;
	public float deleySpawn;
	public float rangeX;
	public float lifeTime;

	void Start()
	{
		InvokeRepeating("Spawn", 0, deleySpawn);
	}

	void Spawn()
	{
		Vector3 position 	= transform.position + new Vector3(Random.Range(-rangeX, rangeX), 0, 0);
		GameObject sheep 	= (GameObject)Instantiate(sheepPref, position, transform.rotation);
		sheep.transform.SetParent(transform);
		Destroy(sheep, lifeTime);
	}
}
