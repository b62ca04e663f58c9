/*
 * Plays the logged-in marble through held keys, waits and console commands, reading its position
 * from the Renderer line through Marble. The onKeyP hook of Play calls the marble's scoring
 * methods when p is pressed, and Post checks what reached the server.
 */
using System;
using System.Linq;
using Xunit;

/// <summary>
/// The marble and its course: restart, logout, movement, jumps, falling, and the scoring calls of the game's
/// other scripts.
/// </summary>
public class MarbleTests : GameTest
{
	[Fact]
	public void RestartRebuildsTheCourseAndResetsTheScoreWithoutTheLeaderboard()
	{
		// The p press scores 1, and the held w moves the marble off the start. /restart brings the
		// score to 0 and the marble back but keeps the hi score.
		string[] screens = Screens(Play(marble => marble.incrementGameScore(), Login, "press p", "hold w 1", "wait 3", "screen", Command("/restart"), "screen"));

		Assert.Contains("Score: 1", screens[0]);
		Assert.True(Marble(screens[0]).z > 0.5f);
		Assert.Contains("Score: 0", screens[1]);
		Assert.Contains("Hi Score: 1", screens[1]);
		Assert.True(Marble(screens[1]).z < 0.05f);
		Assert.DoesNotContain("Leaderboard", screens[1]);
	}

	[Fact]
	public void LogoutMakesTheMarbleAnewAndShowsTheLoginBox()
	{
		string screen = LastScreen(Play(Login, "hold w 1", Command("/logout"), "screen"));

		Assert.Contains(": Logging out..", screen);
		Assert.Contains(": Welcome to Marble Challenge.  Login to play!", screen);
		Assert.Contains("Button (350, 340, 150, 20) Login / Register", screen);
		Assert.DoesNotContain("Score:", screen);
		Assert.Contains("Renderer Marble (0, 0, 0) skin_green", screen);
	}

	[Fact]
	public void HeldKeysPushTheMarbleRelativeToTheCameraAndADoublePressDodges()
	{
		// Before login, w does not move the marble at all. A mouse move to x 1300 turns the camera
		// so that w pushes along x. Two w presses 0.3 s apart are no dodge; 0.12 s apart, they are
		// one.
		string[] screens = Screens(Play("hold w 1", "screen", Login, "hold w 1", "screen", "mouse 1300 350", "hold w 1", "screen", "press w", "wait 0.3", "press w", "wait 0.02", "screen", "press w", "wait 0.12", "press w", "wait 0.02", "screen"));

		Assert.Equal(0, Marble(screens[0]).z);
		Assert.True(Marble(screens[1]).z > 0.5f);
		Assert.True(Math.Abs(Marble(screens[1]).x) < 0.01f);
		Assert.True(Marble(screens[2]).x > 0.5f);
		Assert.DoesNotContain("dodge", screens[3]);
		Assert.EndsWith(": Forward dodge detected", Line(screens[4], "Label (2, 554, 796, 20)"));
	}

	[Fact]
	public void SpaceJumpsUpToFourTimesBeforeLandingAndDevplayerFlies()
	{
		// Each space takes one of four jumps, leaving 3 after one and 0 after four, and two
		// seconds later they are back to 4. f lifts only devplayer.
		string[] screens = Screens(Play(Login, "press space", "wait 0.02", "screen", "press space", "press space", "press space", "press space", "wait 0.02", "screen", "wait 2", "screen", "press space", "wait 0.02", "press f", "wait 2", "screen"));
		string flying = LastScreen(Play("click 400 250", "type devplayer", "click 400 290", "type secret", "click 400 350", "wait 1", "press space", "wait 0.02", "press f", "wait 2", "screen"));

		Assert.Contains("Jumps Remaining: 3", screens[0]);
		Assert.Contains("Allowed To Jump: no", screens[0]);
		Assert.Contains("Jumps Remaining: 0", screens[1]);
		Assert.Contains("Jumps Remaining: 4", screens[2]);
		Assert.Equal(0, Marble(screens[3]).y);
		Assert.True(Marble(flying).y > 2);
	}

	[Fact]
	public void FallingFarBelowTheHighestPointKillsTheMarble()
	{
		// Backing away with s for 2.5 s takes the marble off the course. The fall ends with the
		// leaderboard shown, the score at 0 and the marble near the start.
		string screen = LastScreen(Play(marble => marble.incrementGameScore(), Login, "press p", "hold s 2.5", "wait 4", "screen"));

		Assert.Contains("Label (301, 176, 198, 20) Leaderboard", screen);
		Assert.Contains("Score: 0", screen);
		Assert.Equal(0, Marble(screen).y);
		Assert.True(Math.Abs(Marble(screen).z) < 2);
	}

	[Fact]
	public void ScoringCallsSaveTheHiScoreDepositGoldAndGrowTheBuffsToTheirCaps()
	{
		int[] buffs = new int[4];
		string screen = LastScreen(Play(marble =>
		{
			marble.incrementGameScore();
			marble.incrementPickupCount();
			buffs[0] = marble.getMovementForceBuff();
			buffs[1] = marble.getPlatformDistanceBuff();
			marble.setPickupCount(200);
			buffs[2] = marble.getMovementForceBuff();
			buffs[3] = marble.getPlatformDistanceBuff();
		}, Login, "press p", "wait 1", "screen"));

		Assert.Contains("Score: 1", screen);
		Assert.Contains("Hi Score: 1", screen);
		Assert.Contains("Gold: 2", screen);
		Assert.Equal("1", Post("query_hi_score", Alice));
		// One pickup gives buffs of 1 and 1; at 200 pickups they stop at 75 and 108.
		Assert.Equal(new[] { 1, 1, 75, 108 }, buffs);
	}

	[Fact]
	public void GoldThatCouldNotBeDepositedIsDepositedAgainLater()
	{
		// Gold traced: each pickup is worth 2, so the first screen shows 2. The second pickup's 2,
		// not deposited at first, arrives within the five-second wait to make 4.
		string[] screens = Screens(Play(marble =>
		{
			marble.incrementGameScore();
			marble.incrementPickupCount();
			marble.incrementPickupCount();
		}, Login, "press p", "wait 1", "screen", "wait 5", "screen"));

		Assert.Contains("Gold: 2", screens[0]);
		Assert.Contains("Gold: 4", screens[1]);
		Assert.Equal("4", Post("query_gold", Alice));

		// Pickups every frame keep a deposit on its way when the 5-second retry comes: the retried gold waits for the next.
		bool scored = false;
		// 300 presses give 300 pickups, or 600 gold on top of the 4, and wait 11 spans two of the
		// 5-second retries.
		Play(marble =>
		{
			if (!scored) marble.incrementGameScore();
			scored = true;
			marble.incrementPickupCount();
		}, new[] { Login }.Concat(Enumerable.Repeat("press p", 300)).Append("wait 11").ToArray());
		Assert.Equal("604", Post("query_gold", Alice));

		// Gold whose deposit finds the server away is deposited again.
		Play(marble =>
		{
			marble.incrementGameScore();
			// The server setting points elsewhere only around the pickup, so that deposit fails,
			// and the retry within wait 6 brings the gold to 606.
			System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:1");
			marble.incrementPickupCount();
			System.Environment.SetEnvironmentVariable("GAME_SERVER_URL", url);
		}, Login, "press p", "wait 6");
		Assert.Equal("606", Post("query_gold", Alice));
	}
}
