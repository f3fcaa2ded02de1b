/*
 * Acts as a singleton camera. The first instance wins and runs CameraBase's Awake and Start, while
 * a later copy removes only its component and skips both.
 */
using UnityEngine;

public class WorldCamera : CameraBase
{

	//Singleton
	public static WorldCamera Instance { get; set; }

	public override void Awake()
    {	
		if(Instance != null)
        {
            Destroy(this);
            return;
        }

		Instance = this;

        base.Awake();
    }

	public override void Start()
    {
		if(Instance != this)
			return;
		
		base.Start();
    }

}
