// Stand-in for the iTween tweening plugin: Hash, MoveTo, PunchPosition, PunchScale and Stop. Each tween is an
// iTween component added to its target, moving the target's transform in its Update over game time.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    public enum LoopType { none, loop }
    public enum EaseType { linear, easeOutSine }

    private enum Kind { Move, PunchPosition, PunchScale }

    // Live tweens, so Stop and a same-named tween can find those on an object.
    private static readonly List<iTween> s_tweens = new List<iTween>();

    private Kind m_kind;
    private string m_name;
    private Vector3 m_value; // MoveTo: the position; punches: the amount
    private float m_time = 1f;
    private float m_delay;
    private LoopType m_loopType;
    private EaseType m_easeType;
    private bool m_isLocal;
    private string m_onComplete;
    private GameObject m_onCompleteTarget;

    private Vector3 m_start;
    private bool m_started;
    private bool m_stopped;
    private float m_elapsed;

    public static Hashtable Hash(params object[] args)
    {
        Hashtable table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2)
            table[args[i]] = args[i + 1];
        return table;
    }

    public static void MoveTo(GameObject target, Hashtable args)
    {
        Launch(target, Kind.Move, (Vector3)args["position"], args);
    }

    public static void PunchPosition(GameObject target, Hashtable args)
    {
        Launch(target, Kind.PunchPosition, (Vector3)args["amount"], args);
    }

    public static void PunchScale(GameObject target, Hashtable args)
    {
        Launch(target, Kind.PunchScale, (Vector3)args["amount"], args);
    }

    public static void Stop(GameObject target)
    {
        foreach (iTween tween in LiveTweens())
            if (tween.gameObject == target)
                tween.Kill();
    }

    private static List<iTween> LiveTweens()
    {
        s_tweens.RemoveAll(t => !t);
        return new List<iTween>(s_tweens);
    }

    private static void Launch(GameObject target, Kind kind, Vector3 value, Hashtable args)
    {
        string name = args["name"] as string;
        if (name != null)
            foreach (iTween old in LiveTweens())
                if (old.gameObject == target && old.m_name == name)
                    old.Kill();

        iTween tween = target.AddComponent<iTween>();
        tween.m_kind = kind;
        tween.m_name = name;
        tween.m_value = value;
        if (args["time"] != null)
            tween.m_time = Convert.ToSingle(args["time"]);
        if (args["delay"] != null)
            tween.m_delay = Convert.ToSingle(args["delay"]);
        if (args["looptype"] != null)
            tween.m_loopType = (LoopType)args["looptype"];
        if (args["easetype"] != null)
            tween.m_easeType = (EaseType)args["easetype"];
        if (args["islocal"] != null)
            tween.m_isLocal = (bool)args["islocal"];
        tween.m_onComplete = args["oncomplete"] as string;
        tween.m_onCompleteTarget = args["oncompletetarget"] as GameObject ?? target;
        s_tweens.Add(tween);
    }

    private void Kill()
    {
        m_stopped = true;
        s_tweens.Remove(this);
        Destroy(this);
    }

    void Update()
    {
        if (m_stopped)
            return;

        // Each pass waits the delay first, then runs for the tween's time.
        m_elapsed += Time.deltaTime;
        if (m_elapsed < m_delay)
            return;

        if (!m_started)
        {
            m_start = Current();
            m_started = true;
        }

        float t = m_time > 0f ? Mathf.Clamp01((m_elapsed - m_delay) / m_time) : 1f;
        Apply(t);
        if (t < 1f)
            return;

        // The pass is over.
        m_elapsed = 0f;
        if (m_loopType == LoopType.none)
            Kill();

        if (!string.IsNullOrEmpty(m_onComplete) && m_onCompleteTarget)
            m_onCompleteTarget.SendMessage(m_onComplete);
    }

    // p runs 0..1 over a pass; both ends give the exact start or end value.
    private void Apply(float p)
    {
        float e = m_easeType == EaseType.easeOutSine ? Mathf.Sin(p * Mathf.PI * 0.5f) : p;

        if (m_kind == Kind.Move)
            Set(p >= 1f ? m_value : Vector3.Lerp(m_start, m_value, e));
        else
            Set(p <= 0f || p >= 1f ? m_start : m_start + m_value * Punch(e));
    }

    // Three swings whose amplitude fades linearly to zero at the end of the pass.
    private static float Punch(float p)
    {
        return (1f - p) * Mathf.Sin(p * Mathf.PI * 6f);
    }

    private Vector3 Current()
    {
        if (m_kind == Kind.PunchScale)
            return transform.localScale;
        return m_isLocal ? transform.localPosition : transform.position;
    }

    private void Set(Vector3 v)
    {
        if (m_kind == Kind.PunchScale)
            transform.localScale = v;
        else if (m_isLocal)
            transform.localPosition = v;
        else
            transform.position = v;
    }
}
