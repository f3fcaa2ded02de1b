/*
 * Controls the build scene as a singleton whose first instance wins. It holds the track spline,
 * four sliding sub-menus, the coin label and the object or vehicle chosen for placement. Start
 * fills the coin label from ConstantObj and plays the building music. ShowCoinsPanel and
 * DisplayInvalidPurchase refresh the coins before opening the coins menu. Quit saves the current
 * build, if there is one, and then loads the menu scene.
 */
using UnityEngine;

public class GameController : MonoBehaviour 
{
	public enum InputStatus 
	{
		NONE,
		TRACK_MOVE
	}

	public static GameController Instance { get; set; }

	public InputStatus m_inputStatus = InputStatus.NONE;
	public CurvySpline m_spline;
	public UISubMenu m_subMenuObjectControls;
	public UISubMenu m_subMenuObjects;
	public UISubMenu m_subMenuVehicles;
	public UISubMenu m_subMenuCoins;
	public UILabel m_labelCoins;
	public ObjectBase m_objectToPlace;
	public ListItemVehicle m_vehicleToUse;

	// Lets a GUI press through to the game.
	private bool m_ignoreGUIInput = false;

	private void Awake() 
	{
		// Instance is a Unity object, so an instance destroyed with an earlier scene compares
		// equal to null and a new scene's controller takes over.
		if (Instance != null) 
		{
			// Only the duplicate component is removed, not its GameObject; Start checks Instance
			// again so a copy that is still around does nothing.
			Destroy(this);
			return;
		}

		Instance = this;
	}

	void Start() 
	{
		if (Instance != this) 
		{
			return;
		}

		UpdateCurrency();

		if (SoundManager.Instance)
		{
			SoundManager.Instance.PlayBackgroundMusic(SoundManager.Instance.m_inGameBuildingMusic, true);
		}
	}

	public InputStatus GetCurrentInputStatus() 
	{
		return m_inputStatus;
	}

	public void SetIgnoreGUIInputActive(bool a_active) 
	{
		m_ignoreGUIInput = a_active;
	}

	public void CloseSpline(bool a_playSound) 
	{
		if (m_spline) 
		{
			m_spline.Closed = true;
		}

		if (a_playSound && SoundManager.Instance) 
		{
			SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.m_sFXTrackPlace, transform.position);
		}
	}

	public void OpenObjectControls() 
	{
		if (m_subMenuObjectControls) 
		{
			m_subMenuObjectControls.Show();
		}
	}

	public void OpenObjects() 
	{
		if (m_subMenuObjects) 
		{
			m_subMenuObjects.Show();
		}
	}

	public void OpenVehicles() 
	{
		if (m_subMenuVehicles) 
		{
			m_subMenuVehicles.Show();
		}
	}

	public void ShowCoinsPanel() 
	{
		UpdateCurrency();

		if (m_subMenuCoins) 
		{
			m_subMenuCoins.Show();
		}
	}

	public void UpdateCurrency() 
	{
		if (m_labelCoins && ConstantObj.Instance) 
		{
			m_labelCoins.text = ConstantObj.Instance.GetCurrency().ToString();
		}
	}

	public void DisplayInvalidPurchase(int a_cost, string a_packName) 
	{
		if (Notification.Instance) 
		{
			// The format groups thousands with the current culture's separator and always keeps
			// one digit. For example, 1234567 gives "1,234,567" and 0 gives "0".
			Notification.Instance.Show("You need " + string.Format("{0:###,###,##0}", a_cost) + " coins to buy " + a_packName, Notification.NotificationStatus.ERROR, 3f);
		}

		ShowCoinsPanel();
	}

	public void CompleteTutorial() 
	{
		ConstantObj.Instance.SetTutorialComplete(true);
	}

	public void Quit() 
	{
		if (ConstantObj.Instance.GetCurrentBuild() != null) 
		{
			// The build is saved with its IsLocal flag, so local and online builds are saved their
			// own ways.
			ConstantObj.Instance.SaveCurrentBuild(ConstantObj.Instance.GetCurrentBuild().IsLocal());
		}

		ConstantObj.Instance.LoadLevel(ConstantObj.MenuSceneName);
	}

	public void SetObjectToPlace(ObjectBase a_object) 
	{
		m_objectToPlace = a_object;
	}

	public void SetVehicleToUse(ListItemVehicle a_vehicle) 
	{
		m_vehicleToUse = a_vehicle;
	}
}
