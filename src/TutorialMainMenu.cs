/*
 * Main-menu tutorial kept to one registered instance: later copies destroy their GameObject, and
 * StartTutorial does nothing on any other copy.
 */
using UnityEngine;

public class TutorialMainMenu : Tutorial 
{
	public static TutorialMainMenu Instance { get;  set; }
	
	public override void Awake() 
	{
		if (Instance != null) 
		{
			Destroy(gameObject);
			return;
		}

		Instance = this;
		
		base.Awake();
	}
	
	public override void StartTutorial() 
	{
		// Needed so TutorialManager can handle the tutorials.
		if (Instance != this) 
		{
			return;
		}

		base.StartTutorial();
	}
	
	public override void TutorialFinished() 
	{
		base.TutorialFinished();
	}
}
