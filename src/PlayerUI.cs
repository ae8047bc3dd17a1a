/*
 * Keeps the canvas facing the same way as the main camera.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerUI : MonoBehaviour {
	public Canvas canvas;

	void LateUpdate () {
		canvas.transform.rotation = Camera.main.transform.rotation;
	}
	
}
