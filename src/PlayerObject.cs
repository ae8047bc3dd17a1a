using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One player row of the room screen: the player's name and team.
/// </summary>
public class PlayerObject : MonoBehaviour {

	public Text textPlayerName;
	public Text textTeam;
}
