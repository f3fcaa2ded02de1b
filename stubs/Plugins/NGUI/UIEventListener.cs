// Stand-in for NGUI's UIEventListener: passes the OnPress/OnClick messages an object receives (as NGUI's
// camera sends them: press down, click, press up) on to the delegates the game registers.
using System;
using UnityEngine;

public class UIEventListener : MonoBehaviour
{
    public Action<GameObject> onClick;
    public Action<GameObject, bool> onPress;

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (!listener)
            listener = go.AddComponent<UIEventListener>();
        return listener;
    }

    void OnClick()
    {
        if (onClick != null)
            onClick(gameObject);
    }

    void OnPress(bool a_down)
    {
        if (onPress != null)
            onPress(gameObject, a_down);
    }
}
