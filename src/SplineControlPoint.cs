/*
 * Registers itself with a parent CurvySplineSegment and shows its sprite while input is in
 * track-move mode. m_disableOnStart overrides that because its check runs last.
 */
using UnityEngine;

public class SplineControlPoint : MonoBehaviour
{
	public GameObject m_sprite;
	public bool m_disableOnStart;

	void Start()
	{
		if(transform.parent && transform.parent.GetComponent<CurvySplineSegment>())
		{	
			transform.parent.GetComponent<CurvySplineSegment>().m_splineControlPoint = this;
		}
		
		if(GameController.Instance && GameController.Instance.GetCurrentInputStatus() == GameController.InputStatus.TRACK_MOVE && m_sprite)
		{
			m_sprite.SetActive(true);
		}
			
		if(m_disableOnStart && m_sprite)
		{
			m_sprite.SetActive(false);
		}
	}

	public void ActiveObj(bool a_activate, bool a_disableOnStart = false)
	{
		m_disableOnStart = a_disableOnStart;
		
		if(m_sprite)
		{	
			m_sprite.SetActive(a_activate);
		}
		
		gameObject.SetActive(a_activate);
	}
}
