/*
 * Holds a player's numeric id and name, both settable, starting at 0 and an empty string.
 */
using UnityEngine;

public class Player
{
	private int m_id = 0;
	private string m_name = string.Empty;

	public int GetID()
	{
		return m_id;
	}

	public void SetID(int a_id)
	{
		m_id = a_id;
	}

	public string GetName()
	{
		return m_name;
	}

	public void SetName(string a_name)
	{
		m_name = a_name;
	}
}
