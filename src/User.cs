/*
 * Runs the player's on-screen console and top-right menu in Unity's immediate-mode GUI, and tracks
 * whether the player is active or away. start posts the opening messages, loads the menu icons,
 * starts the activity timer and asks the environment to load marbles. After that, Update runs the
 * activity check, and OnGUI redraws the console and then the menu on every GUI event. Text typed
 * into the field at the bottom is handled when Return is pressed: an http or https address is
 * opened, and a slash command is parsed and mostly passed on as dynamic calls to _user_marble,
 * _config or _environment. Every status line and command result is added to one timestamped list,
 * which the console draws and scrolls.
 */
using System;
using UnityEngine;

using System.IO;
using UnityScript.Lang;

[Serializable]
public class User : Base
{
	/// <summary>
	/// Reached only through dynamic calls, so a method name that doesn't exist on it fails at run
	/// time, not at compile time. Only some commands check it for null first.
	/// </summary>
	public Component _user_marble;

	private Texture textureTransparentBlack;
	private Texture textureIconSettingsOn;	private Texture textureIconSettingsOff;
	private Texture textureIconOptionsOn;	private Texture textureIconOptionsOff;
	private Texture textureIconContactOn;	private Texture textureIconContactOff;
	public bool bIsAuthenticated;
	private bool bShowLogin;
	private bool bIsAuthenticating;
	private float authenticationW = 250;
	private float authenticationH = 125;
	private string sUser = String.Empty;
	private string sPassword = String.Empty;
	public string sAuthKey = String.Empty;

	// Heartbeat variables
	private float authHeartbeatLength = 5;
	private float authHeartbeatNext;

	/// <summary>
	/// Starts true in start. Update uses it to choose between the slow active check and the fast
	/// away check.
	/// </summary>
	public bool bIsActive;
	/// <summary>
	/// The mouse position at the last check. If it hasn't changed by the next check, the player is
	/// counted as away.
	/// </summary>
	private Vector3 lastMousePosition = Vector3.zero;
	/// <summary>
	/// Seconds between checks while active, so 1800 means an unmoved mouse is noticed within thirty
	/// minutes.
	/// </summary>
	private float activeHeartbeatLength = 1800;
	private float activeHeartbeatNext;
	/// <summary>
	/// While away, the mouse is checked ten times a second, so a return shows up almost at once.
	/// </summary>
	private float inactiveHeartbeatLength = 0.1f;
	private float inactiveHeartbeatNext;

	private bool bNotifiedAboutRedsiplayingLogin;

	// Site invoke variable
	private bool bInvokeSiteLogin;

	// Main options
	private bool bMainOptsExpanded;
	private int mainOptCount;
	private int mainOptWindowPadding = 2;
	private int mainOptButtonOffset = 2;
	/// <summary>
	/// Each menu cell is a 25 by 25 button with a 21 by 21 icon inset by 2 on each side (2 + 21 + 2
	/// = 25). Cells sit 2 pixels apart.
	/// </summary>
	private int mainOptWindowWidth = 25;
	private int mainOptWindowHeight = 25;
	private int mainOptButtonWidth = 21;
	private int mainOptButtonHeight = 21;

	// Console variables
	private int consoleDisplayMode = 1;
	/// <summary>
	/// One console row takes 20 + 2 = 22 pixels. handleConsole uses this step to work out how many
	/// rows fit.
	/// </summary>
	private int consoleLineHeight = 20;
	private int consoleLinePadding = 2;
	private int consoleX;
	/// <summary>
	/// Recalculated on every OnGUI call from the display mode, so any value written here is
	/// overwritten on the next GUI event.
	/// </summary>
	public int consoleY;
	private int consoleW;
	private int consoleH;
	/// <summary>
	/// Grows by assigning to index length, so messages are never removed and the newest is always
	/// last.
	/// </summary>
	private UnityScript.Lang.Array consoleMessages = new UnityScript.Lang.Array();

	private int consoleScrollButtonW = 20;
	private int consoleScrollButtonH = 10;
	private int consoleScrollButtonP = 2;
	/// <summary>
	/// How many lines the view is scrolled back from the newest message. handleConsole keeps it
	/// between 0 and the message count minus the visible rows.
	/// </summary>
	private int consoleScrollBack = 0;

		private string UserCommand = String.Empty;
		private string UserCommandTriggered = String.Empty;
		/// <summary>
		/// When set, the next GUI pass runs UserCommandTriggered as if it had been typed and Return
		/// pressed, then clears both.
		/// </summary>
		private bool bCommandTriggered;
		private string CaptureUserCommand = String.Empty;
		private string SlashCommand = String.Empty;

		/// <summary>
		/// The input strip is 20 + 2 × 2 = 24 pixels high. Each console layout leaves this much
		/// space at the bottom.
		/// </summary>
		private int CLIHeight = 20;
		private int CLIPadding = 2;

		/// <summary>
		/// Shared by all commands. This is why commands that read an optional argument set Arg1s to
		/// null first, so a value from an earlier command is not reused.
		/// </summary>
		private string Arg1s;
		private int Arg1i;
		private float Arg1f;

/// <summary>
/// Adds the message to the end, prefixed with the local time in 12-hour form, hh:mm:ss, plus an
/// AM/PM letter.
/// </summary>
public override void addConsoleMessage( object newMessage ) 	{ consoleMessages[consoleMessages.length] = (System.DateTime.Now.ToString("hh:mm:ss t") + ": " + newMessage); }

/// <summary>
/// The version line is posted before anything else, so it is always the first console message.
/// </summary>
public override void start()
{
	if (_bDebug) Debug.Log( "--[ Loading User ]--" );
	addConsoleMessage("System loaded (v" + ((dynamic)_config).getVersion() + ").  See /help for more information.");

	// The login prompt and warning appear only when a site login was asked for and the user is not
	// yet authenticated.
	if (bInvokeSiteLogin && !bIsAuthenticated)
	{
		bShowLogin = true;
		addConsoleMessage("Please note : system will be mostly unavailable until you log-in.  See https://www.game-portal.example for account management.");
	}

	// Load textures
	textureTransparentBlack = (Texture)Resources.Load( "Images/transparent_black" );
	textureIconSettingsOn 	= (Texture)Resources.Load( "Images/icon_settings_on" );	textureIconSettingsOff 	= (Texture)Resources.Load( "Images/icon_settings_off" );
	textureIconOptionsOn 	= (Texture)Resources.Load( "Images/icon_options_on" );	textureIconOptionsOff 	= (Texture)Resources.Load( "Images/icon_options_off" );
	textureIconContactOn 	= (Texture)Resources.Load( "Images/icon_contact_on" ); 	textureIconContactOff 	= (Texture)Resources.Load( "Images/icon_contact_off" );

	// Heartbeat
	bIsActive = true;
	// The first activity check comes one full active interval after start, compared against a
	// stored position of Vector3.zero.
	activeHeartbeatNext = Time.time + activeHeartbeatLength;

	((dynamic)_environment).loadMarbles();
}

/// <summary>
/// The console is drawn before the menu, so in full-screen console mode the menu buttons are drawn
/// on top of the console box.
/// </summary>
public override void OnGUI()
{
	handleConsole();
	handleMainOptions();
}

/// <summary>
/// Only one of the two checks can run in a frame, because isActive is what switches bIsActive
/// between them.
/// </summary>
public override void Update()
{
	// Active heartbeat
	if (bIsActive && (Time.time > activeHeartbeatNext))
	{
		isActive();
		activeHeartbeatNext = Time.time + activeHeartbeatLength;
	}

	// Inactive heartbeat
	if (!bIsActive && (Time.time > inactiveHeartbeatNext))
	{
		isActive();
		// When the fast check finds movement, the slow timer is restarted, so the next away check
		// is a full interval from now.
		if (bIsActive) activeHeartbeatNext = Time.time + activeHeartbeatLength;
		inactiveHeartbeatNext = Time.time + inactiveHeartbeatLength;	
	}

}

/// <summary>
/// Compares the current mouse position with the one stored at the last call. A message is posted
/// only when the status actually changes, so repeated calls in the same state add nothing.
/// </summary>
public override void isActive()
{
	if (Input.mousePosition != lastMousePosition) 
	{
		if (!bIsActive) addConsoleMessage("Your status is now active.");
		bIsActive = true;
	} 
	else 
	{
		if (bIsActive) addConsoleMessage("Your status is now AFK.");
		bIsActive = false;
	}

	lastMousePosition = Input.mousePosition;
}

/// <summary>
/// Buttons are stacked down from the top-right corner. The counter is reset on each call, and cell
/// n is placed at y = 27 × n. When collapsed, only the settings button is shown; when expanded, it
/// is shown as "on" with the options and contact buttons below it.
/// </summary>
public override void handleMainOptions()
{
	mainOptCount = 0; // reset

	// Settings
	if (!bMainOptsExpanded)
	{
		// Clicking the collapsed settings button expands the menu. The icon is drawn after the
		// button so it sits on top of it.
		if (GUI.Button( new Rect( ( Screen.width - mainOptWindowWidth - mainOptWindowPadding ) , ( mainOptWindowHeight * mainOptCount ) + ( mainOptWindowPadding * mainOptCount ), mainOptWindowWidth, mainOptWindowHeight ), "" )) bMainOptsExpanded = true;
		GUI.DrawTexture( new Rect( ( Screen.width - mainOptWindowWidth - mainOptWindowPadding ) + mainOptButtonOffset, ( mainOptWindowHeight * mainOptCount ) + ( mainOptWindowPadding * mainOptCount ) + mainOptButtonOffset, mainOptButtonWidth, mainOptButtonHeight ), textureIconSettingsOff );
	    mainOptCount++;
	}
	else
	{
		// Close settings button
		if (GUI.Button( new Rect( ( Screen.width - mainOptWindowWidth - mainOptWindowPadding ) , ( mainOptWindowHeight * mainOptCount ) + ( mainOptWindowPadding * mainOptCount ), mainOptWindowWidth, mainOptWindowHeight ), "" )) bMainOptsExpanded = false;
		GUI.DrawTexture( new Rect( ( Screen.width - mainOptWindowWidth - mainOptWindowPadding ) + mainOptButtonOffset, ( mainOptWindowHeight * mainOptCount ) + ( mainOptWindowPadding * mainOptCount ) + mainOptButtonOffset, mainOptButtonWidth, mainOptButtonHeight ), textureIconSettingsOn );
		mainOptCount++;

		// Options button
		if (GUI.Button( new Rect( ( Screen.width - mainOptWindowWidth - mainOptWindowPadding ) , ( mainOptWindowHeight * mainOptCount ) + ( mainOptWindowPadding * mainOptCount ), mainOptWindowWidth, mainOptWindowHeight ), "" )) { }
		GUI.DrawTexture( new Rect( ( Screen.width - mainOptWindowWidth - mainOptWindowPadding ) + mainOptButtonOffset, ( mainOptWindowHeight * mainOptCount ) + ( mainOptWindowPadding * mainOptCount ) + mainOptButtonOffset, mainOptButtonWidth, mainOptButtonHeight ), textureIconOptionsOff );
		mainOptCount++;

		// Contact button
		if (GUI.Button( new Rect( ( Screen.width - mainOptWindowWidth - mainOptWindowPadding ) , ( mainOptWindowHeight * mainOptCount ) + ( mainOptWindowPadding * mainOptCount ), mainOptWindowWidth, mainOptWindowHeight ), "" )) { }
		GUI.DrawTexture( new Rect( ( Screen.width - mainOptWindowWidth - mainOptWindowPadding ) + mainOptButtonOffset, ( mainOptWindowHeight * mainOptCount ) + ( mainOptWindowPadding * mainOptCount ) + mainOptButtonOffset, mainOptButtonWidth, mainOptButtonHeight ), textureIconContactOff );
		mainOptCount++;
	}
}

/// <summary>
/// The value is not checked here. handleConsole lays out modes 0 to 3, and any other value keeps
/// the rectangle from the previous GUI pass.
/// </summary>
public override void setConsoleDisplayMode( int iMode ) { consoleDisplayMode = iMode; }
public override int getConsoleDisplayMode() { return consoleDisplayMode; }

public override void handleConsole()
{
	// Set console window by consoleDisplayMode
	int consoleMode = getConsoleDisplayMode();
	// Worked example for a 600-pixel-high screen: mode 0 gives y 576, height 24; mode 1 gives y
	// 510, height 90; mode 2 gives y 300, height 300; mode 3 fills all 600.
	switch (consoleMode)
	{
		case 0: // Hidden
			consoleX = 0; 
			consoleY = Screen.height - ( ( CLIHeight ) + ( CLIPadding * 2 ) );
			consoleW = Screen.width; 
			// Simplifies to just the input strip height, 24, so the hidden mode's box only backs
			// the text field.
			consoleH = Screen.height - ( ( Screen.height - ( ( CLIHeight ) + ( CLIPadding * 2 ) ) ) );
		break;
		case 1: // 3 Lines
			consoleX = 0; 
			consoleY = Screen.height - ( ( CLIHeight ) + ( CLIPadding * 2 ) ) - ( ( consoleLineHeight * 3 ) + ( consoleLinePadding * 3 ) );
			consoleW = Screen.width; 
			// Simplifies to 24 + 3 × 20 + 3 × 2 = 90 pixels: three text rows above the input
			// strip.
			consoleH = Screen.height - ( ( Screen.height - ( ( CLIHeight ) + ( CLIPadding * 2 ) ) - ( ( consoleLineHeight * 3 ) + ( consoleLinePadding * 3 ) ) ) );
		break;
		case 2: // Half
			consoleX = 0; 
			consoleY = Screen.height / 2;
			consoleW = Screen.width; 
			// Subtracting instead of using height / 2 gives the odd pixel to the console, so a
			// 601-pixel screen gives y 300 and height 301.
			consoleH = Screen.height - ( Screen.height / 2 );
		break;
		case 3: // Full
			consoleX = 0; 
			consoleY = 0;
			consoleW = Screen.width; 
			consoleH = Screen.height;
		break;
	}

	// Show console regardless of consoleDisplayMode setting
	GUI.Box(new Rect(consoleX, consoleY, consoleW, consoleH), ""); // Window

	// Show text if consoleDisplayMode is not Hidden 
	if (getConsoleDisplayMode() != 0)
	{	
		int consoleRowStep    = ( consoleLineHeight + consoleLinePadding );
		// consoleH / consoleRowStep is integer division, and one row is left for the input strip.
		// Mode 1 gives 90 / 22 = 4, minus 1 = 3 visible rows.
		float consoleRowCount = Mathf.Floor( consoleH / consoleRowStep ) - 1;
		// Counts back from the newest message. With 10 messages, 3 rows and no scroll-back, rows 7
		// to 9 are drawn; scrolling back 2 shows rows 5 to 7.
		float consoleRowBegin = ( consoleMessages.length - consoleRowCount - consoleScrollBack );
		if (consoleRowBegin < 0) consoleRowBegin = 0;
		float consoleRowEnd   = consoleRowBegin + consoleRowCount;
		// With fewer messages than rows, begin is clamped to 0 and end to the message count, so
		// only the existing messages are drawn, starting at the top.
		if (consoleRowEnd > consoleMessages.length) consoleRowEnd = consoleMessages.length;
			int consoleCounter = 0;
			for (float i = consoleRowBegin; i < consoleRowEnd; i++)
			{
				// Rows are drawn from the top of the console box down, 22 pixels apart, each as
				// wide as the screen minus the padding on both sides.
				GUI.Label(new Rect(0 + (consoleLinePadding), consoleY + (consoleLinePadding * consoleCounter) + consoleLineHeight * consoleCounter, Screen.width - (consoleLinePadding * 2), consoleLineHeight), consoleMessages[(int)i].ToString());
				consoleCounter++;
			}

		// Scroll console buttons
		int consoleExtraPosition = 0;
		// In full-screen mode the up button is moved down by 21 + 2 × 2 = 25 pixels, one menu
		// cell, to clear the top-right menu.
		if (consoleDisplayMode == 3) consoleExtraPosition = (mainOptButtonHeight + (mainOptButtonOffset * 2)); // Fixes scroll up button overlapping main options in full screen console mode
		// Up adds one line of scroll-back, showing older messages. Down, placed just above the
		// input strip, takes one away.
		if (GUI.Button( new Rect( Screen.width - consoleScrollButtonW - (consoleScrollButtonP * 2) , consoleY + consoleScrollButtonP + consoleExtraPosition, consoleScrollButtonW, consoleScrollButtonH ), "^" )) consoleScrollBack++; 
		if (GUI.Button( new Rect( Screen.width - consoleScrollButtonW - (consoleScrollButtonP * 2) , consoleY + consoleH - ( CLIHeight + ( CLIPadding * 2 ) ) - ( consoleScrollButtonH + ( consoleScrollButtonP * 2 ) ), consoleScrollButtonW, consoleScrollButtonH ), "V" )) consoleScrollBack--; 
		// The wheel gives 0.1 a notch: one line a notch, in the wheel's direction.
		if (Input.GetAxis("Mouse ScrollWheel") != 0) consoleScrollBack = consoleScrollBack + Mathf.RoundToInt(Input.GetAxis("Mouse ScrollWheel") * 10);
		// The upper limit is applied first. When there are fewer messages than rows it goes
		// negative, and the next line then sets it to 0.
		if (consoleScrollBack > (consoleMessages.length - consoleRowCount)) consoleScrollBack = (int)(consoleMessages.length - consoleRowCount);
		if (consoleScrollBack < 0) consoleScrollBack = 0;
	}

	// Console command input
	if ( ( Event.current.keyCode == KeyCode.Return ) || bCommandTriggered )
	{
		// A queued command replaces whatever the user has typed, and runs only once because the
		// flag is cleared here.
		if (bCommandTriggered)
		{
			UserCommand = UserCommandTriggered;
			bCommandTriggered = false;
			UserCommandTriggered = String.Empty;
		}

		// The field is cleared after each run, so a second GUI event that still shows Return in
		// the same press finds it empty and does nothing.
		if (UserCommand.Length > 0)
		{
			// Check for URL and let the system handle it if found
			if (UserCommand.Length > 8)
				if ((UserCommand.Substring(0,7) == "http://") || (UserCommand.Substring(0,8) == "https://")) // Check for url
				{
					// The text is passed to the system as it is. It then also goes through the
					// slash check, which it fails because it doesn't start with a slash.
					addConsoleMessage("Trying to load website: " + UserCommand);
					Application.OpenURL(UserCommand);
						
				}		

			// A lone slash is skipped here. A slash followed by only a space splits into empty
			// parts and is dropped by the empty-name check below.
			if (UserCommand.Length > 1)
				if (UserCommand.Substring(0,1) == "/")
				{ // Command structure: /command arg1 arg2 arg3
					// Splitting "/console 2" on slashes gives an empty first part and "console 2".
					// Splitting that on spaces gives the name "console" and the argument "2".
					string[] slashcommand = UserCommand.Split("/"[0]);
					string[] slashcommandargs = null;
					// With no space, no argument array is made. Commands that index it then throw,
					// and their catch blocks decide what happens.
					if (slashcommand[1].Contains(" "))
					{
						slashcommandargs = slashcommand[1].Split(" "[0]);
						SlashCommand = slashcommandargs[0];
					}
					else
					{
						SlashCommand = slashcommand[1];
					}

					// SlashCommand is a field, and it is always reassigned above before this
					// check. Unknown names fall through to the empty default case.
					if (SlashCommand != String.Empty)
					{
						switch(SlashCommand)
						{
							case "buy":
								try
								{
									// Any missing part of a buy command throws, and the exception
									// is silently ignored, so nothing is posted.
									Arg1s = slashcommandargs[1];
									switch(Arg1s)
									{
										case "lasthiscore":
											// The price passed is the high score × 25. This is the
											// same amount that /listitems shows, so a high score
											// of 40 costs 1000.
											StartCoroutine( ((dynamic)_user_marble).buyLastHiScore( ((dynamic)_user_marble).getHiScore() * 25 ) );
											break;
										case "skin":
											string _skin = slashcommandargs[2];
											StartCoroutine( ((dynamic)_user_marble).buySkin( _skin ) );
											break;
									}
								} 
								catch (Exception)
								{
									// pass
								}
								break;
							case "console":
								try
								{
									// A missing or unparseable mode ends up in the catch, which
									// posts the same error as an out-of-range number.
									Arg1i = UnityBuiltins.parseInt(slashcommandargs[1]);
									switch(Arg1i)
									{
										case 0: // hidden
											addConsoleMessage("Hiding console.");
											setConsoleDisplayMode(Arg1i);
											break;
										case 1: // 3 lines
											addConsoleMessage("Setting console : Minimal");
											setConsoleDisplayMode(Arg1i);
											break;
										case 2: // half screen
											addConsoleMessage("Setting console : Half Screen");
											setConsoleDisplayMode(Arg1i);
											break;
										case 3: // full screen
											addConsoleMessage("Setting console : Full Screen");
											setConsoleDisplayMode(Arg1i);
											break;
										default: 
											addConsoleMessage("ERROR : Bad console mode");
											break;
									}
								} 
								catch (Exception)
								{
									addConsoleMessage("ERROR : Bad console mode");
								}
								break;
							case "effectsvolume":
								try
								{
									// Out-of-range input is clamped, not rejected, so
									// "/effectsvolume 1.5" sets 1.0. The old value is read for the
									// message before it is changed.
									Arg1f = Mathf.Clamp( UnityBuiltins.parseFloat(slashcommandargs[1]), 0.0f, 1.0f );
									addConsoleMessage("Setting effects volume (" + ((dynamic)_user_marble).getEffectsVolume() + ") to : " + Arg1f);
									((dynamic)_user_marble).setEffectsVolume( Arg1f );
								} 
								catch (Exception)
								{
									// pass
								}
								break;
							case "gift":
								try
								{
									Arg1s = slashcommandargs[1];
									// All three arguments are read before the type is checked. A
									// missing amount or name throws and is silently ignored.
									int Arg2i = UnityBuiltins.parseInt(slashcommandargs[2]);
									string Arg3s = slashcommandargs[3];
									switch(Arg1s)
									{
										case "gold":
											if (Arg2i > 0)
												((dynamic)_user_marble).giftGold( Arg2i, Arg3s );
											else
												addConsoleMessage("Cannot gift " + Arg2i + " gold");
											break;
									}
								} 
								catch (Exception)
								{
									//pass
								}
								break;
							case "gui":
								((dynamic)_config).toggleGUI();
								break;
							case "help":
								addConsoleMessage( "Help:" );
								addConsoleMessage( "-------------------------------" );
								addConsoleMessage( "/buy <item> [amount] - Buys [amount] of <item>" );
								addConsoleMessage( "/console <mode> - Set console <mode> : (0) none, (1) 3 lines, (2) half screen, (3) full screen" );
								addConsoleMessage( "/effectsvolume <volume> - Set the effects volume (0.0 - 1.0)" );
								addConsoleMessage( "/gift gold <amount> <player name> - Gifts <amount> of gold to <player name>" );
								addConsoleMessage( "/gui - Toggle the user interface" );
								addConsoleMessage( "/help - Show this help dialogue" );
								addConsoleMessage( "/leaderboard - Show the current Leaderboard" );
								addConsoleMessage( "/listitems - List of items for sale" );
								addConsoleMessage( "/listmyskins - List of skins for use with '/skin'" );
								addConsoleMessage( "/listskins - List of skins and prices for use with '/skin' and '/buy skin'" );
								addConsoleMessage( "/logout - Log out of the game" );
								addConsoleMessage( "/mousespeed <optional speed> - Get or Set the game mouse speed (0.1 - 2.0)" );
								addConsoleMessage( "/musicvolume <volume> - Set the background music volume (0.0 - 1.0)" );
								addConsoleMessage( "/mute - Toggle mute" );
								addConsoleMessage( "/quit - Quit the game" );
								addConsoleMessage( "/screenshot [name] - Take a screenshot (named [name])" );
								addConsoleMessage( "/version - Get current game version" );
								break;
							case "quit":
								try
								{
									 // If quitting throws, the catch posts the editor notice
									 // instead.
									 Application.Quit();
								} 
								catch (Exception)
								{
									addConsoleMessage("/quit is unsupported in editor mode");
								}
								break;
							case "leaderboard":
								// The loaded flag is cleared before the query starts, so any code
								// reading it sees the data as not ready until the coroutine sets
								// it again.
								if (_user_marble != null)
								{
									((dynamic)_user_marble).bLeaderboardDataLoaded = false;
									StartCoroutine( ((dynamic)_user_marble).queryLeaderboard() );
								}
								break;
							case "listitems":
								addConsoleMessage( "Items for sale:" );
								addConsoleMessage( "-------------------------------" );
								addConsoleMessage( "lasthiscore - Brings you back to your last Hi Score - " + (((dynamic)_user_marble).getHiScore() * 25) + "g" );
								break;
							case "listmyskins":
								if (_user_marble != null) StartCoroutine( ((dynamic)_user_marble).listMySkins() );
								break;
							case "listskins":
								if (_user_marble != null) StartCoroutine( ((dynamic)_user_marble).listSkins() );
								break;
							case "logout":
								addConsoleMessage("Logging out..");
								try
								{
									((dynamic)_environment).destroyCurrentEnvironment();
							    	((dynamic)_environment).loadMarbles();
								}
								catch (Exception e)
								{
									addConsoleMessage("ERROR : Could not destroy current environment");
									Debug.LogException(e,this);
								}
								break;
							case "mousespeed":
								// Set to null first, so it cannot keep an argument from an earlier
								// command.
								Arg1s = null;
								try 
								{
									// With no argument, the array is null and the command only
									// reports the current speed.
									if ( null != slashcommandargs )
									{
										Arg1s = slashcommandargs[1];
										if ( null != Arg1s)
										{

											// Clamped to 0.1 to 2.0, so "/mousespeed 5" sets 2.0
											// and "/mousespeed 0" sets 0.1.
											Arg1f = Mathf.Clamp( UnityBuiltins.parseFloat(Arg1s), 0.1f, 2.0f );
											addConsoleMessage("Setting mouse speed (" + ((dynamic)_user_marble).getMouseSpeed() + ") to : " + Arg1f);
											((dynamic)_user_marble).setMouseSpeed( Arg1f, true );
										}
									}
									else
									{
										addConsoleMessage("Mouse speed is set to: " + ((dynamic)_user_marble).getMouseSpeed());
									}
								}
								catch (Exception)
								{
									// pass
								}
								break;
							case "musicvolume":
								try
								{
									Arg1f = Mathf.Clamp( UnityBuiltins.parseFloat(slashcommandargs[1]), 0.0f, 1.0f );
									addConsoleMessage("Setting music volume (" + ((dynamic)_user_marble).getMusicVolume() + ") to : " + Arg1f);
									((dynamic)_user_marble).setMusicVolume( Arg1f );
								} 
								catch (Exception)
								{
									// pass
								}
								break;
							case "previewskin":
								// Set to null first, so a missing argument leaves it null and the
								// preview is skipped, instead of using a skin name from an earlier
								// command.
								Arg1s = null;
								try 
								{
									Arg1s = slashcommandargs[1];
								} 
								catch (Exception)
								{
									// pass
								}
								if (_user_marble != null && null != Arg1s) StartCoroutine( ((dynamic)_user_marble).previewMarbleSkin( Arg1s ) );
								break;
							case "restart":
								((dynamic)_user_marble).handlePlayerDeath( false );
								break;
							case "screenshot":
								// The default name is a sortable local timestamp, which keeps
								// unnamed screenshots from overwriting each other unless two are
								// taken in the same second.
								string ssShotName = System.DateTime.Now.ToString("yyyy.MM.dd.HH.mm.ss");
								Arg1s = null;
								try 
								{
									Arg1s = slashcommandargs[1];
								} 
								catch (Exception)
								{
									// pass
								}
								if (null != Arg1s) ssShotName = Arg1s;
								// The relative path resolves against the process working
								// directory. The folder is created before the capture call, which
								// writes the PNG into it.
								if (!Directory.Exists("Screenshots")) Directory.CreateDirectory("Screenshots");
								try 
								{
									Application.CaptureScreenshot("Screenshots/" + ssShotName + ".png");
								}
								catch (Exception e)
								{
									addConsoleMessage("ERROR : Could not write screenshot to disk");
									Debug.LogException(e,this);
								}
								break;
							case "shield":
								// The else goes with the inner if, so each call flips whether the
								// shell object is active. /bubble below works the same way.
								if (((dynamic)_user_marble).MarbleShell != null)
									if (((dynamic)_user_marble).MarbleShell.activeSelf == true)
										((dynamic)_user_marble).MarbleShell.SetActive( false );
									else
										((dynamic)_user_marble).MarbleShell.SetActive( true );
								break;
							case "bubble":
								if (((dynamic)_user_marble).MarbleBubble != null)
									if (((dynamic)_user_marble).MarbleBubble.activeSelf == true)
										((dynamic)_user_marble).MarbleBubble.SetActive( false );
									else
										((dynamic)_user_marble).MarbleBubble.SetActive( true );
								break;
							case "skin":
								Arg1s = null;
								try 
								{
									Arg1s = slashcommandargs[1];
									if (null != Arg1s)
										StartCoroutine( ((dynamic)_user_marble).setMarbleSkin( Arg1s, true ) );
								} 
								catch (Exception)
								{
									// pass
								}
								break;
							case "store":
								// pass
								break;
							case "mute":
								((dynamic)_config).toggleMute();
								break;
							case "version":
								addConsoleMessage("Current game version: " + ((dynamic)_config).getVersion() );
								break;						
							default: break;
					}
				}
			}
		}

		// Clearing before redrawing the field empties the input box after every Return. Removing
		// focus means the user must press the backquote key or click before typing again.
		UserCommand = String.Empty;
		GUI.SetNextControlName("CLI");
		UserCommand = GUI.TextField(new Rect(CLIPadding, Screen.height - (CLIHeight + CLIPadding), Screen.width - (CLIPadding * 2), CLIHeight), UserCommand);
		GUI.FocusControl(null);
	}
	else
	{
		// The control is named so the backquote shortcut can give it focus by name.
		GUI.SetNextControlName("CLI");
		UserCommand = GUI.TextField(new Rect(CLIPadding, Screen.height - (CLIHeight + CLIPadding), Screen.width - (CLIPadding * 2), CLIHeight), UserCommand);

		// Console focus shortcut ( ` )
		if (Input.GetKeyDown( KeyCode.BackQuote ))
		{
			// Gives the field focus and empties it, so the new command starts blank.
			GUI.FocusControl("CLI");
			UserCommand = String.Empty;
		}
	}

	// Un-Focus console input
	if (Input.GetKey( KeyCode.Escape ))
	{
		// Checked on every GUI pass while Escape is held, so the input field stays unfocused until
		// it is clicked or the backquote key is pressed.
		GUI.FocusControl(null);
	}

}
}
