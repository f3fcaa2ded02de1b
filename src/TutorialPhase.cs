/*
 * One tutorial step. When shown, its optional icon, label, button and second sprite switch on
 * together after a delay, and when hidden they all switch off together.
 */
using UnityEngine;
using System.Collections;

public class TutorialPhase : MonoBehaviour 
{
	public UISprite m_icon = null;
	public UISprite m_sprite2 = null;
	public UILabel m_label = null;
	public UIButton m_btn = null;
	public bool m_passThroughInput = false;
    public float m_showDelay= 0;

	private bool m_disableLabel = false;
	
	private void Awake() 
	{
		if (m_label && m_disableLabel) 
		{
			m_label.gameObject.SetActive(false);
		}
	}

	public void Show() 
	{
		gameObject.SetActive(true);

		StartCoroutine(ProcessShow());
	}

	/// <summary>
	/// The parts stay in the off state that Hide left them in until m_showDelay seconds pass.
	/// Hiding the phase during the wait deactivates the object, and Unity stops its coroutines when
	/// that happens.
	/// </summary>
	IEnumerator ProcessShow()
	{
		yield return new WaitForSeconds(m_showDelay);
		
		if (m_icon) 
		{
			m_icon.gameObject.SetActive(true);
		}
		
		if (m_label) 
		{
			m_label.gameObject.SetActive(true);
		}
		
		if (m_btn) 
		{
			m_btn.gameObject.SetActive(true);
		}
		
		if (m_sprite2) 
		{
			m_sprite2.gameObject.SetActive(true);
		}
	}
	
	public void Hide() 
	{
		if (m_icon) 
		{
			m_icon.gameObject.SetActive(false);
		}
		
		if (m_label) 
		{
			m_label.gameObject.SetActive(false);
		}
		
		if (m_btn) 
		{
			m_btn.gameObject.SetActive(false);
		}
		
		if (m_sprite2) 
		{
			m_sprite2.gameObject.SetActive(false);
		}
		
		gameObject.SetActive(false);
	}
	
	public void Kill() 
	{
		Destroy(this.gameObject);	
	}
}
