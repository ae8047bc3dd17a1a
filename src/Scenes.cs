/*
 * Register builds every prefab first, with Engine.buildingPrefabs set only around that step, and
 * then stores the two scene builders, which run when a scene is loaded by name. Prefab registers
 * an object in Resources under its name and Asset loads one by that name, so a prefab must exist
 * before anything that looks it up; Prefabs therefore makes the effects first and the characters
 * last. The scene builders lay out objects with the helpers and set the fields of RoomManager,
 * GameController and the other scripts directly, so every reference those scripts use is wired
 * here.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// What Unity's scenes and prefabs would hold, built in code: the "Title" and "GamePlay" scenes,
/// and the prefabs that Resources.Load and PhotonNetwork.Instantiate find by name. The map's places
/// are listed in README.md; the ground's top is at y 0.
/// </summary>
public static class Scenes
{
	public static void Register()
	{
		Engine.buildingPrefabs = true;
		Prefabs();
		Engine.buildingPrefabs = false;
		Engine.AddScene("Title", Title);
		Engine.AddScene("GamePlay", GamePlay);
	}

	#region Helpers

	/// <summary>
	/// x, y and z are set as the local position, so they are offsets from the parent, or world
	/// coordinates when parent is null.
	/// </summary>
	static GameObject Obj(string name, Transform parent, float x, float y, float z)
	{
		GameObject go = new GameObject(name);
		if(parent != null)
			go.transform.SetParent(parent, false);
		go.transform.localPosition = new Vector3(x, y, z);
		return go;
	}

	static GameObject Obj(string name, Transform parent)
	{
		return Obj(name, parent, 0, 0, 0);
	}

	/// <summary>
	/// Made inactive at once; Program's screen command skips inactive objects together with all
	/// their children.
	/// </summary>
	static GameObject Hidden(string name, Transform parent)
	{
		GameObject go = Obj(name, parent);
		go.SetActive(false);
		return go;
	}

	static Text Label(string name, Transform parent, string text)
	{
		Text t = Obj(name, parent).AddComponent<Text>();
		t.text = text;
		return t;
	}

	static Image Fill(string name, Transform parent)
	{
		return Obj(name, parent).AddComponent<Image>();
	}

	/// <summary>
	/// The caption is a child Text named Text, which is what Program's press command matches, as in
	/// "press Create Room".
	/// </summary>
	static GameObject Btn(string name, Transform parent, string text, UnityAction click)
	{
		GameObject go = Obj(name, parent);
		go.AddComponent<Button>().onClick.AddListener(click);
		Label("Text", go.transform, text);
		return go;
	}

	/// <summary>
	/// cy moves only the box's center, and only upward; a box 2 high with cy 1 spans y 0 to 2 above
	/// the object's origin.
	/// </summary>
	static BoxCollider Box(GameObject go, float sx, float sy, float sz, float cy, bool trigger)
	{
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = new Vector3(sx, sy, sz);
		box.center = new Vector3(0, cy, 0);
		box.isTrigger = trigger;
		return box;
	}

	static AnimationEvent Ev(float time, string functionName, int intParameter = 0)
	{
		return new AnimationEvent { time = time, functionName = functionName, intParameter = intParameter };
	}

	/// <summary>
	/// Kept in Resources under its GameObject name, which is the name Resources.Load and
	/// PhotonNetwork.Instantiate look up.
	/// </summary>
	static GameObject Prefab(string name)
	{
		GameObject go = new GameObject(name);
		Resources.Add(go);
		return go;
	}

	static GameObject Asset(string name)
	{
		return (GameObject)Resources.Load(name);
	}

	/// <summary>
	/// Scene objects get fixed view ids: 1 RoomManager, 2 GameController, 3 and 4 the totems. These
	/// stay under 100, below the ids PhotonNetwork hands out to instantiated objects.
	/// </summary>
	static PhotonView View(GameObject go, int viewID)
	{
		PhotonView view = go.AddComponent<PhotonView>();
		view.viewID = viewID;
		return view;
	}

	#endregion

	static void Prefabs()
	{
		// Blank placeholders for the art: effects and the title's sheep.
		foreach(string effect in new string[] { "TitleSheep", "EffectTransform", "EffectSheep", "EffectAttack", "EffectHit" })
			Prefab(effect).AddComponent<ParticleSystem>();

		// A room row: the row itself is the button, so clicking it calls ButtonJoinRoom.
		GameObject row 						= Prefab("RoomObject");
		RoomObject roomObject 				= row.AddComponent<RoomObject>();
		row.AddComponent<Button>().onClick.AddListener(roomObject.ButtonJoinRoom);
		roomObject.text_RoomName 			= Label("RoomName", row.transform, "");
		roomObject.text_PlayerCount 		= Label("PlayerCount", row.transform, "");

		GameObject playerRow 				= Prefab("PlayerObject");
		PlayerObject playerObject 			= playerRow.AddComponent<PlayerObject>();
		playerObject.textPlayerName 		= Label("PlayerName", playerRow.transform, "");
		playerObject.textTeam 				= Label("Team", playerRow.transform, "");

		GameObject popup 					= Prefab("SheepPopupScore");
		popup.AddComponent<SheepPopupScore>().speedMove = 1;
		popup.AddComponent<Text>().text 	= "+1";

		// The networked sheep: a trigger box 0.6 on a side whose center is 0.3 up, so its bottom
		// rests at the object's origin, plus a PhotonView so that instantiation gives it a view
		// id.
		GameObject sheep 					= Prefab("Sheep");
		sheep.tag 							= "Sheep";
		Box(sheep, 0.6f, 0.6f, 0.6f, 0.3f, true);
		sheep.AddComponent<PhotonView>();

		GameObject held 					= Prefab("Sheep-1");
		// Sheep-1 needs EffectSheep, which the effects loop above has already made.
		held.AddComponent<Sheep>().effectDestroy = Asset("EffectSheep");
		// Kinematic and without gravity, so physics never moves it and only code sets where it is.
		Rigidbody body 						= held.AddComponent<Rigidbody>();
		body.isKinematic 					= true;
		body.useGravity 					= false;
		Box(held, 0.5f, 0.5f, 0.5f, 0, false);
		Animator heldAnim 					= held.AddComponent<Animator>();
		heldAnim.AddState("Idle", 1, true);
		heldAnim.AddState("Pick", 0.5f, false);

		GameObject bullet 					= Prefab("ToTemBullet");
		ToTemBullet totemBullet 			= bullet.AddComponent<ToTemBullet>();
		totemBullet.effect 					= Asset("EffectHit");
		totemBullet.speedMove 				= 8;
		// The bullet's box is a trigger, so it passes through whatever it touches.
		Box(bullet, 0.4f, 0.4f, 0.4f, 0, true);

		// Both characters are built the same way and differ only in name; GamePlay hands these
		// names to GameController as each team's prefab.
		Character("PlayerRed");
		Character("PlayerBlue");
	}

	/// <summary>
	/// A player's character: the normal model and three special models, each with its Animator's
	/// states and events as the clips hold them.
	/// </summary>
	static void Character(string name)
	{
		GameObject root 					= Prefab(name);
		// The Player tag is what TotemAttacker.FindEnemy searches for.
		root.tag 							= "Player";
		root.layer 							= 8;
		CharacterController body 			= root.AddComponent<CharacterController>();
		body.radius 						= 0.3f;
		body.height 						= 1.8f;
		// A capsule 1.8 high centred 0.9 up spans y 0 to 1.8, so the root sits at the feet.
		body.center 						= new Vector3(0, 0.9f, 0);
		root.AddComponent<PhotonView>();
		CharacterNetwork characterNet 		= root.AddComponent<CharacterNetwork>();
		Controller controller 				= root.AddComponent<Controller>();
		controller.speedMove 				= 2;
		controller.speedRotate 				= 10;
		controller.effectTransformSpecial 	= Asset("EffectTransform");

		GameObject pick 					= Obj("PointPickSheep", root.transform, 0, 1.2f, 0.5f);
		// The pick point is 1.2 up and 0.5 ahead of the root, tilted 30 degrees upward about x.
		pick.transform.localRotation 		= Quaternion.Euler(-30, 0, 0);
		controller.pointPickSheep 			= pick.transform;

		// 2.2 up, just above the 1.8 high body.
		GameObject ui 						= Obj("PlayerUI", root.transform, 0, 2.2f, 0);
		ui.AddComponent<PlayerUI>().canvas 	= ui.AddComponent<Canvas>();
		// The throw power and ritual time gauges start hidden, each a fill Image under its own
		// root.
		controller.rootPowerThrow 			= Hidden("rootPowerThrow", ui.transform);
		controller.powerGuage 				= Fill("powerGuage", controller.rootPowerThrow.transform);
		controller.rootTimeRitual 			= Hidden("rootTimeRitual", ui.transform);
		controller.timeRitual 				= Fill("timeRitual", controller.rootTimeRitual.transform);

		GameObject[] models 				= new GameObject[4];
		// Index 0 is Normal and 1 to 3 are Special1 to Special3. Every model's AnimationEventLink
		// points to the single Controller and CharacterNetwork on the root, so animation events
		// from any model reach the same scripts.
		for(int i = 0;i < 4;i++)
		{
			models[i] 						= Obj(i == 0 ? "Normal" : "Special" + i, root.transform);
			AnimationEventLink link 		= models[i].AddComponent<AnimationEventLink>();
			link.controller 				= controller;
			link.characterNet 				= characterNet;
			Animator anim 					= models[i].AddComponent<Animator>();
			anim.AddState("Idle", 1, true);
			anim.AddState("Run", 0.6f, true);
			if(i == 0)
			{
				anim.AddState("Idle Hold", 1, true);
				anim.AddState("Run Hold", 0.6f, true);
				anim.AddState("Throw", 0.6f, false, Ev(0.3f, "AnimationThrowSheep"), Ev(0.6f, "AnimationCall_ThrowToIdle"));
				anim.AddState("Down", 1, false, Ev(1, "AnimationCall_DownToStand"));
				// The normal model stops here; the attack state, the effect and the attacking area
				// belong only to the special models.
				continue;
			}
			anim.AddState("Attack", 0.5f, true, Ev(0.25f, "AnimationAttack"), Ev(0.25f, "CallEffect", 0));
			SpawnEffectWithAnim spawnEffect = models[i].AddComponent<SpawnEffectWithAnim>();
			spawnEffect.effectList.Add(new SpawnEffectWithAnim.Effect { prefab = Asset("EffectAttack"), pointSpawn = Obj("PointEffect", models[i].transform, 0, 1, 0.8f).transform, deleyDestroy = 0.5f });
			GameObject area 				= Obj("AttackingArea", models[i].transform);
			area.tag 						= "AttackingArea";
			// A trigger 2 on a side centred 1 up: it reaches 1 unit around the model's origin and
			// spans y 0 to 2.
			Box(area, 2, 2, 2, 1, true);
			area.AddComponent<AttackingArea>().characterNet = characterNet;
		}
		// Controller receives the four models as separate fields, in the same order as the models
		// array.
		controller.normalCharacter 			= models[0];
		controller.specialCharacter1 		= models[1];
		controller.specialCharacter2 		= models[2];
		controller.specialCharacter3 		= models[3];
	}

	static void Title()
	{
		// SoundManager.Awake keeps its object across scene loads, so it is built in Title only.
		// Each clip's name is what PlayingSound and PlayingBGM look it up by.
		GameObject sound 					= Obj("SoundManager", null);
		SoundManager soundManager 			= sound.AddComponent<SoundManager>();
		soundManager.sourceSound 			= sound.AddComponent<AudioSource>();
		soundManager.sourceBGM 				= sound.AddComponent<AudioSource>();
		foreach(string clip in new string[] { "ui_press", "ui_pressS", "sheep0", "sheep1", "sheep2", "laugh0", "laugh1", "Gameplay" })
			soundManager.clips.Add(new AudioClip(clip));

		GameObject manager 					= Obj("RoomManager", null);
		RoomManager rm 						= manager.AddComponent<RoomManager>();
		// A fixed id, the same on every client that builds this scene.
		View(manager, 1);
		rm.playerName 						= "Player";
		rm.roomObjectPref 					= Asset("RoomObject");
		rm.playerObjectPref 				= Asset("PlayerObject");

		Transform canvas 					= Obj("Canvas", null).transform;
		canvas.gameObject.AddComponent<Canvas>();

		// Of the four screens, only rootTitle starts active; rootLoading, rootLobby and rootRoom
		// are built hidden.
		rm.rootTitle 						= Obj("rootTitle", canvas);
		Label("textTitle", rm.rootTitle.transform, "Tap to start");
		// With these values, SpawnSheep makes a title sheep every 0.5 seconds at up to 5 units
		// left or right of this object, and removes each one after 3 seconds.
		SpawnSheep spawnSheep 				= Obj("spawnSheep", rm.rootTitle.transform).AddComponent<SpawnSheep>();
		spawnSheep.sheepPref 				= Asset("TitleSheep");
		spawnSheep.deleySpawn 				= 0.5f;
		spawnSheep.rangeX 					= 5;
		spawnSheep.lifeTime 				= 3;

		rm.rootLoading 						= Hidden("rootLoading", canvas);
		Label("textLoading", rm.rootLoading.transform, "Loading...");

		rm.rootLobby 						= Hidden("rootLobby", canvas);
		rm.inputPlayerName 					= Obj("inputPlayerName", rm.rootLobby.transform).AddComponent<InputField>();
		// The listener drops the entered text and just calls ChangePlayerName. Program's type
		// command sets the field's text before it invokes onEndEdit.
		rm.inputPlayerName.onEndEdit.AddListener(text => rm.ChangePlayerName());
		Btn("btnCreateRoom", rm.rootLobby.transform, "Create Room", rm.ButtonCreateRoom);
		rm.gridRoomObject 					= Obj("gridRoomObject", rm.rootLobby.transform);
		rm.textDebug 						= Label("textDebug", rm.rootLobby.transform, "");

		rm.rootRoom 						= Hidden("rootRoom", canvas);
		rm.gridPlayerObjectTeam1 			= Obj("gridPlayerObjectTeam1", rm.rootRoom.transform);
		rm.gridPlayerObjectTeam2 			= Obj("gridPlayerObjectTeam2", rm.rootRoom.transform);
		Btn("btnTeam1", rm.rootRoom.transform, "Red", rm.ButtonChangeTeam_1);
		Btn("btnTeam2", rm.rootRoom.transform, "Blue", rm.ButtonChangeTeam_2);
		rm.btnGo 							= Btn("btnGo", rm.rootRoom.transform, "Go", rm.ButtonGo);
		// Go starts hidden inside the room screen.
		rm.btnGo.SetActive(false);
	}

	static void GamePlay()
	{
		// The camera sits 12 up and 10 back, pitched 50 degrees down toward the map.
		GameObject cameraObject 			= Obj("Main Camera", null, 0, 12, -10);
		cameraObject.tag 					= "MainCamera";
		cameraObject.transform.rotation 	= Quaternion.Euler(50, 0, 0);
		cameraObject.AddComponent<Camera>();
		CameraFollow follow 				= cameraObject.AddComponent<CameraFollow>();
		follow.speedMove 					= 5;
		follow.speedRotate 					= 5;
		follow.offset 						= new Vector3(0, -9, 7);
		follow.angle 						= new Vector3(50, 0, 0);

		GameObject controllerObject 		= Obj("GameController", null);
		// GameController takes view id 2, the fixed id after RoomManager's.
		GameController gc 					= controllerObject.AddComponent<GameController>();
		View(controllerObject, 2);
		gc.cameraFollow 					= follow;
		gc.playerTeam1PrefName 				= "PlayerRed";
		gc.playerTeam2PrefName 				= "PlayerBlue";
		gc.sheepPrefName 					= "Sheep";
		gc.textSheepScorePopup 				= Asset("SheepPopupScore");
		gc.sheepSpawnMax 					= 6;
		gc.deleySpawnSheep 					= 3;
		// The trail camera is a child of the main camera, so it moves along with it.
		gc.cameraForTrailTouch 				= Obj("TrailCamera", cameraObject.transform).AddComponent<Camera>();
		gc.distanceTrailTouch 				= 5;
		gc.trailTouchEffect 				= Hidden("TrailTouchEffect", null);
		gc.trailTouchEffect.AddComponent<ParticleSystem>();
		Obj("TestMouseDouble", null).AddComponent<TestMouseDouble>();

		// The map: the ground, each team's base body with its tower on top, spawn points, the
		// sheep area, the base magic circles with their ritual areas, and the totems.
		GameObject ground 					= Obj("Ground", null);
		ground.layer 						= 9;
		// A box 24 by 16 and 1 thick, centred 0.5 down, so its top is at y 0 and it spans x -12 to
		// 12 and z -8 to 8.
		Box(ground, 24, 1, 16, -0.5f, false);

		gc.pointSpawnTeamA 					= Obj("PointSpawnTeamA", null, -6, 0, 0).transform;
		// Spawn points stand at x -6 and 6. A yaw of 90 turns team A toward +x and -90 turns team
		// B toward -x, so both face the middle.
		gc.pointSpawnTeamA.rotation 		= Quaternion.Euler(0, 90, 0);
		gc.pointSpawnTeamB 					= Obj("PointSpawnTeamB", null, 6, 0, 0).transform;
		gc.pointSpawnTeamB.rotation 		= Quaternion.Euler(0, -90, 0);
		gc.areaSpwanSheep 					= Obj("AreaSpawnSheep", null);
		gc.areaSpwanSheep.transform.localScale = new Vector3(6, 1, 8);

		GameObject[,] circles 				= new GameObject[2, 3];
		for(int team = 1;team <= 2;team++)
		{
			// side is -1 for team 1 and 1 for team 2, mirroring each base: team 1's is at x -10
			// and team 2's at x 10.
			float side 						= team == 1 ? -1 : 1;
			// Team 1 attacks the base tagged BaseRed and team 2 the one tagged BaseBlue, as
			// CharacterNetwork reads them, so each team's own base carries the other tag.
			GameObject baseBody 			= Obj("BaseTeam" + team, null, side * 10, 0, 0);
			baseBody.tag 					= team == 1 ? "BaseBlue" : "BaseRed";
			// A solid base box 2.5 high centred 0.25 up: it spans y -1 to 1.5.
			Box(baseBody, 3, 2.5f, 3, 0.25f, false);
			GameObject tower 				= Obj("TowerTeam" + team, null, side * 10, 0, 0);
			tower.tag 						= "Tower_Team" + team;
			// The tower is a trigger 4.5 high centred 3.75 up, spanning y 1.5 to 6, so it starts
			// where the base body ends.
			Box(tower, 3, 4.5f, 3, 3.75f, true);
			Transform popupPoint 			= Obj("PointPopupTeam" + team, null, side * 10, 5, 0).transform;

			for(int i = 0;i < 3;i++)
			{
				circles[team - 1, i] 		= Hidden("BaseMagicCircle_" + (i + 1) + "_Team" + team, null);
				// Team 1's circles stand at x -9, -7 and -5, and team 2's at 9, 7 and 5, all at z
				// 5 and hidden at start.
				circles[team - 1, i].transform.localPosition = new Vector3(side * (9 - 2 * i), 0, 5);
				GameObject area 			= Obj("AreaSpecial_" + (i + 1), circles[team - 1, i].transform);
				area.tag 					= "AreaSpecial_" + (i + 1);
				Box(area, 1.5f, 1, 1.5f, 0, true);
				// RivalTeam.team is set to the team whose base this circle belongs to.
				area.AddComponent<RivalTeam>().team = team;
			}

			// The totem's solid box is 2 high centred 1 up, standing on the ground at x -10 or 10
			// and z -4.
			GameObject totem 				= Obj("TotemTeam" + team, null, side * 10, 0, -4);
			Box(totem, 1, 2, 1, 1, false);
			TotemAttacker totemAttacker 	= totem.AddComponent<TotemAttacker>();
			// View ids 3 and 4 follow RoomManager's 1 and GameController's 2.
			View(totem, 2 + team);
			totemAttacker.team 				= team;
			// FindEnemy takes a player within 5 units by Vector3.Distance, so height counts toward
			// the distance too.
			totemAttacker.range 			= 5;
			totemAttacker.bulletPref 		= Asset("ToTemBullet");
			totemAttacker.pointSpawnBullet 	= Obj("PointSpawnBullet", totem.transform, 0, 1, 0.6f).transform;
			GameObject totemModel 			= Obj("Model", totem.transform);
			totemModel.AddComponent<TotemAnimLink>().totemAtk = totemAttacker;
			totemAttacker.animator 			= totemModel.AddComponent<Animator>();
			totemAttacker.animator.AddState("Idle", 1, true);
			totemAttacker.animator.AddState("Attack", 1, false, Ev(0.4f, "AnimSpawnBullet"), Ev(1, "AnimAttackToIdle"));

			if(team == 1)
				gc.pointSpawnTextSheepPopup_Team1 = popupPoint;
			else
				gc.pointSpawnTextSheepPopup_Team2 = popupPoint;
		}
		// Copied out of the circles array: the first index is the team minus 1, the second is the
		// circle number minus 1.
		gc.rootBaseMagicCircle_1_Team1 		= circles[0, 0];
		gc.rootBaseMagicCirCle_2_Team1 		= circles[0, 1];
		gc.rootBaseMagicCirCle_3_Team1 		= circles[0, 2];
		gc.rootBaseMagicCircle_1_Team2 		= circles[1, 0];
		gc.rootBaseMagicCirCle_2_Team2 		= circles[1, 1];
		gc.rootBaseMagicCirCle_3_Team2 		= circles[1, 2];

		// The HUD.
		Transform canvas 					= Obj("Canvas", null).transform;
		canvas.gameObject.AddComponent<Canvas>();
		gc.countSheep 						= Obj("CountSheep", canvas).AddComponent<CountSheep>();
		// Starts at "0", matching CountSheep's count, which begins at 0 and whose AddSheep and
		// RemoveSheep rewrite this text.
		gc.countSheep.textCount 			= Label("textCount", gc.countSheep.transform, "0");
		gc.fillHp 							= Fill("fillHp", canvas);
		gc.rootHpViewTeam1 					= Obj("rootHpViewTeam1", canvas);
		gc.fillHpTeam_1 					= Fill("fillHpTeam_1", gc.rootHpViewTeam1.transform);
		gc.rootHpViewTeam2 					= Obj("rootHpViewTeam2", canvas);
		gc.fillHpTeam_2 					= Fill("fillHpTeam_2", gc.rootHpViewTeam2.transform);
		gc.rootMagicCircle_1 				= Hidden("rootMagicCircle_1", canvas);
		gc.fillMagicCircle_1 				= Fill("fillMagicCircle_1", gc.rootMagicCircle_1.transform);
		gc.rootMagicCircle_2 				= Hidden("rootMagicCircle_2", canvas);
		gc.fillMagicCircle_2 				= Fill("fillMagicCircle_2", gc.rootMagicCircle_2.transform);
		gc.rootMagicCircle_3 				= Hidden("rootMagicCircle_3", canvas);
		gc.fillMagicCircle_3 				= Fill("fillMagicCircle_3", gc.rootMagicCircle_3.transform);
		// The win and lose banners start hidden.
		gc.team_Win 						= Hidden("team_Win", canvas);
		Label("textWin", gc.team_Win.transform, "You Win");
		gc.team_Lose 						= Hidden("team_Lose", canvas);
		Label("textLose", gc.team_Lose.transform, "You Lose");
	}
}
