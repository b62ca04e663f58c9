/*
 * Drives the player's marble in a Unity scene. It reads keys and axes, turns them into
 * camera-relative forces, jumps and landings on a Rigidbody, and detects falls that reset the run.
 * It also draws the login box, scoreboard and leaderboard with the immediate-mode GUI. Everything
 * kept per player (gold, high score, skins, volumes, mouse speed) goes through coroutines that
 * post a form with the stored name and password to a remote game server and parse the text reply
 * by splitting it at commas, colons and double quotes. Nothing per-player is requested until
 * authenticate succeeds and sets bPlayerNameSet, which also switches OnGUI from login box to
 * scoreboard. Update collects input into flags and FixedUpdate consumes them with physics; each
 * request kind has a busy flag so only one is in flight, and refused gold deposits wait in
 * limboGold for a retry from Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class UserMarble : Base
{
	
	/// <summary>
	/// Top-left corner of the login box, recomputed on every GUI pass so the 300 by 200 box stays
	/// centred when the screen size changes.
	/// </summary>
	float playerLoginX;
	float playerLoginY;
	float playerLoginW = 300f;
	float playerLoginH = 200f;
	float playerLoginTextH = 20f;
	float playerLoginTextP = 2f;
	
	/// <summary>
	/// Text typed into the login box. Once login succeeds the box is no longer drawn, so these stay
	/// fixed and every later server request resends them as the credentials.
	/// </summary>
	string sPlayerName = string.Empty;
	string sPassword = string.Empty;
	
	/// <summary>
	/// True while an authenticate request is waiting; it swaps the login button for a status label
	/// and makes a second authenticate call return without sending.
	/// </summary>
	bool bIsLoggingIn = false;
	
	int playerId;
	/// <summary>
	/// Name accepted by the server, copied from sPlayerName on login; shown on the scoreboard and
	/// compared in Update for the fly key.
	/// </summary>
	string playerName = string.Empty;
	/// <summary>
	/// Login gate, false until authenticate gets a success reply. It chooses login box or
	/// scoreboard in OnGUI, and each per-player server coroutine returns without a request while it
	/// is false.
	/// </summary>
	bool bPlayerNameSet = false;
	int playerHiScore;
	/// <summary>
	/// Gold earned locally and not yet sent; depositGold() sends it and zeroes it straight away, so
	/// it is normally 0 between pickups.
	/// </summary>
	int playerGold;
	/// <summary>
	/// Gold whose deposit did not go through: not logged in, another deposit in flight, a failure
	/// reply or an empty reply. Update retries the whole amount on the heartbeat.
	/// </summary>
	int limboGold = 0;
	/// <summary>
	/// Balance as last reported by the server; gifts, skin purchases and hi score purchases check
	/// against this value alone.
	/// </summary>
	int serverGold = 0;
	/// <summary>
	/// Pickups in the current run. It feeds both buffs, is reset to 0 on death and is set to the hi
	/// score by buyLastHiScore.
	/// </summary>
	public int pickupCount = 0;
	
	/// <summary>
	/// One busy flag per server call. Each coroutine sets its flag before sending and clears it
	/// after the reply, and a call made while it is set returns without sending; depositGold
	/// instead moves its amount into limboGold.
	/// </summary>
	bool bIsDepositingGold = false;
	bool bIsQueryingGold = false;
	bool bIsUpdatingHiScore = false;
	bool bIsQueryingHiScore = false;
	bool bIsQueryingLeaderboard = false;
	bool bIsQueryingEffectsVolume = false;
	bool bIsUpdatingEffectsVolume = false;
	bool bIsQueryingMusicVolume = false;
	bool bIsUpdatingMusicVolume = false;
	bool bIsQueryingMouseSpeed = false;
	bool bIsUpdatingMouseSpeed = false;
	bool bIsQueryingMarbleSkin = false;
	bool bIsUpdatingMarbleSkin = false;
	bool bIsGiftingGold = false;
	bool bIsQueryingSkins = false;
	bool bIsQueryingMySkins = false;
	bool bIsBuyingSkin = false;
	
	/// <summary>
	/// Retry period in seconds for limboGold, checked in Update; start arms the first check five
	/// seconds after the scene begins.
	/// </summary>
	float limboGoldHeartbeatLength = 5.0f;
	float limboGoldHeartbeatNext = 0f;
	
	/// <summary>
	/// While the leaderboard is open, Update re-queries it once per this many seconds.
	/// </summary>
	float showLeaderboardHeartbeatLength = 5.0f;
	float showLeaderboardHeartbeatNext = 0f;
	bool bShowLeaderboard = false;
	
	/// <summary>
	/// Leaderboard panel geometry; the corner is recomputed each pass so the panel stays centred,
	/// and rows are leaderboardTextHeight plus padding apart.
	/// </summary>
	float leaderboardX;
	float leaderboardY;
	float leaderboardW = 200f;
	float leaderboardH = 250f;
	float leaderboardTextHeight = 22f;
	float leaderboardTextPadding = 1;
	/// <summary>
	/// Built lazily inside OnGUI because GUI.skin can only be read there; the title style is
	/// centred and the score style right-aligned.
	/// </summary>
	GUIStyle leaderboardTitleStyle;
	GUIStyle leaderboardScoreStyle;
	
	/// <summary>
	/// Raw payload and ten name and score pairs filled by queryLeaderboard and drawn as rows 1 to
	/// 10.
	/// </summary>
	string sLeaderboardPayload = string.Empty;
	string sLeaderboardName1 = string.Empty;
	string sLeaderboardScore1 = string.Empty;
	string sLeaderboardName2 = string.Empty;
	string sLeaderboardScore2 = string.Empty;
	string sLeaderboardName3 = string.Empty;
	string sLeaderboardScore3 = string.Empty;
	string sLeaderboardName4 = string.Empty;
	string sLeaderboardScore4 = string.Empty;
	string sLeaderboardName5 = string.Empty;
	string sLeaderboardScore5 = string.Empty;
	string sLeaderboardName6 = string.Empty;
	string sLeaderboardScore6 = string.Empty;
	string sLeaderboardName7 = string.Empty;
	string sLeaderboardScore7 = string.Empty;
	string sLeaderboardName8 = string.Empty;
	string sLeaderboardScore8 = string.Empty;
	string sLeaderboardName9 = string.Empty;
	string sLeaderboardScore9 = string.Empty;
	string sLeaderboardName10 = string.Empty;
	string sLeaderboardScore10 = string.Empty;
	/// <summary>
	/// Set on the first successful leaderboard reply. This class never clears it, so later
	/// refreshes keep showing the previous rows instead of the loading label.
	/// </summary>
	public bool bLeaderboardDataLoaded = false;
	
	/// <summary>
	/// Looked up once in start so the per-frame code does not repeat the component lookup.
	/// </summary>
	Rigidbody cachedRigidbody;
	Transform cachedTransform;
	
	/* movement */
	bool bForwardPressed = false;
	/// <summary>
	/// Key-down flags set in Update on the press frame and cleared by the same Update after the
	/// double-tap timing check has used them.
	/// </summary>
	bool bLeftPressed = false;
	bool bRightPressed = false;
	bool bBackPressed = false;
	
	/// <summary>
	/// Master movement gate: set on login, cleared while the leaderboard is open or a skin preview
	/// runs, and set again by the leaderboard X button and at preview end. Update's input block and
	/// all of FixedUpdate are skipped while it is false.
	/// </summary>
	bool bAllowedToMove = false;
	/// <summary>
	/// Base push strength. FixedUpdate and jump add ten per buff point, so with 20 pickups the
	/// factor is 175 + 200 = 375.
	/// </summary>
	public float movementForce = 175f;
	/// <summary>
	/// Cap for getMovementForceBuff; getPlatformDistanceBuff derives its own higher cap from it.
	/// </summary>
	public int movementForceMaxBuff = 75;
	
	/// <summary>
	/// True while the absolute raw axes add up to more than 0.1; FixedUpdate only pushes the marble
	/// while it is set.
	/// </summary>
	bool isMoving = false;
	
	/* jump */
	bool bSpacebarPressed = false;
	/// <summary>
	/// Set by Update on the fly key and consumed by FixedUpdate, which toggles gravity once per
	/// press.
	/// </summary>
	bool bFlyPressed = false;
	public float jumpForce = 175f;
	/// <summary>
	/// Jumps allowed per airborne stretch; currentJump counts up to this and land() resets it to 0.
	/// </summary>
	public int jumpsAllowed = 4;
	/// <summary>
	/// Re-entry guard around jump(); it is set and cleared within the same call.
	/// </summary>
	bool bIsJumping = false;
	/// <summary>
	/// Recomputed each Update from vertical velocity and remaining jumps; jump() only applies force
	/// while it is true.
	/// </summary>
	bool bAllowedToJump = false;
	string sAllowedToJump = "no";
	int currentJump = 0;
	
	/* fall */
	public float vertThreshUp = 2.04f;
	/// <summary>
	/// Together with vertThreshUp this is the vertical speed window for a jump: y velocity must lie
	/// strictly between -1.07 and 2.04. A marble still rising fast from the last jump, or falling
	/// quickly, cannot jump again.
	/// </summary>
	public float vertThreshDown = -1.07f;
	/// <summary>
	/// Highest y reached since the last landing or reset; dropping 35 units below it counts as
	/// death.
	/// </summary>
	float maxPlayerHeight;

	/* dodge */
	bool bDodgeForwardPressed = false;
	/// <summary>
	/// Set when a second press of the same key falls inside the detection window. FixedUpdate
	/// consumes only the forward one.
	/// </summary>
	bool bDodgeLeftPressed = false;
	bool bDodgeRightPressed = false;
	bool bDodgeBackPressed = false;
	
	/// <summary>
	/// Time.time of the latest press of each movement key, used to measure the gap to the next
	/// press.
	/// </summary>
	float fForwardLastPressed;
	float fLeftLastPressed;
	float fRightLastPressed;
	float fBackLastPressed;
	/// <summary>
	/// Time.time of the last detected dodge; any dodge blocks dodges in every direction for
	/// fDodgeDelayTime.
	/// </summary>
	float fLastDodged;
	
	/// <summary>
	/// Seconds: the cooldown between dodges, and the open window from 0.13 to 0.18 that the gap of
	/// a double tap must fall in.
	/// </summary>
	float fDodgeDelayTime = 1.45f;
	float fDodgeDetectMin = 0.13f;
	float fDodgeDetectMax = 0.18f;

	/* mouse */
	public float mouseSpeed;
	/// <summary>
	/// Orbit speed used from start until a stored value is loaded after login.
	/// </summary>
	float mouseDefaultSpeed = 1.0f;
	
	/* sound */
	AudioSource audioSource;
	/// <summary>
	/// Separate source for the looping music, so effects can change clip without interrupting it.
	/// </summary>
	AudioSource backgroundAudioSource;
	AudioClip soundJump;
	AudioClip soundLoseJump;
	AudioClip soundLand;
	AudioClip soundLemoncreamMelody;
	AudioClip soundPickup;
	
	string marbleSkin = string.Empty;
	/// <summary>
	/// Server skin lists keyed by each row's first field; the value is the whole row split at ";".
	/// Index 1 is read as the cost in the catalogue and printed in parentheses in the owned list.
	/// </summary>
	Dictionary<string, string[]> marbleSkinsData = new Dictionary<string, string[]>();
	Dictionary<string, string[]> marbleMySkinsData = new Dictionary<string, string[]>();
	/// <summary>
	/// Fallback skin used at start and when a requested skin is not in the catalogue.
	/// </summary>
	string marbleDefaultSkin = "green";
	/// <summary>
	/// Preview length in seconds. skinPreviewTimeStop of 0 means the preview timer is not yet
	/// armed.
	/// </summary>
	float fSkinPreviewLength = 3f;
	bool bIsPreviewingSkin = false;
	float skinPreviewTimeStop = 0f;
	
	/* other */
	public GameObject MarbleShell;
	public Component marbleShell;
	public GameObject MarbleBubble;
	public Component marbleBubble;
	
	string gameName = "Marbles";
	/// <summary>
	/// Current run score. OnGUI clamps negative values to 0 only for display; buyLastHiScore can
	/// set it to the hi score.
	/// </summary>
	public int gameScore;
	int gameHiScore;
	
	/// <summary>
	/// Scoreboard corner. These are never assigned in this class, so the panel sits at (0, 0), the
	/// top-left of the screen.
	/// </summary>
	float scoreBoardX;
	float scoreBoardY;
	float scoreBoardW = 150f;
	float scoreBoardTextHeight = 20f;
	float scoreBoardTextPadding = 1.5f;
	
	/// <summary>
	/// Prepares the scene before login: two welcome lines, cached components, clips loaded from
	/// Resources/Audio, and two added AudioSources. Both sources start at volume 0, so nothing is
	/// audible until the player sets a volume or a stored one is loaded after login.
	/// </summary>
	public override void start()
	{
		_user.addConsoleMessage("Welcome to Marble Challenge.  Login to play!");
		_user.addConsoleMessage("New?  Registration is simple: Pick a Name and Password and hit the \"Login / Register\" button!");
	
		cachedRigidbody = GetComponent<Rigidbody>();
		cachedTransform = this.transform;
		
		soundJump = Resources.Load("Audio/jump") as AudioClip;
		soundLoseJump = Resources.Load("Audio/lose_jump") as AudioClip;
		soundLand = Resources.Load("Audio/land") as AudioClip;
		soundLemoncreamMelody = Resources.Load("Audio/lemoncream_melody") as AudioClip;
		soundPickup = Resources.Load("Audio/pickup") as AudioClip;
		
		// Effects source. It has one clip slot, so a new effect replaces one still playing.
		audioSource = gameObject.AddComponent<AudioSource>();
		audioSource.playOnAwake = false;
		audioSource.volume = 0f;
		
		backgroundAudioSource = gameObject.AddComponent<AudioSource>();
		backgroundAudioSource.clip = soundLemoncreamMelody;
		backgroundAudioSource.playOnAwake = true;
		backgroundAudioSource.volume = 0f;
		backgroundAudioSource.loop = true;
		// Music starts playing now but silent; setMusicVolume and queryMusicVolume later change
		// its volume.
		backgroundAudioSource.Play();
	
		marbleSkin = marbleDefaultSkin;
		mouseSpeed = mouseDefaultSpeed;
		
		limboGoldHeartbeatNext = Time.time + limboGoldHeartbeatLength;
	}
	
	/// <summary>
	/// Draws the whole interface whenever _config.bShowGUI() is true. Logged-in players get the
	/// scoreboard, others the login box, and the leaderboard panel is drawn over either while
	/// bShowLeaderboard is set. Apart from layout fields, only two controls change state: the login
	/// button starts authenticate and the leaderboard X closes the panel.
	/// </summary>
	public override void OnGUI()
	{
		if(_config.bShowGUI())
		{
			if(bPlayerNameSet)
			{
				/* ---------------------------------------------------------------
				 * SCOREBOARD VARS
				 * --------------------------------------------------------------- */
			
				int playerScore = gameScore;
				
				if(playerScore < 0)
				{
					playerScore = 0;
				}
				
				int playerHiScore = gameHiScore;
				
				if(playerHiScore < 0)
				{
					playerHiScore = 0;
				}
				
				// Displayed gold adds unsent playerGold to the server balance. limboGold is not
				// included, so gold whose deposit failed drops out of the display until a retry
				// succeeds.
				int myGold = serverGold + playerGold;
				
				/* ---------------------------------------------------------------
				 * allowedToJump gui
				 * --------------------------------------------------------------- */

				int jumpsRemaining = (jumpsAllowed - currentJump);

				// Jumps left is jumpsAllowed - currentJump, for example 4 - 1 = 3 after one jump;
				// the yes or no text mirrors bAllowedToJump as last set by Update.
				sAllowedToJump = "no";

				if(bAllowedToJump)
				{
					sAllowedToJump = "yes";
				}
				
				/* ---------------------------------------------------------------
				 * SCOREBOARD
				 * --------------------------------------------------------------- */
				 
				GUI.Box(new Rect(scoreBoardX, scoreBoardY, scoreBoardW, ((scoreBoardTextHeight + scoreBoardTextPadding) * 6) + scoreBoardTextPadding), string.Empty);
				
				// Six rows, each 20 + 1.5 high, make the box (21.5 x 6) + 1.5 = 130.5 pixels tall.
				// Row n starts n x 21.5 below the top, and only the first row is inset by the top
				// padding.
				GUI.Label(new Rect(scoreBoardX + scoreBoardTextPadding, scoreBoardY + scoreBoardTextPadding, scoreBoardW - scoreBoardTextPadding*2, scoreBoardTextHeight), playerName);
				GUI.Label(new Rect(scoreBoardX + scoreBoardTextPadding, scoreBoardY + ((scoreBoardTextHeight + scoreBoardTextPadding) * 1), scoreBoardW - scoreBoardTextPadding*2, scoreBoardTextHeight), "Score: " + playerScore);
				GUI.Label(new Rect(scoreBoardX + scoreBoardTextPadding, scoreBoardY + ((scoreBoardTextHeight + scoreBoardTextPadding) * 2), scoreBoardW - scoreBoardTextPadding*2, scoreBoardTextHeight), "Hi Score: " + playerHiScore);
				GUI.Label(new Rect(scoreBoardX + scoreBoardTextPadding, scoreBoardY + ((scoreBoardTextHeight + scoreBoardTextPadding) * 3), scoreBoardW - scoreBoardTextPadding*2, scoreBoardTextHeight), "Gold: " + myGold);
				GUI.Label(new Rect(scoreBoardX + scoreBoardTextPadding, scoreBoardY + ((scoreBoardTextHeight + scoreBoardTextPadding) * 4), scoreBoardW - scoreBoardTextPadding*2, scoreBoardTextHeight), "Jumps Remaining: " + jumpsRemaining);
				GUI.Label(new Rect(scoreBoardX + scoreBoardTextPadding, scoreBoardY + ((scoreBoardTextHeight + scoreBoardTextPadding) * 5), scoreBoardW - scoreBoardTextPadding*2, scoreBoardTextHeight), "Allowed To Jump: " + sAllowedToJump);
			}
			else
			{
				/* ---------------------------------------------------------------
				 * PLAYER LOGIN
				 * --------------------------------------------------------------- */
			
				playerLoginX = Screen.width / 2 - playerLoginW / 2;
				// Centring takes half the screen size as an integer and subtracts half the box, so
				// a 1280-wide screen gives 640 - 150 = 490.
				playerLoginY = Screen.height / 2 - playerLoginH / 2;
			
				GUI.Box(new Rect(playerLoginX, playerLoginY, playerLoginW, playerLoginH), string.Empty);
				GUI.Label(new Rect(playerLoginX + 32, playerLoginY + 40, 100, 24), "Name");
				// Both fields cap input at 25 characters, and the password field shows a "*" for
				// each character typed.
				sPlayerName = GUI.TextField(new Rect(playerLoginX + 100, playerLoginY + 40, 150, 20), sPlayerName, 25);
				GUI.Label(new Rect(playerLoginX + 32, playerLoginY + 80, 100, 24), "Password");
				sPassword = GUI.PasswordField(new Rect(playerLoginX + 100, playerLoginY + 80, 150, 20), sPassword, "*"[0], 25);
				
				// While a login is pending the button becomes a status label, so a second press
				// cannot start another authenticate.
				if(!bIsLoggingIn)
				{
					if(GUI.Button(new Rect(playerLoginX + 100, playerLoginY + 140, 150, 20), "Login / Register"))
					{
						StartCoroutine(authenticate());
					}
				}
				else
				{
					GUI.Label(new Rect(playerLoginX + 100, playerLoginY + 140, 150, 20), "Contacting Game Server ..");
				}
			}
			
			if(bShowLeaderboard)
			{
				/* ---------------------------------------------------------------
				 * LEADERBOARD
				 * --------------------------------------------------------------- */
			
				if(leaderboardTitleStyle == null)
				{
					leaderboardTitleStyle = new GUIStyle(GUI.skin.GetStyle("Label"));
					leaderboardTitleStyle.alignment = TextAnchor.MiddleCenter;
				}
				
				if(leaderboardScoreStyle == null)
				{
					leaderboardScoreStyle = new GUIStyle(GUI.skin.GetStyle("Label"));
					leaderboardScoreStyle.alignment = TextAnchor.MiddleRight;
				}
			
				// Re-centred every pass, like the login box: a 200 by 250 panel on a 1280 by 720
				// screen starts at (540, 235).
				leaderboardX = Screen.width / 2 - leaderboardW / 2;
				leaderboardY = Screen.height / 2 - leaderboardH / 2;
			
				GUI.Box(new Rect(leaderboardX, leaderboardY, leaderboardW, leaderboardH), string.Empty);
				GUI.Label(new Rect(leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding, leaderboardW - (leaderboardTextPadding*2), leaderboardTextHeight - (leaderboardTextPadding*2)), "Leaderboard", leaderboardTitleStyle);
				
				// The X sits at the panel's top-right corner, 20 pixels square and inset by the
				// padding. Closing hands movement back to the player, and the periodic refresh in
				// Update stops once bShowLeaderboard is false.
				if(GUI.Button(new Rect(Screen.width / 2 + (leaderboardW / 2) - leaderboardTextPadding - 20, leaderboardY + leaderboardTextPadding, 20, 20), "X"))
				{
					bAllowedToMove = true;
					bShowLeaderboard = false;
				}
				
				// The loading label appears only before the first successful load; after that the
				// last rows stay visible while a refresh runs.
				if(bIsQueryingLeaderboard && !bLeaderboardDataLoaded)
				{
					GUI.Label(new Rect(leaderboardX + leaderboardTextPadding, (Screen.height / 2) - (leaderboardTextHeight / 2), leaderboardW - (leaderboardTextPadding*2), leaderboardTextHeight - (leaderboardTextPadding*2)), "Loading ..", leaderboardTitleStyle);
				}
				else
				{
					// Row n sits at leaderboardY + 1 + 23n, with the rank and name on the left
					// half and the score right-aligned on the right half, each (200 - 2) / 2 = 99
					// pixels wide. Row 1 starts 24 pixels below the panel top.
					GUI.Label(new Rect(leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 1), (leaderboardW - (leaderboardTextPadding*2)) / 2, leaderboardTextHeight - (leaderboardTextPadding*2)), "#1 - " + sLeaderboardName1);
					GUI.Label(new Rect(leaderboardX + leaderboardTextPadding + ((leaderboardW - (leaderboardTextPadding*2)) / 2), leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 1), (leaderboardW - (leaderboardTextPadding*2)) / 2, leaderboardTextHeight - (leaderboardTextPadding*2)), sLeaderboardScore1, leaderboardScoreStyle);
					GUI.Label(new Rect(leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 2), (leaderboardW - (leaderboardTextPadding*2)) / 2, leaderboardTextHeight - (leaderboardTextPadding*2)), "#2 - " + sLeaderboardName2);
					GUI.Label(new Rect(leaderboardX + leaderboardTextPadding + ((leaderboardW - (leaderboardTextPadding*2)) / 2), leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 2), (leaderboardW - (leaderboardTextPadding*2)) / 2, leaderboardTextHeight - (leaderboardTextPadding*2)), sLeaderboardScore2, leaderboardScoreStyle);
					GUI.Label(new Rect(leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 3), (leaderboardW - (leaderboardTextPadding*2)) / 2, leaderboardTextHeight - (leaderboardTextPadding*2)), "#3 - " + sLeaderboardName3);
					GUI.Label(new Rect(leaderboardX + leaderboardTextPadding + ((leaderboardW - (leaderboardTextPadding*2)) / 2), leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 3), (leaderboardW - (leaderboardTextPadding*2)) / 2, leaderboardTextHeight - (leaderboardTextPadding*2)), sLeaderboardScore3, leaderboardScoreStyle);
					GUI.Label(new Rect(leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 4), (leaderboardW - (leaderboardTextPadding*2)) / 2, leaderboardTextHeight - (leaderboardTextPadding*2)), "#4 - " + sLeaderboardName4);
					GUI.Label(new Rect(leaderboardX + leaderboardTextPadding + ((leaderboardW - (leaderboardTextPadding*2)) / 2), leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 4), (leaderboardW - (leaderboardTextPadding*2)) / 2, leaderboardTextHeight - (leaderboardTextPadding*2)), sLeaderboardScore4, leaderboardScoreStyle);
					GUI.Label(new Rect(leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 5), (leaderboardW - (leaderboardTextPadding*2)) / 2, leaderboardTextHeight - (leaderboardTextPadding*2)), "#5 - " + sLeaderboardName5);
					GUI.Label(new Rect(leaderboardX + leaderboardTextPadding + ((leaderboardW - (leaderboardTextPadding*2)) / 2), leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 5), (leaderboardW - (leaderboardTextPadding*2)) / 2, leaderboardTextHeight - (leaderboardTextPadding*2)), sLeaderboardScore5, leaderboardScoreStyle);
					GUI.Label(new Rect(leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 6), (leaderboardW - (leaderboardTextPadding*2)) / 2, leaderboardTextHeight - (leaderboardTextPadding*2)), "#6 - " + sLeaderboardName6);
					GUI.Label(new Rect(leaderboardX + leaderboardTextPadding + ((leaderboardW - (leaderboardTextPadding*2)) / 2), leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 6), (leaderboardW - (leaderboardTextPadding*2)) / 2, leaderboardTextHeight - (leaderboardTextPadding*2)), sLeaderboardScore6, leaderboardScoreStyle);
					GUI.Label(new Rect(leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 7), (leaderboardW - (leaderboardTextPadding*2)) / 2, leaderboardTextHeight - (leaderboardTextPadding*2)), "#7 - " + sLeaderboardName7);
					GUI.Label(new Rect(leaderboardX + leaderboardTextPadding + ((leaderboardW - (leaderboardTextPadding*2)) / 2), leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 7), (leaderboardW - (leaderboardTextPadding*2)) / 2, leaderboardTextHeight - (leaderboardTextPadding*2)), sLeaderboardScore7, leaderboardScoreStyle);
					GUI.Label(new Rect(leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 8), (leaderboardW - (leaderboardTextPadding*2)) / 2, leaderboardTextHeight - (leaderboardTextPadding*2)), "#8 - " + sLeaderboardName8);
					GUI.Label(new Rect(leaderboardX + leaderboardTextPadding + ((leaderboardW - (leaderboardTextPadding*2)) / 2), leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 8), (leaderboardW - (leaderboardTextPadding*2)) / 2, leaderboardTextHeight - (leaderboardTextPadding*2)), sLeaderboardScore8, leaderboardScoreStyle);
					GUI.Label(new Rect(leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 9), (leaderboardW - (leaderboardTextPadding*2)) / 2, leaderboardTextHeight - (leaderboardTextPadding*2)), "#9 - " + sLeaderboardName9);
					GUI.Label(new Rect(leaderboardX + leaderboardTextPadding + ((leaderboardW - (leaderboardTextPadding*2)) / 2), leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 9), (leaderboardW - (leaderboardTextPadding*2)) / 2, leaderboardTextHeight - (leaderboardTextPadding*2)), sLeaderboardScore9, leaderboardScoreStyle);
					GUI.Label(new Rect(leaderboardX + leaderboardTextPadding, leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 10), (leaderboardW - (leaderboardTextPadding*2)) / 2, leaderboardTextHeight - (leaderboardTextPadding*2)), "#10 - " + sLeaderboardName10);
					GUI.Label(new Rect(leaderboardX + leaderboardTextPadding + ((leaderboardW - (leaderboardTextPadding*2)) / 2), leaderboardY + leaderboardTextPadding + ((leaderboardTextHeight + leaderboardTextPadding) * 10), (leaderboardW - (leaderboardTextPadding*2)) / 2, leaderboardTextHeight - (leaderboardTextPadding*2)), sLeaderboardScore10, leaderboardScoreStyle);
				}
			}
		} // bShowGUI
	} // OnGUI

	/// <summary>
	/// Gathers input while movement is allowed: key-down times for double taps, jump permission,
	/// the moving flag, jump and fly requests, and the limboGold retry. FixedUpdate applies what is
	/// gathered here. The leaderboard refresh and skin preview timer run even when movement is off,
	/// since those two are what turn movement off.
	/// </summary>
	public override void Update()
	{
		if(bAllowedToMove)
		{
			// GetKeyDown is true only on the press frame, so holding a key never repeats the
			// timing check.
			if(!bForwardPressed && bAllowedToMove && Input.GetKeyDown("w"))
			{
				bForwardPressed = true;
			}
			if(!bLeftPressed && bAllowedToMove && Input.GetKeyDown("a"))
			{
				bLeftPressed = true;
			}
			if(!bRightPressed && bAllowedToMove && Input.GetKeyDown("d"))
			{
				bRightPressed = true;
			}
			if(!bBackPressed && bAllowedToMove && Input.GetKeyDown("s"))
			{
				bBackPressed = true;
			}
			
			float timeDiff;
			
			// Double-tap test: the gap since this key's previous press must be strictly between
			// 0.13 and 0.18 seconds, and the last dodge more than 1.45 seconds ago. Presses at
			// 10.00 and 10.15 give a gap of 0.15 and trigger if the last dodge was before 8.55.
			// The press time is stored either way, so a third press is measured against the
			// second.
			if(bForwardPressed)
			{
				timeDiff = Time.time - fForwardLastPressed;
				float timeSinceLastDodged = Time.time - fLastDodged;
				
				if(timeDiff > fDodgeDetectMin && timeDiff < fDodgeDetectMax && timeSinceLastDodged > fDodgeDelayTime)
				{
					_user.addConsoleMessage("Forward dodge detected");
					bDodgeForwardPressed = true;
					fLastDodged = Time.time;
				}
				
				fForwardLastPressed = Time.time;
				bForwardPressed = false;
			}

			if(bBackPressed)
			{
				timeDiff = Time.time - fBackLastPressed;
				float timeSinceLastDodged = Time.time - fLastDodged;
				
				if(timeDiff > fDodgeDetectMin && timeDiff < fDodgeDetectMax && timeSinceLastDodged > fDodgeDelayTime)
				{
					_user.addConsoleMessage("Back dodge detected");
					bDodgeBackPressed = true;
					fLastDodged = Time.time;
				}
				
				fBackLastPressed = Time.time;
				bBackPressed = false;
			}

			if(bLeftPressed)
			{
				timeDiff = Time.time - fLeftLastPressed;
				float timeSinceLastDodged = Time.time - fLastDodged;
				
				if(timeDiff > fDodgeDetectMin && timeDiff < fDodgeDetectMax && timeSinceLastDodged > fDodgeDelayTime)
				{
					_user.addConsoleMessage("Left dodge detected");
					bDodgeLeftPressed = true;
					fLastDodged = Time.time;
				}
							
				fLeftLastPressed = Time.time;
				bLeftPressed = false;
			}
			
			if(bRightPressed)
			{
				timeDiff = Time.time - fRightLastPressed;
				float timeSinceLastDodged = Time.time - fLastDodged;
				
				if(timeDiff > fDodgeDetectMin && timeDiff < fDodgeDetectMax && timeSinceLastDodged > fDodgeDelayTime)
				{
					_user.addConsoleMessage("Right dodge detected");
					bDodgeRightPressed = true;
					fLastDodged = Time.time;
				}
				
				fRightLastPressed = Time.time;
				bRightPressed = false;
			}

			// Example: with y velocity 1.5 and currentJump 2 of 4 the jump is allowed; at 3.0, or
			// with all 4 jumps used, it is not.
			if(cachedRigidbody.velocity.y < vertThreshUp && cachedRigidbody.velocity.y > vertThreshDown && currentJump < jumpsAllowed)
			{
				bAllowedToJump = true;
			}
			else
			{
				bAllowedToJump = false;
			}

			if(bPlayerNameSet)
			{
				// Raw axes skip input smoothing, so isMoving drops as soon as the keys are
				// released even while the smoothed GetAxis values read in FixedUpdate are still
				// easing out.
				if(Mathf.Abs(Input.GetAxisRaw("Vertical")) + Mathf.Abs(Input.GetAxisRaw("Horizontal")) > 0.1f)
				{
                    isMoving = true;
                }
                else {
                    isMoving = false;
                }
			}
			
			// Space is latched until FixedUpdate consumes it, because fixed steps and rendered
			// frames do not line up and a press frame could fall between steps.
			if(!bSpacebarPressed && bAllowedToMove && Input.GetKeyDown("space"))
			{
				bSpacebarPressed = true;
			}

			// The fly toggle responds only to the one player name compared here.
			if(Input.GetKeyDown("f") && playerName == "devplayer")
			{
				bFlyPressed = true;
			}

			// The amount is captured before the call and subtracted after because StartCoroutine
			// runs depositGold up to its first yield at once. If that call cannot send (a deposit
			// is in flight) it adds the amount back into limboGold before returning, so 30 in
			// limbo goes 30, 60, 30 and nothing is lost. If it sends, limbo drops to 0 now and a
			// failure reply adds the 30 back later.
			if(Time.time > limboGoldHeartbeatNext)
			{
				limboGoldHeartbeatNext = Time.time + limboGoldHeartbeatLength;	
				
				if(limboGold != 0)
				{
					int limboAmount = limboGold;
					StartCoroutine(depositGold(limboGold));
					limboGold -= limboAmount;
				}	
			}
		}
		
		/* leaderboard */
		
		if(bShowLeaderboard && Time.time > showLeaderboardHeartbeatNext)
		{
			// Refreshes the open leaderboard every five seconds; queryLeaderboard itself keeps the
			// panel open and movement off.
			showLeaderboardHeartbeatNext = Time.time + showLeaderboardHeartbeatLength;	
			
			StartCoroutine(queryLeaderboard());
		}
		
		/* skin preview */
		
		if(bIsPreviewingSkin)
		{
			// A running preview freezes movement and jumping. The first frame arms a three-second
			// timer; when it runs out the saved marbleSkin is put back without posting to the
			// server, and movement and jumping are switched on whatever their state was before the
			// preview.
			if(bAllowedToMove)
			{
				bAllowedToMove = false;
			}
			
			if(bAllowedToJump)
			{
				bAllowedToJump = false;
			}
			
			if(skinPreviewTimeStop == 0)
			{
				skinPreviewTimeStop = Time.time + fSkinPreviewLength;
			}
			
			if(Time.time > skinPreviewTimeStop)
			{
				StartCoroutine(setMarbleSkin(marbleSkin, false));
				bAllowedToMove = true;
				bAllowedToJump = true;
				bIsPreviewingSkin = false;
				skinPreviewTimeStop = 0;
			}
		}
	} // Update

	/// <summary>
	/// Applies physics on each fixed step while movement is allowed: the gravity toggle, the
	/// camera-relative push, a jump or a landing, and fall tracking that ends the run 35 units
	/// below the peak.
	/// </summary>
	public override void FixedUpdate()
	{
		if(bAllowedToMove)
		{
			if(bFlyPressed)
			{
				bFlyPressed = false;
				
				// With gravity off the marble floats and jump() does nothing, so flying and
				// jumping exclude each other.
				if(cachedRigidbody.useGravity)
				{
					cachedRigidbody.useGravity = false;
				}
				else
				{
					cachedRigidbody.useGravity = true;
				}
			}
			
			float h = Input.GetAxis("Horizontal");
			float v = Input.GetAxis("Vertical");
			
			Vector3 dir = new Vector3(h, 0, v);
			Vector3 camImpulseForce;
			Vector3 right;
			
			float forwardHor;
			float forwardVert;
			
			if(isMoving)
			{
				if(cachedRigidbody.useGravity)
				{
					// The camera's forward is flattened onto the ground and normalised, and right
					// is that vector turned a quarter turn as (z, 0, -x); a camera looking along
					// +z gives right = +x. The axes mix the two, so the forward key always pushes
					// away from the camera whatever its pitch.
					Vector3 forward = _user_camera.transform.TransformDirection(Vector3.forward);
					forward.y = 0;
					forward = forward.normalized;
					right = new Vector3(forward.z, 0, -forward.x);
					forwardHor = Input.GetAxis("Horizontal");
					forwardVert = Input.GetAxis("Vertical");
					
					camImpulseForce = forwardHor * right + forwardVert * forward;
				}
				else
				{
					// With gravity off the push follows the camera's full forward direction, tilt
					// included, whichever movement keys are held.
					camImpulseForce = _user_camera.transform.TransformDirection(Vector3.forward);
				}
				
				// Force grows with pickups and step time: at 10 pickups the factor is 175 + 100 =
				// 275, times the direction and Time.deltaTime, which inside FixedUpdate is the
				// fixed step.
				cachedRigidbody.AddForce(camImpulseForce * (movementForce + (getMovementForceBuff()*10)) * Time.deltaTime);
			}
			
			if(bDodgeForwardPressed)
			{
				bDodgeForwardPressed = false;
				dodgeForward();
			}
			

			// The landing check is skipped on the step a jump is taken, because jump() has just
			// zeroed the vertical velocity and it would read as a landing.
			if(bSpacebarPressed)
			{
				bSpacebarPressed = false;
				
				jump();
			}
			else
			{
				if(currentJump != 0)
				{
					// Counts as landed once vertical speed is within 0.0001 of zero after at least
					// one jump; land() then restores all jumps and moves the fall reference to the
					// current height.
					if(cachedRigidbody.velocity.y < 0.0001f && cachedRigidbody.velocity.y > -0.0001f)
					{
						land();
					}
				}
			}
			
			if(cachedTransform.position.y > maxPlayerHeight)
			{
				maxPlayerHeight = cachedTransform.position.y;
			}
			
			// Example: with a peak of 50 the run ends as soon as y drops below 15.
			if(cachedTransform.position.y < maxPlayerHeight - 35f)
			{
				handlePlayerDeath();
			}
			
			if(bDodgeForwardPressed)
			{
				bDodgeForwardPressed = false;
			}
		}
	} // FixedUpdate

	
	/// <summary>
	/// Has no body here, so a detected forward dodge only shows the console message printed in
	/// Update.
	/// </summary>
	public override void dodgeForward()
	{
	}

	/// <summary>
	/// No collision or trigger handling happens in this class.
	/// </summary>
	public override void OnCollisionEnter(Collision collision)
	{
	}
	
	public override void OnTriggerEnter(Collider collider)
	{
	}
	
	/// <summary>
	/// Plays on the shared effects source unless audio is muted, cutting off any effect still
	/// playing.
	/// </summary>
	public override void playSoundPickup()
	{
		if(!_config.bMuteAudio)
		{
			audioSource.clip = soundPickup;
			audioSource.Play();
		}
	}
	
	public override void playBackgroundMusic()
	{
		backgroundAudioSource.Play();
	}
	
	public override void stopBackgroundMusic()
	{
		backgroundAudioSource.Stop();
	}
	
	/// <summary>
	/// Applies the volume at once and, once logged in, stores it on the server. queryEffectsVolume
	/// sets the source directly rather than calling this, so a loaded value is not posted back.
	/// </summary>
	public override void setEffectsVolume(float volume)
	{
		audioSource.volume = volume;
		
		if(bPlayerNameSet)
		{
			StartCoroutine(updateEffectsVolume());
		}
	}
	
	public override bool isMusicPlaying()
	{
		return backgroundAudioSource.isPlaying;
	}
	
	public override float getEffectsVolume()
	{
		return audioSource.volume;
	}
	
	/// <summary>
	/// A volume of 0 stops the music and any other value restarts it if stopped; once logged in the
	/// value is also stored on the server.
	/// </summary>
	public override void setMusicVolume(float volume)
	{
		backgroundAudioSource.volume = volume;
		
		if(volume == 0)
		{
			stopBackgroundMusic();
		}
		else
		{
			if(!isMusicPlaying())
			{
				playBackgroundMusic();
			}
		}
		
		if(bPlayerNameSet)
		{
			StartCoroutine(updateMusicVolume());
		}
	}

	public override float getMusicVolume()
	{
		return backgroundAudioSource.volume;
	}
	
	/// <summary>
	/// Sets the camera's orbit multiplier and the remembered speed. queryMouseSpeed passes false
	/// for bUpdateAPI so a loaded value is not sent back; updateMouseSpeed checks login by itself.
	/// </summary>
	public override void setMouseSpeed(float speed, bool bUpdateAPI)
	{
		bool localBUpdateAPI = true;

		if(!speed.Equals(string.Empty))
		{
			_user_camera.orbitSpeedMultiplier = speed;
			mouseSpeed = speed;
			
			if(bUpdateAPI == localBUpdateAPI)
			{
				StartCoroutine(updateMouseSpeed());
			}
		}
	}
	
	/// <summary>
	/// Reads the live value from the camera rather than the mouseSpeed field, boxed as object.
	/// </summary>
	public override object getMouseSpeed()
	{
		return _user_camera.orbitSpeedMultiplier;
	}
	
	/// <summary>
	/// Applies a skin only if the server lists it as owned, then optionally stores the choice. An
	/// empty name does nothing.
	/// </summary>
	public override IEnumerator setMarbleSkin(string skin, bool bUpdateAPI)
	{
		bool localBUpdateAPI = true;

		if(skin != string.Empty)
		{
			// Waits for both lists in turn. If a fetch of the same list is already running, that
			// call returns at once and the checks below use whatever the dictionary held before,
			// which is empty until the first fetch succeeds.
			yield return StartCoroutine(querySkins());
			yield return StartCoroutine(queryMySkins());

			// An unknown name falls back to the green material and records "green", but the
			// ownership test below still runs on the requested name.
			if(!marbleSkinsData.ContainsKey(skin))
			{
				_user.addConsoleMessage("Invalid skin.");

				Material marbleTexture = Resources.Load("Materials/skin_green") as Material;
				this.GetComponent<Renderer>().material = marbleTexture;
				this.marbleSkin = "green";
			}
			
			if(!marbleMySkinsData.ContainsKey(skin))
			{
				_user.addConsoleMessage("You must buy skins before using them (/buy skin " + skin + ").");
			}
			else
			{
				Material marbleTexture = Resources.Load("Materials/skin_"+skin) as Material;
				this.GetComponent<Renderer>().material = marbleTexture;
				this.marbleSkin = skin;
				
				// Only a caller that asks for it posts the choice; queryMarbleSkin and the end of
				// a preview pass false so the stored value is not written back.
				if(bUpdateAPI == localBUpdateAPI)
				{
					StartCoroutine(updateMarbleSkin());
				}
			}
		}
	}
	
	/// <summary>
	/// Checks only the catalogue, not ownership, so any listed skin can be shown for the preview
	/// period. marbleSkin is left untouched so Update can restore it when the timer runs out.
	/// </summary>
	public override IEnumerator previewMarbleSkin(string skin)
	{
		yield return StartCoroutine(querySkins());
	
		if(!marbleSkinsData.ContainsKey(skin))
		{
			_user.addConsoleMessage("Invalid skin.");
		}
		else
		{
			bIsPreviewingSkin = true;
			Material marbleTexture = Resources.Load("Materials/skin_"+skin) as Material;
			this.GetComponent<Renderer>().material = marbleTexture;
		}
	}
	
	public override string getMarbleSkin()
    {
		return marbleSkin;
	}
	
	/// <summary>
	/// A fall death also opens the leaderboard.
	/// </summary>
	public override void handlePlayerDeath()
	{
		handlePlayerDeath(true);
	} 
	
	/// <summary>
	/// Resets the run. land() runs first to restore jumps, then the fall reference is set to 0 to
	/// match the origin the marble is moved to, so the next death is below y = -35. Score and
	/// pickups go to 0, which also drops both buffs to 0.
	/// </summary>
	public override void handlePlayerDeath(bool show_leaderboard)
	{
		land();
		maxPlayerHeight = 0;
		
		_environment.destroyMarbleTrial();
		_environment.createMarbleTrial(true);
	
		gameScore = 0;
		pickupCount = 0;
		
		cachedTransform.position = new Vector3(0, 0, 0);

        if(show_leaderboard)
        {
            bAllowedToMove = false;
            StartCoroutine(queryLeaderboard());
        }
        
        _config.showGUI();
	} 
	
	/// <summary>
	/// Charges cost through depositGold(-cost) and waits for it. The restore below runs once that
	/// coroutine ends whatever its outcome, and a charge that could not be sent or was refused is
	/// queued in limboGold like any deposit. With a hi score of 40 the run restarts at the origin
	/// with 40 points and 40 pickups, so the movement buff is 40.
	/// </summary>
	public override IEnumerator buyLastHiScore(int cost)
	{
		if(bPlayerNameSet)
		{
			if(serverGold >= cost)
			{
				yield return StartCoroutine(depositGold(-cost));
				maxPlayerHeight = 0;
				
				gameScore = gameHiScore;
				pickupCount = gameHiScore;
				
				_environment.destroyMarbleTrial();
				_environment.createMarbleTrial(true);
				
				cachedTransform.position = new Vector3(0, 0, 0);
				
				_user.addConsoleMessage("Successfully purchased last Hi Score!");
			}
			else
			{
				_user.addConsoleMessage("Not enough gold to purchase last Hi Score!");
			}
		}
	}
	
	/// <summary>
	/// Buys a catalogue skin. The cost comes from field 1 of its catalogue row and the balance
	/// check uses serverGold only. A purchase started while another is in flight prints the buying
	/// line but sends nothing.
	/// </summary>
	public override IEnumerator buySkin(string skin)
	{
		if(!bPlayerNameSet)
		{
			_user.addConsoleMessage("You must be logged in before purchasing skins.");
		}
		else
		{
			yield return StartCoroutine(querySkins());

			if(!marbleSkinsData.ContainsKey(skin))
			{
				_user.addConsoleMessage("Invalid skin.");
			}
			else
			{
				int skinCost = int.Parse(marbleSkinsData[skin][1]);

				if(serverGold >= skinCost)
                {
					_user.addConsoleMessage("Buying skin " + skin + "..");

					if(!bIsBuyingSkin)
					{
						bIsBuyingSkin = true;

						WWWForm web_form = new WWWForm();
						web_form.AddField("api_key", _config.marbleAPIKey);
						web_form.AddField("player_name", sPlayerName);
						web_form.AddField("password", sPassword);
						web_form.AddField("skin", skin);
						
						Dictionary<string, string> web_headers = web_form.headers;
						byte[] web_data = web_form.data;
						
						WWW web_response = new WWW("https://game-server.example/APIMarble/buy_marble_skin/", web_data, web_headers);
						
						yield return web_response;
						
						string str = web_response.text;
						// The reply is parsed the same way as in authenticate: the status before
						// the first comma, and the server message at piece 5 of the double-quote
						// split.
						string[] arrPayload = (str.Split(","[0]));
						
						if(arrPayload[0].Length > 0)
			        	{
				       		string[] arrResponseStatus = arrPayload[0].Split(":"[0]);
				       	
							if(arrResponseStatus[1].Length > 0 && arrResponseStatus[1] == "1")
							{
								_user.addConsoleMessage("Skin '" + skin + "' purchased successfully!  Do '/skin " + skin + "' to use.");
								
								// The purchase reply carries no balance, so the gold is fetched
								// again to show the charge.
								StartCoroutine(queryGold());
							}
							else
							{
								_user.addConsoleMessage("Purchase failed.");
							}

							string[] arrResponseStatus2 = str.Split("\""[0]);

							if(arrResponseStatus2[5] != string.Empty)
							{
								_user.addConsoleMessage("SERVER: " + arrResponseStatus2[5]);
							}
			        	}
				        
						bIsBuyingSkin = false;
					}
				}
                else
                {
                	_user.addConsoleMessage("Not enough gold to purchase skin '" + skin + "'!");
                }
			}
		}
	}
	
	/// <summary>
	/// Sends a gift only when logged in, the balance covers it and the recipient differs from the
	/// own name by exact, case-sensitive comparison. A gift sent while another is still in flight
	/// is dropped without a message.
	/// </summary>
	public override void giftGold(int amount, string recipient)
	{
		if(bPlayerNameSet)
		{
			if(serverGold >= amount)
			{
				if(recipient != sPlayerName)
				{
					StartCoroutine(depositGoldAsGift(amount, recipient));
				}
				else
				{
					_user.addConsoleMessage("Cannot gift gold to yourself!");
				}
			}
			else
			{
				_user.addConsoleMessage("Not enough gold to give " + amount + "!");
			}
		}
	}
	
	/// <summary>
	/// Logs in or registers with the typed name and password through one request. On success it
	/// sets the login flags, turns on movement, loads every stored player setting and unmutes
	/// audio; on failure it prints the server's message and leaves the login box up.
	/// </summary>
	public override IEnumerator authenticate()
	{
		if(!bIsLoggingIn)
		{
			bIsLoggingIn = true;
		
			WWWForm web_form = new WWWForm();
			web_form.AddField("api_key", _config.marbleAPIKey);
			web_form.AddField("player_name", sPlayerName);
			web_form.AddField("password", sPassword);
			
			Dictionary<string, string> web_headers = web_form.headers;
			byte[] web_data = web_form.data;
			
			WWW web_response = new WWW("https://game-server.example/APIMarble/auth/", web_data, web_headers);
			
			yield return web_response;
			
			// Reply parsing shared by every server call: the text before the first comma is split
			// at colons and its second piece must be exactly "1" for success. The whole text is
			// also split at double quotes, where piece 5 is read as a server message and piece 9
			// as the payload.
			string str = web_response.text;
			string[] arrPayload = (str.Split(","[0]));
			
			if(arrPayload[0].Length > 0)
        	{
	       		string[] arrResponseStatus = arrPayload[0].Split(":"[0]);
	       	
				if(arrResponseStatus[1].Length > 0 && arrResponseStatus[1] == "1")
				{
					playerName = sPlayerName;
					bPlayerNameSet = true;
					bAllowedToMove = true;
					
					_user.addConsoleMessage("Welcome, " + playerName  + "!  (loading your game data may take a few seconds!)");
					
					// The six fetches run side by side, so loaded values arrive in any order and
					// each is applied as soon as its reply comes in.
					StartCoroutine(queryGold());
					StartCoroutine(queryHiScore());
					StartCoroutine(queryMarbleSkin());
					StartCoroutine(queryEffectsVolume());
					StartCoroutine(queryMusicVolume());
					StartCoroutine(queryMouseSpeed());
					
					_config.unMute();
				}
				else
				{
					_user.addConsoleMessage("Authentication failure.");

					string[] arrResponseStatus2 = str.Split("\""[0]);

					if(arrResponseStatus2[5] != string.Empty)
					{
						_user.addConsoleMessage("SERVER: " + arrResponseStatus2[5]);
					}
				}
        	}
			
			// Cleared on both outcomes; after a success the login box is no longer drawn, so the
			// flag only matters for a retry after a failure.
			bIsLoggingIn = false;
        }
	}
	
	/// <summary>
	/// Each new best is saved at once. While a save is in flight further calls send nothing, and
	/// updateHiScore re-checks the score after its reply so the latest best still reaches the
	/// server.
	/// </summary>
	public override void incrementGameScore()
	{
		gameScore += 1;
	
		if(gameScore > gameHiScore)
		{
			gameHiScore = gameScore;
			
			StartCoroutine(updateHiScore());
		}
	}
	
	public override int getHiScore()
	{
		return gameHiScore;
	}
	
	/// <summary>
	/// The gold reward is twice the current score, so a pickup at score 7 earns 14; it is sent
	/// immediately through depositGold().
	/// </summary>
	public override void incrementPickupCount()
	{
		pickupCount += 1;
		
		playerGold += 2 * gameScore;
		depositGold();
	}
	
	/// <summary>
	/// Prints each catalogue row as its field 0, a dash, and field 1 followed by "g".
	/// </summary>
	public override IEnumerator listSkins()
	{
		yield return StartCoroutine(querySkins());

		_user.addConsoleMessage("Skins:");
		_user.addConsoleMessage("-------------------------------");

		foreach(string curSkin in marbleSkinsData.Keys)
		{
			
			_user.addConsoleMessage(marbleSkinsData[curSkin][0] + " - " + marbleSkinsData[curSkin][1] + "g");
		}
	}
	
	/// <summary>
	/// Prints each owned skin as its field 0 with field 1 in parentheses; needs a login.
	/// </summary>
	public override IEnumerator listMySkins()
	{
		if(bPlayerNameSet)
		{
			yield return StartCoroutine(queryMySkins());
		
			_user.addConsoleMessage("My Skins:");
			_user.addConsoleMessage("-------------------------------");
	
			foreach(string curSkin in marbleMySkinsData.Keys)
			{
				
				_user.addConsoleMessage(marbleMySkinsData[curSkin][0] + " (" + marbleMySkinsData[curSkin][1] + ")");
			}
		}
		else
		{
			_user.addConsoleMessage("You must be logged in first.");
		}
	}
	
	/// <summary>
	/// Loads the skin catalogue; it has no login check. The dictionary is replaced only on a
	/// success reply with a non-empty payload, otherwise the previous catalogue stays. Rows are
	/// split at "|" and fields at ";", and a repeated first field makes Dictionary.Add throw.
	/// </summary>
	public override IEnumerator querySkins()
	{
		if(!bIsQueryingSkins)
		{
			bIsQueryingSkins = true;
		
			WWWForm web_form = new WWWForm();
			web_form.AddField("api_key", _config.marbleAPIKey);
			
			Dictionary<string, string> web_headers = web_form.headers;
			byte[] web_data = web_form.data;
			
			WWW web_response = new WWW("https://game-server.example/APIMarble/query_marble_skins/", web_data, web_headers);
			
			yield return web_response;
			
			string str = web_response.text;
			string[] arrPayload = (str.Split(","[0]));
			
			if(arrPayload[0].Length > 0)
        	{
	       		string[] arrResponseStatus = arrPayload[0].Split(":"[0]);
	       	
				if(arrResponseStatus[1].Length > 0 && arrResponseStatus[1] == "1")
				{
					string[] arrResponseStatus2 = str.Split("\""[0]);
	
					string sPayload = arrResponseStatus2[9];
	
					if(sPayload != string.Empty)
					{
						string[] arrLeaderboard = sPayload.Split("|"[0]);
						
						marbleSkinsData = new Dictionary<string, string[]>();
					
						for(int cnt = 0; cnt < arrLeaderboard.Length; cnt++)
						{
							string[] arrSkin = arrLeaderboard[cnt].Split(";"[0]);
							
							marbleSkinsData.Add(arrSkin[0], arrSkin);
						}
					}
				}
        	}
			
			bIsQueryingSkins = false;
        }
	}
	
	/// <summary>
	/// Loads the player's owned skins in the same row format as the catalogue; without a login it
	/// only prints a message.
	/// </summary>
	public override IEnumerator queryMySkins()
	{
		if(bPlayerNameSet)
		{
			if(!bIsQueryingMySkins)
			{
				bIsQueryingMySkins = true;
			
				WWWForm web_form = new WWWForm();
				web_form.AddField("api_key", _config.marbleAPIKey);
				web_form.AddField("player_name", sPlayerName);
				web_form.AddField("password", sPassword);
				
				Dictionary<string, string> web_headers = web_form.headers;
				byte[] web_data = web_form.data;
				
				WWW web_response = new WWW("https://game-server.example/APIMarble/query_my_marble_skins/", web_data, web_headers);
				
				yield return web_response;
				
				string str = web_response.text;
				string[] arrPayload = (str.Split(","[0]));
				
				if(arrPayload[0].Length > 0)
	        	{
		       		string[] arrResponseStatus = arrPayload[0].Split(":"[0]);
		       	
					if(arrResponseStatus[1].Length > 0 && arrResponseStatus[1] == "1")
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
		
						string sPayload = arrResponseStatus2[9];
		
						if(sPayload != string.Empty)
						{
							string[] arrLeaderboard = sPayload.Split("|"[0]);
							
							marbleMySkinsData = new Dictionary<string, string[]>();
						
							for(int cnt = 0; cnt < arrLeaderboard.Length; cnt++)
							{
								string[] arrSkin = arrLeaderboard[cnt].Split(";"[0]);
								
								marbleMySkinsData.Add(arrSkin[0], arrSkin);
							}
						}
					}
	        	}
				
				bIsQueryingMySkins = false;
	        }
		}
		else
		{
			_user.addConsoleMessage("You must be logged in first.");
		}
	}
	
	/// <summary>
	/// Opening the panel is a side effect: the show flag is set and movement stopped before the
	/// busy check, so a call made during a refresh still opens the panel. Rows are parsed only on a
	/// success reply.
	/// </summary>
	public override IEnumerator queryLeaderboard()
	{
		if(bPlayerNameSet)
		{
			bShowLeaderboard = true;
			bAllowedToMove = false;
			
			if(!bIsQueryingLeaderboard)
			{
				bIsQueryingLeaderboard = true;
			
				WWWForm web_form = new WWWForm();
				web_form.AddField("api_key", _config.marbleAPIKey);
				
				Dictionary<string, string> web_headers = web_form.headers;
				byte[] web_data = web_form.data;
				
				WWW web_response = new WWW("https://game-server.example/APIMarble/query_leaderboard/", web_data, web_headers);
				
				yield return web_response;
				
				string str = web_response.text;
				string[] arrPayload = (str.Split(","[0]));
				
				if(arrPayload[0].Length > 0)
	        	{
		       		string[] arrResponseStatus = arrPayload[0].Split(":"[0]);
		       	
					if(arrResponseStatus[1].Length > 0 && arrResponseStatus[1] == "1")
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
		
						sLeaderboardPayload = arrResponseStatus2[9];
		
						// the server sends fewer than ten rows when fewer have played: the padding fills the rest with empty rows
						string[] arrLeaderboard = (sLeaderboardPayload + ";|;|;|;|;|;|;|;|;|;").Split("|"[0]);
						
						// Each row is split at ";" into name (0) and score (1). A payload
						// "a;5|b;3" padded gives rows a and 5, b and 3, then eight empty pairs;
						// the eleventh piece is unused.
						string[] arrResult1 = arrLeaderboard[0].Split(";"[0]);
						sLeaderboardName1 = arrResult1[0];
						sLeaderboardScore1 = arrResult1[1];
						string[] arrResult2 = arrLeaderboard[1].Split(";"[0]);
						sLeaderboardName2 = arrResult2[0];
						sLeaderboardScore2 = arrResult2[1];
						string[] arrResult3 = arrLeaderboard[2].Split(";"[0]);
						sLeaderboardName3 = arrResult3[0];
						sLeaderboardScore3 = arrResult3[1];
						string[] arrResult4 = arrLeaderboard[3].Split(";"[0]);
						sLeaderboardName4 = arrResult4[0];
						sLeaderboardScore4 = arrResult4[1];
						string[] arrResult5 = arrLeaderboard[4].Split(";"[0]);
						sLeaderboardName5 = arrResult5[0];
						sLeaderboardScore5 = arrResult5[1];
						string[] arrResult6 = arrLeaderboard[5].Split(";"[0]);
						sLeaderboardName6 = arrResult6[0];
						sLeaderboardScore6 = arrResult6[1];
						string[] arrResult7 = arrLeaderboard[6].Split(";"[0]);
						sLeaderboardName7 = arrResult7[0];
						sLeaderboardScore7 = arrResult7[1];
						string[] arrResult8 = arrLeaderboard[7].Split(";"[0]);
						sLeaderboardName8 = arrResult8[0];
						sLeaderboardScore8 = arrResult8[1];
						string[] arrResult9 = arrLeaderboard[8].Split(";"[0]);
						sLeaderboardName9 = arrResult9[0];
						sLeaderboardScore9 = arrResult9[1];
						string[] arrResult10 = arrLeaderboard[9].Split(";"[0]);
						sLeaderboardName10 = arrResult10[0];
						sLeaderboardScore10 = arrResult10[1];
						
						string[] arrResponseStatus3 = str.Split("\""[0]);
						
						bLeaderboardDataLoaded = true;
						
						if(arrResponseStatus3[5] != string.Empty)
						{
							_user.addConsoleMessage("SERVER: " + arrResponseStatus3[5]);
						}
					}
	        	}
				
				bIsQueryingLeaderboard = false;
	        }
		}
	}
	
	/// <summary>
	/// Loads the stored effects volume as a float from the payload and sets the source directly, so
	/// nothing is posted back.
	/// </summary>
	public override IEnumerator queryEffectsVolume()
	{
		if(bPlayerNameSet)
		{
			if(!bIsQueryingEffectsVolume)
			{
				bIsQueryingEffectsVolume = true;
			
				WWWForm web_form = new WWWForm();
				web_form.AddField("api_key", _config.marbleAPIKey);
				web_form.AddField("player_name", sPlayerName);
				web_form.AddField("password", sPassword);
				
				Dictionary<string, string> web_headers = web_form.headers;
				byte[] web_data = web_form.data;
				
				WWW web_response = new WWW("https://game-server.example/APIMarble/query_effects_volume/", web_data, web_headers);
				
				yield return web_response;
				
				string str = web_response.text;
				string[] arrPayload = (str.Split(","[0]));
				
				if(arrPayload[0].Length > 0)
	        	{
		       		string[] arrResponseStatus = arrPayload[0].Split(":"[0]);
		       	
					if(arrResponseStatus[1].Length > 0 && arrResponseStatus[1] == "1")
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
						audioSource.volume = float.Parse(arrResponseStatus2[9]);
					}
					else
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
						
						if(arrResponseStatus2[5] != string.Empty)
						{
							_user.addConsoleMessage("SERVER: " + arrResponseStatus2[5]);
						}
					}
	        	}
				
				bIsQueryingEffectsVolume = false;
	        }
		}
	}
	
	/// <summary>
	/// Stores the current effects volume as text; a success reply is not used further.
	/// </summary>
	public override IEnumerator updateEffectsVolume()
	{
		if(bPlayerNameSet)
		{
			if(!bIsUpdatingEffectsVolume)
			{
				bIsUpdatingEffectsVolume = true;
			
				WWWForm web_form = new WWWForm();
				web_form.AddField("api_key", _config.marbleAPIKey);
				web_form.AddField("player_name", sPlayerName);
				web_form.AddField("password", sPassword);
				web_form.AddField("volume", "" + audioSource.volume);
				
				Dictionary<string, string> web_headers = web_form.headers;
				byte[] web_data = web_form.data;
				
				WWW web_response = new WWW("https://game-server.example/APIMarble/update_effects_volume/", web_data, web_headers);
				
				yield return web_response;
				
				string str = web_response.text;
				string[] arrPayload = (str.Split(","[0]));
				
				if(arrPayload[0].Length > 0)
	        	{
		       		string[] arrResponseStatus = arrPayload[0].Split(":"[0]);
		       	
					if(arrResponseStatus[1].Length > 0 && arrResponseStatus[1] == "1")
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
					}
					else
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
						
						if(arrResponseStatus2[5] != string.Empty)
						{
							_user.addConsoleMessage("SERVER: " + arrResponseStatus2[5]);
						}
					}
	        	}
				
				bIsUpdatingEffectsVolume = false;
	        }
		}
	}
	
	/// <summary>
	/// Sets the music volume directly, so playback is neither started nor stopped; the loop started
	/// in start keeps running unless something stopped it.
	/// </summary>
	public override IEnumerator queryMusicVolume()
	{
		if(bPlayerNameSet)
		{
			if(!bIsQueryingMusicVolume)
			{
				bIsQueryingMusicVolume = true;
			
				WWWForm web_form = new WWWForm();
				web_form.AddField("api_key", _config.marbleAPIKey);
				web_form.AddField("player_name", sPlayerName);
				web_form.AddField("password", sPassword);
				
				Dictionary<string, string> web_headers = web_form.headers;
				byte[] web_data = web_form.data;
				
				WWW web_response = new WWW("https://game-server.example/APIMarble/query_music_volume/", web_data, web_headers);
				
				yield return web_response;
				
				string str = web_response.text;
				string[] arrPayload = (str.Split(","[0]));
				
				if(arrPayload[0].Length > 0)
	        	{
		       		string[] arrResponseStatus = arrPayload[0].Split(":"[0]);
		       	
					if(arrResponseStatus[1].Length > 0 && arrResponseStatus[1] == "1")
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
						backgroundAudioSource.volume = float.Parse(arrResponseStatus2[9]);
					}
					else
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
						
						if(arrResponseStatus2[5] != string.Empty)
						{
							_user.addConsoleMessage("SERVER: " + arrResponseStatus2[5]);
						}
					}
	        	}
				
				bIsQueryingMusicVolume = false;
	        }
		}
	}
	
	/// <summary>
	/// Stores the current music volume as text; a success reply is not used further.
	/// </summary>
	public override IEnumerator updateMusicVolume()
	{
		if(bPlayerNameSet)
		{
			if(!bIsUpdatingMusicVolume)
			{
				bIsUpdatingMusicVolume = true;
			
				WWWForm web_form = new WWWForm();
				web_form.AddField("api_key", _config.marbleAPIKey);
				web_form.AddField("player_name", sPlayerName);
				web_form.AddField("password", sPassword);
				web_form.AddField("volume", "" + backgroundAudioSource.volume);
				
				Dictionary<string, string> web_headers = web_form.headers;
				byte[] web_data = web_form.data;
				
				WWW web_response = new WWW("https://game-server.example/APIMarble/update_music_volume/", web_data, web_headers);
				
				yield return web_response;
				
				string str = web_response.text;
				string[] arrPayload = (str.Split(","[0]));
				
				if(arrPayload[0].Length > 0)
	        	{
		       		string[] arrResponseStatus = arrPayload[0].Split(":"[0]);
		       	
					if(arrResponseStatus[1].Length > 0 && arrResponseStatus[1] == "1")
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
					}
					else
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
						
						if(arrResponseStatus2[5] != string.Empty)
						{
							_user.addConsoleMessage("SERVER: " + arrResponseStatus2[5]);
						}
					}
	        	}
				
				bIsUpdatingMusicVolume = false;
	        }
		}
	}
	
	/// <summary>
	/// Loads the stored speed and applies it through setMouseSpeed with false, so the loaded value
	/// is not sent back.
	/// </summary>
	public override IEnumerator queryMouseSpeed()
	{
		if(bPlayerNameSet)
		{
			if(!bIsQueryingMouseSpeed)
			{
				bIsQueryingMouseSpeed = true;
			
				WWWForm web_form = new WWWForm();
				web_form.AddField("api_key", _config.marbleAPIKey);
				web_form.AddField("player_name", sPlayerName);
				web_form.AddField("password", sPassword);
				
				Dictionary<string, string> web_headers = web_form.headers;
				byte[] web_data = web_form.data;
				
				WWW web_response = new WWW("https://game-server.example/APIMarble/query_mouse_speed/", web_data, web_headers);
				
				yield return web_response;
				
				string str = web_response.text;
				string[] arrPayload = (str.Split(","[0]));
				
				if(arrPayload[0].Length > 0)
	        	{
		       		string[] arrResponseStatus = arrPayload[0].Split(":"[0]);
		       	
					if(arrResponseStatus[1].Length > 0 && arrResponseStatus[1] == "1")
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);

		                setMouseSpeed((float.Parse(arrResponseStatus2[9])), false);
					}
					else
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
						
						if(arrResponseStatus2[5] != string.Empty)
						{
							_user.addConsoleMessage("SERVER: " + arrResponseStatus2[5]);
						}
					}
	        	}
				
				bIsQueryingMouseSpeed = false;
	        }
		}
	}
	
	/// <summary>
	/// Stores mouseSpeed as text; a success reply is not used further.
	/// </summary>
	public override IEnumerator updateMouseSpeed()
	{
		if(bPlayerNameSet)
		{
			if(!bIsUpdatingMouseSpeed)
			{
				bIsUpdatingMouseSpeed = true;
			
				WWWForm web_form = new WWWForm();
				web_form.AddField("api_key", _config.marbleAPIKey);
				web_form.AddField("player_name", sPlayerName);
				web_form.AddField("password", sPassword);
				web_form.AddField("speed", "" + mouseSpeed);
				
				Dictionary<string, string> web_headers = web_form.headers;
				byte[] web_data = web_form.data;
				
				WWW web_response = new WWW("https://game-server.example/APIMarble/update_mouse_speed/", web_data, web_headers);
				
				yield return web_response;
				
				string str = web_response.text;
				string[] arrPayload = (str.Split(","[0]));
				
				if(arrPayload[0].Length > 0)
	        	{
		       		string[] arrResponseStatus = arrPayload[0].Split(":"[0]);
		       	
					if(arrResponseStatus[1].Length > 0 && arrResponseStatus[1] == "1")
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
					}
					else
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
						
						if(arrResponseStatus2[5] != string.Empty)
						{
							_user.addConsoleMessage("SERVER: " + arrResponseStatus2[5]);
						}
					}
	        	}
				
				bIsUpdatingMouseSpeed = false;
	        }
		}
	}
	
	/// <summary>
	/// Loads the stored skin name and applies it through setMarbleSkin without posting, which again
	/// checks catalogue and ownership. That coroutine is started but not waited for.
	/// </summary>
	public override IEnumerator queryMarbleSkin()
	{
		if(bPlayerNameSet)
		{
			if(!bIsQueryingMarbleSkin)
			{
				bIsQueryingMarbleSkin = true;
			
				WWWForm web_form = new WWWForm();
				web_form.AddField("api_key", _config.marbleAPIKey);
				web_form.AddField("player_name", sPlayerName);
				web_form.AddField("password", sPassword);
				
				Dictionary<string, string> web_headers = web_form.headers;
				byte[] web_data = web_form.data;
				
				WWW web_response = new WWW("https://game-server.example/APIMarble/query_marble_skin/", web_data, web_headers);
				
				yield return web_response;
				
				string str = web_response.text;
				string[] arrPayload = (str.Split(","[0]));
				
				if(arrPayload[0].Length > 0)
	        	{
		       		string[] arrResponseStatus = arrPayload[0].Split(":"[0]);
		       	
					if(arrResponseStatus[1].Length > 0 && arrResponseStatus[1] == "1")
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);

						StartCoroutine(setMarbleSkin(arrResponseStatus2[9], false));
					}
					else
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
						
						if(arrResponseStatus2[5] != string.Empty)
						{
							_user.addConsoleMessage("SERVER: " + arrResponseStatus2[5]);
						}
					}
	        	}
				
				bIsQueryingMarbleSkin = false;
	        }
		}
	}
	
	/// <summary>
	/// Stores the current marbleSkin; a success reply is not used further.
	/// </summary>
	public override IEnumerator updateMarbleSkin()
	{
		if(bPlayerNameSet)
		{
			if(!bIsUpdatingMarbleSkin)
			{
				bIsUpdatingMarbleSkin = true;
			
				WWWForm web_form = new WWWForm();
				web_form.AddField("api_key", _config.marbleAPIKey);
				web_form.AddField("player_name", sPlayerName);
				web_form.AddField("password", sPassword);
				web_form.AddField("skin", this.marbleSkin.ToString());
				
				Dictionary<string, string> web_headers = web_form.headers;
				byte[] web_data = web_form.data;
				
				WWW web_response = new WWW("https://game-server.example/APIMarble/update_marble_skin/", web_data, web_headers);
				
				yield return web_response;
				
				string str = web_response.text;
				string[] arrPayload = (str.Split(","[0]));
				
				if(arrPayload[0].Length > 0)
	        	{
		       		string[] arrResponseStatus = arrPayload[0].Split(":"[0]);
		       	
					if(arrResponseStatus[1].Length > 0 && arrResponseStatus[1] == "1")
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
					}
					else
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
						
						if(arrResponseStatus2[5] != string.Empty)
						{
							_user.addConsoleMessage("SERVER: " + arrResponseStatus2[5]);
						}
					}
	        	}
				
				bIsUpdatingMarbleSkin = false;
	        }
		}
	}

	/// <summary>
	/// Replaces the local hi score with the stored one; a non-numeric payload makes int.Parse
	/// throw.
	/// </summary>
	public override IEnumerator queryHiScore()
	{
		if(bPlayerNameSet)
		{
			if(!bIsQueryingHiScore)
			{
				bIsQueryingHiScore = true;
			
				WWWForm web_form = new WWWForm();
				web_form.AddField("api_key", _config.marbleAPIKey);
				web_form.AddField("player_name", sPlayerName);
				web_form.AddField("password", sPassword);
				
				Dictionary<string, string> web_headers = web_form.headers;
				byte[] web_data = web_form.data;
				
				WWW web_response = new WWW("https://game-server.example/APIMarble/query_hi_score/", web_data, web_headers);
				
				yield return web_response;
				
				string str = web_response.text;
				string[] arrPayload = (str.Split(","[0]));
				
				if(arrPayload[0].Length > 0)
	        	{
		       		string[] arrResponseStatus = arrPayload[0].Split(":"[0]);
		       	
					if(arrResponseStatus[1].Length > 0 && arrResponseStatus[1] == "1")
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
						
						gameHiScore = int.Parse(arrResponseStatus2[9]);
					}
					else
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
						
						if(arrResponseStatus2[5] != string.Empty)
						{
							_user.addConsoleMessage("SERVER: " + arrResponseStatus2[5]);
						}
					}
	        	}
				
				bIsQueryingHiScore = false;
	        }
		}
	}
	
	/// <summary>
	/// Sends gameHiScore and, on success, adopts the value the server returns as the hi score.
	/// </summary>
	public override IEnumerator updateHiScore()
	{
		if(bPlayerNameSet)
		{
			if(!bIsUpdatingHiScore)
			{
				bIsUpdatingHiScore = true;
			
				WWWForm web_form = new WWWForm();
				web_form.AddField("api_key", _config.marbleAPIKey);
				web_form.AddField("player_name", sPlayerName);
				web_form.AddField("password", sPassword);
				web_form.AddField("hi_score", gameHiScore);
				
				Dictionary<string, string> web_headers = web_form.headers;
				byte[] web_data = web_form.data;
				
				WWW web_response = new WWW("https://game-server.example/APIMarble/update_hi_score/", web_data, web_headers);
				
				yield return web_response;
				
				string str = web_response.text;
				string[] arrPayload = (str.Split(","[0]));
				
				if(arrPayload[0].Length > 0)
	        	{
		       		string[] arrResponseStatus = arrPayload[0].Split(":"[0]);
		       	
					if(arrResponseStatus[1].Length > 0 && arrResponseStatus[1] == "1")
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
						
						gameHiScore = int.Parse(arrResponseStatus2[9]);
					}
					else
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
						
						if(arrResponseStatus2[5] != string.Empty)
						{
							_user.addConsoleMessage("SERVER: " + arrResponseStatus2[5]);
						}
					}
	        	}
				
				bIsUpdatingHiScore = false;
				
				// Catches scores reached while the request was in flight. Example: hi 10, score 11
				// sends 11; meanwhile the score reaches 13, but those calls sent nothing. The
				// reply sets the hi score to the server's 11, and since 13 > 11 it becomes 13 and
				// another save starts.
				if(gameScore > gameHiScore)
				{
					gameHiScore = gameScore;
					StartCoroutine(updateHiScore());
				}
	        }
		}
	}
	
	/// <summary>
	/// Replaces serverGold with the balance the server returns.
	/// </summary>
	public override IEnumerator queryGold()
	{
		if(bPlayerNameSet)
		{
			if(!bIsQueryingGold)
			{
				bIsQueryingGold = true;
			
				WWWForm web_form = new WWWForm();
				web_form.AddField("api_key", _config.marbleAPIKey);
				web_form.AddField("player_name", sPlayerName);
				web_form.AddField("password", sPassword);
				
				Dictionary<string, string> web_headers = web_form.headers;
				byte[] web_data = web_form.data;
				
				WWW web_response = new WWW("https://game-server.example/APIMarble/query_gold/", web_data, web_headers);
				
				yield return web_response;
				
				string str = web_response.text;
				string[] arrPayload = (str.Split(","[0]));
				
				if(arrPayload[0].Length > 0)
	        	{
		       		string[] arrResponseStatus = arrPayload[0].Split(":"[0]);
		       	
					if(arrResponseStatus[1].Length > 0 && arrResponseStatus[1] == "1")
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
						
						serverGold = int.Parse(arrResponseStatus2[9]);
					}
					else
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
						
						if(arrResponseStatus2[5] != string.Empty)
						{
							_user.addConsoleMessage("SERVER: " + arrResponseStatus2[5]);
						}
					}
	        	}
				
				bIsQueryingGold = false;
	        }
		}
	}
	
	/// <summary>
	/// Sends all unsent gold and zeroes it immediately. The coroutine already holds the amount, so
	/// a failure sends it to limboGold rather than back into playerGold.
	/// </summary>
	public override void depositGold()
	{
		StartCoroutine(depositGold(playerGold));
		playerGold = 0;
	}
	
	/// <summary>
	/// On success the returned balance replaces serverGold. Each failure path (not logged in, a
	/// deposit in flight, a failure status, or an empty reply) adds the amount to limboGold for the
	/// heartbeat retry. Negative amounts, used as charges, take the same paths.
	/// </summary>
	public override IEnumerator depositGold(int amount)
	{
		if(bPlayerNameSet)
		{
			if(!bIsDepositingGold)
			{
				bIsDepositingGold = true;
			
				WWWForm web_form = new WWWForm();
				web_form.AddField("api_key", _config.marbleAPIKey);
				web_form.AddField("player_name", sPlayerName);
				web_form.AddField("password", sPassword);
				web_form.AddField("gold_amount", amount);
				
				Dictionary<string, string> web_headers = web_form.headers;
				byte[] web_data = web_form.data;
				
				WWW web_response = new WWW("https://game-server.example/APIMarble/deposit_gold/", web_data, web_headers);
				
				yield return web_response;
				
				string str = web_response.text;
				
				string[] arrPayload = (str.Split(","[0]));
				
				if(arrPayload[0].Length > 0)
	        	{
		       		string[] arrResponseStatus = arrPayload[0].Split(":"[0]);

					if(arrResponseStatus[1].Length > 0 && arrResponseStatus[1] == "1")
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);

						serverGold = int.Parse(arrResponseStatus2[9]);
					}
					else
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);
						
						if(arrResponseStatus2[5] != string.Empty)
						{
							_user.addConsoleMessage("SERVER: " + arrResponseStatus2[5]);
						}
						
						limboGold += amount;
					}
	        	}
				else
				{
					limboGold += amount;
				}
				
				bIsDepositingGold = false;
			}
			else
			{
				limboGold += amount;
			}
		}
		else
		{
			limboGold += amount;
		}
	}
	
	/// <summary>
	/// Uses the deposit endpoint with a recipient field but its own busy flag, so it does not block
	/// normal deposits. A success reply with payload "no" means the gift was refused and prints the
	/// server's message without prefix; any other payload is the new balance. Failed gifts are not
	/// queued for retry.
	/// </summary>
	public override IEnumerator depositGoldAsGift(int amount, string recipient)
	{
		if(bPlayerNameSet)
		{
			if(!bIsGiftingGold)
			{
				bIsGiftingGold = true;
			
				WWWForm web_form = new WWWForm();
				web_form.AddField("api_key", _config.marbleAPIKey);
				web_form.AddField("player_name", sPlayerName);
				web_form.AddField("password", sPassword);
				web_form.AddField("gold_amount", amount);
				web_form.AddField("recipient_name", recipient);
				
				Dictionary<string, string> web_headers = web_form.headers;
				byte[] web_data = web_form.data;
				
				WWW web_response = new WWW("https://game-server.example/APIMarble/deposit_gold/", web_data, web_headers);
				
				yield return web_response;
				
				string str = web_response.text;
				
				string[] arrPayload = (str.Split(","[0]));
				
				if(arrPayload[0].Length > 0)
	        	{
		       		string[] arrResponseStatus = arrPayload[0].Split(":"[0]);

					if(arrResponseStatus[1].Length > 0 && arrResponseStatus[1] == "1")
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);

						if(arrResponseStatus2[9] == "no")
						{
							if(arrResponseStatus2[5] != string.Empty)
							{
								_user.addConsoleMessage(arrResponseStatus2[5]);
							}
						}
						else
						{
							serverGold = int.Parse(arrResponseStatus2[9]);
							_user.addConsoleMessage("Successfully gifted " + amount + " gold to " + recipient + "!");
						}
						
					}
					else
					{
						string[] arrResponseStatus2 = str.Split("\""[0]);

						if(arrResponseStatus2[5] != string.Empty)
						{
							_user.addConsoleMessage("SERVER: " + arrResponseStatus2[5]);
						}
					}
	        	}
				
				bIsGiftingGold = false;
			}
		}
	}
	
	/// <summary>
	/// Pickups capped to 0 to 75; 100 pickups give 75.
	/// </summary>
	public override int getMovementForceBuff()
	{
		return Mathf.Clamp(pickupCount, 0, movementForceMaxBuff);
	}
	
	/// <summary>
	/// Cap is (int)(75 + 33.75) = 108, so this buff keeps growing after the movement buff stops.
	/// </summary>
	public override int getPlatformDistanceBuff()
	{
		return Mathf.Clamp(pickupCount, 0, (int)(movementForceMaxBuff + (movementForceMaxBuff * 0.45f)));
	}

	public override int getPickupCount()
	{
		return pickupCount;
	}

	public override void setPickupCount(int count)
	{
		pickupCount = count;
	}
	
	/// <summary>
	/// Acts only with gravity on. An allowed jump zeroes vertical velocity before pushing up with
	/// 175 plus ten per buff point, so each jump lifts the same amount whatever the marble was
	/// doing. A denied press plays the lose-jump sound while jumps remain. Either way currentJump
	/// rises until jumpsAllowed, so a denied press still uses up a jump.
	/// </summary>
	public override void jump()
	{
		if(!bIsJumping && cachedRigidbody.useGravity)
		{
			bIsJumping = true;
			
			if(bAllowedToJump)
			{
				float iY = 0;
				Vector3 currVelocity = cachedRigidbody.velocity;
				currVelocity.y = iY;

				cachedRigidbody.velocity = currVelocity;
	
				cachedRigidbody.AddForce(Vector3.up * (jumpForce + (getMovementForceBuff() * 10)));
	
				if(!_config.bMuteAudio)
				{
					audioSource.clip = soundJump;
					audioSource.Play();
				}
			}
			else
			{
				if(!_config.bMuteAudio)
				{
					if(currentJump < jumpsAllowed)
					{
						audioSource.clip = soundLoseJump;
						audioSource.Play();
					}
				}
			}
			
			if(currentJump < jumpsAllowed)
			{
				currentJump += 1;
			}
			
			bIsJumping = false;
		}
	} // jump
	
	/// <summary>
	/// Plays the landing sound unless muted, restores all jumps, and moves the fall reference to
	/// the landing height so a later death is measured from where the marble landed.
	/// </summary>
	public override void land()
	{
		if(!_config.bMuteAudio)
		{
			audioSource.clip = soundLand;
			audioSource.Play();
		}

		currentJump = 0;
		maxPlayerHeight = cachedTransform.position.y;
	}
}
