/*
 * Drives a sequence of tutorial phases that show one at a time. Awake hides every phase,
 * StartTutorial shows phase 0, and each PlayNextTutorialPhase logs the coming phase number to the
 * stats service and then advances. Moving past the last phase hides the current one and calls
 * TutorialFinished, whose Kill destroys every phase object and then this component.
 */
using UnityEngine;
using System.Collections.Generic;

public class Tutorial : MonoBehaviour 
{
	public TutorialPhase[] m_allTutorialPhases = null;
	/// <summary>
	/// Index of the phase on screen. PlayTutorialPhase hides the phase at this index before
	/// replacing it, so the index has to stay valid for the phase array.
	/// </summary>
	private int m_currentTutorialPhaseIndex = 0;
	private bool m_tutorialFinished = false;
	
	public int GetCurrentTutorialPhaseIndex() 
	{
		return m_currentTutorialPhaseIndex;
	}
	
	public virtual void Awake() 
	{
		for (int i = 0; i < m_allTutorialPhases.Length; i++) 
		{
			TutorialPhase t = m_allTutorialPhases[i];
			t.Hide();
		}
	}
	
	public virtual void StartTutorial() 
	{
		PlayTutorialPhase(0);
	}
	
	private void PlayTutorialPhase(int a_index) 
	{
		// For example, with three phases, moving on from index 2 passes 3, which fails this test.
		// Phase 2 is hidden, the index stays at 2 and the tutorial finishes.
		if (a_index < m_allTutorialPhases.Length) 
		{
			m_allTutorialPhases[m_currentTutorialPhaseIndex].Hide();
			m_currentTutorialPhaseIndex = a_index;
			m_allTutorialPhases[m_currentTutorialPhaseIndex].Show();
		}
		else
		{ 
			m_allTutorialPhases[m_currentTutorialPhaseIndex].Hide();
			TutorialFinished();
		}
	}
	
	public void PlayNextTutorialPhase() 
	{
		if (StatsController.Instance) 
		{
			Dictionary<string, string> parametersToSend = new Dictionary<string, string>();
			parametersToSend.Add("Phase", (m_currentTutorialPhaseIndex + 1).ToString());
			StatsController.Instance.LogEventWithParameters("Tutorial", parametersToSend);
		}
		
		PlayTutorialPhase(m_currentTutorialPhaseIndex + 1);
	}
	
	public virtual void TutorialFinished() 
	{
		m_tutorialFinished = true;
		// PROBABLY WANT TO OVERRIDE TO HANDLE THE TUTORIAL DONE
		Kill();
	}
	
	public TutorialPhase GetCurrentTutorialPhase() 
	{
		return m_allTutorialPhases[m_currentTutorialPhaseIndex];
	}
	
	public void DeleteTutorialPhases() 
	{
		for (int i = 0; i < m_allTutorialPhases.Length; i++) 
		{
			TutorialPhase t = m_allTutorialPhases[i];
			t.Kill();
		}	
	}
	
	public void Kill() 
	{
		DeleteTutorialPhases();
		Destroy(this);
	}
}
