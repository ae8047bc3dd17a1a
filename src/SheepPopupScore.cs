/*
 * Score popup that faces the camera each frame, rises speedMove units per second and removes
 * itself after 1.5 seconds.
 */
using UnityEngine;

public class SheepPopupScore : MonoBehaviour {

	public float speedMove;

	void Start()
	{
		Destroy(gameObject, 1.5f);
	}

	void Update()
	{
		transform.rotation = Camera.main.transform.rotation;
		transform.Translate(Vector3.up * speedMove * Time.deltaTime);
	}
}
