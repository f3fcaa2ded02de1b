using System.Collections;
using UnityEngine;

public class ObjPunchPosition : Obj
{
    public bool m_enableOnStart = false;
    public float m_delayOnStart = 0;
    public Vector3 m_hitPunchPosition = new Vector3(0.4f, 0.4f, 0.4f);
    public bool m_useLocalPos = true;
    public float m_hitPunchTransitionTime = 2.0f;
    public float m_delayBetweenTransitions = 0;
    public iTween.LoopType m_loopType = iTween.LoopType.loop;
    public iTween.EaseType m_easeType = iTween.EaseType.linear;
    public bool m_recordOriginalPosOnEnable = true;
    public ObjectPFX m_pFXToPlayOnComplete;

    private bool m_processing = false;
    private Vector3 m_originalPos = Vector3.one;

    private void OnEnable()
    {
        // Re-records the rest position each time the object is enabled, so OnComplete snaps back
        // to where the object was last enabled.
        if (m_recordOriginalPosOnEnable)
            m_originalPos = transform.position;
    }

    private void OnDisable()
    {
        // Disabling stops a pending punch coroutine, so a later EnablePunch may start a new one.
        m_processing = false;
    }

    void Start()
    {
        // Start runs after OnEnable, so this overwrites the position recorded there with the one
        // at Start.
        m_originalPos = transform.position;

        if (m_enableOnStart)
            EnablePunch();
    }

    public void EnablePunch()
    {
        if (!m_processing)
        {
            // Guards against starting a second coroutine while the start delay is pending. The
            // flag clears once the tween is issued or the punch is stopped, so later calls start a
            // new punch.
            m_processing = true;
            StartCoroutine(ProcessEnablePunch());
        }
    }

    private IEnumerator ProcessEnablePunch()
    {
        if (m_delayOnStart > 0f)
            yield return new WaitForSeconds(m_delayOnStart);

        iTween.PunchPosition(gameObject, iTween.Hash("name", "punch" + gameObject.name, "amount", m_hitPunchPosition, "time", m_hitPunchTransitionTime, "looptype", m_loopType, "easetype", m_easeType, "islocal", m_useLocalPos, "delay", m_delayBetweenTransitions, "oncompletetarget", gameObject, "oncomplete", "OnComplete"));

        m_processing = false;
        yield return null;
    }

    public void DisablePunch()
    {
        StopAllCoroutines();
        m_processing = false;
        iTween.Stop(gameObject);
    }

    private void OnComplete()
    {
        if (m_pFXToPlayOnComplete)
            m_pFXToPlayOnComplete.Play();
        // Punch tweens can leave a small offset. This restores the recorded world position even if
        // the punch used local space.
        transform.position = m_originalPos;
    }
}
