/*
 * Keeps one registered vehicle camera. Later copies remove this component and skip the base Start.
 */
using UnityEngine;

public class VehicleCamera : CameraBase 
{
	public static VehicleCamera Instance { get;  set; }
	
	public override void Awake() 
	{
		if (Instance != null) 
		{
			Destroy(this);
			return;
		}

		Instance = this;
		
		base.Awake();
	}
	
	public override void Start() 
	{
		if (Instance != this) 
		{
			return;
		}

		base.Start();
	}
}
