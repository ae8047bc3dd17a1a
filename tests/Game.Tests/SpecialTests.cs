/*
 * Runs one two-client match through an xUnit class fixture and keeps the screen text captured at
 * each step in public fields, so the tests only check those strings. The constructor's steps must
 * stay in order, because later steps depend on what earlier ones leave behind, such as Red's three
 * scored sheep or the position read from specialRed.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// One match for the jobs that need a ritual: Ann (Red) scores three sheep, Bob (Blue) tries Red's
/// ritual area and picks a sheep, Ann does ritual 1, Bob walks into her attacking area with it, and
/// Ann attacks Blue's base in her special form until its HP is gone and the form ends. Each job's
/// test reads what it showed.
/// </summary>
public sealed class SpecialMatch : IDisposable
{
	public readonly string blueInRedArea, redAfterBlue, ritual, frozen, specialRed, specialBlue, knocked, attack, hitBlue, win, lose, normalRed, normalBlue;
	readonly Session session = new Session();

	public SpecialMatch()
	{
		var (red, blue) = session.Play();
		Session.ScoreForRed(red, 3);
		blueInRedArea = Session.Walk(blue, "PlayerBlue", -9, 5);
		blue.Send("wait 30");
		redAfterBlue = red.Screen();
		Session.Pick(blue, "PlayerBlue");
		Session.Walk(blue, "PlayerBlue", -5, 1);
		// The pattern waits for a sheep count of 0 followed, with no '$' in between, by the ritual
		// circle, so this capture shows the sheep already spent.
		ritual = Session.Walk(red, "PlayerRed", -9, 5, "CountSheep/textCount \"0\"[^$]*rootMagicCircle_1");
		red.Send("aim -3 5", "wait 60", "mouse 400 5000");
		frozen = red.Screen();
		specialRed = red.Until("PlayerRed\\(Clone\\)/Special1", 15);
		specialBlue = blue.Until("PlayerRed\\(Clone\\)/Special1");
		// Blue then walks to the point Red stood at in the special-form screen, so the two players
		// meet.
		Vector3 at = Player.Where(specialRed, "PlayerRed");
		knocked = Session.Walk(blue, "PlayerBlue", at.x, at.z, "PlayerBlue\\(Clone\\)/Normal playing Down");
		Session.Walk(red, "PlayerRed", 10, 3.5f);
		attack = Session.Walk(red, "PlayerRed", 10, -6, "Special1 playing Attack");
		hitBlue = blue.Until("Canvas/fillHp fill 0\\.[0-8]");
		win = red.Until("team_Win");
		lose = blue.Until("team_Lose");
		normalRed = red.Until("PlayerRed\\(Clone\\)/Normal", 40);
		normalBlue = blue.Until("PlayerRed\\(Clone\\)/Normal");
	}

	public void Dispose()
	{
		session.Dispose();
	}
}

public class SpecialTests : IClassFixture<SpecialMatch>
{
	readonly SpecialMatch m;

	public SpecialTests(SpecialMatch match)
	{
		m = match;
	}

	/// <summary>
	/// Takes the ritual circle's fill value, so "fill 0.95" gives 0.95. If there is no match, the
	/// group is empty and float.Parse throws, which fails the calling test.
	/// </summary>
	static float Fill(string screen)
	{
		return float.Parse(Regex.Match(screen, "rootMagicCircle_1/fillMagicCircle_1 fill ([\\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
	}

	[Fact]
	public void RitualSpendsTeamSheepFreezesThenTransformsForAWhile()
	{
		Assert.DoesNotContain("rootMagicCircle", m.blueInRedArea);
		Assert.Contains("CountSheep/textCount \"3\"", m.redAfterBlue);
		Assert.InRange(Fill(m.ritual), 0.9f, 1);
		Assert.True(Fill(m.frozen) < Fill(m.ritual));
		// The x values must agree to one decimal place, so Red stays in place while the circle
		// drains.
		Assert.Equal(Player.Where(m.ritual, "PlayerRed").x, Player.Where(m.frozen, "PlayerRed").x, 1);
		Assert.Contains("PlayerRed(Clone)/PlayerUI/rootTimeRitual", m.specialRed);
		Assert.DoesNotContain("PlayerRed(Clone)/Normal", m.specialBlue);
		Assert.Contains("EffectTransform(Clone)", m.specialBlue);
		Assert.DoesNotContain("PlayerRed(Clone)/Special1", m.normalRed + m.normalBlue);
	}

	[Fact]
	public void NormalFormWalkingIntoAnEnemySpecialFormIsKnockedDown()
	{
		Assert.Contains("PlayerBlue(Clone)/Normal playing Down", m.knocked);
		Assert.DoesNotContain("PlayerBlue(Clone)/PointPickSheep/Sheep", m.hitBlue);
	}

	[Fact]
	public void SpecialFormFacingTheEnemyBaseAttacksItsTower()
	{
		Assert.Contains("PlayerRed(Clone)/Special1 playing Attack", m.attack);
		Assert.Matches("Canvas/fillHp fill 0\\.[0-8]", m.hitBlue);
		Assert.Contains("Canvas/fillHp fill 1.00", m.win);
	}

	[Fact]
	public void TowerAtZeroHpShowsWinAndLose()
	{
		// The team fill here may read either 0.00 or "-".
		Assert.Matches("fillHpTeam_2 fill (0\\.00|-)", m.win);
		Assert.DoesNotContain("team_Lose", m.win);
		Assert.DoesNotContain("team_Win", m.lose);
		Assert.Matches("Canvas/fillHp fill (0\\.00|-)", m.lose);
	}
}
