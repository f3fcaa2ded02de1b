using UnityEngine;

public class Loading : MonoBehaviour
{
	private void Start()
	{
		if (ConstantObj.Instance.LoadFromFile())
		{
			ConstantObj.Instance.SetLoadFromFile(false);
			ConstantObj.Instance.LoadBuildFromFile(ConstantObj.Instance.GetCurrentBuildFilename(ConstantObj.Instance.LoadFromFileIsOnlineBuild()));
		}
		else
		{
			ConstantObj.Instance.LoadNextScene();
		}
	}
}
