using System.Collections;
using UnityEngine;

/// <summary>
/// The base of the game's scripts: Awake finds the scene's objects, Start starts the script through start(),
/// and the members that the scripts override are declared here, empty.
/// </summary>
public class Base : MonoBehaviour
{
	public bool _bDebug;
	public Config _config;
	public Environment _environment;
	public User _user;
	public UserCamera _user_camera;

	public void Awake()
	{
		_config = FindObjectOfType<Config>();
		_environment = FindObjectOfType<Environment>();
		_user = FindObjectOfType<User>();
		_user_camera = FindObjectOfType<UserCamera>();
	}

	public void Start()
	{
		start();
	}

	public virtual void start() { }
	public virtual void OnGUI() { }
	public virtual void Update() { }
	public virtual void FixedUpdate() { }

	// User
	public virtual void addConsoleMessage( object newMessage ) { }
	public virtual void isActive() { }
	public virtual void handleMainOptions() { }
	public virtual void setConsoleDisplayMode( int iMode ) { }
	public virtual int getConsoleDisplayMode() { return 0; }
	public virtual void handleConsole() { }

	// UserMarble
	public virtual void dodgeForward() { }
	public virtual void OnCollisionEnter(Collision collision) { }
	public virtual void OnTriggerEnter(Collider collider) { }
	public virtual void playSoundPickup() { }
	public virtual void playBackgroundMusic() { }
	public virtual void stopBackgroundMusic() { }
	public virtual void setEffectsVolume(float volume) { }
	public virtual bool isMusicPlaying() { return false; }
	public virtual float getEffectsVolume() { return 0; }
	public virtual void setMusicVolume(float volume) { }
	public virtual float getMusicVolume() { return 0; }
	public virtual void setMouseSpeed(float speed, bool bUpdateAPI) { }
	public virtual object getMouseSpeed() { return null; }
	public virtual IEnumerator setMarbleSkin(string skin, bool bUpdateAPI) { yield break; }
	public virtual IEnumerator previewMarbleSkin(string skin) { yield break; }
	public virtual string getMarbleSkin() { return null; }
	public virtual void handlePlayerDeath() { }
	public virtual void handlePlayerDeath(bool show_leaderboard) { }
	public virtual IEnumerator buyLastHiScore(int cost) { yield break; }
	public virtual IEnumerator buySkin(string skin) { yield break; }
	public virtual void giftGold(int amount, string recipient) { }
	public virtual IEnumerator authenticate() { yield break; }
	public virtual void incrementGameScore() { }
	public virtual int getHiScore() { return 0; }
	public virtual void incrementPickupCount() { }
	public virtual IEnumerator listSkins() { yield break; }
	public virtual IEnumerator listMySkins() { yield break; }
	public virtual IEnumerator querySkins() { yield break; }
	public virtual IEnumerator queryMySkins() { yield break; }
	public virtual IEnumerator queryLeaderboard() { yield break; }
	public virtual IEnumerator queryEffectsVolume() { yield break; }
	public virtual IEnumerator updateEffectsVolume() { yield break; }
	public virtual IEnumerator queryMusicVolume() { yield break; }
	public virtual IEnumerator updateMusicVolume() { yield break; }
	public virtual IEnumerator queryMouseSpeed() { yield break; }
	public virtual IEnumerator updateMouseSpeed() { yield break; }
	public virtual IEnumerator queryMarbleSkin() { yield break; }
	public virtual IEnumerator updateMarbleSkin() { yield break; }
	public virtual IEnumerator queryHiScore() { yield break; }
	public virtual IEnumerator updateHiScore() { yield break; }
	public virtual IEnumerator queryGold() { yield break; }
	public virtual void depositGold() { }
	public virtual IEnumerator depositGold(int amount) { yield break; }
	public virtual IEnumerator depositGoldAsGift(int amount, string recipient) { yield break; }
	public virtual int getMovementForceBuff() { return 0; }
	public virtual int getPlatformDistanceBuff() { return 0; }
	public virtual int getPickupCount() { return 0; }
	public virtual void setPickupCount(int count) { }
	public virtual void jump() { }
	public virtual void land() { }
}
