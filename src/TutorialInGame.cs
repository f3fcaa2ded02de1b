/*
 * Runs the in-game tutorial as a single registered instance: later copies destroy their
 * GameObject, and each entry point returns early on any copy that is not the registered one.
 * StartTutorial hooks the next and finish buttons, shows phase 0 and logs a start event, and
 * clicking either button advances a phase. Pressing the next button also performs the game action
 * that the current phase teaches, chosen by phase index. Finishing logs an event and tells the
 * game controller.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialInGame : Tutorial 
{
	/// <summary>
	/// Phase indices that OnPress maps to game actions. They have to match the order of the phases
	/// in the inherited phase array, and indices not listed here trigger no action.
	/// </summary>
	private const int m_phaseCloseSpline = 4;
	private const int m_phaseObjects = 5;
	private const int m_phaseSelectObjects = 6;
	private const int m_phaseSelectCategory = 7;
	private const int m_phaseSelectObject = 8;
	
	private const int m_phaseVehicles = 15;
	private const int m_phaseSelectVehicle = 16;
	
	public UIButton m_btnNextPhase;
	public UIButton m_btnFinishPhase;
	public ListItemContainer m_categoryToSelect;
	public ListItemObject m_objectToSelect;
	public ListItemVehicle m_vehicleToSelect;
	
	public static TutorialInGame Instance { get;  set; }
	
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

		if (m_btnNextPhase) 
		{
			UIEventListener.Get(m_btnNextPhase.gameObject).onPress += OnPress;
			UIEventListener.Get(m_btnNextPhase.gameObject).onClick += OnClick;
		}
		
		if (m_btnFinishPhase) 
		{
			UIEventListener.Get(m_btnFinishPhase.gameObject).onClick += OnClick;
		}
		
		if (m_categoryToSelect) 
		{
			// The object to select comes from the category's first list item, replacing any value
			// set on this field in the editor.
			m_objectToSelect = m_categoryToSelect.GetListItem(0);	
		}
		
		base.StartTutorial();
		
		if (StatsController.Instance)
		{
			Dictionary<string, string> parametersToSend = new Dictionary<string, string>();
			parametersToSend.Add("Phase", "Start");
			StatsController.Instance.LogEventWithParameters("Tutorial", parametersToSend);
		}
	}
	
	public override void TutorialFinished() 
	{
		if (StatsController.Instance) 
		{
			Dictionary<string, string> parametersToSend = new Dictionary<string, string>();
			parametersToSend.Add("Phase", "Finished");
			StatsController.Instance.LogEventWithParameters("Tutorial", parametersToSend);
		}
		
		// The base call kills the phases and this component, and only after that is the game
		// controller told that the tutorial is complete.
		base.TutorialFinished();
		
		if (GameController.Instance) 
		{
			GameController.Instance.CompleteTutorial();
		}
	}
	
	private void OnClick(GameObject a_obj) 
	{
		// Needed so TutorialManager can handle the tutorials.
		if (Instance != this) 
		{
			return;
		}
		
		if (SoundManager.Instance) 
		{
			SoundManager.Instance.PlayButtonSound();	
		}
		
		if (m_btnNextPhase && a_obj == m_btnNextPhase.gameObject) 
		{
			PlayNextTutorialPhase();	
		}
		else if (m_btnFinishPhase && a_obj == m_btnFinishPhase.gameObject) 
		{
			PlayNextTutorialPhase();	
		}
	}
	
	private void OnPress(GameObject a_obj, bool a_pressing) 
	{
		// Needed so TutorialManager can handle the tutorials.
		if (Instance != this) 
		{
			return;
		}
		
		// Acts only on press down. The click that follows on the same button is what OnClick uses
		// to advance the phase.
		if (m_btnNextPhase && a_obj == m_btnNextPhase.gameObject && a_pressing) 
		{
			TutorialPhase tutorialPhase = GetCurrentTutorialPhase();
			
			if (GameController.Instance) 
			{
				// If should pass button event through to game.
				if (tutorialPhase.m_passThroughInput) 
				{
					// Each press sets whether the game also receives this button's input, using
					// the current phase's pass-through flag.
					GameController.Instance.SetIgnoreGUIInputActive(true);
				}
				else 
				{
					GameController.Instance.SetIgnoreGUIInputActive(false);
				}
				
				switch(GetCurrentTutorialPhaseIndex()) 
				{
					case m_phaseCloseSpline:
						GameController.Instance.CloseSpline(false);
						break;
					case m_phaseObjects:
						GameController.Instance.OpenObjectControls();
						break;
					case m_phaseSelectObjects:
						GameController.Instance.OpenObjects();	
						break;
					case m_phaseSelectCategory:
						if (m_categoryToSelect) 
						{
							m_categoryToSelect.AddItemToObjectsList();	
						}
						break;
					case m_phaseSelectObject:
						if (m_objectToSelect) 
						{
							m_objectToSelect.SetObjectToPlace();	
						}
						break;
					case m_phaseVehicles:
						GameController.Instance.OpenVehicles();	
						break;
					case m_phaseSelectVehicle:
						if (m_vehicleToSelect) 
						{
							m_vehicleToSelect.SetVehicleToUse();
						}
						if (m_btnNextPhase) 
						{
							// Both handlers are unhooked before the button is destroyed, so this
							// phase advances itself here instead of waiting for a click.
							UIEventListener.Get(m_btnNextPhase.gameObject).onPress -= OnPress;      
		                	UIEventListener.Get(m_btnNextPhase.gameObject).onClick -= OnClick;
							
							Destroy(m_btnNextPhase.gameObject);
						}
						PlayNextTutorialPhase();
						break;
					default:
						break;
				}
			}
		}
	}
}
