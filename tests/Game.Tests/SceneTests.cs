/*
 * Builds parts of GamePlay inside the test process: a main camera tilted 50°, a score popup, a red
 * character and a double-click tester. It advances them with Engine.Frame. The checks cover the
 * popup rising and facing the camera, the attack effect appearing and then going, and double-click
 * detection driven by Input.SetButton.
 */
using UnityEngine;
using Xunit;

/// <summary>Small jobs of the GamePlay scene's parts, run in this process on the engine stand-in.</summary>
[Collection("engine")]
public class SceneTests
{
	static void Frames(int n)
	{
		for (int i = 0; i < n; i++)
			Engine.Frame();
	}

	[Fact]
	public void PopupCanvasEffectAndDoubleClick()
	{
		Scenes.Register();
		var cam = new GameObject("Main Camera") { tag = "MainCamera" };
		cam.AddComponent<Camera>();
		cam.transform.rotation = Quaternion.Euler(50, 0, 0);

		var popup = (GameObject)Object.Instantiate(Resources.Load("SheepPopupScore"), Vector3.zero, Quaternion.identity);
		var character = (GameObject)Object.Instantiate(Resources.Load("PlayerRed"), Vector3.zero, Quaternion.Euler(0, 90, 0));
		var mouse = new GameObject("TestMouseDouble").AddComponent<TestMouseDouble>();
		Frames(60);
		Assert.True(popup.transform.position.y > 0.5f);
		// The popup and the character's PlayerUI must both take the camera's 50° x tilt, compared
		// to one decimal.
		Assert.Equal(50, popup.transform.eulerAngles.x, 1);
		Assert.Equal(50, character.transform.FindChild("PlayerUI").eulerAngles.x, 1);

		character.GetComponent<CharacterNetwork>().ChangeNormalToSpecial_1();
		character.GetComponent<Controller>().animState = Controller.AnimState.Attack;
		Frames(30);
		Assert.Single(Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "EffectAttack(Clone)");
		character.GetComponent<Controller>().animState = Controller.AnimState.Idle;
		Frames(40);
		Assert.True(popup == null);
		Assert.DoesNotContain(Object.FindObjectsOfType<ParticleSystem>(), p => p.name == "EffectAttack(Clone)");

		Input.SetButton(true);
		Frames(1);
		Assert.False(mouse.isDouble);
		Input.SetButton(false);
		Frames(10);
		// The second press comes 11 frames after the first and must count as a double. Releasing
		// it one frame later clears the flag.
		Input.SetButton(true);
		Frames(1);
		Assert.True(mouse.isDouble);
		Input.SetButton(false);
		Frames(1);
		Assert.False(mouse.isDouble);
	}
}
