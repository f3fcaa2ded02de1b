/*
 * Shows and hides a panel by activating its object; Hide ignores a_instantly here.
 */
using UnityEngine;

public class PanelBase : MonoBehaviour
{
	public virtual void Show()
	{
		gameObject.SetActive(true);
	}

	public virtual void Hide(bool a_instantly)
	{
		gameObject.SetActive(false);
	}
}
