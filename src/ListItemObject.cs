/*
 * Represents one placeable object in the objects list. On Start it stays locked, showing m_lock
 * and registering with PurchaseController under its pack, unless its pack is bought or its prefab
 * is unlocked. With no PurchaseController it unlocks. Choosing it passes its prefab to
 * GameController.
 */
using UnityEngine;

public class ListItemObject : MonoBehaviour 
{
	public PurchaseController.PackID m_packID = PurchaseController.PackID.NONE;
	public ObjectBase m_prefab;
	public GameObject m_lock;

	void Start() 
	{
		if (PurchaseController.Instance && 
			!PurchaseController.Instance.IsPurchased(m_packID) && 
			!PurchaseController.Instance.CheckIfListItemObjectIsUnlocked(m_prefab)) 
		{
			if (m_lock) 
			{
				m_lock.SetActive(true);
			}

			PurchaseController.Instance.RegisterObject(m_packID, this);
		}
		else 
		{
			Unlock();
		}
	}

	public void Unlock() 
	{
		if (m_lock) 
		{
			m_lock.SetActive(false);
		}
	}

	public void SetObjectToPlace() 
	{
		if (GameController.Instance) 
		{
			GameController.Instance.SetObjectToPlace(m_prefab);
		}
	}
}
