/*
 * Each frame after updates, while a target is set, eases this object's rotation toward a fixed
 * angle and its position toward the target.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour 
{
	public Transform target;
	public float speedMove;
	public float speedRotate;
	public Vector3 offset;
	public Vector3 angle;

	public void LateUpdate()
	{
		if (target != null) 
		{
			transform.eulerAngles = Vector3.Lerp (transform.eulerAngles,
				angle, 
				speedRotate * Time.deltaTime);
			
			// Offset is subtracted, so an offset of (0,-5,5) places the camera 5 above and 5
			// toward negative z.
			transform.position = Vector3.Lerp (transform.position, 
				target.position - offset,
				speedMove * Time.deltaTime);
		}
	}
}
