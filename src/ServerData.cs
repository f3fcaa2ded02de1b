/*
 * Fetches the server's settings once per app run. The first instance survives scene loads, and its
 * Start downloads server_data.php under ConstantObj's scripts address. The reply sets the Android
 * nag screen switch, its link and image, and how in-game links are forwarded. It also sets whether
 * beta builds are disabled, which is handed to ConstantObj. m_serverDataRetrieved turns true only
 * after a reply has been read. Whether the nag screen was seen is kept in PlayerPrefs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ServerData : MonoBehaviour
{
	public enum InGameURLForwarding
	{
		EXTERTNAL,
		SHOP
	}

	public static ServerData Instance { get; private set; }

	public bool m_serverDataRetrieved = false;
	public bool m_androidEnableNagScreen = false;
	public string m_androidNagScreenURL = string.Empty;
	public Texture m_androidNagScreenImage;
	public InGameURLForwarding m_inGameURLForwarding = InGameURLForwarding.EXTERTNAL;

	private void Awake()
	{
		// Kept across scenes; a copy arriving with a newly loaded scene removes its whole GameObject.
		if (Instance != null)
		{
			Destroy(gameObject);
			return;
		}

		Instance = this;

		DontDestroyOnLoad(gameObject);
	}

	private void Start()
	{
		if (Instance != this)
		{
			return;
		}

		GetServerData();
	}

	public void GetServerData()
	{
		StartCoroutine(ProcessGetServerData());
	}

	/// <summary>
	/// The fields change together once the nag image (when enabled) is downloaded, so UINagScreen
	/// never sees the nag screen enabled without its image.
	/// </summary>
	private IEnumerator ProcessGetServerData()
	{
		WWW www = new WWW(ConstantObj.Instance.m_appScripts + "server_data.php");

		yield return www;

		if (www.error != null)
		{
			Debug.Log("Server data error: " + www.error);
			yield break;
		}

		// A reply missing any of the keys read below throws before any field changes, so
		// m_serverDataRetrieved stays false.
		Dictionary<string, object> dict = MiniJSON.Json.Deserialize(www.text) as Dictionary<string, object>;

		// Each flag is on only for the exact string "1"; any other value, such as "0" or "true",
		// counts as off.
		bool enableNagScreen = dict["android_enable_nag_screen"].ToString() == "1";
		string nagScreenURL = dict["android_nag_screen_url"].ToString();
		InGameURLForwarding urlForwarding = dict["ingame_url_forwarding"].ToString() == "1" ? InGameURLForwarding.SHOP : InGameURLForwarding.EXTERTNAL;
		bool disableBetaBuilds = dict["disable_beta_builds"].ToString() == "1";
		// If the image download fails, the image held before is kept, which is null when none was
		// ever loaded.
		Texture nagScreenImage = m_androidNagScreenImage;

		if (enableNagScreen)
		{
			WWW imageWWW = new WWW(dict["android_nag_screen_image"].ToString());

			yield return imageWWW;

			if (imageWWW.error != null)
			{
				Debug.Log("Nag screen image error: " + imageWWW.error);
			}
			else
			{
				nagScreenImage = imageWWW.texture;
			}
		}

		m_androidEnableNagScreen = enableNagScreen;
		m_androidNagScreenURL = nagScreenURL;
		m_androidNagScreenImage = nagScreenImage;
		m_inGameURLForwarding = urlForwarding;

		ConstantObj.Instance.SetDisableBetaBuilds(disableBetaBuilds);

		m_serverDataRetrieved = true;
	}

	public string GetAndroidNagScreenURL()
	{
		return m_androidNagScreenURL;
	}

	public bool HasSeenAndroidNagScreen()
	{
		// A value of 1 means seen; the default of 0 applies while the key has never been set.
		return PlayerPrefs.GetInt("AndroidNagScreenViewed", 0) == 1;
	}

	public void AndroidNagScreenViewed()
	{
		PlayerPrefs.SetInt("AndroidNagScreenViewed", 1);
	}
}
