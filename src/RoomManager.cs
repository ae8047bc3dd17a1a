/*
 * Runs the pre-game flow over Photon. After a tap on the title screen it sets the local player's
 * properties and connects. It then lists the lobby's rooms, creates or joins a room, and places
 * each player into one of two team grids of at most two rows. From there the master client sends
 * everyone to the GamePlay scene. The title, lobby, room and loading panels are switched on and
 * off as the flow moves. Team choice lives in each player's "Team" custom property. The two
 * PlayerObject lists mirror the grid rows, and their counts decide whether a team still has space.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class RoomManager : Photon.PunBehaviour {

	public string roomName;								
	/// <summary>
	/// Copied into the Photon player name by SetMyPlayerProperties before connecting.
	/// </summary>
	public string playerName;							

	public Team teamSelect;
	[Header("====== Lobby ======")]
	public GameObject       gridRoomObject;				
	public GameObject       roomObjectPref;				

	public Text             textDebug;						
	public InputField       inputPlayerName;				
	[Header("====== Room ======")]
	public GameObject       gridPlayerObjectTeam1;			
	public GameObject       gridPlayerObjectTeam2;			

	public GameObject       playerObjectPref;			
	public GameObject       btnGo;							
	public GameObject       rootTitle;						
	public GameObject       rootLobby;						
	public GameObject       rootRoom;						
	public GameObject       rootLoading;					

	/// <summary>
	/// Rows built for the current room list, kept so the next rebuild can destroy them.
	/// </summary>
	private List<RoomObject> roomObjectList = new List<RoomObject>();				

	/// <summary>
	/// Rows shown in the Red and Blue grids; a Count of 2 marks that team as full for placement and
	/// for the team-switch buttons.
	/// </summary>
	private List<PlayerObject> playerObjectListTeam1 = new List<PlayerObject>();	
	private List<PlayerObject> playerObjectListTeam2 = new List<PlayerObject>();	

	/// <summary>
	/// Set in Start; RoomObject rows reach this manager's lookup and panels through it.
	/// </summary>
	public static RoomManager instance;							

	/// <summary>
	/// These numbers are what the "Team" custom property stores; a 0 there means the player has no
	/// team yet.
	/// </summary>
	public enum Team
	{
		Red 	= 1,
		Blue 	= 2
	}

	/// <summary>
	/// Caps the frame rate at 60 and forces a fixed full-screen resolution on Android, then waits
	/// for the title tap.
	/// </summary>
	void Start()
	{
		instance = this;
		Application.targetFrameRate = 60;

		if(Application.platform == RuntimePlatform.Android)
		{
			Screen.SetResolution(655,409,true);
		}

		StartCoroutine(WaitTabToStart());

	}

	void OnGUI()
	{
		GUILayout.TextArea(PhotonNetwork.connectionState.ToString());

		// The Team lookup relies on the key written by SetMyPlayerProperties, which runs before
		// ConnectToPhoton.
		if(PhotonNetwork.connected)
		{
			GUILayout.TextArea("My Team " + PhotonNetwork.player.customProperties["Team"].ToString());
		}
	}

	private void SetMyPlayerProperties()
	{
		// Team 0 stands for unassigned until CheckAndChangeTeamAuto picks a side on joining a
		// room; Character starts null and ReadyInGame false.
		ExitGames.Client.Photon.Hashtable myCustomProperties = new ExitGames.Client.Photon.Hashtable() {{"Team", 0}, {"Character", null}, {"ReadyInGame", false}};
		PhotonNetwork.player.SetCustomProperties(myCustomProperties);
		PhotonNetwork.player.name = playerName;
	}

	private IEnumerator WaitTabToStart()
	{
		// A click during the first two seconds is ignored; after that the loop polls once per
		// frame until a left click or tap.
		yield return new WaitForSeconds(2);
		while (!(Input.GetMouseButtonDown(0)))
		{
			yield return null;
		}

		SoundManager.Instance.PlayingSound("ui_press");

		rootLoading.SetActive(true);
		rootTitle.SetActive(false);
		// CancelInvoke with no arguments stops every pending Invoke on the title's sheep spawner
		// now that the title is hidden.
		rootTitle.transform.FindChild("spawnSheep").GetComponent<SpawnSheep>().CancelInvoke();

		// Properties are set before connecting so the Team key already exists when the lobby and
		// room code read it.
		SetMyPlayerProperties();
		ConnectToPhoton();
	}

	private void ConnectToPhoton()
	{
		// "1.0" is the game version string; PUN only groups players who connect with the same
		// version.
		PhotonNetwork.ConnectUsingSettings("1.0");
	}

	private void GenerateRoomObject()
	{
		Debug.Log("Generate Room Object");

		// Every room-list update rebuilds from scratch: old rows are destroyed and the list
		// emptied before new rows are made.
		for(int i = 0 ;i < roomObjectList.Count;i++)
		{
			Destroy(roomObjectList[i].gameObject);
		}

		roomObjectList.Clear();

		for(int i = 0;i < PhotonNetwork.GetRoomList().Length;i++)
		{
			Debug.Log("room : "+i);

			GameObject room 						= (GameObject)Instantiate(roomObjectPref, Vector3.zero, Quaternion.identity);
			// SetParent keeps world scale by default, so localScale is reset to 1 to match the
			// grid.
			room.transform.SetParent(gridRoomObject.transform);
			room.transform.localScale 				= new Vector3(1,1,1);
			RoomObject roomObj 						= room.GetComponent<RoomObject>();
			// roomName is stored so the row's join button can find the room again by name; the
			// count label reads like "3/4".
			roomObj.roomName 						= PhotonNetwork.GetRoomList()[i].name;
			roomObj.text_RoomName.text 				= PhotonNetwork.GetRoomList()[i].name;
			roomObj.text_PlayerCount.text 			= PhotonNetwork.GetRoomList()[i].playerCount + "/" + PhotonNetwork.GetRoomList()[i].maxPlayers;
			roomObjectList.Add(roomObj);
		}
	}

	/// <summary>
	/// Rebuilds both team grids from the full player list in list order. Each grid takes at most
	/// two rows. A player whose team is already full is moved to the other team, both in the grid
	/// and in their Team property. With three Red players, for example, the first two fill the Red
	/// grid and the third is set to Blue. A Team of 0 fails the Red test and is placed as Blue.
	/// </summary>
	private void GeneratePlayerObject()
	{
		Debug.Log("Generate Player Object");

		for(int i = 0 ;i < playerObjectListTeam1.Count;i++)
		{
			Destroy(playerObjectListTeam1[i].gameObject);
		}

		for(int i = 0 ;i < playerObjectListTeam2.Count;i++)
		{
			Destroy(playerObjectListTeam2[i].gameObject);
		}

		playerObjectListTeam1.Clear();
		playerObjectListTeam2.Clear();

		for(int i = 0;i < PhotonNetwork.playerList.Length;i++)
		{
			Debug.Log("player : "+i);
			Debug.Log("player name : "+PhotonNetwork.playerList[i].name);

			GameObject player 										= (GameObject)Instantiate(playerObjectPref, Vector3.zero, Quaternion.identity);

			if((int)PhotonNetwork.playerList[i].customProperties["Team"] == (int)Team.Red)
			{
				if(playerObjectListTeam1.Count < 2)
				{
					player.transform.SetParent(gridPlayerObjectTeam1.transform);
					player.transform.localScale 							= new Vector3(1,1,1);
					PlayerObject playObje 									= player.GetComponent<PlayerObject>();
					playObje.textPlayerName.text 							= PhotonNetwork.playerList[i].name;
					playObje.textTeam.text 									= PhotonNetwork.playerList[i].customProperties["Team"].ToString();
					playerObjectListTeam1.Add(playObje);
				}
				else
				{
					ExitGames.Client.Photon.Hashtable cPropTeam 	= PhotonNetwork.playerList[i].customProperties;
					cPropTeam["Team"] 								= (int)Team.Blue;
					// Writing the property back shares the reassignment with the other clients;
					// the Blue grid takes this row whatever its count.
					PhotonNetwork.playerList[i].SetCustomProperties(cPropTeam);

					player.transform.SetParent(gridPlayerObjectTeam2.transform);
					player.transform.localScale 							= new Vector3(1,1,1);
					PlayerObject playObje 									= player.GetComponent<PlayerObject>();
					playObje.textPlayerName.text 							= PhotonNetwork.playerList[i].name;
					playObje.textTeam.text 									= PhotonNetwork.playerList[i].customProperties["Team"].ToString();
					playerObjectListTeam2.Add(playObje);
				}
			}
			else
			{
				if(playerObjectListTeam2.Count < 2)
				{
					player.transform.SetParent(gridPlayerObjectTeam2.transform);
					player.transform.localScale 							= new Vector3(1,1,1);
					PlayerObject playObje 									= player.GetComponent<PlayerObject>();
					playObje.textPlayerName.text 							= PhotonNetwork.playerList[i].name;
					playObje.textTeam.text 									= PhotonNetwork.playerList[i].customProperties["Team"].ToString();
					playerObjectListTeam2.Add(playObje);
				}
				else
				{
					ExitGames.Client.Photon.Hashtable cPropTeam 	= PhotonNetwork.playerList[i].customProperties;
					cPropTeam["Team"] 								= (int)Team.Red;
					PhotonNetwork.playerList[i].SetCustomProperties(cPropTeam);

					player.transform.SetParent(gridPlayerObjectTeam1.transform);
					player.transform.localScale 							= new Vector3(1,1,1);
					PlayerObject playObje 									= player.GetComponent<PlayerObject>();
					playObje.textPlayerName.text 							= PhotonNetwork.playerList[i].name;
					playObje.textTeam.text 									= PhotonNetwork.playerList[i].customProperties["Team"].ToString();
					playerObjectListTeam1.Add(playObje);
				}
			}
		}
	}

	/// <summary>
	/// Adds one row for a newly joined player under the same two-per-team rule as
	/// GeneratePlayerObject, keeping the existing rows.
	/// </summary>
	private void PlayerObjectNewConnect(PhotonPlayer newPlayerConnect)
	{
		GameObject player 										= (GameObject)Instantiate(playerObjectPref, Vector3.zero, Quaternion.identity);
		if((int)newPlayerConnect.customProperties["Team"] == (int)Team.Red)
		{
			if(playerObjectListTeam1.Count < 2)
			{
				player.transform.SetParent(gridPlayerObjectTeam1.transform);
				player.transform.localScale 							= new Vector3(1,1,1);
				PlayerObject playObje 									= player.GetComponent<PlayerObject>();
				playObje.textPlayerName.text 							= newPlayerConnect.name;
				playObje.textTeam.text 									= newPlayerConnect.customProperties["Team"].ToString();
				playerObjectListTeam1.Add(playObje);
			}
			else
			{
				ExitGames.Client.Photon.Hashtable cPropTeam 	= newPlayerConnect.customProperties;
				cPropTeam["Team"] 								= (int)Team.Blue;
				newPlayerConnect.SetCustomProperties(cPropTeam);

				player.transform.SetParent(gridPlayerObjectTeam2.transform);
				player.transform.localScale 							= new Vector3(1,1,1);
				PlayerObject playObje 									= player.GetComponent<PlayerObject>();
				playObje.textPlayerName.text 							= newPlayerConnect.name;
				playObje.textTeam.text 									= newPlayerConnect.customProperties["Team"].ToString();
				playerObjectListTeam2.Add(playObje);
			}
		}
		else
		{
			if(playerObjectListTeam2.Count < 2)
			{
				player.transform.SetParent(gridPlayerObjectTeam2.transform);
				player.transform.localScale 							= new Vector3(1,1,1);
				PlayerObject playObje 									= player.GetComponent<PlayerObject>();
				playObje.textPlayerName.text 							= newPlayerConnect.name;
				playObje.textTeam.text 									= newPlayerConnect.customProperties["Team"].ToString();
				playerObjectListTeam2.Add(playObje);
			}
			else
			{
				ExitGames.Client.Photon.Hashtable cPropTeam 	= newPlayerConnect.customProperties;
				cPropTeam["Team"] 								= (int)Team.Red;
				newPlayerConnect.SetCustomProperties(cPropTeam);

				player.transform.SetParent(gridPlayerObjectTeam1.transform);
				player.transform.localScale 							= new Vector3(1,1,1);
				PlayerObject playObje 									= player.GetComponent<PlayerObject>();
				playObje.textPlayerName.text 							= newPlayerConnect.name;
				playObje.textTeam.text 									= newPlayerConnect.customProperties["Team"].ToString();
				playerObjectListTeam1.Add(playObje);
			}
		}
	}

	/// <summary>
	/// Rows are matched by displayed name, so the first row in each grid whose name equals the
	/// player's is removed; both grids are searched.
	/// </summary>
	private void PlayerObjectDisconnect(PhotonPlayer player)
	{
		for(int i = 0;i < playerObjectListTeam1.Count;i++)
		{
			if(player.name == playerObjectListTeam1[i].textPlayerName.text)
			{
				Destroy(playerObjectListTeam1[i].gameObject);
				playerObjectListTeam1.RemoveRange(i,1);
				break;
			}
		}

		for(int i = 0;i < playerObjectListTeam2.Count;i++)
		{
			if(player.name == playerObjectListTeam2[i].textPlayerName.text)
			{
				Destroy(playerObjectListTeam2[i].gameObject);
				playerObjectListTeam2.RemoveRange(i,1);
				break;
			}
		}
	}

	/// <summary>
	/// Only the master client sees the Go button; this is rerun on join, connect and disconnect
	/// because the master can change when a player leaves.
	/// </summary>
	private void ChangeBtnGo()
	{
		if(PhotonNetwork.player.isMasterClient)
		{
			btnGo.SetActive(true);
		}
		else
		{
			btnGo.SetActive(false);
		}
	}

	#region Button function

		public void ButtonCreateRoom()
		{
			SoundManager.Instance.PlayingSound("ui_press");

			// Room holds four players; the room properties start each team's sheep count at 0 and
			// tower HP at 100.
			RoomOptions roomOptions 						= new RoomOptions() { maxPlayers = 4 };
			ExitGames.Client.Photon.Hashtable roomCustom 	= new ExitGames.Client.Photon.Hashtable {	{ "Team1_Sheep", 0 },
																										{ "Team2_Sheep", 0 },
																										{ "Team1_TowerHP", 100 },
																										{ "Team2_TowerHP", 100 }
																									};
			roomOptions.customRoomProperties 				= roomCustom;
			// The room is named after the player plus a random number from 0 to 9998, e.g.
			// "Player" and 42 give "Player42". The loading panel stays up until OnJoinedRoom.
			PhotonNetwork.CreateRoom(PhotonNetwork.player.name + Random.Range(0,9999), roomOptions, TypedLobby.Default);

			rootLobby.SetActive(false);
			rootLoading.SetActive(true);
		}

		public void ButtonGo()
		{
			SoundManager.Instance.PlayingSound("ui_pressS");

			// A closed room makes RoomObject.ButtonJoinRoom refuse it with the "in game" message;
			// AllBuffered runs the scene load on every client, this one included.
			PhotonNetwork.room.open 		= false;
			photonView.RPC("GoToGamePlayScene",PhotonTargets.AllBuffered);
			rootRoom.SetActive(false);
			rootLoading.SetActive(true);
		}

		public void ButtonChangeTeam_1()
		{
			// Switches only when not already Red and the Red grid shows fewer than two rows; the
			// rows themselves move in OnPhotonPlayerPropertiesChanged.
			if((int)PhotonNetwork.player.customProperties["Team"] != (int)Team.Red && playerObjectListTeam1.Count < 2)
			{
				SoundManager.Instance.PlayingSound("ui_press");
				ExitGames.Client.Photon.Hashtable cPropTeam 	= PhotonNetwork.player.customProperties;
				cPropTeam["Team"] 								= (int)Team.Red;
				PhotonNetwork.player.SetCustomProperties(cPropTeam);
			}
		}

		public void ButtonChangeTeam_2()
		{
			// Mirror of ButtonChangeTeam_1 for Blue.
			if((int)PhotonNetwork.player.customProperties["Team"] != (int)Team.Blue && playerObjectListTeam2.Count < 2)
			{
				SoundManager.Instance.PlayingSound("ui_press");
				ExitGames.Client.Photon.Hashtable cPropTeam 	= PhotonNetwork.player.customProperties;
				cPropTeam["Team"] 								= (int)Team.Blue;
				PhotonNetwork.player.SetCustomProperties(cPropTeam);
			}
		}

		/// <summary>
		/// Linear search of the current room list: returns the first room with that name, or null
		/// if none matches, such as a room gone since the rows were built.
		/// </summary>
		public RoomInfo SelectRoomWithName(string roomName)
		{
			for(int i = 0 ;i < PhotonNetwork.GetRoomList().Length;i++)
			{
				if(roomName == PhotonNetwork.GetRoomList()[i].name)
				{
					return PhotonNetwork.GetRoomList()[i];
				}
			}

			return null;
		}

		public void ChangePlayerName()
		{
			// Sets PhotonNetwork.playerName from the input field, separately from the playerName
			// field used in SetMyPlayerProperties.
			PhotonNetwork.playerName = inputPlayerName.text;
		}

	#endregion

	#region - PUN network event -

	private void OnJoinedLobby()
	{
		Debug.Log("Join in lobby");

		rootLoading.SetActive(false);
		rootTitle.SetActive(false);
		rootLobby.SetActive(true);
	}

	private void OnReceivedRoomListUpdate()
	{
		GenerateRoomObject();
	}

	private void OnCreatedRoom()
	{
		Debug.Log("Create room");
		textDebug.text = "Create room";
	}

	/// <summary>
	/// Order matters: the team is chosen first so GeneratePlayerObject places this player by the
	/// new Team value, and the Go button is set last.
	/// </summary>
	private void OnJoinedRoom()
	{
		Debug.Log("Join in room");
		textDebug.text = "Join in room";
		rootLoading.SetActive(false);
		rootLobby.SetActive(false);
		rootRoom.SetActive(true);

		CheckAndChangeTeamAuto();

		GeneratePlayerObject();
		ChangeBtnGo();
	}

	/// <summary>
	/// Counts players on each side and puts the local player on Red if Red has fewer than two, else
	/// on Blue if Blue has fewer than two, else on Red. Two Red and one Blue, for example, gives
	/// Blue. The local player is counted only if their Team is already 1 or 2.
	/// </summary>
	public void CheckAndChangeTeamAuto()
	{
		int playerTeam1 		= 0;
		int playerTeam2 		= 0;

		for(int i = 0;i < PhotonNetwork.playerList.Length;i++)
		{
			if((int)PhotonNetwork.playerList[i].customProperties["Team"] == (int)Team.Red)
			{
				playerTeam1 ++;
			}

			if((int)PhotonNetwork.playerList[i].customProperties["Team"] == (int)Team.Blue)
			{
				playerTeam2 ++;
			}
		}

		if(playerTeam1 < 2)
		{
			ExitGames.Client.Photon.Hashtable cPropTeam 	= PhotonNetwork.player.customProperties;
			cPropTeam["Team"] 								= (int)Team.Red;
			PhotonNetwork.player.SetCustomProperties(cPropTeam);
		}
		else if(playerTeam2 < 2)
		{
			ExitGames.Client.Photon.Hashtable cPropTeam 	= PhotonNetwork.player.customProperties;
			cPropTeam["Team"] 								= (int)Team.Blue;
			PhotonNetwork.player.SetCustomProperties(cPropTeam);
		}
		else
		{
			ExitGames.Client.Photon.Hashtable cPropTeam 	= PhotonNetwork.player.customProperties;
			cPropTeam["Team"] 								= (int)Team.Red;
			PhotonNetwork.player.SetCustomProperties(cPropTeam);
		}
	}

	private void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
	{
		Debug.Log(newPlayer.name);
		// A joining player gets one row added without a full rebuild, then the Go button is
		// refreshed.
		PlayerObjectNewConnect(newPlayer);
		ChangeBtnGo();
	}

	private void OnPhotonPlayerDisconnected(PhotonPlayer player)
	{
		Debug.Log(player.name);
		// After the leaving player's row is removed, the Go button is refreshed since this client
		// may now be master.
		PlayerObjectDisconnect(player);
		ChangeBtnGo();
	}

	/// <summary>
	/// PUN passes the player and the changed properties. On any property change, that player's row
	/// is moved to the grid of the changed "Team" value, which is also its label.
	/// </summary>
	private void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
	{
		PhotonPlayer player 			= playerAndUpdatedProps[0] as PhotonPlayer;
		var hash 						= playerAndUpdatedProps[1] as ExitGames.Client.Photon.Hashtable;

		// Nonzero once a row has been found and removed; a new row is added only in that case.
		int destroyTeam = 0;

		for(int i = 0;i < playerObjectListTeam1.Count;i++)
		{
			if(player.name == playerObjectListTeam1[i].textPlayerName.text)
			{
				Destroy(playerObjectListTeam1[i].gameObject);
				playerObjectListTeam1.RemoveRange(i,1);
				destroyTeam = 1;
				break;
			}
		}

		for(int i = 0;i < playerObjectListTeam2.Count;i++)
		{
			if(player.name == playerObjectListTeam2[i].textPlayerName.text)
			{
				Destroy(playerObjectListTeam2[i].gameObject);
				playerObjectListTeam2.RemoveRange(i,1);
				destroyTeam = 2;
				break;
			}
		}

		// The row returns in the grid named by the new Team value only if that grid has fewer than
		// two rows; otherwise it stays removed.
		if(destroyTeam != 0 && (int)hash["Team"] == (int)Team.Blue)
		{
			if(playerObjectListTeam2.Count < 2)
			{
				GameObject playerItem 					= (GameObject)Instantiate(playerObjectPref, Vector3.zero, Quaternion.identity);
				playerItem.transform.SetParent(gridPlayerObjectTeam2.transform);
				playerItem.transform.localScale 		= new Vector3(1,1,1);
				PlayerObject playObje 					= playerItem.GetComponent<PlayerObject>();
				playObje.textPlayerName.text 			= player.name;
				playObje.textTeam.text 					= hash["Team"].ToString();
				playerObjectListTeam2.Add(playObje);
			}
		}

		if(destroyTeam != 0 && (int)hash["Team"] == (int)Team.Red)
		{
			if(playerObjectListTeam1.Count < 2)
			{
				GameObject playerItem 					= (GameObject)Instantiate(playerObjectPref, Vector3.zero, Quaternion.identity);
				playerItem.transform.SetParent(gridPlayerObjectTeam1.transform);
				playerItem.transform.localScale 		= new Vector3(1,1,1);
				PlayerObject playObje 					= playerItem.GetComponent<PlayerObject>();
				playObje.textPlayerName.text			= player.name;
				playObje.textTeam.text 					= hash["Team"].ToString();
				playerObjectListTeam1.Add(playObje);
			}
		}

	}

	#endregion

	#region - PunRPC -

	/// <summary>
	/// Reached through ButtonGo's RPC on each client; loads the GamePlay scene by name.
	/// </summary>
	[PunRPC]
	public void GoToGamePlayScene()
	{
		Application.LoadLevel("GamePlay");
	}

	#endregion

}
