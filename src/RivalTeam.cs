/*
 * Holds a team number on an object for other code to read.
 */
using UnityEngine;

public class RivalTeam : MonoBehaviour {
	public int team;
}
