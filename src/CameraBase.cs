/*
 * Gives camera classes such as WorldCamera empty virtual Awake and Start methods to override and
 * call through base.
 */
using UnityEngine;

public class CameraBase : MonoBehaviour 
{
	public virtual void Awake() 
	{
	}

	public virtual void Start() 
	{
	}
}
