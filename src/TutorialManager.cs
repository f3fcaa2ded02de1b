using UnityEngine;

public class TutorialManager : MonoBehaviour
{
	public Tutorial m_tutorial;

	private void Start()
	{
		// Starts its scene's tutorial while the player hasn't completed it.
		if (ConstantObj.Instance && !ConstantObj.Instance.IsTutorialComplete())
		{
			m_tutorial.StartTutorial();
		}
		else if (ConstantObj.Instance)
		{
			// A completed tutorial is not shown again.
			Destroy(m_tutorial.gameObject);
		}
	}
}
