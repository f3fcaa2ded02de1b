// Stand-in for the Flurry Android plugin's FlurryAndroidManager: its ad events. No ad is ever delivered here,
// so nothing raises them.
using System;

public static class FlurryAndroidManager
{
#pragma warning disable 67
    public static event Action<string> adAvailableForSpaceEvent;
    public static event Action<string> adNotAvailableForSpaceEvent;
    public static event Action<string> onAdClosedEvent;
    public static event Action<string> onApplicationExitEvent;
    public static event Action<string> onRenderFailedEvent;
    public static event Action<string> spaceDidFailToReceiveAdEvent;
    public static event Action<string> spaceDidReceiveAdEvent;
    public static event Action<string> onAdClickedEvent;
    public static event Action<string> onAdOpenedEvent;
    public static event Action<string> onVideoCompletedEvent;
#pragma warning restore 67
}
