/*
 * Each test starts a server process and several game processes through Session, then drives them
 * with typed commands such as wait, click, type and press. It checks the screens they print. Until
 * re-reads the screen while frames run, so each check waits for a state instead of reading a
 * single frame. Patterns use [^$]*, which matches any run of characters, line breaks included, so
 * two facts must appear in order on one screen.
 */
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The title, lobby and room jobs, each run as the README runs the players.</summary>
public class LobbyTests
{
	[Fact]
	public void TitleTapAfterTwoSecondsConnectsToTheLobby()
	{
		using (var m = new Session())
		{
			Player ann = m.Start("Ann");
			// The first click comes after 60 frames, too early for the title, so no ui_press sound
			// may appear yet. The later click comes after 150 frames in all and connects.
			ann.Send("wait 60", "click", "wait 30");
			Assert.Contains("spawnSheep/TitleSheep(Clone)", ann.Screen());
			Assert.DoesNotContain("sound ui_press", ann.Output);
			ann.Send("wait 60", "click");
			ann.Expect("sound ui_press");
			string lobby = ann.Until("rootLobby");
			Assert.Contains("gui \"Connected\"\ngui \"My Team 0\"", lobby);
			Assert.DoesNotContain("rootTitle", lobby);
		}
	}

	[Fact]
	public void LobbyListsEveryRoomWithItsCountAndCreatesRedRoom()
	{
		using (var m = new Session())
		{
			Player ann = m.Lobby("Ann"), bob = m.Lobby("Bob"), cid = m.Lobby("Cid");
			Session.Create(ann);
			string room = ann.Until("gridPlayerObjectTeam1/PlayerObject\\(Clone\\)/Team \"1\"");
			Assert.Contains("PlayerName \"Ann\"", room);
			Assert.Contains("btnGo (button)", room);
			Session.Join(bob, "Ann");
			string list = cid.Until("PlayerCount \"2/4\"");
			// The room appears once in the list even with two players in it, and its name is the
			// host's name followed by digits.
			Assert.Single(Regex.Matches(list, "RoomObject\\(Clone\\)/RoomName \"Ann\\d+\""));
		}
	}

	[Fact]
	public void JoinIsRefusedToAFullOrClosedRoomAndGoLoadsGamePlay()
	{
		using (var m = new Session())
		{
			Player ann = m.Lobby("Ann"), eve = m.Lobby("Eve");
			Session.Create(ann);
			foreach (string name in new[] { "Bob", "Cid", "Dan" })
				Session.Join(m.Lobby(name), "Ann");
			// Waits until both later joiners show in team 2 of one screen, so the room holds four
			// before the fifth player tries.
			ann.Until("Team2/PlayerObject\\(Clone\\)/PlayerName \"Cid\"[^$]*PlayerName \"Dan\"");
			// The fifth join is refused. The returned room name is pressed again after Go to check
			// that a room already in game also refuses.
			string room = Session.Join(eve, "Ann");
			Assert.Contains("textDebug \"Player full.\"", eve.Until("PlayerCount \"4/4\"[^$]*textDebug \"Player full.\""));
			ann.Send("press Go");
			ann.Until("PlayerBlue.* at [^$]*PlayerBlue.* at ");
			eve.Send("press " + room);
			Assert.Contains("rootLobby", eve.Until("textDebug \"This room in game.\""));
		}
	}

	[Fact]
	public void TeamButtonsMoveRowsAndGoPassesToTheNewMaster()
	{
		using (var m = new Session())
		{
			Player ann = m.Lobby("Ann"), bob = m.Lobby("Bob");
			Session.Create(ann);
			Session.Join(bob, "Ann");
			string joined = bob.Until("PlayerName \"Ann\"[^$]*PlayerName \"Bob\"");
			Assert.DoesNotContain("btnGo", joined);
			Assert.Contains("gridPlayerObjectTeam1/PlayerObject(Clone)/PlayerName \"Bob\"", ann.Until("PlayerName \"Bob\""));
			bob.Send("press Blue");
			ann.Until("gridPlayerObjectTeam2/PlayerObject\\(Clone\\)/PlayerName \"Bob\"");
			bob.Until("gridPlayerObjectTeam2/PlayerObject\\(Clone\\)/PlayerName \"Bob\"\n.*Team \"2\"");
			// Once the host quits, the remaining player's screen must show the Go button and no
			// row for the host.
			ann.Send("quit");
			string alone = bob.Until("btnGo");
			Assert.DoesNotContain("\"Ann\"", alone);
		}
	}
}
