/*
 * Hands itself to GameController as the vehicle to use, when a controller exists.
 */
using UnityEngine;

public class ListItemVehicle : MonoBehaviour 
{
	public void SetVehicleToUse() 
	{
		if (GameController.Instance) 
		{
			GameController.Instance.SetVehicleToUse(this);
		}
	}
}
