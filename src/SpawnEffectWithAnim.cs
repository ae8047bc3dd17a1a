/*
 * Spawns the effect prefab at the given list index at its spawn point and destroys it after that
 * entry's delay in seconds.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpawnEffectWithAnim : MonoBehaviour {

	public List<Effect> effectList  = new List<Effect>();		

	[System.Serializable]
	public class Effect
	{
		public GameObject prefab;
		public Transform pointSpawn;
		public float deleyDestroy;
		public bool isParent;

	}

	public void CallEffect(int index)
	{
		GameObject effe 		= (GameObject)Instantiate(effectList[index].prefab ,effectList[index].pointSpawn.position,effectList[index].pointSpawn.rotation);
		if(effectList[index].isParent)
		{
			// A parented effect follows the spawn point, and zeroing its local position keeps it
			// exactly on it.
			effe.transform.SetParent(effectList[index].pointSpawn);
			effe.transform.localPosition = Vector3.zero;
		}
		Destroy(effe , effectList[index].deleyDestroy);
	}
}
