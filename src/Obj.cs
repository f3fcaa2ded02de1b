/*
 * Records the renderer's material at Awake and can end its own GameObject after m_timeToLive
 * seconds, either by deactivating it or by destroying it.
 */
using UnityEngine;

public class Obj : MonoBehaviour
{
    public float m_timeToLive = 0;
    private float m_timeToLiveStore = 0;
    public bool m_enableTimeToLive = false;
    public bool m_disableOnTimeToLive = false;

    private Material m_originalMaterial;

    public Material GetOriginalMaterial()
    {
        return m_originalMaterial;
    }

    public virtual void Awake()
    {
        if (GetComponent<Renderer>())
        {
            m_originalMaterial = GetComponent<Renderer>().material;
        }
    }

    void Update()
    {
        if (m_enableTimeToLive)
        {
            // Seconds accumulate across frames, and with m_timeToLive at 0 the first Update ends
            // the object. Disable resets the count, so a re-enabled object starts counting afresh.
            m_timeToLiveStore += Time.deltaTime;
            if (m_timeToLiveStore >= m_timeToLive)
            {
                if (m_disableOnTimeToLive)                
                    Disable();
                else
                    Kill();
            }
        }
    }

    public void Kill()
    {
        Destroy(gameObject);
    }

    public void Disable()
    {
        m_timeToLiveStore = 0.0f;
        gameObject.SetActive(false);
    }

    public void Enable()
    {
        gameObject.SetActive(true);
    }
}
