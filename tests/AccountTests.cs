/*
 * Plays the scene with the login sequence and console commands, and checks the account both on the
 * printed screens and by asking the game server directly with Post. Each test starts with an empty
 * server of its own, which Register can seed with gold and a hi score. A later Play in the same
 * test reloads the scene but keeps the server's data. Messages are found by their row, NewestRow
 * being the bottom console line, just above the input.
 */
using System.Linq;
using Xunit;

/// <summary>
/// Login, settings, skins, gold, items and the leaderboard, all through the game server.
/// </summary>
public class AccountTests : GameTest
{
	private const string NewestRow = "Label (2, 554, 796, 20)";

	[Fact]
	public void ANewNameRegistersAndAWrongPasswordIsRefused()
	{
		string registered = LastScreen(Play(Login, "screen"));
		// The first Play registered alice, and the server still has her, so this second password
		// is refused. The screen 0.02 s after the click shows the waiting label where the button
		// was; the one a second later shows the refusal and the button again.
		string[] refused = Screens(Play("click 400 250", "type alice", "click 400 290", "type wrong", "click 400 350", "wait 0.02", "screen", "wait 1", "screen"));

		Assert.EndsWith(": Welcome, alice!  (loading your game data may take a few seconds!)", Line(registered, NewestRow));
		Assert.Contains("Label (1.5, 1.5, 147, 20) alice", registered);
		Assert.Contains("Label (350, 340, 150, 20) Contacting Game Server ..", refused[0]);
		// The game's own line sits one row above the newest, at y 532, with the server's reason
		// below it.
		Assert.EndsWith(": Authentication failure.", Line(refused[1], "Label (2, 532, 796, 20)"));
		Assert.EndsWith(": SERVER: Wrong password.", Line(refused[1], NewestRow));
		Assert.Contains("Button (350, 340, 150, 20) Login / Register", refused[1]);
	}

	[Fact]
	public void LoginLoadsThePlayersDataFromTheServer()
	{
		// Gold traced: 120 deposited, less 50 for blue, gives the 70 expected after login.
		Register(Alice, 120, 3);
		Post("buy_marble_skin", Alice + "&skin=blue");
		Post("update_marble_skin", Alice + "&skin=blue");
		Post("update_mouse_speed", Alice + "&speed=1.5");
		Post("update_effects_volume", Alice + "&volume=0.25");
		Post("update_music_volume", Alice + "&volume=0.75");

		// With no value, /mousespeed reports the loaded 1.5, and the volume commands show the
		// loaded 0.25 and 0.75 as the old values.
		string[] screens = Screens(Play(Login, "screen", Command("/mousespeed"), Command("/effectsvolume 0.3"), Command("/musicvolume 0.6"), "screen"));

		Assert.Contains("Label (1.5, 21.5, 147, 20) Score: 0", screens[0]);
		Assert.Contains("Label (1.5, 43, 147, 20) Hi Score: 3", screens[0]);
		Assert.Contains("Label (1.5, 64.5, 147, 20) Gold: 70", screens[0]);
		Assert.Contains("Label (1.5, 86, 147, 20) Jumps Remaining: 4", screens[0]);
		Assert.Contains("Label (1.5, 107.5, 147, 20) Allowed To Jump: yes", screens[0]);
		Assert.Contains("Renderer Marble (0, 0, 0) skin_blue", screens[0]);
		Assert.Contains(": Mouse speed is set to: 1.5", screens[1]);
		Assert.Contains(": Setting effects volume (0.25) to : 0.3", screens[1]);
		Assert.Contains(": Setting music volume (0.75) to : 0.6", screens[1]);
	}

	[Fact]
	public void MuteTogglesTheEffectSounds()
	{
		// Only the middle of the three jumps falls between the two /mute commands, so two jump
		// sounds are expected.
		string output = Play(Login, "press space", "wait 1", Command("/mute"), "press space", "wait 1", Command("/mute"), "press space", "wait 1");

		Assert.Equal(2, output.Split("Audio: jump (").Length - 1);
	}

	[Fact]
	public void EffectsVolumeIsClampedPlayedAndSaved()
	{
		// 5 is clamped to 1, and the old value 0.5 is where a new player starts.
		string output = Play(Login, Command("/effectsvolume 5"), "press space", "wait 1", "screen");

		Assert.EndsWith(": Setting effects volume (0.5) to : 1", Line(LastScreen(output), NewestRow));
		Assert.Contains("Audio: jump (volume 1)", output);
		Assert.Equal("1", Post("query_effects_volume", Alice));
	}

	[Fact]
	public void MusicVolumeZeroStopsTheMusicAndMorePlaysItAgain()
	{
		string output = Play(Login, Command("/musicvolume 0"), Command("/musicvolume 0.4"));

		int stopped = output.IndexOf("Audio stopped: lemoncream_melody");
		Assert.True(stopped > 0);
		Assert.True(output.IndexOf("Audio: lemoncream_melody (volume 0.4)") > stopped);
		Assert.Equal("0.4", Post("query_music_volume", Alice));
	}

	[Fact]
	public void MouseSpeedIsClampedAndTurnsTheCameraFaster()
	{
		// At speed 2, a move to x 850 turns the camera enough for a held w to push the marble
		// along x instead of z.
		string screen = LastScreen(Play(Login, Command("/mousespeed 5"), "mouse 850 350", "hold w 1", "screen"));

		Assert.EndsWith(": Setting mouse speed (1) to : 2", Line(screen, NewestRow));
		Assert.True(Marble(screen).x > 0.5f);
		Assert.True(System.Math.Abs(Marble(screen).z) < 0.05f);
		Assert.Equal("2", Post("query_mouse_speed", Alice));
	}

	[Fact]
	public void ListSkinsShowsEachSkinSoldWithItsPrice()
	{
		// Console mode 3 fills the screen, so no line of the list is pushed out of view.
		string screen = LastScreen(Play(Command("/console 3"), Command("/listskins"), "screen"));

		Assert.Contains(": Skins:", screen);
		Assert.Contains(": green - 0g", screen);
		Assert.Contains(": blue - 50g", screen);
		Assert.Contains(": gold - 500g", screen);
	}

	[Fact]
	public void ListMySkinsNeedsALogin()
	{
		string[] screens = Screens(Play(Command("/listmyskins"), "screen", Login, Command("/console 3"), Command("/listmyskins"), "screen"));

		Assert.EndsWith(": You must be logged in first.", Line(screens[0], NewestRow));
		Assert.Contains(": My Skins:", screens[1]);
		Assert.Contains(": green (", screens[1]);
	}

	[Fact]
	public void BuySkinTakesTheGoldOrSaysWhyNot()
	{
		Register(Alice, 60, 0);

		// From 60 gold, blue leaves 10 and red costs more than that. Pink is no skin, and green,
		// already owned, is refused by the server.
		string screen = LastScreen(Play(Command("/console 3"), Command("/buy skin blue"), Login, Command("/buy skin blue"), Command("/buy skin red"), Command("/buy skin pink"), Command("/buy skin green"), "screen"));

		Assert.Contains(": You must be logged in before purchasing skins.", screen);
		Assert.Contains(": Buying skin blue..", screen);
		Assert.Contains(": Skin 'blue' purchased successfully!  Do '/skin blue' to use.", screen);
		Assert.Contains(": Not enough gold to purchase skin 'red'!", screen);
		Assert.Contains(": Invalid skin.", screen);
		Assert.Contains(": Purchase failed.", screen);
		Assert.Contains(": SERVER: You already own that skin.", screen);
		Assert.Contains("Gold: 10", screen);
	}

	[Fact]
	public void SkinWearsAnOwnedSkinAndSavesIt()
	{
		Register(Alice, 60, 0);
		Post("buy_marble_skin", Alice + "&skin=blue");

		string[] screens = Screens(Play(Login, Command("/skin blue"), "screen", Command("/console 3"), Command("/skin red"), Command("/skin pink"), "screen"));

		Assert.Contains("Renderer Marble (0, 0, 0) skin_blue", screens[0]);
		// After the refused red, the marble is drawn green, though the server keeps blue.
		Assert.Contains(": You must buy skins before using them (/buy skin red).", screens[1]);
		Assert.Contains(": Invalid skin.", screens[1]);
		Assert.Contains("Renderer Marble (0, 0, 0) skin_green", screens[1]);
		Assert.Equal("blue", Post("query_marble_skin", Alice));
	}

	[Fact]
	public void PreviewSkinWearsItForThreeSecondsWithMovementStopped()
	{
		// Through the three-second preview the marble wears red, and a held w leaves it still;
		// after wait 3 it is green and moves.
		string output = Play(Login, Command("/previewskin"), Command("/previewskin red"), "screen", "hold w 1", "screen", "wait 3", "hold w 1", "screen");
		string[] screens = Screens(output);

		Assert.DoesNotContain("Exception", output);
		Assert.Contains("Renderer Marble (0, 0, 0) skin_red", screens[0]);
		Assert.Contains("Renderer Marble (0, 0, 0) skin_red", screens[1]);
		Assert.Contains("skin_green", screens[2]);
		Assert.True(Marble(screens[2]).z > 0.5f);

		// Logged out, no owned skins were loaded: the end of the preview says so.
		output = Play(Command("/previewskin red"), "wait 3", "screen");
		Assert.DoesNotContain("Exception", output);
		Assert.Contains(": You must buy skins before using them (/buy skin green).", output);
	}

	[Fact]
	public void ListItemsPricesTheLastHiScore()
	{
		Register(Alice, 0, 3);

		Assert.EndsWith(": lasthiscore - Brings you back to your last Hi Score - 75g", Line(LastScreen(Play(Login, Command("/listitems"), "screen")), NewestRow));
	}

	[Fact]
	public void BuyLastHiScoreBringsTheScoreBackAndTheMarbleToTheStart()
	{
		Register(Alice, 100, 3);

		// Gold traced: 100 less 75 leaves 25, too little for the second purchase. The marble is
		// first moved off the start so that its return shows.
		string[] screens = Screens(Play(Login, "hold w 1", "wait 3", "screen", Command("/buy lasthiscore"), "screen", Command("/buy lasthiscore"), "screen"));

		Assert.True(Marble(screens[0]).z > 0.5f);
		Assert.EndsWith(": Successfully purchased last Hi Score!", Line(screens[1], NewestRow));
		Assert.Contains("Score: 3", screens[1]);
		Assert.Contains("Gold: 25", screens[1]);
		Assert.True(Marble(screens[1]).z < 0.05f);
		Assert.EndsWith(": Not enough gold to purchase last Hi Score!", Line(screens[2], NewestRow));
	}

	[Fact]
	public void GiftGoldMovesItToAnotherPlayerOrSaysWhyNot()
	{
		Register(Alice, 50, 0);
		Post("auth", "player_name=bob&password=pw");

		// Of the five gifts, only the 20 to bob goes through, leaving 30 of the 50.
		string screen = LastScreen(Play(Login, Command("/console 3"), Command("/gift gold 20 bob"), Command("/gift gold 0 bob"), Command("/gift gold 5 alice"), Command("/gift gold 500 bob"), Command("/gift gold 5 zed"), "screen"));

		Assert.Contains(": Successfully gifted 20 gold to bob!", screen);
		Assert.Contains(": Cannot gift 0 gold", screen);
		Assert.Contains(": Cannot gift gold to yourself!", screen);
		Assert.Contains(": Not enough gold to give 500!", screen);
		Assert.Contains(": No player is named zed.", screen);
		Assert.Contains("Gold: 30", screen);
		Assert.Equal("20", Post("query_gold", "player_name=bob&password=pw"));
	}

	[Fact]
	public void LeaderboardShowsTheTenBestRefreshesAndClosesWithX()
	{
		string few = LastScreen(Play(Login, Command("/leaderboard"), "screen"));
		Assert.Contains(" #1 - alice", few);
		Assert.DoesNotContain("Loading", few);

		// p1 to p11 get hi scores 1 to 11, so the ten best run from p11 down to p2.
		for (int i = 1; i <= 11; i++) Register("player_name=p" + i + "&password=pw", 0, i);

		// Pressing p sets p1 to 99 on the server. A second later the board still has p11 first;
		// five seconds on, it has refreshed with p1 leading. The click at 489 186 lands in the
		// right end of the title row, x 301 to 499, which closes the board.
		string[] screens = Screens(Play(marble => Post("update_hi_score", "player_name=p1&password=pw&hi_score=99"), Login, Command("/leaderboard"), "screen", "press p", "wait 1", "screen", "wait 5", "screen", "click 489 186", "wait 0.02", "screen", "hold w 1", "screen"));

		Assert.Contains("Label (301, 176, 198, 20) Leaderboard", screens[0]);
		Assert.Contains(" #1 - p11", screens[0]);
		Assert.Contains(" #10 - p2", screens[0]);
		Assert.Contains(" #1 - p11", screens[1]);
		// Matching the line end keeps p10 and p11 from passing for p1.
		Assert.Contains(" #1 - p1\n", screens[2].Replace("\r", ""));
		Assert.DoesNotContain("Leaderboard", screens[3]);
		Assert.True(Marble(screens[4]).z > 0.5f);
	}
}
