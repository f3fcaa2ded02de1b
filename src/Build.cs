/*
 * Holds one saved town: its local id, name, status, online id, owner, file location, votes and
 * version, all set by the constructor. Only the name and online id can change afterwards. IsLocal,
 * IsOnline and IsOnlineLocal each compare the status with one value. MainMenu.LoadOnlineLayouts
 * builds these from a layouts reply, and GameController.Quit saves according to IsLocal.
 */
using UnityEngine;

public class Build
{
	public enum BuildStatus
	{
		LOCAL,
		ONLINE,
		ONLINE_LOCAL
	}

	private int m_id = 0;
	private string m_name = string.Empty;
	private BuildStatus m_status = BuildStatus.LOCAL;
	private int m_onlineID = 0;
	private string m_ownerID = string.Empty;
	private string m_fileLocation = string.Empty;
	private int m_votes = 0;
	private float m_version = 0;

	public Build(int a_id, string a_name, BuildStatus a_status, int a_onlineID, string a_ownerID, string a_fileLocation, int a_votes, float a_version)
	{
		m_id = a_id;
		m_name = a_name;
		m_status = a_status;
		m_onlineID = a_onlineID;
		m_ownerID = a_ownerID;
		m_fileLocation = a_fileLocation;
		m_votes = a_votes;
		m_version = a_version;
	}

	public int GetID()
	{
		return m_id;
	}

	public string GetName()
	{
		return m_name;
	}

	public void SetName(string a_name)
	{
		m_name = a_name;
	}

	public int GetOnlineID()
	{
		return m_onlineID;
	}

	public void SetOnlineID(int a_onlineID)
	{
		m_onlineID = a_onlineID;
	}

	public bool IsLocal()
	{
		return m_status == BuildStatus.LOCAL;
	}

	public bool IsOnline()
	{
		return m_status == BuildStatus.ONLINE;
	}

	public bool IsOnlineLocal()
	{
		return m_status == BuildStatus.ONLINE_LOCAL;
	}

	public string GetOwnerID()
	{
		return m_ownerID;
	}

	public string GetFileLocation()
	{
		return m_fileLocation;
	}

	public int GetVotes()
	{
		return m_votes;
	}

	public float GetVersion()
	{
		return m_version;
	}
}
