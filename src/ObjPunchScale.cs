/*
 * Plays an iTween punch-scale on this object after a start delay, allowing only one pending start
 * at a time. DisablePunch cancels both the wait and any running tween.
 */
using System.Collections;
using UnityEngine;

public class ObjPunchScale : Obj
{
    public bool m_enableOnStart = false;
    public float m_delayOnStart = 0;
    public Vector3 m_hitPunchScale = new Vector3(0.4f, 0.4f, 0.4f);
    public float m_hitPunchTransitionTime = 2.0f;
    public float m_delayBetweenTransitions = 0;
    public iTween.LoopType m_loopType = iTween.LoopType.loop;
    public iTween.EaseType m_easeType = iTween.EaseType.linear;

    private bool m_processing = false;

    private void OnDisable()
    {
        // Disabling stops a pending punch coroutine, so a later EnablePunch may start a new one.
        m_processing = false;
    }

    void Start()
    {
        if (m_enableOnStart)
            EnablePunch();
    }

    public void EnablePunch()
    {
        if (!m_processing)
        {
            m_processing = true;
            StartCoroutine(ProcessEnablePunch());
        }
    }

    private IEnumerator ProcessEnablePunch()
    {
        // The wait runs even for a zero delay. m_processing stays true until the tween is issued,
        // so EnablePunch calls made in the meantime are ignored.
        yield return new WaitForSeconds(m_delayOnStart);

        iTween.PunchScale(gameObject, iTween.Hash("name", "punch" + gameObject.name, "amount", m_hitPunchScale, "time", m_hitPunchTransitionTime, "looptype", m_loopType, "easetype", m_easeType, "delay", m_delayBetweenTransitions, "oncompletetarget", gameObject, "oncomplete", "OnComplete"));

        m_processing = false;
    }

    public void DisablePunch()
    {
        // Stopping coroutines first cancels a start that is still waiting on its delay, so no
        // tween is issued after the stop.
        StopAllCoroutines();
        m_processing = false;
        iTween.Stop(gameObject);
    }

    /// <summary>
    /// iTween calls this by name at the end of the punch, so the name must match the "oncomplete"
    /// string.
    /// </summary>
    private void OnComplete()
    {
    }
}
