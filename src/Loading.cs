/*
 * Drives the loading scene. When ConstantObj has a file to load, Start clears that flag and loads
 * the current build's file. An online build with no local save is first downloaded by
 * FetchOnlineBuild into the build folder. Otherwise Start moves straight to the next scene.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class Loading : MonoBehaviour
{
	private void Start()
	{
		if (ConstantObj.Instance.LoadFromFile())
		{
			ConstantObj.Instance.SetLoadFromFile(false);
			if (ConstantObj.Instance.LoadFromFileIsOnlineBuild() && !ConstantObj.Instance.CheckCurrentBuildSaveExists(true))
			{
				StartCoroutine(FetchOnlineBuild());
				return;
			}
			ConstantObj.Instance.LoadBuildFromFile(ConstantObj.Instance.GetCurrentBuildFilename(ConstantObj.Instance.LoadFromFileIsOnlineBuild()));
		}
		else
		{
			ConstantObj.Instance.LoadNextScene();
		}
	}

	/// <summary>
	/// Fetches a town found online from the server into the layouts folder, then loads it.
	/// </summary>
	private IEnumerator FetchOnlineBuild()
	{
		WWW www = new WWW(ConstantObj.Instance.GetCurrentBuild().GetFileLocation() + ConstantObj.Instance.GetLayoutOnlineFilename());
		yield return www;

		// On a download error nothing is written or loaded, and the coroutine ends.
		if (www.error == null)
		{
			File.WriteAllBytes(ConstantObj.Instance.GetBuildFolder() + ConstantObj.Instance.GetLayoutOnlineFilename(), www.bytes);
			ConstantObj.Instance.LoadBuildFromFile(ConstantObj.Instance.GetLayoutOnlineFilename());
		}
	}
}
