using UnityEngine;

/// <summary>
/// A team's totem. On the client that owns it, it turns to an enemy character within range and
/// attacks; the attack animation's events (through TotemAnimLink) spawn the bullet and return it
/// to Idle. The others follow its turn and state through the stream.
/// </summary>
public class TotemAttacker : Photon.PunBehaviour {

	public enum AnimState
	{
		Idle,
		Attack
	}

	public int team;
	public float range;
	public GameObject bulletPref;
	public Transform pointSpawnBullet;
	public Animator animator;
	public AnimState animState = AnimState.Idle;

	private Transform target;

	void Update()
	{
		if(photonView.isMine && animState == AnimState.Idle)
		{
			target = FindEnemy();
			if(target != null)
			{
				transform.rotation 	= Quaternion.LookRotation(Flat(target.position - transform.position));
				animState 			= AnimState.Attack;
			}
		}

		animator.Play(animState == AnimState.Attack ? "Attack" : "Idle");
	}

	/// <summary>
	/// A character is an enemy when its owner's "Team" differs from the totem's team.
	/// </summary>
	private Transform FindEnemy()
	{
		GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
		for(int i = 0;i < players.Length;i++)
		{
			if((int)players[i].GetComponent<PhotonView>().owner.customProperties["Team"] != team
				&& Vector3.Distance(players[i].transform.position, transform.position) <= range)
			{
				return players[i].transform;
			}
		}

		return null;
	}

	private Vector3 Flat(Vector3 direction)
	{
		direction.y = 0;
		return direction;
	}

	/// <summary>
	/// Only the owner makes the bullet, so each hit is sent once.
	/// </summary>
	public void AnimSpawnBullet()
	{
		if(photonView.isMine && target != null)
		{
			GameObject bullet = (GameObject)Instantiate(bulletPref, pointSpawnBullet.position, Quaternion.LookRotation(Flat(target.position - pointSpawnBullet.position)));
			bullet.GetComponent<ToTemBullet>().team = team;
		}
	}

	void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
	{
		if(stream.isWriting)
		{
			stream.SendNext(transform.rotation);
			stream.SendNext((int)animState);
		}
		else
		{
			transform.rotation 	= (Quaternion)stream.ReceiveNext();
			animState 			= (AnimState)(int)stream.ReceiveNext();
		}
	}
}
