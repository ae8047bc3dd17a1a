/*
 * Forwards animation event callbacks, which Unity invokes by method name on this object, to the
 * assigned controller or character network component.
 */
using UnityEngine;

public class AnimationEventLink : MonoBehaviour 
{
	public Controller controller;
	public CharacterNetwork characterNet;

	public void AnimationCall_ThrowToIdle()
	{
		controller.AnimationCall_ThrowToIdle ();
	}

	public void AnimationCall_DownToStand()
	{
		controller.AnimationCall_DownToStand ();
	}

	public void AnimationThrowSheep()
	{
		characterNet.AnimationThrowSheep ();
	}

	public void AnimationAttack()
	{
		characterNet.AnimationAttack ();
	}
}
