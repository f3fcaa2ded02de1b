using UnityEngine;

public class ObjectPFX : Obj 
{
	public void Play() 
	{
		gameObject.SetActive(true);

		// Obj's Update ends the effect once its time to live has passed.
		m_enableTimeToLive = true;
	}
}
