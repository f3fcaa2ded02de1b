/*
 * Holds the Android store address for rating the app, as a singleton whose later copies remove
 * only their component.
 */
using UnityEngine;

public class PanelRateApp : MonoBehaviour
{
	public string m_urlAndroid = string.Empty;

	public static PanelRateApp Instance { get; set; }

	private void Awake()
	{
		if (Instance != null)
		{
			Destroy(this);
			return;
		}

		Instance = this;
	}
}
