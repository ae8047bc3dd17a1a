/*
 * Runs a networked team match. On start, each client marks itself ready in its player properties
 * and waits until every entry in the player list reports ready. It then spawns its own team's
 * player and points the camera at it, while only the master client keeps spawning sheep and
 * applies the scoring and removal requests sent to it by RPC. The room properties for each team's
 * sheep count and tower HP are the shared state. Update reads them every frame to drive score
 * popups, magic circle tiers, HP bars and the win or lose panels.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using ExitGames.Client.Photon;

public class GameController : Photon.PunBehaviour {

	public string playerTeam1PrefName;
	public string playerTeam2PrefName;
	public string sheepPrefName;
	public GameObject textSheepScorePopup;

	public CameraFollow cameraFollow;
	public Transform pointSpawnTeamA;
	public Transform pointSpawnTeamB;

	public Transform pointSpawnTextSheepPopup_Team1;
	public Transform pointSpawnTextSheepPopup_Team2;

	public int sheepSpawnMax;
	public int sheepSpawnCount;
	public float deleySpawnSheep;
	public GameObject areaSpwanSheep;

	private List<GameObject> sheepList = new List<GameObject>();

	public CountSheep countSheep;

	public Image fillHp;
	public GameObject rootHpViewTeam1;
	public GameObject rootHpViewTeam2;
	public Image fillHpTeam_1;
	public Image fillHpTeam_2;

	public GameObject rootMagicCircle_1;
	public GameObject rootMagicCircle_2;
	public GameObject rootMagicCircle_3;
	public Image fillMagicCircle_1;
	public Image fillMagicCircle_2;
	public Image fillMagicCircle_3;

	public GameObject rootBaseMagicCircle_1_Team1;
	public GameObject rootBaseMagicCirCle_2_Team1;
	public GameObject rootBaseMagicCirCle_3_Team1;

	public GameObject rootBaseMagicCircle_1_Team2;
	public GameObject rootBaseMagicCirCle_2_Team2;
	public GameObject rootBaseMagicCirCle_3_Team2;

	public GameObject team_Win;
	public GameObject team_Lose;

	public int magicSelect;
	public bool isPassGesture;

	public GameObject trailTouchEffect;
	public Camera cameraForTrailTouch;
	public float distanceTrailTouch;

	/// <summary>
	/// Assigned in Start, so it is null until this component has started.
	/// </summary>
	public static GameController instance;

	/// <summary>
	/// Sheep counts seen on the previous frame. Update compares the room values to these to get the
	/// size of each change. Because they start at 0, a nonzero count already in the room shows up
	/// as an increase on the first frame.
	/// </summary>
	private int textSheepTeam1Old;
	private int textSheepTeam2Old;

	void Start () {

		// Raises this client's Photon send and serialize rates to 100 per second.
		PhotonNetwork.sendRate = 100;
		PhotonNetwork.sendRateOnSerialize = 100;

		instance = this;

		StartCoroutine (IEWaitSpawn ());

		// A team 1 player sees team 2's HP view and the reverse; any team value other than 1 shows
		// team 1's view.
		if((int)PhotonNetwork.player.customProperties["Team"]==1){
			rootHpViewTeam1.SetActive (false);
			rootHpViewTeam2.SetActive (true);
		}else{
			rootHpViewTeam1.SetActive (true);
			rootHpViewTeam2.SetActive (false);
		}


		// Zero emission keeps the trail invisible until DrawTrailOnCameraUI turns it up.
		trailTouchEffect.GetComponent<ParticleSystem> ().emissionRate = 0;

		SoundManager.Instance.PlayingBGM ("Gameplay");
	}

	IEnumerator IEWaitSpawn(){
		// Writes the flag into the local property table, then pushes the whole table so other
		// clients see this player as ready.
		PhotonNetwork.player.customProperties ["ReadyInGame"] = true;
		PhotonNetwork.player.SetCustomProperties (PhotonNetwork.player.customProperties);

		bool isWait = true;

		// Polls once per frame and leaves only when every player in playerList has ReadyInGame set
		// to true.
		while (isWait) {
			bool isPass = true;
			for (int i = 0; i < PhotonNetwork.playerList.Length; i++) {
				if (!(bool)PhotonNetwork.playerList [i].customProperties ["ReadyInGame"]) {
					isPass = false;
				}
			}

			if (isPass) {
				isWait = false;
			}

			yield return null;
		}

		SpawnMyPlayer ();
		
		// Only the master spawns sheep, as scene objects, so there is a single shared flock.
		if (PhotonNetwork.isMasterClient) {
			StartCoroutine (IESpawnSheep ());
		}

	}

	void SpawnMyPlayer()
    {
		// Team 1 spawns at point A and team 2 at point B. Any other team value spawns nothing and
		// leaves the camera target unchanged.
		if ((int)PhotonNetwork.player.customProperties ["Team"] == 1) {
			GameObject player = PhotonNetwork.Instantiate (playerTeam1PrefName, pointSpawnTeamA.position, pointSpawnTeamA.rotation, 0);
			cameraFollow.target = player.transform;
		} else if ((int)PhotonNetwork.player.customProperties ["Team"] == 2) {
			GameObject player = PhotonNetwork.Instantiate (playerTeam2PrefName, pointSpawnTeamB.position, pointSpawnTeamB.rotation, 0);
			cameraFollow.target = player.transform;
		}
    }

	IEnumerator IESpawnSheep(){

		while (true) {
			if (sheepList.Count < sheepSpawnMax) {
				Debug.Log ("Spawn Sheep");
				// Picks x and z uniformly inside a box centred on the area's position and sized by
				// its localScale, with y fixed at 0.1. For example, an area at x = 10 with scale x
				// = 4 gives x between 8 and 12.
				Vector3 positionRandom = new Vector3 (UnityEngine.Random.Range (areaSpwanSheep.transform.position.x - areaSpwanSheep.transform.localScale.x * 0.5f, areaSpwanSheep.transform.position.x + areaSpwanSheep.transform.localScale.x * 0.5f),0.1f, UnityEngine.Random.Range (areaSpwanSheep.transform.position.z - areaSpwanSheep.transform.localScale.z * 0.5f, areaSpwanSheep.transform.position.z + areaSpwanSheep.transform.localScale.z * 0.5f));
				// The integer overload of Random.Range excludes the upper bound, so the yaw is a
				// whole number from 0 to 358.
				GameObject newSheep = PhotonNetwork.InstantiateSceneObject (sheepPrefName, positionRandom, Quaternion.Euler (0, UnityEngine.Random.Range (0, 359), 0), 0, null);
                string sheepName = "Sheep : " + System.DateTime.Now;
                newSheep.name = sheepName;
                newSheep.GetComponent<PhotonView>().name = sheepName;
				sheepList.Add (newSheep);
				// After a spawn the loop waits one frame plus the delay. When the list is full it
				// rechecks every deleySpawnSheep seconds, and only RemoveSheep shrinks the list.
				yield return null;
			}

			yield return new WaitForSeconds(deleySpawnSheep);

		}
	}

    void Update () {
		
		// Only changes to the local player's team count are handled. For example, going from 3 to
		// 5 shows one popup and calls AddSheep(2), while going from 3 to 2 calls RemoveSheep(1).
		if ((int)PhotonNetwork.room.customProperties ["Team1_Sheep"] != textSheepTeam1Old 
			&& (int)PhotonNetwork.player.customProperties["Team"]==1) {

			if((int)PhotonNetwork.room.customProperties ["Team1_Sheep"]>textSheepTeam1Old){
				Instantiate (textSheepScorePopup,pointSpawnTextSheepPopup_Team1.position,pointSpawnTextSheepPopup_Team1.rotation);
				countSheep.AddSheep ((int)PhotonNetwork.room.customProperties ["Team1_Sheep"] - textSheepTeam1Old);
			}else{
				countSheep.RemoveSheep (textSheepTeam1Old - (int)PhotonNetwork.room.customProperties ["Team1_Sheep"]);
			}

		}

		if ((int)PhotonNetwork.room.customProperties ["Team2_Sheep"] != textSheepTeam2Old 
			&& (int)PhotonNetwork.player.customProperties["Team"]==2) {
			if((int)PhotonNetwork.room.customProperties ["Team2_Sheep"]>textSheepTeam2Old){
				Instantiate (textSheepScorePopup,pointSpawnTextSheepPopup_Team2.position,pointSpawnTextSheepPopup_Team2.rotation);
				countSheep.AddSheep ((int)PhotonNetwork.room.customProperties ["Team2_Sheep"] - textSheepTeam2Old);
			}else{
				countSheep.RemoveSheep (textSheepTeam2Old - (int)PhotonNetwork.room.customProperties ["Team2_Sheep"]);
			}
		}

		// Check Magic Circle
		// Team 1
		if ((int)PhotonNetwork.room.customProperties ["Team1_Sheep"] >= 10) {
			rootBaseMagicCircle_1_Team1.SetActive (true);
			rootBaseMagicCirCle_2_Team1.SetActive (true);
			rootBaseMagicCirCle_3_Team1.SetActive (true);
		}else{
			if ((int)PhotonNetwork.room.customProperties ["Team1_Sheep"] >= 5) {
				rootBaseMagicCircle_1_Team1.SetActive (true);
				rootBaseMagicCirCle_2_Team1.SetActive (true);
				rootBaseMagicCirCle_3_Team1.SetActive (false);
			}else{
				if ((int)PhotonNetwork.room.customProperties ["Team1_Sheep"] >= 3) {
					rootBaseMagicCircle_1_Team1.SetActive (true);
					rootBaseMagicCirCle_2_Team1.SetActive (false);
					rootBaseMagicCirCle_3_Team1.SetActive (false);
				}else{
					rootBaseMagicCircle_1_Team1.SetActive (false);
					rootBaseMagicCirCle_2_Team1.SetActive (false);
					rootBaseMagicCirCle_3_Team1.SetActive (false);
				}
			}
		}

		// Team 2
		if ((int)PhotonNetwork.room.customProperties ["Team2_Sheep"] >= 10) {
			rootBaseMagicCircle_1_Team2.SetActive (true);
			rootBaseMagicCirCle_2_Team2.SetActive (true);
			rootBaseMagicCirCle_3_Team2.SetActive (true);
		}else{
			if ((int)PhotonNetwork.room.customProperties ["Team2_Sheep"] >= 5) {
				rootBaseMagicCircle_1_Team2.SetActive (true);
				rootBaseMagicCirCle_2_Team2.SetActive (true);
				rootBaseMagicCirCle_3_Team2.SetActive (false);
			}else{
				if ((int)PhotonNetwork.room.customProperties ["Team2_Sheep"] >= 3) {
					rootBaseMagicCircle_1_Team2.SetActive (true);
					rootBaseMagicCirCle_2_Team2.SetActive (false);
					rootBaseMagicCirCle_3_Team2.SetActive (false);
				}else{
					rootBaseMagicCircle_1_Team2.SetActive (false);
					rootBaseMagicCirCle_2_Team2.SetActive (false);
					rootBaseMagicCirCle_3_Team2.SetActive (false);
				}
			}
		}

		// Update USER HP
		fillHp.fillAmount = (int)PhotonNetwork.room.customProperties ["Team"+PhotonNetwork.player.customProperties["Team"].ToString()+"_TowerHP"]/(float)100;
		// Tower HP is read as out of 100, so a value of 40 fills 0.4 of the bar.
		fillHpTeam_1.fillAmount = (int)PhotonNetwork.room.customProperties ["Team1_TowerHP"]/(float)100;
		fillHpTeam_2.fillAmount = (int)PhotonNetwork.room.customProperties ["Team2_TowerHP"]/(float)100;

		// Stored after the comparisons above, so the next frame reacts only to newer changes.
		textSheepTeam1Old = (int)PhotonNetwork.room.customProperties ["Team1_Sheep"];
		textSheepTeam2Old = (int)PhotonNetwork.room.customProperties ["Team2_Sheep"];


		CheckWinLose ();
    }

	/// <summary>
	/// Shows lose when the local team's tower is at 0 or below and the rival's is above 0, and win
	/// in the reverse case. If both towers are at 0 or below, neither panel is shown. Panels are
	/// only switched on here, never off.
	/// </summary>
	public void CheckWinLose(){
		if ((int)PhotonNetwork.player.customProperties ["Team"] == 1) {
			
			if ((int)PhotonNetwork.room.customProperties ["Team1_TowerHP"] <= 0 && (int)PhotonNetwork.room.customProperties ["Team2_TowerHP"] > 0) {
				team_Lose.SetActive (true);
			} else if ((int)PhotonNetwork.room.customProperties ["Team2_TowerHP"] <= 0 && (int)PhotonNetwork.room.customProperties ["Team1_TowerHP"] > 0) {
				team_Win.SetActive (true);
			}

		} 
		if((int)PhotonNetwork.player.customProperties ["Team"] == 2){
			if ((int)PhotonNetwork.room.customProperties ["Team2_TowerHP"] <= 0 && (int)PhotonNetwork.room.customProperties ["Team1_TowerHP"] > 0) {
				team_Lose.SetActive (true);
			} else if ((int)PhotonNetwork.room.customProperties ["Team1_TowerHP"] <= 0 && (int)PhotonNetwork.room.customProperties ["Team2_TowerHP"] > 0) {
				team_Win.SetActive (true);
			}

		}
	}

    public void CallRemoveSheep(int viewID)
    {
        // Asks the master client to destroy the sheep whose PhotonView has this id.
        photonView.RPC("RemoveSheep", PhotonTargets.MasterClient, viewID);
    }

	public void CallAddScoreSheep(int team){
		// Integer Range gives 0 to 4, so each laugh plays locally with a 1 in 5 chance and neither
		// plays in the other 3 cases.
		int x = UnityEngine.Random.Range (0, 5);
		if (x == 2) {
			SoundManager.Instance.PlayingSound ("laugh0");
		}

		if (x == 0) {
			SoundManager.Instance.PlayingSound ("laugh1");
		}

		photonView.RPC ("AddScoreSheep", PhotonTargets.MasterClient, team);
	}

	public void DrawTrailOnCameraUI(){
		
		// While the left button or a touch is held, this places the effect distanceTrailTouch
		// units along the camera ray through the pointer and turns emission on. Only DisableTrail
		// turns it off.
		if (UnityEngine.Input.GetMouseButton (0)) {
			trailTouchEffect.SetActive (true);
			Ray ray = cameraForTrailTouch.ScreenPointToRay (Input.mousePosition);
			Vector3 targetPoint = ray.origin + ray.direction * distanceTrailTouch;
			trailTouchEffect.transform.position = targetPoint;
			trailTouchEffect.GetComponent<ParticleSystem> ().emissionRate = 40;
			Debug.Log (trailTouchEffect.transform.position);
		}
	}

	public void DisableTrail(){
		trailTouchEffect.GetComponent<ParticleSystem> ().emissionRate = 0;
		trailTouchEffect.SetActive (false);
	}

	/// <summary>
	/// Logs the shared sheep and tower values after each room property change.
	/// </summary>
	public void OnPhotonCustomRoomPropertiesChanged (ExitGames.Client.Photon.Hashtable propertiesThatChanged)
	{
		Debug.Log(propertiesThatChanged);

		Debug.Log ("Team 1 sheep : " + PhotonNetwork.room.customProperties ["Team1_Sheep"]);
		Debug.Log ("Team 2 sheep : " + PhotonNetwork.room.customProperties ["Team2_Sheep"]);

		Debug.Log ("Team 1 Tower HP : " + PhotonNetwork.room.customProperties ["Team1_TowerHP"]);
		Debug.Log ("Team 2 Tower HP : " + PhotonNetwork.room.customProperties ["Team2_TowerHP"]);
	}

	public void OnPhotonPlayerPropertiesChanged (object[] playerAndUpdatedProps)
	{
		Debug.Log ("Change Pro");
	}

    //Called On Server
    [PunRPC]
    public void RemoveSheep(int viewID)
    {

        // Finds the sheep with a matching view id, destroys it across the network and drops it
        // from the list. The counter decrement and the broadcast still happen when no match is
        // found.
        if (PhotonNetwork.isMasterClient)
        {
            for (int i=0;i<sheepList.Count;i++){
                PhotonView photonViewSheep = sheepList[i].GetComponent<PhotonView>();
                if (photonViewSheep.viewID == viewID) {
                    PhotonNetwork.Destroy(sheepList[i]);
                    sheepList.RemoveRange(i, 1);
                    break;
                }
            }

            sheepSpawnCount--;

            // OthersBuffered means players who join later also replay this decrement.
            photonView.RPC("SendRemoveSheepToAllGamecontrol", PhotonTargets.OthersBuffered,new object[0]);
        }
    }

    [PunRPC]
    public void SendRemoveSheepToAllGamecontrol(){
        // Keeps the non-master copies of sheepSpawnCount in step with the master's.
        sheepSpawnCount--;
    }

	// Call On Server
	[PunRPC]
	public void AddScoreSheep(int team){
		// Reads the team's count, adds one and caps it at 10, which is the top magic circle tier.
		// For example, 9 becomes 10, and 10 stays 10.
		if(PhotonNetwork.isMasterClient){
			int currentScore = (int)PhotonNetwork.room.customProperties ["Team" + team + "_Sheep"];
			currentScore++;
			if (currentScore >= 10) {
				currentScore = 10;
			}
			// Edits the room's property table and sends it, so all clients see the new count
			// through Update.
			ExitGames.Client.Photon.Hashtable hash = PhotonNetwork.room.customProperties;
			hash ["Team" + team + "_Sheep"] = currentScore;
			Debug.Log ("Add Score Sheep : " + currentScore);
			PhotonNetwork.room.SetCustomProperties (hash);

		}
	}
   
}
