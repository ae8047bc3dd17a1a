/*
 * Runs one game inside the test process on the engine stub, advancing it with Engine.Frame. It
 * checks that a GoToGamePlayScene RPC sent AllBuffered before a second process joins still reaches
 * that process.
 */
using System;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>A player in this process, run by the engine stand-in's frames, meets the players started as the README starts them.</summary>
[Collection("engine")]
public class NetworkTests
{
	/// <summary>
	/// Allows up to 600 frames with 15 ms pauses, about 9 s, so the other processes keep pace; it
	/// fails if the condition is still false.
	/// </summary>
	static void Frames(Func<bool> done)
	{
		for (int i = 0; i < 600 && !done(); i++)
		{
			Engine.Frame();
			Thread.Sleep(15);
		}
		Assert.True(done());
	}

	[Fact]
	public void BufferedRpcReachesAPlayerWhoJoinsLater()
	{
		using (var m = new Session())
		{
			// Points the in-process client at this session's server before any scene loads.
			Environment.SetEnvironmentVariable("PHOTON_PORT", m.port.ToString());
			Scenes.Register();
			Application.LoadLevel("Title");
			float start = Time.time;
			Frames(() => Time.time > start + 2.2f);
			Input.SetButton(true);
			Frames(() => RoomManager.instance.rootLobby.activeSelf);
			Input.SetButton(false);
			RoomManager.instance.ButtonCreateRoom();
			Frames(() => PhotonNetwork.room != null);
			RoomManager.instance.photonView.RPC("GoToGamePlayScene", PhotonTargets.AllBuffered);
			Player bob = m.Lobby("Bob");
			Session.Join(bob, "Player");
			Assert.Contains("GameController", bob.Until("GameController"));
		}
	}
}
