using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// Constant obj.
/// </summary>
public class ConstantObj : MonoBehaviour
{
	public bool m_useOfficalAccountID;

	/// <summary>
	/// The debug.
	/// </summary>
	public bool m_debug;

	/// <summary>
	/// The m deletePlayerPrefs.
	/// </summary>
	public bool m_deletePlayerPrefs = false;

	private bool m_isConnectedToInternet;
	public Player m_currentPlayer;
	public Build m_currentBuild;
	public Build m_buildToUpload;
	private bool m_accountLoaded;
	private bool m_accountExists;
	private bool m_transitioningInitUser;
	private bool m_transitioningCheckingAccountExists;
	private bool m_checkingIfAccountExits;
	private bool m_transitioningLoadAccount;
	private bool m_checkingIfLayoutExits;
	private bool m_layoutExists;
	private bool m_transitioningUploadingUserData;
	private bool m_transitioningGetAllNotifications;
	private bool m_autoSaveOnStart;
	private bool m_isNew;
	private bool m_transitioningCurrency;
	private bool m_loadFromFile;
	private bool m_loadFromFileIsOnlineBuild;
	private bool m_refreshingInternet;
	public float m_currentContentVersion = 1f;
	public int m_officalAccountID = 1;
	private bool m_init = true;
	private string m_uniqueID = string.Empty;
	public Vector2 m_defaultScreenRes = new Vector2(1024f, 768f);
	private string m_sceneAfterLoading = string.Empty;
	public float m_globalBackgroundOpacity = 0.725f;
	public string m_buildFileExt = ".twb";
	public string m_buildFolder = "layouts";
	public string m_screenshotFileExt = ".png";
	public string m_screenshotsFolder = "screenshots";
	public string m_localCacheExt = ".llc";
	public string m_secretKey = "SECRET_KEY_PLACEHOLDER";
	public string m_secretKeyInGameNotifications = "NOTIFICATION_SECRET_KEY_PLACEHOLDER";
	public string m_appDirRoot = "http://localhost/townbuilder.example/";
	public string m_internetCheckURL = "http://www.google.com";
	public string m_appScripts = "scripts/";
	public string m_tmpDirRoot = "tmp/";
	public string m_appLayouts = "layouts/";
	/// <summary>
	/// 1073741824 bytes is 2^30, that is 1 GiB. The upload checks it only after the file has been
	/// read.
	/// </summary>
	private int m_maxFileSize = 1073741824;
	public int m_refeshOnlineContentDelaySecs = 10;
	private DateTime m_internalOnlineContentTimestamp = DateTime.Now;
	public int m_refeshInGameNotificaitonCheckDelaySecs = 300;
	private DateTime m_inGameNotificaitonCheckTimestamp = DateTime.Now;
	public int m_voteToIncBy = 1;

	/// <summary>
	/// The Game scene name.
	/// </summary>
	public static string GameSceneName = "Sandbox";

	/// <summary>
	/// The Loading scene name.
	/// </summary>
	public static string LoadingSceneName = "Loading";

	/// <summary>
	/// The menu scene name.
	/// </summary>
	public static string MenuSceneName = "Menu";

	/// <summary>
	/// The splash scene name.
	/// </summary>
	public static string SplashSceneName = "Splash";

	/// <summary>
	/// The instance.
	/// </summary>
	public static ConstantObj Instance { get; private set; }

	/// <summary>
	/// Gets a unique identifier.
	/// </summary>
	/// <returns>The unique identifier.</returns>
	public string GetUniqueID()
	{
		return m_uniqueID;
	}

	/// <summary>
	/// Determines whether this instance is connected to internet.
	/// </summary>
	/// <returns><c>true</c> if this instance is connected to internet; otherwise, <c>false</c>.</returns>
	public bool IsConnectedToInternet()
	{
		return m_isConnectedToInternet;
	}

	/// <summary>
	/// Gets the auto save on start.
	/// </summary>
	/// <returns><c>true</c>, if auto save on start was gotten, <c>false</c> otherwise.</returns>
	public bool GetAutoSaveOnStart()
	{
		return m_autoSaveOnStart;
	}

	/// <summary>
	/// Sets the state of the auto save on start.
	/// </summary>
	/// <param name="a_enable">If set to <c>true</c> a enable.</param>
	public void SetAutoSaveOnStart(bool a_enable)
	{
		m_autoSaveOnStart = a_enable;
	}

	/// <summary>
	/// Determines whether this instance is layout new.
	/// </summary>
	/// <returns><c>true</c> if this instance is layout new; otherwise, <c>false</c>.</returns>
	public bool IsLayoutNew()
	{
		return m_isNew;
	}

	/// <summary>
	/// Sets the is new.
	/// </summary>
	/// <param name="a_isNew">If set to <c>true</c> a is new.</param>
	public void SetIsNew(bool a_isNew)
	{
		m_isNew = a_isNew;
	}

	/// <summary>
	/// Loads from file.
	/// </summary>
	/// <returns><c>true</c>, if from file was loaded, <c>false</c> otherwise.</returns>
	public bool LoadFromFile()
	{
		return m_loadFromFile;
	}

	/// <summary>
	/// Sets the state of the load from file.
	/// </summary>
	/// <param name="a_enable">If set to <c>true</c> a enable.</param>
	public void SetLoadFromFile(bool a_enable)
	{
		m_loadFromFile = a_enable;
	}

	public bool LoadFromFileIsOnlineBuild()
	{
		return m_loadFromFileIsOnlineBuild;
	}

	bool m_disableBetaBuilds = false;
	public bool m_isBetaBuild = false;
	bool m_processingDisableNotification = false;
	public bool GetDisableBetaBuilds()
	{
		return m_disableBetaBuilds;
	}
	public void SetDisableBetaBuilds(bool a_value)
	{
		m_disableBetaBuilds = a_value;

		// Only a beta build quits. m_processingDisableNotification is never cleared, so the quit
		// sequence starts at most once.
		if(m_disableBetaBuilds && m_isBetaBuild){

			if(!m_processingDisableNotification){
				m_processingDisableNotification = true;
				StartCoroutine(ProcessDisableBetaBuilds());		

			}
		}
	}
	IEnumerator ProcessDisableBetaBuilds ()
	{
		
		// Waits until a Notification instance exists, shows the message for 5 s, then quits.
		while(!Notification.Instance)
		{			
			yield return null;			
		}		
		if(Notification.Instance)
		{
			Notification.Instance.Show("This beta build is out of date, please update to the release build... Quiting Application", Notification.NotificationStatus.ERROR, 5.0f);			
		}
		yield return new WaitForSeconds (5.0f);

		Application.Quit();


	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake()
	{
		// A second copy destroys itself before it can replace Instance or repeat the prefixing and
		// setup below.
		if (Instance) {
			
			DestroyImmediate(gameObject);
			return;
		}
		
		Instance = this;
		
		DontDestroyOnLoad(gameObject);
		
		// Core Constants, should not need to change
		m_appScripts = m_appDirRoot + m_appScripts;		
		m_tmpDirRoot = m_appDirRoot + m_tmpDirRoot;
		m_appLayouts = m_appDirRoot + m_appLayouts;		
		
		if (!Directory.Exists(Application.persistentDataPath + "/" + m_buildFolder)) {
			
			Directory.CreateDirectory(Application.persistentDataPath + "/" + m_buildFolder);
		}

		if (!Directory.Exists(Application.persistentDataPath + "/" + m_screenshotsFolder)) {
			
			Directory.CreateDirectory(Application.persistentDataPath + "/" + m_screenshotsFolder);
		}
		
		// DeleteAll happens before LoadConstants and InitUser run.
		if(m_deletePlayerPrefs)
			PlayerPrefs.DeleteAll();
		
		LoadConstants();

		// InitUser runs in the same frame that LoadConstants started the connectivity request.
		// m_isConnectedToInternet is therefore still false here, so account setup goes through
		// InitUserOnInternetFail, which waits for that request to finish and then calls InitUser
		// again.
		InitUser();
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start()
	{
		if(Instance != this){

			return;
		}

		if (!PlayerPrefs.HasKey("updateTimestamp")) {

			PlayerPrefs.SetString("updateTimestamp", System.DateTime.Now.ToString());
		}

		// Timestamps are written with DateTime.ToString and read back with DateTime.Parse, both in
		// the current culture. A stored time already in the past makes the first Update act at
		// once.
		m_internalOnlineContentTimestamp = System.DateTime.Parse(PlayerPrefs.GetString("updateTimestamp", System.DateTime.Now.ToString()));
		m_inGameNotificaitonCheckTimestamp = System.DateTime.Parse(PlayerPrefs.GetString("ingameNotificationCheckTimestamp", System.DateTime.Now.ToString()));
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		if(Instance != this){
			
			return;
		}

		// This only moves the stored timestamp forward every m_refeshOnlineContentDelaySecs (10 s
		// by default), and triggers nothing else.
		if(m_internalOnlineContentTimestamp < System.DateTime.Now){

			m_internalOnlineContentTimestamp = System.DateTime.Now.AddSeconds(m_refeshOnlineContentDelaySecs);
			PlayerPrefs.SetString("updateTimestamp", m_internalOnlineContentTimestamp.ToString());			
		}

		if(m_inGameNotificaitonCheckTimestamp < System.DateTime.Now){
			
			// The next check is scheduled before the request so it is not started every frame.
			// ProcessGetAllNotifications sets it again once a reply arrives, so the 300 s wait
			// restarts from the response.
			m_inGameNotificaitonCheckTimestamp = System.DateTime.Now.AddSeconds(m_refeshInGameNotificaitonCheckDelaySecs);
			PlayerPrefs.SetString("ingameNotificationCheckTimestamp", m_inGameNotificaitonCheckTimestamp.ToString());
			
			GetAllNotifications();
		}
		
		if(Input.GetKeyUp(KeyCode.Escape)){
			
			// Escape in the game scene goes through GameController, in the menu or splash it
			// quits, and in any other scene it returns to the menu through the loading scene.
			if(Application.loadedLevelName == GameSceneName && GameController.Instance){
				
				GameController.Instance.Quit();
				
			} else if(Application.loadedLevelName == MenuSceneName || Application.loadedLevelName == SplashSceneName){
				
				Application.Quit();
				
			} else {
				
				LoadLevel(MenuSceneName, false);					
			}
		}
	}

	public void PurgeLayoutOnlineScreenshots(){

		string dataPath = Application.persistentDataPath + "/" + m_screenshotsFolder;

		if (Directory.Exists(dataPath)) {
			
			// Remove online screenshots (best to download the screenshot again)
			DirectoryInfo dir = new DirectoryInfo(dataPath);			
			FileInfo[] info = dir.GetFiles();
			
			foreach (FileInfo f in info) {
				
				int tempNum = 0;
				// Online screenshots are named by their numeric online id, so only base names that
				// parse as an int are deleted. "57.png" goes and "<device id>-2.png" stays.
				if(int.TryParse(Path.GetFileNameWithoutExtension(f.Name), out tempNum)){
					
					f.Delete();	
				}				
			}
		}
	}

	/// <summary>
	/// Loads the constants.
	/// </summary>
	public void LoadConstants()
	{
		if(Instance != this){
			
			return;
		}
		
		// Check if already initialized
		if(!m_init){
			
			return;
		}
		// m_init makes this body run only once per instance.
		m_init = false;
		
		m_uniqueID = SystemInfo.deviceUniqueIdentifier;
		
		
		// Set up for the EncryptedPlayerPrefs static class
		EncryptedPlayerPrefs.keys = new string[5];
		EncryptedPlayerPrefs.keys[0] = "KEY1_PLACEHOLDER";
		EncryptedPlayerPrefs.keys[1] = "KEY2_PLACEHOLDER";
		EncryptedPlayerPrefs.keys[2] = "KEY3_PLACEHOLDER";
		EncryptedPlayerPrefs.keys[3] = "KEY4_PLACEHOLDER";		
		EncryptedPlayerPrefs.keys[4] = "KEY5_PLACEHOLDER";
		
		RefreshCheckInternetConnection();
	}
	
	public void RefreshCheckInternetConnection()
	{
		if(Instance != this){
			
			return;
		}
		
		// Only one check runs at a time, and calls made while it runs are ignored.
		if(!m_refreshingInternet){
			m_refreshingInternet = true;
			
			StartCoroutine(ProcessRefreshInternet());	
		}		
	}
	
	private IEnumerator ProcessRefreshInternet()
	{
		// Check if conected for network connections
		var www = new WWW(m_internetCheckURL);
			
		yield return www;
			
		// Any request error counts as being offline.
		if(www.error != null){
			if(m_debug){
				print("Internet Issues: " + www.error);
			}
			
			m_isConnectedToInternet = false;
			
		} else {
			
			if(m_debug){
				print("Connected to Internet: " + www.text);
			}
			
			m_isConnectedToInternet = true;
		}
		
		m_refreshingInternet = false;
	}

	/// <summary>
	/// This hashes the UTF-8 bytes of input and returns the digest as lowercase hex.
	/// </summary>
	public string GetMd5Hash(MD5 md5Hash, string input)
	{
		
		// Convert the input string to a byte array and compute the hash.
		byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));
		
		// Create a new Stringbuilder to collect the bytes
		// and create a string.
		StringBuilder sBuilder = new StringBuilder();

		// Loop through each byte of the hashed data 
		// and format each one as a hexadecimal string.
		for (int i = 0; i < data.Length; i++)
		{
			// "x2" gives two lowercase hex digits per byte, so byte 10 becomes "0a" and a 16-byte
			// MD5 digest always yields 32 characters.
			sBuilder.Append(data[i].ToString("x2"));
		}

		// Return the hexadecimal string.
		return sBuilder.ToString();
	}	

	/// <summary>
	/// Loads the level, directly or through the loading scene.
	/// </summary>
	public void LoadLevel(string a_sceneName, bool a_goDirectToScene = false)
	{
		if(Instance != this){
			
			return;
		}
		
		// Kept so the loading scene can call LoadNextScene. It is set even with a_goDirectToScene,
		// when no loading scene follows.
		m_sceneAfterLoading = a_sceneName;
		
		Handheld.ClearShaderCache();

		if(a_goDirectToScene){
			
			Application.LoadLevel(a_sceneName);
			
		} else {
			
			Application.LoadLevel(LoadingSceneName);			
		}
	}
	
	public void LoadNextScene()
	{
		Handheld.ClearShaderCache();
		Application.LoadLevel(m_sceneAfterLoading);
	}
	
	/// <summary>
	/// Raises the application pause event.
	/// </summary>
	/// <param name="a_paused">If set to <c>true</c> application has been paused. Else resumed.</param>
	void OnApplicationPause(bool a_paused)
	{
		if(a_paused){
			
		} else {
			// resumed
			RefreshCheckInternetConnection();
			GetAllNotifications();
			if(ServerData.Instance){
				ServerData.Instance.GetServerData();			
			}
		}
	}
	
	void OnApplicationExit()
	{
	}
	
	/// <summary>
	/// Sets the user identifier.
	/// </summary>
	/// <param name="a_id">The last used identifier.</param>
	public void SetUserOnlineIndex(int a_id)
	{
		EncryptedPlayerPrefs.SetInt("UserOnlineIDIndex", a_id);
	}
	
	/// <summary>
	/// Gets the user identifier.
	/// </summary>
	/// <returns>The user identifier.</returns>
	public int GetUserOnlineIndex()
	{
		return EncryptedPlayerPrefs.GetInt("UserOnlineIDIndex", 0);
	}
		
	/// <summary>
	/// Sets the user id.
	/// </summary>
	/// <param name="a_id">A identifier.</param>
	public void SetUserID(string a_id)
	{
		EncryptedPlayerPrefs.SetString("UserID", a_id);
	}

	/// <summary>
	/// Gets the user id.
	/// </summary>
	/// <returns>The user identifier.</returns>
	public string GetUserID()
	{
		// The official account flag overrides any stored id and returns m_officalAccountID as
		// text.
		if (m_useOfficalAccountID) {
			
			return m_officalAccountID.ToString();
		}

		// Falls back to the device id when no id is stored.
		return EncryptedPlayerPrefs.GetString("UserID", SystemInfo.deviceUniqueIdentifier);
	}

	/// <summary>
	/// Sets the facebook user id.
	/// </summary>
	/// <param name="a_id">A identifier.</param>
	public void SetFacebookID(string a_id)
	{
		EncryptedPlayerPrefs.SetString("FacebookID", a_id);
	}

	/// <summary>
	/// Clears the facebook user id.
	/// </summary>
	public void ClearFacebookID()
	{
		EncryptedPlayerPrefs.DeleteKey("FacebookID");
	}
	
	/// <summary>
	/// Gets the facebook user id.
	/// </summary>
	/// <returns>The user identifier.</returns>
	public string GetFacebookID()
	{				
		return EncryptedPlayerPrefs.GetString("FacebookID", string.Empty);
	}

	/// <summary>
	/// Sets the support identifier.
	/// </summary>
	/// <param name="a_id">A identifier.</param>
	public void SetSupportID(string a_id)
	{		
		EncryptedPlayerPrefs.SetString("SupportID", a_id);
	}
	
	/// <summary>
	/// Gets the support identifier.
	/// </summary>
	/// <returns>The support identifier.</returns>
	public string GetSupportID()
	{		
		return EncryptedPlayerPrefs.GetString("SupportID", SystemInfo.deviceUniqueIdentifier);		
	}

	/// <summary>
	/// Creates the player.
	/// </summary>
	public void CreatePlayer()
	{
		// This always uses player 0: with no stored player one is created and saved, otherwise
		// player 0's stored name is loaded.
		int newPlayerID = 0;
		int playerIndexCount = GetPlayerIndexCount();

		if (playerIndexCount <= 0) {
			
			// Player doesnt exits, create a new player
			Player player = new Player();			
			player.SetName("Player " + GetUserID());
			player.SetID(newPlayerID);
			
			// Save player
			Instance.SavePlayerAttributes(player);

			// Set player
			Instance.SetCurrentPlayer(player);

		} else {

			Player player = new Player();
			player.SetID(newPlayerID);

			
			// Load player
			Instance.LoadPlayerAttributes(player);

			// Set player
			Instance.SetCurrentPlayer(player);
		}
	}
	
	/// <summary>
	/// Players the name string.
	/// </summary>
	/// <returns>The name string.</returns>
	/// <param name="a_player">A player.</param>
	/// <param name="a_hidden">If set to <c>true</c> a hidden.</param>
	public string PlayerNameString(Player a_player, bool a_hidden = false)
	{
		if(a_player != null){
			
			string hidden = string.Empty;
			if(a_hidden){
				hidden = "-hidden";
			}
			
			// NOTE: All name changes here, need to reflect in player index count function, currently at worse performance
			return "Player-" + GetUniqueID() + "-" + a_player.GetID() + hidden;
			
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Players the name string.
	/// </summary>
	/// <returns>The name string.</returns>
	/// <param name="a_playerID">A player Index.</param>
	/// <param name="a_hidden">If set to <c>true</c> a hidden.</param>
	public string PlayerNameString(int a_playerID, bool a_hidden = false)
	{		
		string hidden = string.Empty;
		if(a_hidden){
			hidden = "-hidden";
		}
		
		return "Player-" + GetUniqueID() + "-" + a_playerID + hidden;
	}
	
	/// <summary>
	/// Saves the player attributes.
	/// </summary>
	/// <param name="a_player">A player.</param>
	public void SavePlayerAttributes(Player a_player)
	{
		EncryptedPlayerPrefs.SetString(PlayerNameString(a_player), a_player.GetName());
	}
	
	/// <summary>
	/// Loads the player attributes.
	/// </summary>
	/// <param name="a_player">A player.</param>
	public void LoadPlayerAttributes(Player a_player)
	{
		a_player.SetName(EncryptedPlayerPrefs.GetString(PlayerNameString(a_player), a_player.GetName()));
	}
	
	/// <summary>
	/// Gets the player index count.
	/// </summary>
	/// <returns>The player index count.</returns>
	public int GetPlayerIndexCount()
	{
		int index = 0;
		
		// Players are counted as the run of contiguous name keys from index 0, stopping at the
		// first missing key. Deleted players keep their key, so they still count and their ids are
		// not handed out again.
		while(EncryptedPlayerPrefs.GetString(PlayerNameString(index), string.Empty) != string.Empty){
			
			index++;
		}
		
		return index;
	}
	
	/// <summary>
	/// Gets the next player I.
	/// </summary>
	/// <returns>The next player ID.</returns>
	public int GetNextPlayerID()
	{
		return GetPlayerIndexCount();
	}
	
	/// <summary>
	/// Gets the current player.
	/// </summary>
	/// <returns>The current player.</returns>
	public Player GetCurrentPlayer()
	{
		return m_currentPlayer;
	}
	
	/// <summary>
	/// Sets the new current player.
	/// </summary>
	/// <param name="a_player">A player.</param>
	public void SetCurrentPlayer(Player a_player)
	{
		m_currentPlayer = a_player;		
		
		LevelSerializer.PlayerName = m_currentPlayer.GetID().ToString();
	}
	
	/// <summary>
	/// Deletes the player.
	/// </summary>
	/// <param name="a_player">A player.</param>
	public void DeletePlayer(Player a_player)
	{
		if(a_player != null){
			
			if(EncryptedPlayerPrefs.HasKey(PlayerNameString(a_player))){
				
				DeleteAllBuilds(a_player);
				
				// The name key stays and a "-hidden" key is set to "true", so the index sequence
				// stays unbroken. IsPlayerHidden reads that marker.
				EncryptedPlayerPrefs.SetString(PlayerNameString(a_player, true), "true");
			}
		}
	}
	
	/// <summary>
	/// Determines whether this instance is player hidden the specified a_playerIndex.
	/// </summary>
	/// <returns><c>true</c> if this instance is player hidden the specified a_playerIndex; otherwise, <c>false</c>.</returns>
	/// <param name="a_playerIndex">A player index.</param>
	public bool IsPlayerHidden(int a_playerIndex)
	{
		string hiddenPlayerName = PlayerNameString(a_playerIndex, true);
		string isHidden = EncryptedPlayerPrefs.GetString(hiddenPlayerName, "false");
		if(isHidden == "true"){
			
			return true;
		}
		
		return false;
	}	





	public string BuildNameString()
	{
		return BuildNameString(m_currentPlayer, m_currentBuild);		
	}

	public string BuildNameString(Build a_build)
	{
		return BuildNameString(m_currentPlayer, a_build);		
	}

	/// <summary>
	/// Builds the name string for the current player.
	/// </summary>
	/// <param name="a_buildID">A build I.</param>
	public string BuildNameString(int a_buildID)
	{
		return BuildNameString(m_currentPlayer, a_buildID);
	}
	
	/// <summary>
	/// Buildings the name string.
	/// </summary>
	/// <returns>The name string.</returns>
	/// <param name="a_player">A player.</param>
	/// <param name="a_build">A build.</param>
	/// <param name="a_hidden">If set to <c>true</c> a hidden.</param>
	public string BuildNameString(Player a_player, Build a_build, bool a_hidden = false, bool a_onlineID = false)
	{
		if(a_player != null && a_build != null){
			
			string hidden = string.Empty;
			if(a_hidden){
				hidden = "-hidden";
			}

			string onlineID = string.Empty;
			if(a_onlineID){
				onlineID = "-online_id";
			}
			
			// Build keys hold only the device id and the build id, e.g. "<device id>-3", "<device
			// id>-3-hidden" or "<device id>-3-online_id". The player is checked for null but is
			// not part of the key.
			return GetUniqueID() + "-" + a_build.GetID() + hidden + onlineID;
		}
		
		return string.Empty;			
	}
	
	/// <summary>
	/// Buildings the name string.
	/// </summary>
	/// <returns>The name string.</returns>
	/// <param name="a_player">A player.</param>
	/// <param name="a_buildID">A build ID.</param>
	/// <param name="a_hidden">If set to <c>true</c> a hidden.</param>
	public string BuildNameString(Player a_player, int a_buildID, bool a_hidden = false, bool a_onlineID = false)
	{
		if(a_player != null){
			
			string hidden = string.Empty;
			if(a_hidden){
				hidden = "-hidden";
			}
			
			string onlineID = string.Empty;
			if(a_onlineID){
				onlineID = "-online_id";
			}
			
			return GetUniqueID() + "-" + a_buildID + hidden + onlineID;
		}
		
		return string.Empty;
	}

	/// <summary>
	/// Buildings the name string.
	/// </summary>
	/// <returns>The name string.</returns>
	/// <param name="a_playerID">A player ID.</param>
	/// <param name="a_buildID">A build ID.</param>
	/// <param name="a_hidden">If set to <c>true</c> a hidden.</param>
	public string BuildNameString(int a_playerID, int a_buildID, bool a_hidden = false, bool a_onlineID = false)
	{		
		string hidden = string.Empty;
		if(a_hidden){
			hidden = "-hidden";
		}

		string onlineID = string.Empty;
		if(a_onlineID){
			onlineID = "-online_id";
		}
		
		return GetUniqueID() + "-" + a_buildID + hidden + onlineID;
	}
	
	/// <summary>
	/// Saves the build attributes.
	/// </summary>
	/// <param name="a_player">A player.</param>
	/// <param name="a_build">A build.</param>
	public void SaveBuildAttributes(Player a_player, Build a_build)
	{
		EncryptedPlayerPrefs.SetString(BuildNameString(a_player, a_build), a_build.GetName());
	}

	public void SetLocalBuildsOnlineID(Player a_player, Build a_build, int a_onlineID)
	{		
		EncryptedPlayerPrefs.SetInt(BuildNameString(a_player, a_build, false, true), a_onlineID);

		// This compares references, so the in-memory online id changes only when a_build is the
		// current build object.
		if(m_currentBuild == a_build){
			m_currentBuild.SetOnlineID(a_onlineID);
		}
	}

	public int GetLocalBuildsOnlineID(Player a_player, Build a_build)
	{
		// 0 is the default when no online id is stored and is returned as "none".
		if(EncryptedPlayerPrefs.GetInt(BuildNameString(a_player, a_build, false, true)) != 0){
			
			return EncryptedPlayerPrefs.GetInt(BuildNameString(a_player, a_build, false, true));
		}		
		return 0;
	}

	/// <summary>
	/// Loads the build attributes.
	/// </summary>
	/// <param name="a_player">A player.</param>
	/// <param name="a_build">A build.</param>
	public void LoadBuildAttributes(Player a_player, Build a_build)
	{
		a_build.SetName(EncryptedPlayerPrefs.GetString(BuildNameString(a_player, a_build), a_build.GetName()));
	}
	
	/// <summary>
	/// Gets the build index count.
	/// </summary>
	/// <returns>The build index count.</returns>
	public int GetBuildIndexCount(Player a_player)
	{
		int index = 0;
		
		// This is the same contiguous-run count as for players. Hidden builds keep their name key,
		// so GetNextBuildID does not return an id still in the sequence.
		while(EncryptedPlayerPrefs.GetString(BuildNameString(a_player, index), string.Empty) != string.Empty){
			
			index++;
		}
		
		return index;
	}

	/// <summary>
	/// Gets the build index count on current player.
	/// </summary>
	/// <returns>The build index count on current player.</returns>
	public int GetBuildIndexCountOnCurrentPlayer()
	{
		int index = 0;
		
		while(EncryptedPlayerPrefs.GetString(BuildNameString(m_currentPlayer, index), string.Empty) != string.Empty){
			
			index++;
		}
		
		return index;
	}
	
	public bool IsPlayerBrandNew()
	{
		// True only with at most one saved build and the m_isNew flag set.
		if(m_currentPlayer != null && GetBuildIndexCount(m_currentPlayer) <= 1 && m_isNew){
			
			return true;
		}		
		return false;
	}
	
	/// <summary>
	/// Deletes all builds.
	/// </summary>
	/// <param name="a_player">A player.</param>
	public void DeleteAllBuilds(Player a_player)
	{
		int buildCount = GetBuildIndexCount(a_player);
		
		for(int i = 0; i < buildCount; i++){
			
			string filename = BuildNameString(a_player, i) + m_buildFileExt;
			string path = Application.persistentDataPath + "/" + m_buildFolder + "/" + filename;
			
			// Delete the file if it exists.
			if (File.Exists(path)){
				
				File.Delete(path);
			}
			
			if(EncryptedPlayerPrefs.HasKey(BuildNameString(a_player, i))){
				
				EncryptedPlayerPrefs.SetString(BuildNameString(a_player, i, true), "true");				
			}

			if(ScreenshotUtils.Instance){
				
				// Here screenshots are located by the build index i.
				path = ScreenshotUtils.Instance.GetScreenshotLocation(i);
				
				// Delete the file if it exists.
				if (File.Exists(path)){
					
					File.Delete(path);
				}
			}
		}
	}
	
	/// <summary>
	/// Deletes a specific build.
	/// </summary>
	/// <param name="a_build">A build.</param>
	/// <param name="a_player">A player.</param>
	public void DeleteBuild(Build a_build, Player a_player = null, bool a_isOnlineBuild = false)
	{
		if(a_player == null) {a_player = m_currentPlayer;}
		
		if(a_player == null){ return; }

		string filename = BuildNameString(a_player, a_build) + m_buildFileExt;

		// If online layout, prepare to delete local online build
		if(a_build.IsOnline() || a_build.IsOnlineLocal()){
			
			filename = GetLayoutOnlineFilename(a_build);
		}
		
		string path = Application.persistentDataPath + "/" + m_buildFolder + "/" + filename;

		// Delete the file if it exists.
		if (File.Exists(path)){
			
			File.Delete(path);
		}

		// Local builds keep their name key and get a hidden marker. Online ones instead lose their
		// ".llc" cache file.
		if(!a_build.IsOnline() && !a_build.IsOnlineLocal()){
			
			if(EncryptedPlayerPrefs.HasKey(BuildNameString(a_player, a_build))){
				
				EncryptedPlayerPrefs.SetString(BuildNameString(a_player, a_build, true), "true");				
			}

		} else {

			// Need to delete online cache meta file
			path = Application.persistentDataPath + "/" + m_buildFolder + "/" + GetLayoutOnlineLocalCacheFilename(a_build);
			
			// Delete the file if it exists.
			if (File.Exists(path)){
				
				File.Delete(path);
			}
		}
		
		if(ScreenshotUtils.Instance){
			
			path = ScreenshotUtils.Instance.GetScreenshotLocation(a_build, (a_build.IsOnline() || a_build.IsOnlineLocal()));
			
			// Delete the file if it exists.
			if (File.Exists(path)){
				
				File.Delete(path);
			}
		}


		// The notification is shown whether or not any file was actually removed.
		if(Notification.Instance){

			Notification.Instance.Show ("Town deleted successful", Notification.NotificationStatus.SUCCESS, -1.0f);
		}

	}
	/// <summary>
	/// Determines whether this instance is build hidden the specified a_playerIndex a_buildIndex.
	/// </summary>
	/// <returns><c>true</c> if this instance is build hidden the specified a_playerIndex a_buildIndex; otherwise, <c>false</c>.</returns>
	/// <param name="a_playerIndex">A player index.</param>
	/// <param name="a_buildIndex">A build index.</param>
	public bool IsBuildHidden(int a_playerIndex, int a_buildIndex)
	{
		string hidddenBuildName = BuildNameString(a_playerIndex, a_buildIndex, true);
		string isHidden = EncryptedPlayerPrefs.GetString(hidddenBuildName, "false");
		if(isHidden == "true"){
			
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Gets the next build ID.
	/// </summary>
	/// <param name="a_player">A player.</param>
	/// <returns>The next player ID.</returns>
	public int GetNextBuildID(Player a_player)
	{
		return GetBuildIndexCount(a_player);
	}
	
	/// <summary>
	/// Gets the current build.
	/// </summary>
	/// <returns>The current build.</returns>
	public Build GetCurrentBuild()
	{
		return m_currentBuild;
	}
	
	/// <summary>
	/// Sets the new current build.
	/// </summary>
	/// <param name="a_build">A build.</param>
	public void SetCurrentBuild(Build a_build)
	{
		m_currentBuild = a_build;
	}	
		
	/// <summary>
	/// Checks whether the save file of the current build exists.
	/// </summary>
	/// <returns><c>true</c> if the save file exists; otherwise, <c>false</c>.</returns>
	public bool CheckCurrentBuildSaveExists(bool a_isOnline)
	{
		return File.Exists(Application.persistentDataPath + "/" + m_buildFolder + "/" + GetCurrentBuildFilename(a_isOnline));
	}

	// Matches online build with online id
	public bool CheckBuildSaveExists(Build a_build)
	{
		bool result = false;

		if(a_build != null){

			if(a_build.IsLocal()){
				
				result = File.Exists(Application.persistentDataPath + "/" + m_buildFolder + "/" + BuildNameString(m_currentPlayer, a_build) + m_buildFileExt);
				
			} else if(a_build.IsOnline() || a_build.IsOnlineLocal()) {

				result = File.Exists(Application.persistentDataPath + "/" + m_buildFolder + "/" + GetLayoutOnlineFilename(a_build));
			}
		}


		return result;
	}

	public bool CheckCurrentBuildScreenshotExists(bool a_isOnlineBuild = false)
	{
		return File.Exists(Application.persistentDataPath + "/" + m_screenshotsFolder + "/" + GetCurrentBuildScreenshotFilename(a_isOnlineBuild));
	}

	private string GetCurrentBuildScreenshotFilename(bool a_isOnlineBuild = false)
	{
		string result = string.Empty;

		if(!a_isOnlineBuild){

			result = BuildNameString(m_currentPlayer, m_currentBuild) + m_screenshotFileExt;
			
		} else {
			
			result = GetLayoutScreenshotOnlineFilename();
		}

		return result;
	}

	/// <summary>
	/// Gets the name of the current build filename.
	/// </summary>
	/// <returns>The name of the current build filename.</returns>
	/// <param name="a_isOnlineBuild">If set to <c>true</c> the online filename is used.</param>
	public string GetCurrentBuildFilename(bool a_isOnlineBuild = false)
	{
		string result = string.Empty;
		
		if(!a_isOnlineBuild){
			
			result = BuildNameString(m_currentPlayer, m_currentBuild) + m_buildFileExt;
			
		} else {
			
			result = GetLayoutOnlineFilename();
		}		
		
		return result;
	}

	private string GetCurrentBuildFilenameToUploadTmp()
	{		
		return GetUserID() + m_buildFileExt;
	}

	private string GetCurrentBuildScreenshotFilenameToUploadTmp()
	{		
		return GetUserID() + m_screenshotFileExt;
	}

	public void DeleteCurrentBuildSaveFile(bool a_isOnline = false)
	{
		string path = Application.persistentDataPath + "/" + m_buildFolder + "/" + GetCurrentBuildFilename(a_isOnline);
		if(File.Exists(path)){
			
			File.Delete(path);
		}
	}	
	
	public void SaveCurrentBuild(bool a_isLocal)
	{
		// The file helpers take "is online", hence the negation. The old file is removed before
		// the new one is written.
		DeleteCurrentBuildSaveFile(!a_isLocal);

		// Save current level
		LevelSerializer.SerializeLevelToFile(m_buildFolder + "/" + GetCurrentBuildFilename(!a_isLocal));			
		
		// Capture screenshot
		if(ScreenshotUtils.Instance && WorldCamera.Instance){

			ScreenshotUtils.Instance.TakeScreenshot(WorldCamera.Instance.camera);
		}
	}
	
	public void SaveCurrentBuildToServer()
	{
		UploadLayoutFile();
	}
	
	public void LoadBuildFromFile(string a_filename)
	{		
		string path = Application.persistentDataPath + "/" + m_buildFolder + "/" + a_filename;
		if (File.Exists(path)){
			
			Handheld.ClearShaderCache();
			LevelSerializer.LoadSavedLevelFromFile(m_buildFolder + "/" + a_filename);
		}
	}

	void UploadCompleted(Exception e)
	{
		if (e != null) {
			Debug.Log("Error");
			Debug.Log(e.ToString());
			Debug.Log(transform.position.ToString());
		} else {
			Debug.Log("Succeeded");
		}
	}

	public void RestartCurrentBuild()
	{
		// The online file name is used for any current build that is not local.
		DeleteCurrentBuildSaveFile(m_currentBuild != null && !m_currentBuild.IsLocal());
		
		LoadCurrentBuild(true, true);	
	}

	public void LoadCurrentBuild(bool a_isNew = false, bool a_buildWasReset = false)
	{


		Handheld.ClearShaderCache();

		m_isNew = a_isNew;
	
		if(m_isNew){

			// Reset current builds event
			if(a_buildWasReset){

				m_isNew = false;
			}

			if(m_currentBuild != null){
				
				Dictionary<string, string> eventParameters = new Dictionary<string, string>();
				eventParameters.Add("New Map Name", m_currentBuild.GetName());
								
				// Track event
				if(StatsController.Instance){
					
					StatsController.Instance.LogEventWithParameters ("Loading Map", eventParameters);
				}				
			}	
			
			SetAutoSaveOnStart(true);
			
			LoadLevel(GameSceneName);

		} else {

			Dictionary<string, string> eventParameters = new Dictionary<string, string>();
			bool isOnlineBuild = true;
			
			// Set auto saving enabled
			if(m_currentBuild.IsLocal()){
				
				SetAutoSaveOnStart(true);
				isOnlineBuild = false;
				eventParameters.Add("Local Map Name", m_currentBuild.GetName());
				
			} else {
				
				eventParameters.Add("Online Map Name", m_currentBuild.GetOnlineID() + "-" + m_currentBuild.GetName());					
			}
			
			// Track event
			if(StatsController.Instance){
				
				StatsController.Instance.LogEventWithParameters ("Loading Map", eventParameters);
			}

			SetLoadFromFile(true);
			m_loadFromFileIsOnlineBuild = isOnlineBuild;
			
			// With direct loading the loading scene itself is opened, and m_sceneAfterLoading
			// becomes its name. The flags set above are read back through LoadFromFile and
			// LoadFromFileIsOnlineBuild.
			LoadLevel(LoadingSceneName, true);		

		}
	}




	/// <summary>
	/// Adds the child.
	/// </summary>
	/// <returns>The child.</returns>
	/// <param name="go">Go.</param>
	public GameObject AddChild(GameObject parent, GameObject a_obj)
	{
		if (a_obj != null && parent != null)
		{
			// The child takes the parent's layer and a zeroed local transform. A null argument
			// leaves everything untouched, and a_obj is returned as given.
			Transform t = a_obj.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			a_obj.layer = parent.layer;
		}
		
		return a_obj;
	}

	private IEnumerator InitUserOnInternetFail()
	{

		RefreshCheckInternetConnection();

		yield return null;
		yield return null;

		// RefreshCheckInternetConnection sets m_refreshingInternet before it starts its coroutine,
		// so this loop holds until that check's coroutine clears it.
		while(m_refreshingInternet){
			yield return null;
		}

		// Still didnt pass internet check
		if(!IsConnectedToInternet()){			
			// Nothing here tries again, so account setup stays undone until InitUser is called
			// anew.
			yield break;
		}

		InitUser();
	}

	/// <summary>
	/// Init user.
	/// </summary>
	public void InitUser()
	{
		if(m_debug){
			
			print("InitUser()");
		}
		
		if(!m_transitioningInitUser){
			
			m_transitioningInitUser = true;
			
			if(!IsConnectedToInternet()){
				
				StartCoroutine(InitUserOnInternetFail());
				// The flag is cleared at once so that the InitUser call made by
				// InitUserOnInternetFail gets past the guard.
				m_transitioningInitUser = false;

				return;
			}

			m_accountLoaded = false;

			if(m_debug){
				
				print("InitUser()->ProcessInitUser()");
			}
			
			StartCoroutine(ProcessInitUser());
		}
	}
	
	/// <summary>
	/// Process the init user.
	/// </summary>
	private IEnumerator ProcessInitUser()
	{
		if(Instance != this){
			
			yield break;
		}
		
		if(!IsConnectedToInternet()){
			
			m_transitioningInitUser = false;
			
			yield break;
		}		
		
		// Check if already exits
		CheckIfAccountExists();			
		
		yield return new WaitForSeconds(0.5f);
		
		// CheckIfAccountExists raises m_checkingIfAccountExits before starting its request, so
		// m_accountExists is read only after the check request has cleared it.
		while(m_checkingIfAccountExits){
			yield return null;
		}
		
		if(m_accountExists) {
			
			LoadAccount();
			m_transitioningInitUser = false;
			
			yield break;			
		}
		
		
		string url = m_appScripts + "user_func.php";
		
		if(m_debug){
			
			print("URL: " + url);
		}		
		
		// This is reached only when the check found no account, and the "create" reply carries the
		// new online index.
		WWWForm wwwForm = AccountInitWWWForm("create");		

		WWW www = new WWW(url, wwwForm);
		yield return www;
		
		if (www.error != null){
			
			if(m_debug){
				
				print("www.error: " + www.error);
			}
			
			m_transitioningInitUser = false;
			
		} else {
			
			if(m_debug){
				
				print("Account Created, Results = " + www.text);
			}

			if(www.text != string.Empty){
				
				// Returned primary key or id
				SetUserOnlineIndex(int.Parse(www.text));
			}

			// Fix for some losing there key on error, and now getting redirected to a blank user
			m_accountExists = true;
			m_transitioningInitUser = false;
			
			AccountLoaded();
		}		
	}	
	
	/// <summary>
	/// Checks if account exists.
	/// </summary>
	private void CheckIfAccountExists()
	{
		if(!m_transitioningCheckingAccountExists){
			
			m_accountExists = false;
			m_transitioningCheckingAccountExists = true;
			m_checkingIfAccountExits = true;
			
			StartCoroutine(ProcessCheckIfAccountExists());
		}
	}
	
	/// <summary>
	/// Process the check if account exists.
	/// </summary>
	private IEnumerator ProcessCheckIfAccountExists()
	{
		if(Instance != this){
			
			yield break;
		}
		
		if(!IsConnectedToInternet()){
			
			m_transitioningCheckingAccountExists = false;
			
			yield break;
		}
		
		string url = m_appScripts + "user_func.php";
		
		if(m_debug){
			
			print("URL: " + url);
		}		
		
		WWWForm wwwForm = AccountInitWWWForm("check");		

		WWW www = new WWW(url, wwwForm);

		yield return www;
		
		if (www.error != null){
			
			if(m_debug){
				
				print("www.error: " + www.error);
			}
			
			m_transitioningCheckingAccountExists = false;
			m_checkingIfAccountExits = false;
			
		} else {
			
			if(m_debug){
				
				print("Account Checked, Results = " + www.text);
			}

			// An empty body means no account, so m_accountExists stays false, as
			// CheckIfAccountExists reset it.
			if(www.text != string.Empty){
				
				// Returned primary key or id
				SetUserOnlineIndex(int.Parse(www.text));

				// Must have been successful
				m_accountExists = true;
			}

			m_transitioningCheckingAccountExists = false;
			m_checkingIfAccountExits = false;
		}		
	}

	/// <summary>
	/// Loads the account from json.
	/// </summary>
	private void LoadAccount()
	{
		if(!m_transitioningLoadAccount){
			
			m_transitioningLoadAccount = true;
			

			StartCoroutine(ProcessLoadAccount());
		}
	}
	
	/// <summary>
	/// Process the load account json.
	/// </summary>
	private IEnumerator ProcessLoadAccount()
	{
		if(Instance != this){
			
			yield break;
		}
		
		if(!IsConnectedToInternet()){
			
			m_transitioningLoadAccount = false;
			
			yield break;
		}
		
		string url = m_appScripts + "user_func.php";
		
		if(m_debug){
			
			print("URL: " + url);
		}		
		
		WWWForm wwwForm = AccountInitWWWForm("load");		

		WWW www = new WWW(url, wwwForm);

		yield return www;
		
		if (www.error != null){
			
			if(m_debug){
				
				print("www.error: " + www.error);
			}
			
			m_transitioningLoadAccount = false;
			
		} else {
			
			if(m_debug){
				
				print("Account Load, Results = " + www.text);
			}

			// Expected shape: {"account": {"data": [ {id, username, register_timestamp,
			// last_updated_timestamp, facebook_id, disabled, device_id, user_data: [ {...} ]} ]}}.
			// Only the first element of each list is read.
			var dict = MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object>;
			Dictionary<string, string> account = new Dictionary<string, string>();		
			List<System.Object> dataObj = new List<System.Object>();
			Dictionary<string, object> dataDict = new Dictionary<string, object>();

			object rootObj;
			if(dict != null && dict.TryGetValue("account", out rootObj)){
				
				dataObj = (List<System.Object>)((Dictionary<string, object>)rootObj)["data"];
				if(dataObj.Count > 0){
					
					dataDict = (Dictionary<string, object>)dataObj[0];
					// All seven keys must be present and hold JSON strings. A missing key throws
					// KeyNotFoundException, and a number fails the string cast.
					account ["id"] = (string)dataDict["id"];
					account ["username"] = (string)dataDict["username"];
					account ["register_timestamp"] = (string)dataDict["register_timestamp"];
					account ["last_updated_timestamp"] = (string)dataDict["last_updated_timestamp"];
					account ["facebook_id"] = (string)dataDict["facebook_id"];
					account ["disabled"] = (string)dataDict["disabled"];
					account ["device_id"] = (string)dataDict["device_id"];				
				}
				
				if(account.Count > 0) {		
					
					// Set user info
					SetUserOnlineIndex(int.Parse(account ["id"]));
					// From now on GetUserID returns the server's device_id, unless the official
					// account flag is set.
					SetUserID(account ["device_id"]);
					
					// Parse and Set user data
					dataObj = (List<System.Object>)dataDict["user_data"];
					if(dataObj.Count > 0){
						
						dataDict = (Dictionary<string, object>)dataObj[0];
						
						object user_data_obj;
						if(dataDict.TryGetValue("coins", out user_data_obj)){
							
							// Passing false keeps the server's balance from being pushed straight
							// back through UpdateUserData. The value goes through ToString, so
							// "120" and 120 both parse.
							SetCurrency(int.Parse(dataDict["coins"].ToString()), false);
							
							if(m_debug){
								
								print("SERVER DATA (coins): " + int.Parse(dataDict["coins"].ToString()));
							}
						}
						
						string productID = PurchaseController.Instance.GetProductIDFromPackID(PurchaseController.PackID.PACK_1);
						
						if(dataDict.TryGetValue(productID, out user_data_obj)){
													
							bool purchased = false;
							// Only the value 1 counts as purchased. 0 or any other integer records
							// the pack as not purchased.
							if(int.Parse(dataDict[productID].ToString()) == 1){
								
								purchased = true;								
							}
							
							PurchaseController.Instance.RecordPurchased(productID, purchased);
							
							
							if(m_debug){
								
								print("SERVER DATA (" + productID + "): " + int.Parse(dataDict[productID].ToString()));
							}
						}
						
						
						productID = PurchaseController.Instance.GetProductIDFromPackID(PurchaseController.PackID.PACK_2);
						
						if(dataDict.TryGetValue(productID, out user_data_obj)){
							
							bool purchased = false;
							if(int.Parse(dataDict[productID].ToString()) == 1){
								
								purchased = true;								
							}
							
							PurchaseController.Instance.RecordPurchased(productID, purchased);
							
							
							if(m_debug){
								
								print("SERVER DATA (" + productID + "): " + int.Parse(dataDict[productID].ToString()));
							}
						}
						
						productID = PurchaseController.Instance.GetProductIDFromPackID(PurchaseController.PackID.PACK_3);
						
						if(dataDict.TryGetValue(productID, out user_data_obj)){
							
							bool purchased = false;
							if(int.Parse(dataDict[productID].ToString()) == 1){
								
								purchased = true;								
							}
							
							PurchaseController.Instance.RecordPurchased(productID, purchased);
							
							
							if(m_debug){
								
								print("SERVER DATA (" + productID + "): " + int.Parse(dataDict[productID].ToString()));
							}
						}
						
						productID = PurchaseController.Instance.GetProductIDFromPackID(PurchaseController.PackID.MORE_TRIES_SHOW);
						
						if(dataDict.TryGetValue(productID, out user_data_obj)){
							
							PurchaseController.Instance.SetFreeTrialShowObjects(int.Parse(dataDict[productID].ToString()));
							
							
							if(m_debug){
								
								print("SERVER DATA (" + productID + "): " + int.Parse(dataDict[productID].ToString()));
							}
						}
						
						productID = PurchaseController.Instance.GetProductIDFromPackID(PurchaseController.PackID.MORE_TRIES_USE);
						
						if(dataDict.TryGetValue(productID, out user_data_obj)){
							
							PurchaseController.Instance.SetFreeTrialUseObjects(int.Parse(dataDict[productID].ToString()));
							
							
							if(m_debug){
								
								print("SERVER DATA (" + productID + "): " + int.Parse(dataDict[productID].ToString()));
							}
						}
						
						if(dataDict.TryGetValue("obj_ids", out user_data_obj)){
							
							dataObj = (List<System.Object>)dataDict["obj_ids"];
							
							for(int strIndex = 0; strIndex < dataObj.Count; strIndex++){
								
								// Entries may be numbers or numeric strings, since each one goes
								// through ToString. Objects are only unlocked here and never
								// locked again.
								int intID = int.Parse(dataObj[strIndex].ToString());
								if(PurchaseController.Instance && !PurchaseController.Instance.CheckIfListItemObjectIsUnlocked(intID)){
									
									PurchaseController.Instance.UnlockListItemObject(intID);
								}
							}
						}
					}
				}
			}
			
			
			m_transitioningLoadAccount = false;
			
			// AccountLoaded runs whenever the request succeeded, whatever the body held.
			AccountLoaded();
		}		
	}	
	
	public void UpdateUserData()
	{
		if(!m_transitioningUploadingUserData){
			
			m_transitioningUploadingUserData = true;
			
			StartCoroutine(ProcessUpdateUserData());	
		}		
	}
	
	private IEnumerator ProcessUpdateUserData()
	{
		if(Instance != this){
			
			yield break;
		}
		
		if(!IsConnectedToInternet()){
			
			m_transitioningUploadingUserData = false;
			
			yield break;
		}		
		
		string url = m_appScripts + "user_func.php";
		
		if(m_debug){
			
			print("URL: " + url);
		}		
		
		WWWForm wwwForm = AccountInitWWWForm("update_user_data");
		
		
		WWW www = new WWW(url, wwwForm);
		
		yield return www;
		
		if (www.error != null){
			
			if(m_debug){
				
				print("www.error: " + www.error);
			}
			
			m_transitioningUploadingUserData = false;
			
		} else {
			
			if(m_debug){
				
				print("Uploaded User Data, Results = " + www.text);
			}
			
			m_transitioningUploadingUserData = false;
		}					
	}	
		
	/// <summary>
	/// Builds the account form.
	/// </summary>
	/// <returns>The account form.</returns>
	/// <param name="a_status">The requested action.</param>
	private WWWForm AccountInitWWWForm(string a_status)
	{		
		WWWForm wwwForm = new WWWForm();
		
		// id is the Facebook id when one is stored, otherwise the device id. The verifier below
		// hashes "<device id>:<id>:<m_secretKey>", so it depends on both fields sent here.
		string id = SystemInfo.deviceUniqueIdentifier;
		if (!string.IsNullOrEmpty(ConstantObj.Instance.GetFacebookID()))
		{
			id = ConstantObj.Instance.GetFacebookID();
			wwwForm.AddField("use_facebook_id", "true");
			wwwForm.AddField("facebook_id", ConstantObj.Instance.GetFacebookID());			
		}
		
		//database columns:
		wwwForm.AddField("status", a_status);
		wwwForm.AddField("device_id", SystemInfo.deviceUniqueIdentifier);
		
		
		wwwForm.AddField("guid", SystemInfo.deviceUniqueIdentifier);
		wwwForm.AddField("id", id);		
		wwwForm.AddField("user_data", GetJSONUserData());

		int onlineID = GetUserOnlineIndex();
		// 0 is the default from GetUserOnlineIndex and means no server index is known, so
		// online_id is left out.
		if(onlineID > 0){
			
			wwwForm.AddField("online_id", onlineID);
			
			if(m_debug){
				
				print("online_id: " + onlineID);
			}	
		}		
		
		MD5 md5Hash = MD5.Create();	
		string hash = GetMd5Hash(md5Hash, SystemInfo.deviceUniqueIdentifier + ":" + id + ":" + m_secretKey);

		if(m_debug){
			
			print("guid: " + SystemInfo.deviceUniqueIdentifier);
		}	
		
		if(m_debug){
			
			print("id: " + id);
		}	
		
		if(m_debug){
			
			print("verifier: " + hash);
		}		

		if(m_debug){
			
			print("user_data: " + GetJSONUserData());
		}	

		
		wwwForm.AddField("verifier", hash);
		
		return wwwForm;			
	}

	private void AccountLoaded()
	{
		m_accountLoaded = true;
	}

	public bool IsAccountLoaded()
	{
		// True only after an account was found or created and AccountLoaded ran.
		if(!m_accountExists) {
			
			return false;
		}
		
		if(!m_accountLoaded){
				
			return false;
		}

		return true;
	}
	
	public void UploadLayout(string a_tmpFilename)
	{
		// Make sure website and user account exits
		if(IsAccountLoaded()){
			
			
			StartCoroutine(ProcessUploadLayout(a_tmpFilename));
		}
	}
	
	private IEnumerator ProcessUploadLayout(string a_tmpFilename)
	{
		if(Instance != this){
			
			yield break;
		}
		
		if(!IsConnectedToInternet()){
			
			yield break;
		}		
		
		// Check if already exits
		CheckIfLayoutExists();			
		
		yield return new WaitForSeconds(0.5f);
		
		while(m_checkingIfLayoutExits){
			yield return null;
		}
		
		// If the server already has this layout, the same temporary file is sent as an "update"
		// instead of a "create".
		if(m_layoutExists) {
			
			UpdateLayout(a_tmpFilename);
			
			yield break;			
		}		
		
		
		string url = m_appScripts + "layout_func.php";
		
		if(m_debug){
			
			print("URL: " + url);
		}		
		
		WWWForm wwwForm = LayoutDataWWWForm("create", a_tmpFilename);		
		
		WWW www = new WWW(url, wwwForm);
		yield return www;
		
		if (www.error != null){
			
			if(m_debug){
				
				print("www.error: " + www.error);
			}
			
		} else {
			
			if(m_debug){
				
				print("Layout Created, Results = " + www.text);
			}

			if(!string.IsNullOrEmpty(www.text)){
				
				// Returned primary key or id
				SetLocalBuildsOnlineID(m_currentPlayer, m_buildToUpload, int.Parse(www.text));

				if(m_debug){
					
					print("int.Parse(www.text): " + int.Parse(www.text));
				}	
			}
		}		

		if(MainMenu.Instance){
			
			MainMenu.Instance.ShowUploadProgress(false);
		}

		if(Notification.Instance && www.error != null){
			
			Notification.Instance.Show ("Town upload failed", Notification.NotificationStatus.ERROR, -1.0f);
			
		} else if(Notification.Instance){
			
			Notification.Instance.Show ("Town upload successful", Notification.NotificationStatus.SUCCESS, -1.0f);	
		}
	}	
	
	/// <summary>
	/// Checks if layout exists.
	/// </summary>
	private void CheckIfLayoutExists()
	{		
		m_checkingIfLayoutExits = true;
		
		StartCoroutine(ProcessCheckIfLayoutExists());		
	}
	
	/// <summary>
	/// Process the check if layout exists.
	/// </summary>
	private IEnumerator ProcessCheckIfLayoutExists()
	{
		if(Instance != this){
			
			yield break;
		}
		
		if(!IsConnectedToInternet()){
			
			yield break;
		}
		
		string url = m_appScripts + "layout_func.php";
		
		if(m_debug){
			
			print("URL: " + url);
		}		
		
		WWWForm wwwForm = LayoutDataWWWForm("check");		
		
		WWW www = new WWW(url, wwwForm);
		
		yield return www;
		
		if (www.error != null){
			
			if(m_debug){
				
				print("www.error: " + www.error);
			}
			
		} else {
			
			if(m_debug){
				
				print("ProcessCheckIfLayoutExists Checked, Results = " + www.text);
			}

			m_layoutExists = false;
			
			// Any non-empty body counts as existing. On a request error m_layoutExists keeps its
			// earlier value.
			if(www.text != string.Empty){
				
				m_layoutExists = true;
			}			
		}
		
		m_checkingIfLayoutExits = false;
	}

	/// <summary>
	/// Updates the layout.
	/// </summary>
	/// <param name="a_tmpFilename">A tmp filename.</param>
	private void UpdateLayout(string a_tmpFilename)
	{						
		StartCoroutine(ProcessUpdateLayout(a_tmpFilename));		
	}
	
	/// <summary>
	/// Process the update layout.
	/// </summary>
	/// <param name="a_tmpFilename">A tmp filename.</param>
	private IEnumerator ProcessUpdateLayout(string a_tmpFilename)
	{
		if(Instance != this){
			
			yield break;
		}
		
		if(!IsConnectedToInternet()){
			
			yield break;
		}
		
		string url = m_appScripts + "layout_func.php";
		
		if(m_debug){
			
			print("URL: " + url);
		}		
		
		WWWForm wwwForm = LayoutDataWWWForm("update", a_tmpFilename);		
		
		WWW www = new WWW(url, wwwForm);
		
		yield return www;
		
		if (www.error != null){
			
			if(m_debug){
				
				print("www.error: " + www.error);
			}
			
		} else {
			
			if(m_debug){
				
				print("Layout Updated, Results = " + www.text);
			}
		}		

		if(MainMenu.Instance){
			
			MainMenu.Instance.ShowUploadProgress(false);
		}

		if(Notification.Instance && www.error != null){
			
			Notification.Instance.Show ("Town upload update failed", Notification.NotificationStatus.ERROR, -1.0f);
			
		} else if(Notification.Instance){
			
			Notification.Instance.Show ("Town upload update successful", Notification.NotificationStatus.SUCCESS, -1.0f);	
		}
	}

	public void DeleteLayoutOnline(Build a_build)
	{

		if(a_build == null){
			
			return;
		}

		SetCurrentBuild(a_build);
		m_buildToUpload = a_build;
		
		StartCoroutine(ProcessDeleteLayoutOnline());		
	}
	
	/// <summary>
	/// Process the delete layout online.
	/// </summary>
	private IEnumerator ProcessDeleteLayoutOnline()
	{
		if(Instance != this){
			
			yield break;
		}
		
		if(!IsConnectedToInternet()){
			
			yield break;
		}		
		
		string url = m_appScripts + "layout_func.php";
		
		if(m_debug){
			
			print("URL: " + url);
		}		
		
		WWWForm wwwForm = LayoutDataWWWForm("delete");		
		
		WWW www = new WWW(url, wwwForm);
		
		yield return www;
		
		if (www.error != null){
			
			if(m_debug){
				
				print("www.error: " + www.error);
			}
			
		} else {
			
			if(m_debug){
				
				print("Layout Deleted, Results = " + www.text);
			}
		}		
	}	
	
	/// <summary>
	/// Searchs the layout online.
	/// </summary>
	/// <param name="a_searchStr">A search string.</param>
	/// <param name="a_listingStatus">A listing status.</param>
	/// <param name="a_listingLimit">A listing limit.</param>
	public void SearchLayoutOnline (string a_searchStr, MainMenu.OnlineLayoutListing a_listingStatus, int a_listingLimit = 100)
	{
		StartCoroutine(ProcessSearchLayoutOnline(a_searchStr, a_listingStatus, a_listingLimit));	
	}

	/// <summary>
	/// Processs the search of layouts on the server.
	/// </summary>
	/// <param name="a_searchStr">A search string.</param>
	/// <param name="a_listingStatus">A listing status.</param>
	/// <param name="a_listingLimit">A listing limit.</param>
	private IEnumerator ProcessSearchLayoutOnline (string a_searchStr, MainMenu.OnlineLayoutListing a_listingStatus, int a_listingLimit = 100)
	{
		if(Instance != this){
			
			yield break;
		}
		
		if(MainMenu.Instance){

			MainMenu.Instance.ShowOnlineSearchingProgress(true);
		}	

		if(!IsConnectedToInternet()){
			
			if(MainMenu.Instance){
				
				MainMenu.Instance.ShowOnlineSearchingProgress(false);
			}			
			
			yield break;
		}

		string listingStatusStr = "last_updated";
		// Any listing other than NEWEST or BEST sorts by "last_updated".
		switch(a_listingStatus){
			
			case (MainMenu.OnlineLayoutListing.NEWEST):
				
				listingStatusStr = "last_updated";			
			
				break;
				
			case (MainMenu.OnlineLayoutListing.BEST):

				listingStatusStr = "votes";			
				break;
		}
		
		string url = m_appScripts + "layout_func.php";
		
		if(m_debug){
			
			print("URL: " + url);
		}		
		
		WWWForm wwwForm = LayoutDataWWWForm("search", string.Empty, a_searchStr, listingStatusStr, a_listingLimit);		
		
		WWW www = new WWW(url, wwwForm);
		
		yield return www;
		
		if (www.error != null){

			if(MainMenu.Instance){
				
				MainMenu.Instance.ShowOnlineSearchingProgress(false);
			}			
			
			if(m_debug){
				
				print("www.error: " + www.error);
			}

		} else {

			if(m_debug){
				
				print("Layout Searched, Results = " + www.text);
			}

			if(MainMenu.Instance){

				MainMenu.Instance.LoadOnlineLayouts(www.text, Build.BuildStatus.ONLINE);
			}			
		}		
	}
	
	/// <summary>
	/// Votes the on layout online.
	/// </summary>
	/// <param name="a_layoutID">A layout D.</param>
	public void VoteOnLayoutOnline (int a_layoutID)
	{
		StartCoroutine(ProcessVoteOnLayoutOnline(a_layoutID));		
	}
	
	/// <summary>
	/// Processs the vote on a layout on the server.
	/// </summary>
	/// <returns>The voted layout online.</returns>
	/// <param name="a_layoutID">A layout D.</param>
	private IEnumerator ProcessVoteOnLayoutOnline(int a_layoutID)
	{
		if(Instance != this){
			
			yield break;
		}

		if(!IsConnectedToInternet()){

			yield break;
		}

		string url = m_appScripts + "layout_func.php";
		
		if(m_debug){
			
			print("URL: " + url);
		}		
		
		WWWForm wwwForm = LayoutDataWWWForm("vote", a_layoutID: a_layoutID);		
		
		WWW www = new WWW(url, wwwForm);
		
		yield return www;
		
		if (www.error != null){
			
			if(m_debug){
				
				print("www.error: " + www.error);
			}
			
		} else {
			
			if(m_debug){
				
				print("Layout Voted On, Results = " + www.text);
			}

			// The vote is recorded on any response without an error, whatever the body says.
			RegisterVote(a_layoutID);
		}		
	}	
	
	/// <summary>
	/// Determines whether this instance has voted on layout the specified a_layoutID.
	/// </summary>
	/// <returns><c>true</c> if this instance has voted on layout the specified a_layoutID; otherwise, <c>false</c>.</returns>
	/// <param name="a_layoutID">A layout I.</param>
	public bool HasVotedOnLayout(int a_layoutID)
	{
		int index = 0;
		
		// Votes are kept as a dense list vote0, vote1, ... that ends at the first 0, so a layout
		// id of 0 cannot be recorded. After votes for 12 and 40, vote0=12 and vote1=40, and the
		// next vote goes to vote2.
		while(EncryptedPlayerPrefs.GetInt("vote" + index, 0) != 0){
			
			if(EncryptedPlayerPrefs.GetInt("vote" + index, 0) == a_layoutID){
				
				return true;
			}			
			
			index++;
		}
		
		return false;
	}
	
	/// <summary>
	/// Registers the vote.
	/// </summary>
	/// <param name="a_layoutID">A layout I.</param>
	public void RegisterVote(int a_layoutID)
	{
		int index = 0;
		
		// jump to last index for storing
		while(EncryptedPlayerPrefs.GetInt("vote" + index, 0) != 0){
			
			index++;
		}
		
		EncryptedPlayerPrefs.SetInt("vote" + index, a_layoutID);
	}
	
	
	/// <summary>
	/// Builds the layout form.
	/// </summary>
	/// <returns>The layout form.</returns>
	private WWWForm LayoutDataWWWForm(string a_status, string a_tmpFilename = "", string a_searchStr = "", string a_listingStatusStr = "", int a_listingLimit = 100, int a_layoutID = 0)
	{		
		if(m_debug){
			
			print("a_status: " + a_status);
		}			
		
		WWWForm wwwForm = new WWWForm();
			
		// An explicit layout id, as used for voting, takes precedence. Otherwise name and online
		// id come from m_buildToUpload, and with neither set no name or id field is sent.
		if(a_layoutID > 0){
			
			wwwForm.AddField("id", a_layoutID);
			
		} else if(m_buildToUpload != null){
			
			//database columns:
			wwwForm.AddField("name", Regex.Replace(m_buildToUpload.GetName(), @"\s+", "_"));
			
			// An online id of 0 means the build has none yet, so no id field is added.
			if(m_buildToUpload.GetOnlineID() > 0){
				
				wwwForm.AddField("id", m_buildToUpload.GetOnlineID());
				
				if(m_debug){
					
					print("id: " + m_buildToUpload.GetOnlineID());
				}									
			}						
		}
		
		// Every field is always sent, with empty strings or defaults when the action does not use
		// it. vote is always m_voteToIncBy.
		wwwForm.AddField("vote", m_voteToIncBy);
		wwwForm.AddField("version", m_currentContentVersion.ToString());
		wwwForm.AddField("user_id", Instance.GetUserID());
		wwwForm.AddField("guid", SystemInfo.deviceUniqueIdentifier);
		wwwForm.AddField("status", a_status);
		wwwForm.AddField("tmp_filename", a_tmpFilename);
		wwwForm.AddField("search_str", a_searchStr);
		wwwForm.AddField("listing_status", a_listingStatusStr);
		wwwForm.AddField("listing_limit", a_listingLimit);
		
		MD5 md5Hash = MD5.Create();	
		// Unlike the account form, this verifier hashes "<device id>:<m_secretKey>" without the
		// user id.
		string hash = GetMd5Hash(md5Hash, SystemInfo.deviceUniqueIdentifier + ":" + m_secretKey);
		
		if(m_debug){
			
			print("guid: " + SystemInfo.deviceUniqueIdentifier);
		}	
		
		if(m_debug){
			
			print("user_id: " + Instance.GetUserID());
		}	
		
		if(m_debug){
			
			print("verifier: " + hash);
		}		
		
		if(m_debug){
			
			print("version: " + m_currentContentVersion);

		}	

		
		wwwForm.AddField("verifier", hash);
		
		if(m_debug){
			
			print ("LayoutDataWWWForm()");
		}
		
		return wwwForm;
	}
	
	/// <summary>
	/// Uploads the layout file.
	/// </summary>
	public void UploadLayoutFile()
	{
		// Make sure website and user account exits
		if(!IsAccountLoaded()){
			
			return;
		}
		
		if(m_currentBuild == null) {
			
			return;
		}
		m_buildToUpload = m_currentBuild;
		
		string LocalFile = Application.persistentDataPath + "/" + m_buildFolder + "/" + GetCurrentBuildFilename(!m_buildToUpload.IsLocal());
		// The name is GetUserID() plus the extension, so each user has a single temporary upload
		// name.
		string RemoteFile = GetCurrentBuildFilenameToUploadTmp(); // only use filename here also
		
		StartCoroutine(ProcessUploadLayoutFile(LocalFile, RemoteFile, false, string.Empty, string.Empty));
	}
	
	/// <summary>
	/// Processs the upload layout file.
	/// </summary>
	/// <returns>The upload layout file.</returns>
	/// <param name="LocalFile">Local file.</param>
	/// <param name="RemoteFile">Remote file.</param>
	private IEnumerator ProcessUploadLayoutFile(string LocalFile, string RemoteFile, bool PasswordProtected, string User, string Pass)
	{
		if(MainMenu.Instance){
			
			MainMenu.Instance.ShowUploadProgress(true);
		}
		
		FileStream fsSource = new FileStream(LocalFile, FileMode.Open, FileAccess.Read);
		// The whole file is read into memory. Read may return fewer bytes than asked, hence the
		// loop. A read of 0 before the expected length means the file shrank, and the upload is
		// abandoned.
		byte[] bytes = new byte[fsSource.Length];
		int numBytesToRead = (int)fsSource.Length;
		int numBytesRead = 0;
		
		while (numBytesToRead > 0) {
			int n = fsSource.Read(bytes, numBytesRead, numBytesToRead);
			if (n == 0) {
				fsSource.Close();
				yield break;
			}
			numBytesRead += n;
			numBytesToRead -= n;
		}
		fsSource.Close();
		
		
		numBytesToRead = bytes.Length;

		if(numBytesToRead > m_maxFileSize){
			
			Debug.Log("File Size is > " + m_maxFileSize + " bytes");

			if(MainMenu.Instance){
				
				MainMenu.Instance.ShowUploadProgress(false);
			}

			
			yield break;
		}			
		
		WWWForm form = new WWWForm();
		form.AddField("action", "Upload Image");
		form.AddBinaryData("fileUpload", bytes, RemoteFile);
		
		MD5 md5Hash = MD5.Create();	
		// The upload hash is the MD5 of RemoteFile followed directly by m_secretKey, with no
		// separator, and it travels in the query string.
		string hash = GetMd5Hash(md5Hash, RemoteFile + m_secretKey);
		
		string ComboUrl = m_appScripts + "layout_upload.php?RemoteFile=" + WWW.EscapeURL(RemoteFile) + "&&hash=" + hash;
		
		WWW www;
		
		if(PasswordProtected)
		{
			Hashtable headers = form.headers;
			byte[] rawData = form.data;
			
			// The Basic auth value is the base64 of the ASCII text "User:Pass".
			headers["Authorization"] = "Basic " + System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(User + ":" + Pass));
			www = new WWW(ComboUrl, rawData, headers);
			Debug.Log("You are using a password protected resource");	
			
		} else {
			
			www = new WWW(ComboUrl, form);
		}
		
		
		yield return www;
		
		
		// Errors are only logged, and the chain moves on to the screenshot upload either way.
		if (www.error != null) {
			
			Debug.Log(www.error);
		}
		
		Debug.Log(www.text);
		
		// Now upload the image
		UploadLayoutImageFile(RemoteFile);
	}
		
	/// <summary>
	/// Uploads the layout image file.
	/// </summary>
	public void UploadLayoutImageFile(string a_layoutFilename)
	{		
		// Make sure website and user account exits
		if(!IsAccountLoaded()){
			
			return;
		}

		// m_buildToUpload is set by UploadLayoutFile and must not be null here.
		string LocalFile = Application.persistentDataPath + "/" + m_screenshotsFolder + "/" + GetCurrentBuildScreenshotFilename(!m_buildToUpload.IsLocal());
		string RemoteFile = GetCurrentBuildScreenshotFilenameToUploadTmp(); // only use filename here also

		// With no screenshot the image step is skipped and the record is written straight away.
		if(CheckCurrentBuildScreenshotExists(!m_buildToUpload.IsLocal())){

			StartCoroutine(ProcessUploadLayoutImageFile(LocalFile, RemoteFile, a_layoutFilename, false, string.Empty, string.Empty));

		} else {

			UploadLayout(a_layoutFilename);
		}
	}
	
	/// <summary>
	/// Processs the upload layout image file.
	/// </summary>
	/// <returns>The upload layout image file.</returns>
	/// <param name="LocalFile">Local file.</param>
	/// <param name="RemoteFile">Remote file.</param>
	private IEnumerator ProcessUploadLayoutImageFile(string LocalFile, string RemoteFile, string a_layoutFilename, bool PasswordProtected, string User, string Pass)
	{
		if(MainMenu.Instance){
			
			MainMenu.Instance.ShowUploadProgress(true);
		}
		
		FileStream fsSource = new FileStream(LocalFile, FileMode.Open, FileAccess.Read);
		byte[] bytes = new byte[fsSource.Length];
		int numBytesToRead = (int)fsSource.Length;
		int numBytesRead = 0;
		
		while (numBytesToRead > 0) {
			int n = fsSource.Read(bytes, numBytesRead, numBytesToRead);
			if (n == 0) {
				fsSource.Close();
				yield break;
			}
			numBytesRead += n;
			numBytesToRead -= n;
		}
		fsSource.Close();
		
		
		numBytesToRead = bytes.Length;
		
		if(numBytesToRead > m_maxFileSize){
			
			Debug.Log("File Size is > " + m_maxFileSize + " bytes");
			
			if(MainMenu.Instance){
				
				MainMenu.Instance.ShowUploadProgress(false);
			}			
			
			yield break;
		}			
		
		WWWForm form = new WWWForm();
		form.AddField("action", "Upload Image");
		form.AddBinaryData("fileUpload", bytes, RemoteFile);
		
		MD5 md5Hash = MD5.Create();	
		string hash = GetMd5Hash(md5Hash, RemoteFile + m_secretKey);
		
		string ComboUrl = m_appScripts + "layout_upload.php?RemoteFile=" + WWW.EscapeURL(RemoteFile) + "&&hash=" + hash;
		
		WWW www;
		
		if(PasswordProtected)
		{
			Hashtable headers = form.headers;
			byte[] rawData = form.data;
			
			headers["Authorization"] = "Basic " + System.Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(User + ":" + Pass));
			www = new WWW(ComboUrl, rawData, headers);
			Debug.Log("You are using a password protected resource");	
			
		} else {
			
			www = new WWW(ComboUrl, form);
		}
		
		
		yield return www;
		
		
		if (www.error != null) {
			
			Debug.Log(www.error);
		}
		
		Debug.Log(www.text);

		// This is called with the layout's temporary name, not the screenshot's, whatever the
		// image upload returned.
		UploadLayout(a_layoutFilename);
	}	
	
	/// <summary>
	/// Gets all notifications.
	/// </summary>
	public void GetAllNotifications()
	{
		if(!m_transitioningGetAllNotifications){
			
			m_transitioningGetAllNotifications = true;
			
			StartCoroutine(ProcessGetAllNotifications());	
		}		
	}
	
	/// <summary>
	/// Processs the get all notifications.
	/// </summary>
	/// <returns>The get all notifications.</returns>
	private IEnumerator ProcessGetAllNotifications()
	{
		if(Instance != this){
			
			yield break;
		}
		
		if(!IsConnectedToInternet()){
			
			m_transitioningGetAllNotifications = false;
			
			yield break;
		}		
		
		string url = m_appScripts + "ingame_notification_func.php";
		
		if(m_debug){
			
			print("URL: " + url);
		}		
		
		WWWForm wwwForm = InGameNotificationsWWWForm("get_all_notifications");		
		
		WWW www = new WWW(url, wwwForm);
		
		yield return www;
		
		if (www.error != null){
			
			if(m_debug){
				
				print("www.error: " + www.error);
			}
			
			m_transitioningGetAllNotifications = false;
			
		} else {
			
			if(m_debug){
				
				print("ProcessGetAllNotifications Load, Results = " + www.text);
			}

			if(www.text != string.Empty) {		

				var dict = MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object>;
				List<System.Object> dataObj = new List<System.Object>();
				
				object rootObj;
				if(dict != null && dict.TryGetValue("messages", out rootObj)){
					
					Dictionary<string, object> messages = ((Dictionary<string, object>)rootObj);
					
					for(int mIndex = 0; mIndex < messages.Count; mIndex++){

						// Keys must run message0 to message(N-1), where N is the object's size.
						// Each entry is [type, message, value, id].
						dataObj = (List<System.Object>)messages["message" + mIndex];
						if(dataObj.Count > 0){

							int type = int.Parse(dataObj[0].ToString());
							string message = dataObj[1].ToString();
							string value = dataObj[2].ToString();
							int id = int.Parse(dataObj[3].ToString());

							if(m_debug){
								
								print("type: " + type + " | message: " + message + " | value: " + value + " | id: " + id);
							}

							// Coins from a CLAIM_VC message are added only when a Notification
							// instance exists. AddCurrency also pushes the new balance to the
							// server.
							if(Notification.Instance){

								// Output message
								string messageStr = Notification.Instance.ProcessMessage((Notification.NotificatoinType)type, value, message);
								Notification.Instance.Show(messageStr, Notification.NotificationStatus.SUCCESS, 5.0f);

								switch(type){
									
									case (int)Notification.NotificatoinType.CLAIM_VC:
										
										// Increase coins
										AddCurrency(int.Parse(value));										
										break;
								}
							}
						}
					}					
				}
			}
			
			m_transitioningGetAllNotifications = false;
			m_inGameNotificaitonCheckTimestamp = System.DateTime.Now.AddSeconds(m_refeshInGameNotificaitonCheckDelaySecs);
			
			PlayerPrefs.SetString("ingameNotificationCheckTimestamp", m_inGameNotificaitonCheckTimestamp.ToString());
		}		
	}	
	
	/// <summary>
	/// Builds the in-game notifications form.
	/// </summary>
	/// <returns>The in-game notifications form.</returns>
	private WWWForm InGameNotificationsWWWForm(string a_status)
	{		
		WWWForm wwwForm = new WWWForm();
		
		//database columns:
		wwwForm.AddField("user_id", Instance.GetUserID());
		wwwForm.AddField("guid", SystemInfo.deviceUniqueIdentifier);
		wwwForm.AddField("status", a_status);
		
		MD5 md5Hash = MD5.Create();	
		// Notifications use their own key: the verifier hashes "<device id>:<user
		// id>:<m_secretKeyInGameNotifications>".
		string hash = GetMd5Hash(md5Hash, SystemInfo.deviceUniqueIdentifier + ":" + Instance.GetUserID() + ":" + m_secretKeyInGameNotifications);
		
		if(m_debug){
			
			print("guid: " + SystemInfo.deviceUniqueIdentifier);
		}	
		
		if(m_debug){
			
			print("user_id: " + Instance.GetUserID());
		}	
		
		if(m_debug){
			
			print("verifier: " + hash);
		}		

		if(m_debug){
			
			print("status: " + a_status);
		}		
		
		wwwForm.AddField("verifier", hash);
		
		if(m_debug){
			
			print ("InGameNotificationsWWWForm()");
		}
		
		return wwwForm;
	}

	public string GetLayoutOnlineFolder()
	{
		return Instance.GetCurrentBuild().GetOnlineID().ToString();
	}

	public string GetLayoutOnlineFilename()
	{
		return Instance.GetCurrentBuild().GetOnlineID().ToString() + m_buildFileExt;
	}

	public string GetLayoutOnlineFilename(Build a_build)
	{
		return a_build.GetOnlineID().ToString() + m_buildFileExt;
	}

	public string GetLayoutOnlineLocalCacheFilename()
	{
		return Instance.GetCurrentBuild().GetOnlineID().ToString() + m_localCacheExt;
	}

	public string GetLayoutOnlineLocalCacheFilename(Build a_build)
	{
		return a_build.GetOnlineID().ToString() + m_localCacheExt;
	}

	public string GetBuildFolder(bool a_absolute = true)
	{
		if(a_absolute){
			
			return Application.persistentDataPath + "/" + m_buildFolder + "/";
		}
		
		return m_buildFolder + "/";
	}

	public string GetLayoutScreenshotOnlineFilename()
	{
		return Instance.GetCurrentBuild().GetOnlineID().ToString() + m_screenshotFileExt;
	}

	/// <summary>
	/// Writes the info of the current online layout to a local cache file.
	/// </summary>
	public void CacheOnlineLayoutInfoLocally()
	{
		if(m_currentBuild == null){
			return;
		}

		int id = m_currentBuild.GetOnlineID();
		string userId = m_currentBuild.GetOwnerID();
		string registerTimestamp = DateTime.Now.ToString();
		string lastUpdatedTimestamp = DateTime.Now.ToString();
		string fileDir = m_currentBuild.GetFileLocation();
		string name = m_currentBuild.GetName();
		int votes = m_currentBuild.GetVotes();
		float version = m_currentBuild.GetVersion();

		// Hand-built JSON in the shape of a one-item listing: data.layouts[0] with count "1" and
		// layout0[0]. Only the name is escaped for backslash and quote. Every value is written as
		// a string, and both timestamps are the current time.
		string s = "{ \"data\": { \"layouts\": [ { \"count\": \"1\",";
		s += "\"layout0\": [ {";
		s += "\"id\": \"" + id + "\",";
		s += "\"user_id\": \"" + userId + "\",";
		s += "\"registered\": \"" + registerTimestamp + "\",";
		s += "\"last_updated\": \"" + lastUpdatedTimestamp + "\",";
		s += "\"file_dir\": \"" + fileDir + "\",";
		s += "\"name\": \"" + name.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\",";
		s += "\"version\": \"" + version + "\",";
		s += "\"votes\": \"" + votes + "\"";
		s += @"} ]";
		s += @"} ] } }";		

		// Written to "<online id>.llc" in the build folder, the same file DeleteBuild removes for
		// online builds.
		System.IO.File.WriteAllText(Application.persistentDataPath + "/" + m_buildFolder + "/" + GetLayoutOnlineLocalCacheFilename(), s);
	}

	/// <summary>
	/// Debugs the print.
	/// </summary>
	/// <param name="a_str">A string.</param>
	public void DebugPrint(string a_str)
	{
		if(m_debug){
			
			print(a_str);			
		}
	}

	/// <summary>
	/// Sets the tutorial complete.
	/// </summary>
	/// <param name="a_complete">If set to <c>true</c> a_complete.</param>
	public void SetTutorialComplete(bool a_complete)
	{
		if(a_complete){
			
			PlayerPrefs.SetInt("TutorialComplete", 1);
			
		} else {
			
			PlayerPrefs.SetInt("TutorialComplete", 0);
		}
	}

	public bool IsTutorialComplete()
	{
		int tutComplete = PlayerPrefs.GetInt("TutorialComplete", 0);
		if(tutComplete == 0){
			
			return false;
			
		} else {
			
			return true;
		}
	}

	public void SetCurrency(int a_amount, bool updateUserData)
	{
		// Negative balances clamp to 0, so RemoveCurrency(50) with 30 coins leaves 0.
		if(a_amount < 0){

			a_amount = 0;
		}

		EncryptedPlayerPrefs.SetInt("Currency", a_amount);

		// true pushes the new balance to the server through UpdateUserData. While an earlier push
		// is still running, this call starts nothing.
		if(updateUserData){

			UpdateUserData();
		}

		if(MainMenu.Instance){

			MainMenu.Instance.UpdateCurrency();
		}
		
		if(GameController.Instance){
			
			GameController.Instance.UpdateCurrency();
		}
	}
	
	public int GetCurrency()
	{
		return EncryptedPlayerPrefs.GetInt("Currency", 0);		
	}
	
	public void RemoveCurrency(int a_amount)
	{
		SetCurrency(GetCurrency() - a_amount, true);
		
		if(MainMenu.Instance){
			
			MainMenu.Instance.UpdateCurrency();
		}
		
		if(GameController.Instance){
			
			GameController.Instance.UpdateCurrency();
		}
	}
	
	public void AddCurrency(int a_amount)
	{
		SetCurrency(GetCurrency() + a_amount, true);

		if(MainMenu.Instance){

			MainMenu.Instance.UpdateCurrency();
		}

		if(GameController.Instance){
			
			GameController.Instance.UpdateCurrency();
		}
	}

	public void MakePurchase(int a_amount)
	{
		RemoveCurrency(a_amount);
	}

	public bool CanPurchase(int a_amount)
	{
		if(GetCurrency() >= a_amount){
			
			return true;
		}
		
		return false;
	}

	public void DeleteCurrency()
	{
		EncryptedPlayerPrefs.DeleteKey("Currency");
	}

	public void PurchaseCurrency(int a_currency)
	{
		// Further purchases are dropped until the current one finishes. Coins are added after 0.25
		// s.
		if(!m_transitioningCurrency){

			m_transitioningCurrency = true;
			StartCoroutine(ProcessPurchaseCurrency(a_currency));
		}		
	}

	private IEnumerator ProcessPurchaseCurrency(int a_currency)
	{
		if(Instance != this){
			
			yield break;
		}

		yield return new WaitForSeconds(0.25f);

		AddCurrency(a_currency);

		m_transitioningCurrency = false;
	}

	public string GetJSONUserData()
	{
		int trainzCoins = GetCurrency();
		// This builds a one-element JSON array. With 120 coins and unlock ids 3 and 7 it starts
		// [{"coins": "120", "obj_ids": [3, 7],"<pack id>": "1", ... obj_ids is left out when
		// nothing is unlocked. Coins and flags are strings and ids are numbers; ProcessLoadAccount
		// reads both through ToString.
		string jsonUserData = @"[{";
		jsonUserData += @"""coins"": """ + trainzCoins + @""", ";
		
		
		int idListCount = PurchaseController.Instance.GetUnlockIDCount();
		if(idListCount > 0){
			
			jsonUserData += @"""obj_ids"": [";
		}

		for(int index = 0; index < idListCount; index++){

			int id = PurchaseController.Instance.GetUnlockID(index);
			string idStr = id.ToString();
			// A comma goes only between ids, none after the last.
			if((index + 1) < idListCount){
				
				idStr += @", ";
			}
			
			jsonUserData += idStr;
		}
		
		if(idListCount > 0){
			
			jsonUserData += @"],";
		}

		if(PurchaseController.Instance){

			int value = 0;
			bool isPurchased = false;

			// PURCHASE 1
			string productID = PurchaseController.Instance.GetProductIDFromPackID(PurchaseController.PackID.PACK_1);
			isPurchased = PurchaseController.Instance.IsPurchased(PurchaseController.PackID.PACK_1);			
			
			value = 0;
			if(isPurchased){
				
				value = 1;				
			}
			jsonUserData += @"""" + productID + @""": """ + value + @""", ";


			// PURCHASE 2
			productID = PurchaseController.Instance.GetProductIDFromPackID(PurchaseController.PackID.PACK_2);
			isPurchased = PurchaseController.Instance.IsPurchased(PurchaseController.PackID.PACK_2);			
			
			value = 0;
			if(isPurchased){
				
				value = 1;				
			}
			jsonUserData += @"""" + productID + @""": """ + value + @""", ";


			// PURCHASE 3
			productID = PurchaseController.Instance.GetProductIDFromPackID(PurchaseController.PackID.PACK_3);
			isPurchased = PurchaseController.Instance.IsPurchased(PurchaseController.PackID.PACK_3);			
			
			value = 0;
			if(isPurchased){
				
				value = 1;				
			}
			jsonUserData += @"""" + productID + @""": """ + value + @""", ";


			// PURCHASE 4
			productID = PurchaseController.Instance.GetProductIDFromPackID(PurchaseController.PackID.MORE_TRIES_SHOW);			
			int freeTrialShowObjects = PurchaseController.Instance.GetFreeTrialShowObjects();
			jsonUserData += @"""" + productID + @""": """ + freeTrialShowObjects + @""", ";


			// PURCHASE 5
			productID = PurchaseController.Instance.GetProductIDFromPackID(PurchaseController.PackID.MORE_TRIES_USE);			
			int freeTrialUseObjects = PurchaseController.Instance.GetFreeTrialUseObjects();
			jsonUserData += @"""" + productID + @""": """ + freeTrialUseObjects + @"""";
		}
		
		jsonUserData += @"}]";
		
		return jsonUserData;
	}
}
