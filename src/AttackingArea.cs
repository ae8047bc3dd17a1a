/*
 * Only stores an assigned character network reference on this object.
 */
using UnityEngine;

public class AttackingArea : MonoBehaviour 
{
	public CharacterNetwork characterNet;
}
