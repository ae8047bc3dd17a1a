/*
 * Projectile moving along its forward axis at speedMove per second. When it hits a Player whose
 * owner's Team differs from team, it spawns an effect, sends damage to the master through that
 * player's CharacterNetwork and is destroyed.
 */
using UnityEngine;

public class ToTemBullet : MonoBehaviour {

	public GameObject effect;  									
	public int team;											
	public float speedMove;										

	void OnTriggerEnter(Collider col)
	{
		if(col.tag == "Player" && (int)col.GetComponent<PhotonView>().owner.customProperties["Team"] != team)
		{
			if(effect != null)
			{
				GameObject effe = (GameObject)Instantiate(effect,transform.position, transform.rotation);
				Destroy(effe, 1.5f);
			}

			col.GetComponent<CharacterNetwork>().SendDamageHumanToMaster();
			col.GetComponent<CharacterNetwork>().SendDamageToMaster(3);
			Destroy(gameObject);
		}
	}

	public void Update()
	{
		transform.position = transform.position + transform.forward * speedMove * Time.deltaTime;

		if(transform.position.y < -3)
		{
			Destroy(gameObject);
		}

		Destroy(gameObject,3);
	}
}
