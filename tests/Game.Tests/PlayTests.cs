/*
 * The tests reach GamePlay through Session.Play with two processes, red as master and blue. They
 * steer the characters with aim, wait, mouse, down, up, touch and lift commands, and read
 * positions, animation states and counters from printed screens. Several checks read one player's
 * screen and then the other's, to show a change crossed the network.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The GamePlay jobs of two players, Ann (Red, the master) and Bob (Blue).</summary>
public class PlayTests
{
	[Fact]
	public void StartSpawnsBothCharactersSheepAndHpViews()
	{
		using (var m = new Session())
		{
			var (red, blue) = m.Play();
			// The red screen must list two lines starting "Sheep : " and the blue screen two
			// starting "Sheep(Clone)". Until returns at the first screen where each pattern
			// matches.
			string r = red.Until("^Sheep : [^$]*^Sheep : "), b = blue.Until("^Sheep\\(Clone\\)[^$]*^Sheep\\(Clone\\)");
			Assert.InRange(Session.Sheep(r).Length, 2, 6);
			Assert.Contains("rootHpViewTeam2/fillHpTeam_2 fill 1.00", r);
			Assert.DoesNotContain("rootHpViewTeam1", r);
			Assert.Contains("rootHpViewTeam1/fillHpTeam_1 fill 1.00", b);
			Assert.Contains("Canvas/fillHp fill 1.00", b);
			// Precision 0 rounds both values to whole numbers. So an x of -6.4 passes as -6, while
			// -6.6 rounds to -7 and fails.
			Assert.Equal(-6, Player.Where(r, "PlayerRed").x, 0);
			Assert.Equal(6, Player.Where(r, "PlayerBlue").x, 0);
			Assert.Equal(-7, Player.Where(r, "Main Camera").z, 0);
			Assert.Contains("music Gameplay (loop)", blue.Output);
		}
	}

	[Fact]
	public void CharacterWalksToThePointerAndTheOtherSeesIt()
	{
		using (var m = new Session())
		{
			var (red, blue) = m.Play();
			red.Send("aim -1 3", "wait 10");
			Assert.Contains("PlayerRed(Clone)/Normal playing Run", red.Screen());
			Session.Walk(red, "PlayerRed", -1, 3);
			red.Send("wait 30");
			string stop = red.Screen();
			red.Send("wait 30");
			string still = red.Screen();
			Assert.Contains("PlayerRed(Clone)/Normal playing Idle", still);
			// Precision 1 compares to one decimal, so the character must not move during the 30
			// waits between the two screens.
			Assert.Equal(Player.Where(stop, "PlayerRed").x, Player.Where(still, "PlayerRed").x, 1);
			Vector3 there = Player.Where(still, "PlayerRed");
			string seen = blue.Until("PlayerRed\\(Clone\\)/Normal playing Idle");
			Assert.True(Vector3.Distance(there, Player.Where(seen, "PlayerRed")) < 0.2f);
		}
	}

	[Fact]
	public void PickThrowAndScoreOnlyForTheTowersTeam()
	{
		using (var m = new Session())
		{
			var (red, blue) = m.Play();
			Session.Pick(red, "PlayerRed");
			red.Expect("sound sheep0");
			Assert.Contains("PlayerRed(Clone)/PointPickSheep/Sheep-1(Clone)", blue.Until("PlayerRed\\(Clone\\)/PointPickSheep/Sheep-1"));
			Assert.Matches("PlayerRed\\(Clone\\)/Normal playing (Idle|Run) Hold", red.Screen());
			Session.ScoreForRed(red, 1);
			Assert.Contains("CountSheep/textCount \"1\"", red.Until("CountSheep/textCount \"1\""));
			Assert.Contains("SheepPopupScore(Clone)", red.Output);
			Assert.Contains("sound sheep1", blue.Output);
			blue.Send("wait 60");
			Assert.Contains("CountSheep/textCount \"0\"", blue.Screen());
			Assert.DoesNotContain("SheepPopupScore", blue.Output);
			red.Send("wait 100");
			Assert.DoesNotContain("SheepPopupScore", red.Screen());

			Session.Pick(red, "PlayerRed");
			Session.Walk(red, "PlayerRed", 0, -5);
			// A second sheep is thrown at a point other than the -10, 0 aim that ScoreForRed uses.
			// Afterwards the sheep is gone but the count stays at 1.
			red.Send("aim 0 -7.8", "down", "wait 60", "up", "wait 120");
			string after = red.Screen();
			Assert.DoesNotContain("Sheep-1", after);
			Assert.Contains("CountSheep/textCount \"1\"", after);
		}
	}

	[Fact]
	public void TouchWalksPicksAndThrowsOnAndroid()
	{
		using (var m = new Session())
		{
			var (red, blue) = m.Play("--android");
			red.Send("touch 400 300");
			// The toss steps replace the mouse throw with touches and lifts a couple of frames
			// apart, then a touch held with aim -10 0 for 60 waits before the lift.
			Session.ScoreForRed(red, 1, "lift", "wait 2", "touch 400 300", "wait 2", "lift", "wait 2", "touch 400 300", "aim -10 0", "wait 60", "lift", "wait 40", "touch 400 300");
			Assert.Contains("CountSheep/textCount \"1\"", red.Until("CountSheep/textCount \"1\""));
		}
	}
}

public class TotemTests
{
	[Fact]
	public void TotemShootsAnEnemyInRangeAndNotAFriend()
	{
		using (var m = new Session())
		{
			var (red, blue) = m.Play();
			// Red stands near its own team's totem, so the totem must stay Idle and fire no
			// bullet.
			Session.Walk(red, "PlayerRed", -8, -3);
			red.Send("wait 60");
			string friend = red.Screen();
			Assert.Contains("TotemTeam1/Model playing Idle", friend);
			Assert.DoesNotContain("ToTemBullet", friend);
			// Walking stops early once blue's character shows Down. The red screen must never show
			// its own character Down.
			Session.Walk(blue, "PlayerBlue", -7, -2, "PlayerBlue\\(Clone\\)/Normal playing Down");
			Assert.DoesNotContain("PlayerRed(Clone)/Normal playing Down", red.Output);
		}
	}
}
