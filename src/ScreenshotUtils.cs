using UnityEngine;
using System.IO;

public class ScreenshotUtils : MonoBehaviour
{
	public static ScreenshotUtils Instance { get; set; }

	private void Awake()
	{
		if (Instance != null)
		{
			Destroy(this);
			return;
		}

		Instance = this;
	}

	private string GetScreenshotFolder()
	{
		return Application.persistentDataPath + "/" + ConstantObj.Instance.m_screenshotsFolder + "/";
	}

	/// <summary>
	/// The screenshot of the current player's local build with that index.
	/// </summary>
	public string GetScreenshotLocation(int a_buildIndex)
	{
		return GetScreenshotFolder() + ConstantObj.Instance.BuildNameString(a_buildIndex) + ConstantObj.Instance.m_screenshotFileExt;
	}

	/// <summary>
	/// Online builds are named by their online id, local ones as the current player's build.
	/// </summary>
	public string GetScreenshotLocation(Build a_build, bool a_isOnline)
	{
		if (a_isOnline)
		{
			return GetScreenshotFolder() + a_build.GetOnlineID() + ConstantObj.Instance.m_screenshotFileExt;
		}

		return GetScreenshotFolder() + ConstantObj.Instance.BuildNameString(a_build) + ConstantObj.Instance.m_screenshotFileExt;
	}

	/// <summary>
	/// Writes the camera's view into the current build's screenshot file.
	/// </summary>
	public void TakeScreenshot(Camera a_camera)
	{
		Build build = ConstantObj.Instance.GetCurrentBuild();
		Texture2D texture = new Texture2D(Screen.width, Screen.height);

		File.WriteAllBytes(GetScreenshotLocation(build, !build.IsLocal()), texture.EncodeToPNG());
	}
}
