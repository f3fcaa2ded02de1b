/*
 * Slides a menu with iTween between its starting local position and a set target. Show and Hide
 * are ignored while a slide is still running, and the completion callbacks clear that block.
 */
using UnityEngine;

public class UISubMenu : MonoBehaviour 
{
	private bool m_showing = false;
	private bool m_transitioning = false;
	public Vector3 m_slideToPosition = Vector3.zero;
	private Vector3 m_originalPosition = Vector3.zero;
	public float m_slideSpeed = 1.0f;

	public bool IsShowing() 
	{
		return m_showing;
	}

	public virtual void Awake() 
	{
		// Captured once at wake, so Hide always slides back to the position the menu started at.
		m_originalPosition = transform.localPosition;
	}
	
	public virtual void Show() 
	{
		if (!m_showing && !m_transitioning) 
		{	
			m_showing = true;
			m_transitioning =  true;
			
			iTween.MoveTo(gameObject, iTween.Hash(
				"name", gameObject.name,
				"position", m_slideToPosition, 
				"islocal", true, 
				"time", m_slideSpeed, 
				"looptype", iTween.LoopType.none, 
				"easetype", iTween.EaseType.easeOutSine, 
				"oncomplete", "OnCompleteShow",
				"oncompletetarget", gameObject));
		}
	}

	private void OnCompleteShow() 
	{
		m_transitioning = false;
	}
	
	public virtual void Hide() 
	{
		// Hide does not check m_showing, so hiding a menu that is already hidden still starts a
		// tween back to the original position.
		if (!m_transitioning) 
		{	
			m_showing = false;	
			m_transitioning = true;
			
			iTween.MoveTo(gameObject, 	iTween.Hash(
				"name", gameObject.name,
				"position", m_originalPosition, 
				"islocal", true, 
				"time", m_slideSpeed, 
				"looptype", iTween.LoopType.none, 
				"easetype", iTween.EaseType.easeOutSine, 
				"oncomplete", "OnCompleteHide",
				"oncompletetarget", gameObject));
		}
	}
	
	private void OnCompleteHide() 
	{
		m_transitioning = false;
	}
}
