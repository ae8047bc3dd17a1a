/*
 * Relays animation events to the linked TotemAttacker; the return to idle is applied only on the
 * client that owns its PhotonView.
 */
using UnityEngine;

public class TotemAnimLink : MonoBehaviour {

	public TotemAttacker totemAtk; 						 			

	public void AnimSpawnBullet()
	{
		totemAtk.AnimSpawnBullet();
	}

	public void AnimAttackToIdle()
	{
		if(totemAtk.photonView.isMine)
			totemAtk.animState 	= TotemAttacker.AnimState.Idle;
	}
}
