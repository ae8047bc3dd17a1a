/*
 * Keeps one player's character in step over Photon and runs that player's input, sheep pickups,
 * rituals and combat. Each frame, Update runs input handling on the owning client, or on remote
 * copies eases toward the pose last received in OnPhotonSerializeView; both then refresh
 * animation. On the owning client, trigger contacts start pickups, damage and rituals. WaitRitual
 * spends team sheep stored in room properties, then RPCs switch every client's copy between the
 * normal model and one of three special models, and CountSpeical times the special form down and
 * reverts it. Animation events apply throws and hits, passing player damage through the target's
 * own view and tower damage through room properties.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CharacterNetwork : Photon.PunBehaviour
{
    /// <summary>
    /// Last position sent by the owner; only remote copies write it, and Update eases toward it.
    /// </summary>
    private Vector3 correctPosition = Vector3.zero;
    private Quaternion correctRotation;
    public Controller controller;
    /// <summary>
    /// Seconds left in the special form. CountSpeical counts it down and SendDamageToPlayer
    /// subtracts from it, so hits from other players shorten the form.
    /// </summary>
    float countTimeSpecialCharacter;

    public void Start()
    {
        // Every other method goes through controller, so this object needs a Controller component
        // from Start onward.
        controller = GetComponent<Controller>();
    }

    /// <summary>
    /// Photon calls this on a regular interval. The three values must be read in exactly the order
    /// they are written: position, rotation, then the animation state.
    /// </summary>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            //Send Data
            stream.SendNext(controller.transform.position);
            stream.SendNext(controller.transform.rotation);
            // Sent as an int and cast back to Controller.AnimState when read.
            stream.SendNext((int)controller.animState);
        }
        else
        {
            //Recieve Data
            correctPosition = (Vector3)stream.ReceiveNext();
            correctRotation = (Quaternion)stream.ReceiveNext();
            // The animation state is applied directly, while position and rotation go through
            // smoothing in Update.
            controller.animState = (Controller.AnimState)((int)stream.ReceiveNext());
        }
    }

    void Update()
    {
        // Only the owning client reads input; every other copy just follows the network.
        if (photonView.isMine)
        {
            //Move Character and Change to Another Character
            if (!controller.isUseTouch)
            {
                controller.ClientControl();
            }
            else
            {
                controller.ClientControlTouch();
            }

            // Use to Throw Sheep
            ClientThrowSheep();

            // Use to Attack
            ClientAttack();
        }
        else
        {
            //Net To Move Other Character
            controller.powerGuage.gameObject.SetActive(false);
            // Moves a fixed share of the remaining gap each frame. At 60 fps the factor is about
            // 0.167, so roughly a sixth of the distance is closed per frame.
            transform.position = Vector3.Lerp(transform.position, this.correctPosition, Time.deltaTime * 10);
            transform.rotation = Quaternion.Slerp(transform.rotation, this.correctRotation, Time.deltaTime * 10);
        }

        // Runs on owner and remote copies alike, so a received animState drives the animation
        // everywhere.
        controller.MovingAnimation();
        controller.UpdateAnimation();
    }

    void OnTriggerEnter(Collider col)
    {
        // Only the owner reacts to a contact. Results reach other clients through RPCs and room
        // properties, so one collision is not handled once per client.
        if (!photonView.isMine)
        {
            return;
        }

        // A pickup needs an empty hand, the normal model active, and a state that is neither
        // Damage nor Throw.
        if (col.tag == "Sheep" && controller.mySheep == null && controller.animState != Controller.AnimState.Damage && controller.normalCharacter.activeSelf && controller.animState != Controller.AnimState.Throw)
        {
            // The sheep is reported by its view ID and hidden locally at once. PickSheep is
            // buffered so players who join later also replay it.
            GameController.instance.CallRemoveSheep(col.gameObject.GetComponent<PhotonView>().viewID);
            col.gameObject.SetActive(false);
            photonView.RPC("PickSheep", PhotonTargets.AllBuffered);
        }
        else if (col.tag == "AttackingArea")
        {
            // A character's own attack area is ignored, and only the normal model takes the hit.
            if (col.GetComponent<AttackingArea>().characterNet.gameObject != this.gameObject && controller.normalCharacter.activeSelf)
            {
                controller.animState = Controller.AnimState.Damage;
                // The RPC goes through this character's view, so SendDamage runs on the character
                // that was hit on every client.
                photonView.RPC("SendDamage", PhotonTargets.All);
            }
        }
        else if(col.tag == "AreaSpecial_1")
        {
            // The area's team must equal the player's Team property. Areas 1 to 3 start the ritual
            // with the matching number.
            if((int)PhotonNetwork.player.customProperties["Team"] == col.GetComponent<RivalTeam>().team && controller.normalCharacter.activeSelf && controller.mySheep == null)
            {
                StartCoroutine(WaitRitual(1));
            }
        }
        else if (col.tag == "AreaSpecial_2")
        {
            if ((int)PhotonNetwork.player.customProperties["Team"] == col.GetComponent<RivalTeam>().team && controller.normalCharacter.activeSelf && controller.mySheep == null)
            {
                StartCoroutine(WaitRitual(2));
            }
        }
        else if (col.tag == "AreaSpecial_3")
        {
            if ((int)PhotonNetwork.player.customProperties["Team"] == col.GetComponent<RivalTeam>().team && controller.normalCharacter.activeSelf && controller.mySheep == null)
            {
                StartCoroutine(WaitRitual(3));
            }
        }
    }

    /// <summary>
    /// Freezes the character, checks the team's sheep count against the ritual's cost (3, 5 or 10)
    /// and deducts it. It then shows the magic circle, drains its fill over 10 seconds, and on
    /// success transforms the character for 30, 45 or 60 seconds.
    /// </summary>
    public IEnumerator WaitRitual(int specialRitual)
    {
        Debug.Log("Doing Ritual");

        bool isDoing = true;
        bool isPass = false;
        float deleyCount = 0.0f;
        controller.isFreeze = true;
        GameObject selectRootMagicCircle = null;
        Image selectFill = null;

        if (specialRitual == 1)
        {
            // The key is built from the player's team, so team 1 reads "Team1_Sheep". For example,
            // 7 sheep for ritual 2, which costs 5, leaves 2.
            if ((int)PhotonNetwork.room.customProperties["Team" + PhotonNetwork.player.customProperties["Team"] + "_Sheep"] >= 3)
            {
                selectRootMagicCircle = GameController.instance.rootMagicCircle_1;
                selectFill = GameController.instance.fillMagicCircle_1;
                deleyCount = 10.0f;
                // The room's table is edited in place and then pushed with SetCustomProperties so
                // other clients see the new count.
                ExitGames.Client.Photon.Hashtable hash = PhotonNetwork.room.customProperties;
                int getSheep = (int)(hash["Team" + PhotonNetwork.player.customProperties["Team"] + "_Sheep"]);
                getSheep -= 3;
                hash["Team" + PhotonNetwork.player.customProperties["Team"] + "_Sheep"] = getSheep;
                PhotonNetwork.room.SetCustomProperties(hash);
            }
            else
            {
                // With too few sheep the loop below never runs. deleyCount stays 0 and selectFill
                // stays null but is never used.
                isDoing = false;
            }
        }
        else if (specialRitual == 2)
        {
            if ((int)PhotonNetwork.room.customProperties["Team" + PhotonNetwork.player.customProperties["Team"] + "_Sheep"] >= 5)
            {
                selectRootMagicCircle = GameController.instance.rootMagicCircle_2;
                selectFill = GameController.instance.fillMagicCircle_2;
                deleyCount = 10.0f;
                ExitGames.Client.Photon.Hashtable hash = PhotonNetwork.room.customProperties;
                int getSheep = (int)(hash["Team" + PhotonNetwork.player.customProperties["Team"] + "_Sheep"]);
                getSheep -= 5;
                hash["Team" + PhotonNetwork.player.customProperties["Team"] + "_Sheep"] = getSheep;
                PhotonNetwork.room.SetCustomProperties(hash);
            }
            else
            {
                isDoing = false;
            }
        }
        else if (specialRitual == 3)
        {
            if ((int)PhotonNetwork.room.customProperties["Team" + PhotonNetwork.player.customProperties["Team"] + "_Sheep"] >= 10)
            {
                selectRootMagicCircle = GameController.instance.rootMagicCircle_3;
                selectFill = GameController.instance.fillMagicCircle_3;
                deleyCount = 10.0f;
                ExitGames.Client.Photon.Hashtable hash = PhotonNetwork.room.customProperties;
                int getSheep = (int)(hash["Team" + PhotonNetwork.player.customProperties["Team"] + "_Sheep"]);
                getSheep -= 10;
                hash["Team" + PhotonNetwork.player.customProperties["Team"] + "_Sheep"] = getSheep;
                PhotonNetwork.room.SetCustomProperties(hash);
            }
            else
            {
                isDoing = false;
            }
        }

        //unitl 10 second
        float countTime = deleyCount; // Time

        if (selectRootMagicCircle != null)
        {
            selectRootMagicCircle.SetActive(true);
        }

        // isPassGesture is cleared before the loop so a pass left over from an earlier ritual
        // cannot end this one at once.
        GameController.instance.magicSelect = specialRitual;
        GameController.instance.isPassGesture = false;
        // Yields once per frame. The loop ends when a gesture pass is flagged or the timer runs
        // out.
        while (isDoing)
        {
            GameController.instance.DrawTrailOnCameraUI();
            if (GameController.instance.isPassGesture)
            {
                isDoing = false;
                isPass = true;
            }

            countTime -= Time.deltaTime;
            // The fill drains from 1 toward 0. After 2.5 of 10 seconds it shows 7.5 / 10 = 0.75.
            selectFill.fillAmount = countTime / deleyCount;

            if (countTime <= 0)
            {
                isDoing = false;
            }
            yield return null;
        }

        if (selectRootMagicCircle != null)
        {
            selectRootMagicCircle.SetActive(false);
        }

        Debug.Log("Pass Gesture");
        GameController.instance.DisableTrail();
        // Pass or Not Pass for make Character Special

        // Nothing here recognizes a gesture to set isPassGesture, so a ritual that spent its sheep
        // passes when its time is up; one skipped for too few sheep does not.
        isPass = deleyCount > 0;
        if (isPass)
        {
            if (specialRitual == 1)
            {
                Debug.Log("Special Rival 1 ");
                photonView.RPC("ChangeNormalToSpecial_1", PhotonTargets.All);
                // Ritual 1 gives a 30 second form, ritual 2 gives 45 and ritual 3 gives 60.
                StartCoroutine(CountSpeical(30.0f));
            }
            else if (specialRitual == 2)
            {
                photonView.RPC("ChangeNormalToSpecial_2", PhotonTargets.All);
                StartCoroutine(CountSpeical(45.0f));
            }
            else if (specialRitual == 3)
            {
                photonView.RPC("ChangeNormalToSpecial_3", PhotonTargets.All);
                StartCoroutine(CountSpeical(60.0f));
            }
        }
        // Reached on every path, including a skipped ritual, so the character is never left
        // frozen.
        controller.isFreeze = false;
    }

    /// <summary>
    /// Shares countTimeSpecialCharacter with SendDamageToPlayer. With a 30 second form, 10 seconds
    /// left and a hit of 4, 6 seconds remain and the bar shows 6 / 30 = 0.2. At zero it reverts the
    /// character on all clients.
    /// </summary>
    public IEnumerator CountSpeical(float deleyTime)
    {
        countTimeSpecialCharacter = deleyTime;

        while (countTimeSpecialCharacter > 0)
        {
            countTimeSpecialCharacter -= Time.deltaTime;
            controller.timeRitual.fillAmount = countTimeSpecialCharacter / deleyTime;
            yield return null;
        }

        photonView.RPC("ChangeSpecialToNormal", PhotonTargets.All);
    }

    /// <summary>
    /// Only sets the Throw state. The sheep actually leaves on the animation event in
    /// AnimationThrowSheep.
    /// </summary>
    public void ClientThrowSheep()
    {
        if (!controller.isUseTouch)
        {
            if (Input.GetMouseButtonUp(0))
            {
                if (controller.mySheep != null)
                {
                    controller.animState = Controller.AnimState.Throw;
                }
            }
        }
        else
        {
            if (Input.touchCount > 0)
            {
                // On touch, the release also needs controller.isDouble. The flag is cleared when
                // used, so each set flag gives a single throw.
                if (Input.GetTouch(0).phase == TouchPhase.Ended || Input.GetTouch(0).phase == TouchPhase.Canceled)
                {
                    if (controller.mySheep != null)
                    {
                        if (controller.isDouble)
                        {
                            controller.animState = Controller.AnimState.Throw;
                            controller.isDouble = false;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only the special form attacks. It enters Attack while an enemy base or an enemy player in
    /// special form is within 1 unit ahead, and otherwise drops Attack back to Idle.
    /// </summary>
    public void ClientAttack()
    {
        //Asset in Local Client
        if (!controller.normalCharacter.activeSelf)
        {
            RaycastHit hitTower;
            bool isNoTarget = true;

            if (Physics.Raycast(transform.position, transform.forward, out hitTower, 1.0f))
            {
                // Team 1 targets "BaseRed"; any other team value targets "BaseBlue".
                if ((int)PhotonNetwork.player.customProperties["Team"] == 1)
                {
                    if(hitTower.collider.tag == "BaseRed")
                    {
                        controller.animState = Controller.AnimState.Attack;
                        isNoTarget = false;
                    }
                }
                else
                {
                    if (hitTower.collider.tag == "BaseBlue")
                    {
                        controller.animState = Controller.AnimState.Attack;
                        isNoTarget = false;
                    }
                }
            }

            //Raycast To Find CharacterReal(Human)
            RaycastHit hit;
            // Cast from 0.9 units up with mask 1 << 8, so only colliders on layer 8 can be hit.
            if (Physics.Raycast(transform.position + (Vector3.up * 0.9f), transform.forward, out hit, 1.0f, (1 << 8)))
            {
                if(hit.collider.tag == "Player")
                {
                    // The hit player's team comes from the owner's entry in the player list. No
                    // match gives null and no attack.
                    PhotonPlayer otherPlayer = SerchPhotonPlayerWithName(hit.collider.GetComponent<PhotonView>().owner.name);
                    if (otherPlayer != null && (int)otherPlayer.customProperties["Team"] != (int)PhotonNetwork.player.customProperties["Team"] 
                        && !hit.collider.GetComponent<Controller>().normalCharacter.activeSelf)
                    {
                        controller.animState = Controller.AnimState.Attack;
                        isNoTarget = false;
                    }
                }
            }

            if(isNoTarget && (controller.animState == Controller.AnimState.Attack))
            {
                controller.animState = Controller.AnimState.Idle;
            }
        }
        else
        {
            // The normal form never stays in Attack.
            if(controller.animState == Controller.AnimState.Attack)
            {
                controller.animState = Controller.AnimState.Idle;
            }
        }
    }

    /// <summary>
    /// Linear scan of the player list. It returns the first player whose name matches, or null if
    /// none does, so with duplicate names the earliest entry wins.
    /// </summary>
    public PhotonPlayer SerchPhotonPlayerWithName(string namePlayer)
    {
        for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
        {
            if (PhotonNetwork.playerList[i].name == namePlayer)
            {
                return PhotonNetwork.playerList[i];
            }
        }

        return null;
    }

    public void AnimationThrowSheep() // Call by Animation Event
    {
        // The event fires on every copy, but only the owner sends the throw. Direction and power
        // are taken here and passed as arguments so all clients throw alike.
        if (photonView.isMine)
        {
            controller.mySheep.GetComponent<Sheep>().charNetwork = this;
            photonView.RPC("ThrowSheep", PhotonTargets.All, controller.pointPickSheep.transform.forward, controller.powerThrow);
        }
    }

    /// <summary>
    /// Uses the same two raycasts as ClientAttack but deals damage scaled by the active form.
    /// Towers take 3, 5 or 10 HP; players lose 2, 4 or 6 seconds of special time.
    /// </summary>
    public void AnimationAttack() // Call by Aniamition Event
    {
        if (photonView.isMine)
        {
            //Use Raycast Hit Enemy Tower
            RaycastHit hitTower;
            if (Physics.Raycast(transform.position, transform.forward, out hitTower, 1.0f))
            {
                if ((int)PhotonNetwork.player.customProperties["Team"] == 1)
                {
                    if (hitTower.collider.tag == "BaseRed")
                    {
                        if (controller.specialCharacter1.activeSelf)
                        {
                            // Team 1 striking "BaseRed" lowers "Team2_TowerHP"; the branch below
                            // does the reverse for "Team1_TowerHP".
                            SendDamageTowerRed(3);
                        }
                        else if (controller.specialCharacter2.activeSelf)
                        {
                            SendDamageTowerRed(5);
                        }
                        else if (controller.specialCharacter3.activeSelf)
                        {
                            SendDamageTowerRed(10);
                        }
                    }
                }
                else
                {
                    if (hitTower.collider.tag == "BaseBlue")
                    {
                        if (controller.specialCharacter1.activeSelf)
                        {
                            SendDamageTowerBlue(3);
                        }
                        else if (controller.specialCharacter2.activeSelf)
                        {
                            SendDamageTowerBlue(5);
                        }
                        else if (controller.specialCharacter3.activeSelf)
                        {
                            SendDamageTowerBlue(10);
                        }
                    }
                }
            }

            //Raycast To Find CharacterReal(Human)
            RaycastHit hit;
            if (Physics.Raycast(transform.position + (Vector3.up * 0.9f), transform.forward, out hit, 1.0f, (1 << 8)))
            {
                if (hit.collider.tag == "Player")
                {
                    PhotonPlayer otherPlayer = SerchPhotonPlayerWithName(hit.collider.GetComponent<PhotonView>().owner.name);
                    if (otherPlayer != null && (int)otherPlayer.customProperties["Team"] != (int)PhotonNetwork.player.customProperties["Team"] 
                        && !hit.collider.GetComponent<Controller>().normalCharacter.activeSelf)
                    {
                        if (controller.specialCharacter1.activeSelf)
                        {
                            // Called on the hit character's component, so the RPC travels through
                            // that character's view and only its owner applies it.
                            hit.collider.GetComponent<CharacterNetwork>().SendDamageToMaster(2);
                        }
                        else if (controller.specialCharacter2.activeSelf)
                        {
                            Debug.Log("Send hit To master : " + hit.collider.GetComponent<PhotonView>().viewID);
                            hit.collider.GetComponent<CharacterNetwork>().SendDamageToMaster(4);
                        }
                        else if (controller.specialCharacter3.activeSelf)
                        {
                            hit.collider.GetComponent<CharacterNetwork>().SendDamageToMaster(6);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Read, subtract and write back into the room table, then push the whole table. There is no
    /// clamp, so HP 4 hit for 5 becomes -1.
    /// </summary>
    public void SendDamageTowerRed(int damage)
    {
        int towerHP = (int)PhotonNetwork.room.customProperties["Team2_TowerHP"];
        towerHP -= damage;
        PhotonNetwork.room.customProperties["Team2_TowerHP"] = towerHP;
        PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);
    }

    public void SendDamageTowerBlue(int damage)
    {
        int towerHP = (int)PhotonNetwork.room.customProperties["Team1_TowerHP"];
        towerHP -= damage;
        PhotonNetwork.room.customProperties["Team1_TowerHP"] = towerHP;
        PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.customProperties);
    }

    public void SendDamageToMaster(float damage) // Player To Player
    {
        // Sent to all clients, but SendDamageToPlayer acts only where this view is owned.
        photonView.RPC("SendDamageToPlayer", PhotonTargets.All, damage);
    }

    public void SendDamageHumanToMaster()
    {
        photonView.RPC("SendDamage", PhotonTargets.All);
    }

    //Net Code
    [PunRPC]
    public void SendDamageToPlayer(float damage)
    {
        Debug.Log("Get Damage by Player");
        // Only the owner holds the running timer. Clamping at 0 lets CountSpeical end on its next
        // frame: 3 seconds left minus 6 gives 0.
        if (photonView.isMine)
        {
            Debug.Log("Get Damage by Player Real : " + damage);
            countTimeSpecialCharacter -= damage;
            if(countTimeSpecialCharacter <= 0)
            {
                countTimeSpecialCharacter = 0;
            }
        }
    }

    [PunRPC]
    public void PickSheep()
    {
        // Each client runs the pickup on its own copy of this character.
        controller.PickSheep();
    }

    [PunRPC]
    public void ThrowSheep(Vector3 direction, float force)
    {
        controller.ThrowSheep(direction, force);
    }

    [PunRPC]
    public void RemoveSheep()
    {
        controller.RemoveSheep();
    }

    [PunRPC]
    public void SendDamage()
    {
        // Only the normal model plays the damage animation, but a held sheep is destroyed in
        // either form.
        if (controller.normalCharacter.activeSelf)
        {
            controller.animState = Controller.AnimState.Damage;
        }

        if(controller.mySheep != null)
        {
            Destroy(controller.mySheep);
        }
    }

    [PunRPC]
    public void ChangeSpecialToNormal()
    {
        // Restores the normal model on every client and hides the timer UI, which only the owner
        // showed.
        controller.normalCharacter.SetActive(true);
        controller.specialCharacter1.SetActive(false);
        controller.specialCharacter2.SetActive(false);
        controller.specialCharacter3.SetActive(false);
        controller.rootTimeRitual.gameObject.SetActive(false);
        SpawnEffectTransform();
    }

    [PunRPC]
    public void ChangeNormalToSpecial_1()
    {
        controller.normalCharacter.SetActive(false);
        controller.specialCharacter1.SetActive(true);
        controller.specialCharacter2.SetActive(false);
        controller.specialCharacter3.SetActive(false);
        // Models switch on all clients, but only the owner sees the countdown bar that
        // CountSpeical fills.
        if (photonView.isMine)
        {
            controller.rootTimeRitual.gameObject.SetActive(true);
        }
        SpawnEffectTransform();
    }

    [PunRPC]
    public void ChangeNormalToSpecial_2()
    {
        controller.normalCharacter.SetActive(false);
        controller.specialCharacter1.SetActive(false);
        controller.specialCharacter2.SetActive(true);
        controller.specialCharacter3.SetActive(false);
        if (photonView.isMine)
        {
            controller.rootTimeRitual.gameObject.SetActive(true);
        }
        SpawnEffectTransform();
    }

    [PunRPC]
    public void ChangeNormalToSpecial_3()
    {
        controller.normalCharacter.SetActive(false);
        controller.specialCharacter1.SetActive(false);
        controller.specialCharacter2.SetActive(false);
        controller.specialCharacter3.SetActive(true);
        if (photonView.isMine)
        {
            controller.rootTimeRitual.gameObject.SetActive(true);
        }
        SpawnEffectTransform();
    }

    public void SpawnEffectTransform()
    {
        // The transformation effect is spawned at the character's pose and destroyed after 2
        // seconds.
        GameObject effect = (GameObject)Instantiate(controller.effectTransformSpecial, transform.position, transform.rotation);
        Destroy(effect, 2.0f);
    }
}
