/*
 * Represents one category in the objects list. AddItemToObjectsList activates each of its list
 * items and skips null entries. GetListItem indexes the array directly, so an index outside it
 * throws.
 */
using UnityEngine;

public class ListItemContainer : MonoBehaviour 
{
	public ListItemObject[] m_listItems = new ListItemObject[0];

	public ListItemObject GetListItem(int a_index) 
	{
		return m_listItems[a_index];
	}

	public void AddItemToObjectsList() 
	{
		// Shows this category's items in the objects list.
		for (int i = 0; i < m_listItems.Length; i++) 
		{
			if (m_listItems[i]) 
			{
				m_listItems[i].gameObject.SetActive(true);
			}
		}
	}
}
