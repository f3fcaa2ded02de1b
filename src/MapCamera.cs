/*
 * Keeps one MapCamera as the shared Instance, skips base setup on any duplicate, and lets callers
 * redirect a LookAtTarget component on the same object.
 */
using UnityEngine;

public class MapCamera : CameraBase
{
    private static MapCamera mInstance;
    public static MapCamera Instance
    {
        get { return mInstance; }
        set { mInstance = value; }
    }

    public Transform Target { get; set; }

    public override void Awake()
    {
        // A later duplicate removes only this component, not its GameObject. It returns before
        // base setup so the first camera stays the Instance.
        if (MapCamera.Instance != null)
        {
            Destroy(this);
            return;
        }
        MapCamera.Instance = this;

        base.Awake();
    }

    public override void Start()
    {
        if (MapCamera.Instance != this)
            return;

        base.Start();
    }

    /// <summary>
    /// Changes nothing when no LookAtTarget component is attached. The Target property is not
    /// touched here.
    /// </summary>
    public void SetTarget(Transform a_target)
    {
        if (GetComponent<LookAtTarget>())
            GetComponent<LookAtTarget>().target = a_target;
    }
}
