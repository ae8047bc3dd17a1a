/*
 * A sheep that scores when it enters a team tower's trigger and is destroyed if it falls below y
 * -0.6.
 */
using UnityEngine;

public class Sheep : MonoBehaviour {

	public CharacterNetwork charNetwork;						
	public GameObject effectDestroy;							

	void Update()
	{
		if(transform.position.y < -0.6f)
		{
			Destroy(gameObject);
		}
	}

	void OnTriggerEnter(Collider col)
	{
		if(col.tag == "Tower_Team1")
		{
			// Every client destroys the sheep and plays the effect and sound, but only the owner
			// of the linked character reports the score, so it is added once.
			if(charNetwork != null && charNetwork.photonView.isMine)
			{
				GameController.instance.CallAddScoreSheep(1);
			}
			Destroy(gameObject);
			GameObject effe 	= (GameObject)Instantiate(effectDestroy,transform.position, Quaternion.identity);
			Destroy(effe, 2);
			SoundManager.Instance.PlayingSound("sheep2");
		}
		else if(col.tag == "Tower_Team2")
		{
			if(charNetwork != null && charNetwork.photonView.isMine)
			{
				GameController.instance.CallAddScoreSheep(2);
			}
			Destroy(gameObject);
			GameObject effe 	= (GameObject)Instantiate(effectDestroy,transform.position, Quaternion.identity);
			Destroy(effe, 2);
			SoundManager.Instance.PlayingSound("sheep2");
		}
	}
}
