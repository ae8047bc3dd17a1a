/*
 * A lobby row for one room. Its button looks the room up again by name through RoomManager and
 * joins only if the room is open and not full, otherwise writing a message to the debug text.
 */
using UnityEngine;
using UnityEngine.UI;

public class RoomObject : MonoBehaviour {

	public string roomName;							

	public Text text_RoomName;						
	public Text text_PlayerCount;					

	public void ButtonJoinRoom()
	{
		RoomInfo room 	= RoomManager.instance.SelectRoomWithName(roomName);
		SoundManager.Instance.PlayingSound("ui_press");
		if(room.open)
		{
			if(room.playerCount < room.maxPlayers)
			{
				PhotonNetwork.JoinRoom(roomName);
				RoomManager.instance.rootLobby.SetActive(false);
				RoomManager.instance.rootLoading.SetActive(true);
			}
			else
			{
				RoomManager.instance.textDebug.text = "Player full.";
			}
		}
		else
		{
			RoomManager.instance.textDebug.text = "This room in game.";
		}
	}
}
