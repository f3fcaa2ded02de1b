/*
 * Waits m_delay seconds after this starts, then loads the scene named by m_nextScene.
 */
using UnityEngine;
using System.Collections;

public class Splash : MonoBehaviour
{
    // delay / message variables
    public string m_nextScene = "Menu";
    public float m_delay = 1f;

    void Start()
    {
        StartCoroutine(ProcessLoadNextScene());
    }
	
    IEnumerator ProcessLoadNextScene()
    {
        yield return new WaitForSeconds(m_delay);
        Application.LoadLevel(m_nextScene);
    }
}
