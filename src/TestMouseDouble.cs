/*
 * Flags a double click: isDouble is set when a left press comes within 0.5 s of the previous
 * press, and cleared on release.
 */
using UnityEngine;

public class TestMouseDouble : MonoBehaviour {

	private float grapTime;										
	public bool isDouble;										

	void Update ()
	{
		if(Input.GetMouseButtonDown(0))
		{
			if(Time.time - grapTime <= 0.5f)
			{
				isDouble = true;
			}
			grapTime = Time.time;
		}

		if(Input.GetMouseButtonUp(0))
		{
			isDouble = false;
		}
	}
}
