/*
 * Plays the scene without logging in and checks the console and buttons by what each screen line
 * prints, rows and rects included. Commands go through Command, which focuses the input with
 * backquote, types, presses return and waits a second. NewestRow is the bottom console line.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// The console, its commands that need no login, the status and the settings buttons.
/// </summary>
public class ConsoleTests : GameTest
{
	private const string NewestRow = "Label (2, 554, 796, 20)";

	[Fact]
	public void StartShowsTheSystemLineTheWelcomeAndTheLoginBox()
	{
		string screen = LastScreen(Play("screen"));

		Assert.Contains(": System loaded (v1.0.0).  See /help for more information.", screen);
		Assert.Contains(": Welcome to Marble Challenge.  Login to play!", screen);
		Assert.Contains(": New?  Registration is simple: Pick a Name and Password and hit the \"Login / Register\" button!", screen);
		Assert.Contains("Label (282, 240, 100, 24) Name", screen);
		Assert.Contains("Label (282, 280, 100, 24) Password", screen);
		Assert.Contains("Button (350, 340, 150, 20) Login / Register", screen);
	}

	[Fact]
	public void ConsoleModesResizeTheBoxAndItsRowsAndBadModesAreRefused()
	{
		// Mode 0 shows no rows, mode 1 three, mode 2 half the screen, and mode 3 all of it with a
		// scroll button. 7, x and no value are each refused, giving three errors.
		string[] screens = Screens(Play(Command("/console 0"), "screen", Command("/console 1"), "screen", Command("/console 2"), "screen", Command("/console 3"), Command("/console 7"), Command("/console x"), Command("/console"), "screen"));

		Assert.Contains("Box (0, 576, 800, 24)", screens[0]);
		Assert.DoesNotContain("Label (2,", screens[0]);
		Assert.Contains("Box (0, 510, 800, 90)", screens[1]);
		Assert.Equal(3, screens[1].Split('\n').Count(line => line.StartsWith("Label (2,")));
		Assert.Contains("Box (0, 300, 800, 300)", screens[2]);
		Assert.Contains(": Setting console : Half Screen", screens[2]);
		Assert.Contains("Box (0, 0, 800, 600)", screens[3]);
		Assert.Contains("Button (776, 27, 20, 10) ^", screens[3]);
		Assert.Equal(3, screens[3].Split(": ERROR : Bad console mode").Length - 1);
	}

	[Fact]
	public void ScrollButtonsAndWheelMoveBackThroughOlderLines()
	{
		// In mode 1 only three rows show. The top row's text traces one line per step: the up
		// button shows the third start line, the down button the version again, wheel 2 the second
		// start line and -1 the third, while 10 stops at the first line.
		string[] screens = Screens(Play(Command("/version"), Command("/console 1"), Command("/mousespeed"), "click 786 517", "wait 0.02", "screen", "click 786 567", "wait 0.02", "screen", "scroll 2", "wait 0.02", "screen", "scroll -1", "wait 0.02", "screen", "scroll 10", "wait 0.02", "screen"));
		string[] oldestShown = screens.Select(screen => Line(screen, "Label (2, 510, 796, 20)")).ToArray();

		Assert.EndsWith("New?  Registration is simple: Pick a Name and Password and hit the \"Login / Register\" button!", oldestShown[0]);
		Assert.EndsWith("Current game version: 1.0.0", oldestShown[1]);
		Assert.EndsWith("Welcome to Marble Challenge.  Login to play!", oldestShown[2]);
		Assert.EndsWith("New?  Registration is simple: Pick a Name and Password and hit the \"Login / Register\" button!", oldestShown[3]);
		Assert.EndsWith("System loaded (v1.0.0).  See /help for more information.", oldestShown[4]);
	}

	[Fact]
	public void BackquoteFocusesTheInputEscapeLeavesItAndAnEmptyReturnDoesNothing()
	{
		// Escape drops the focus, so the typed text and return run nothing. A return on an empty
		// input writes no line, leaving the start text newest.
		string[] screens = Screens(Play("press backquote", "wait 0.02", "screen", "press escape", "type /version", "press return", "wait 0.02", "screen", "press backquote", "press return", "wait 0.02", "screen"));

		Assert.Contains("TextField (2, 578, 796, 20) [focus] ", screens[0]);
		Assert.DoesNotContain("[focus]", screens[1]);
		Assert.DoesNotContain("Current game version", screens[1]);
		Assert.EndsWith("Registration is simple: Pick a Name and Password and hit the \"Login / Register\" button!", Line(screens[2], NewestRow));
	}

	[Fact]
	public void HelpListsTheCommands()
	{
		string screen = LastScreen(Play(Command("/console 3"), Command("/help"), "screen"));

		Assert.Contains(": Help:", screen);
		Assert.Contains(": /buy <item> [amount] - Buys [amount] of <item>", screen);
		Assert.Contains(": /version - Get current game version", screen);
	}

	[Fact]
	public void VersionIsShown()
	{
		Assert.EndsWith(": Current game version: 1.0.0", Line(LastScreen(Play(Command("/version"), "screen")), NewestRow));
	}

	[Fact]
	public void GuiHidesAndShowsTheLoginBox()
	{
		string[] screens = Screens(Play(Command("/gui"), "screen", Command("/gui"), "screen"));

		Assert.DoesNotContain("Button (350, 340, 150, 20) Login / Register", screens[0]);
		Assert.Contains("Button (350, 340, 150, 20) Login / Register", screens[1]);
	}

	[Fact]
	public void ScreenshotIsWrittenUnderItsNameOrTheDateAndTwentyFourHourTime()
	{
		// The folder is removed first, so exactly one date-named file can be counted.
		if (Directory.Exists("Screenshots")) Directory.Delete("Screenshots", true);

		Play(Command("/screenshot first"), Command("/screenshot"));

		Assert.True(File.Exists("Screenshots/first.png"));
		// The pattern takes the current date and hour, with ?? matching any two characters for the
		// minutes and seconds.
		Assert.Single(Directory.GetFiles("Screenshots", DateTime.Now.ToString("yyyy.MM.dd.HH.") + "??.??.png"));
	}

	[Fact]
	public void ShieldAndBubbleTurnOnAndOff()
	{
		// Each command toggles only its own object: the second /shield removes the shell while the
		// bubble stays.
		string[] screens = Screens(Play("screen", Command("/shield"), "screen", Command("/bubble"), "screen", Command("/shield"), "screen"));

		Assert.DoesNotContain("MarbleShell", screens[0]);
		Assert.DoesNotContain("MarbleBubble", screens[0]);
		Assert.Contains("Renderer MarbleShell", screens[1]);
		Assert.Contains("Renderer MarbleBubble", screens[2]);
		Assert.DoesNotContain("MarbleShell", screens[3]);
		Assert.Contains("Renderer MarbleBubble", screens[3]);
	}

	[Fact]
	public void QuitEndsTheGame()
	{
		// The player stops reading input once the game quits, so the screen line never runs.
		Assert.DoesNotContain("--- frame", Play(Command("/quit"), "screen"));
	}

	[Fact]
	public void AnAddressIsOpened()
	{
		// Typed into the console, an address is opened and reported.
		string output = Play(Command("https://www.game-portal.example/account"), "screen");

		Assert.Contains("OpenURL: https://www.game-portal.example/account", output);
		Assert.EndsWith(": Trying to load website: https://www.game-portal.example/account", Line(LastScreen(output), NewestRow));
	}

	[Fact]
	public void StillMouseGoesAwayAndMovingItComesBackToStay()
	{
		// No mouse move for 1799 s keeps the status, 1801 s makes it AFK, and a mouse move brings
		// it back.
		string[] screens = Screens(Play("wait 1799", "screen", "wait 2", "screen", "wait 2000", "mouse 100 100", "wait 5", "screen"));

		Assert.DoesNotContain("AFK", screens[0]);
		Assert.EndsWith(": Your status is now AFK.", Line(screens[1], NewestRow));
		Assert.EndsWith(": Your status is now active.", Line(screens[2], NewestRow));
	}

	[Fact]
	public void SettingsButtonExpandsIntoOptionsAndContactAndFolds()
	{
		// The click at 785 10 lands in the settings icon, x 775 to 796 and y 2 to 23. Options and
		// contact appear below it in 27-pixel steps and go again on a second click.
		string[] screens = Screens(Play("click 785 10", "wait 0.02", "screen", "click 785 10", "wait 0.02", "screen"));

		Assert.Contains("DrawTexture (775, 2, 21, 21) icon_settings_on", screens[0]);
		Assert.Contains("DrawTexture (775, 29, 21, 21) icon_options_off", screens[0]);
		Assert.Contains("DrawTexture (775, 56, 21, 21) icon_contact_off", screens[0]);
		Assert.Contains("DrawTexture (775, 2, 21, 21) icon_settings_off", screens[1]);
		Assert.DoesNotContain("icon_options", screens[1]);
	}
}
