/*
 * Runs the main menu as a singleton whose first instance wins. Start shows the coins, plays the
 * menu music and asks the nag screen to show. Two toggles switch the upload and online-search
 * progress objects. LoadOnlineLayouts turns a layouts reply into Build objects and then hides the
 * search progress.
 */
using UnityEngine;
using System.Collections.Generic;

public class MainMenu : MonoBehaviour
{
	public enum OnlineLayoutListing
	{
		NEWEST,
		BEST
	}

	public static MainMenu Instance { get; set; }

	public UILabel m_labelCoins;
	public GameObject m_uploadProgress;
	public GameObject m_onlineSearchingProgress;
	public List<Build> m_onlineBuilds = new List<Build>();

	private void Awake()
	{
		if (Instance != null)
		{
			Destroy(this);
			return;
		}

		Instance = this;
	}

	private void Start()
	{
		if (Instance != this)
		{
			return;
		}

		UpdateCurrency();

		if (SoundManager.Instance)
		{
			SoundManager.Instance.PlayBackgroundMusic(SoundManager.Instance.m_mainMenuMusic, true);
		}

		if (UINagScreen.Instance)
		{
			// The nag screen decides itself whether it appears.
			UINagScreen.Instance.Show();
		}
	}

	public void ShowUploadProgress(bool a_show)
	{
		if (m_uploadProgress)
		{
			m_uploadProgress.SetActive(a_show);
		}
	}

	public void ShowOnlineSearchingProgress(bool a_show)
	{
		if (m_onlineSearchingProgress)
		{
			m_onlineSearchingProgress.SetActive(a_show);
		}
	}

	/// <summary>
	/// Reads the layouts JSON (data -> layouts[0] -> count, layout0..layoutN-1) into m_onlineBuilds,
	/// replacing what was there.
	/// </summary>
	public void LoadOnlineLayouts(string a_json, Build.BuildStatus a_status)
	{
		m_onlineBuilds.Clear();

		Dictionary<string, object> dict = MiniJSON.Json.Deserialize(a_json) as Dictionary<string, object>;
		Dictionary<string, object> data = (Dictionary<string, object>)dict["data"];
		// A key missing anywhere in the reply throws before the search progress is hidden, leaving
		// the list holding the builds read so far.
		Dictionary<string, object> layouts = (Dictionary<string, object>)((List<object>)data["layouts"])[0];

		int count = int.Parse(layouts["count"].ToString());

		for (int i = 0; i < count; i++)
		{
			// Each entry is an array whose first element holds the fields. A count of "2" reads
			// layout0 and layout1, and each Build's local id is its listing index while its online
			// id comes from "id".
			Dictionary<string, object> layout = (Dictionary<string, object>)((List<object>)layouts["layout" + i])[0];

			m_onlineBuilds.Add(new Build(
				i,
				layout["name"].ToString(),
				a_status,
				int.Parse(layout["id"].ToString()),
				layout["user_id"].ToString(),
				layout["file_dir"].ToString(),
				int.Parse(layout["votes"].ToString()),
				float.Parse(layout["version"].ToString())));
		}

		ShowOnlineSearchingProgress(false);
	}

	public void UpdateCurrency()
	{
		if (m_labelCoins)
		{
			m_labelCoins.text = ConstantObj.Instance.GetCurrency().ToString();
		}
	}
}
