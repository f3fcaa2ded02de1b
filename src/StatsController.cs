/*
 * Sets up analytics once for the app's lifetime through a persistent singleton. Start opens a
 * Flurry session and sets the Mixpanel token, then a coroutine waits for the account and server
 * data before attaching the user ID, setting Mixpanel super properties and sending App Init. A
 * timed App Started event opens there and closes in OnDestroy. Pause and resume end and restart
 * the Flurry session, with m_flurryAndroidSessionExists preventing a double start or end. Enable
 * and disable add and remove ad event handlers that only log.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

public class StatsController : MonoBehaviour
{
	//Singleton
	public static StatsController Instance { get; set; }

    //Flurry
    public bool m_initializeAds;
    public bool m_enableTestAdsAndLogging;
	public string m_flurryKeyAndroid = "FLURRY_ANDROID_API_KEY";
    public string m_flurryKeyiOS = "FLURRY_IOS_API_KEY";
	public bool m_sendSessionReportsOnCloseEnabled = true;
	public bool m_sendSessionReportsOnPauseEnabled = true;
	private bool m_flurryAndroidSessionExists = false;

    //Mixpanel
	public bool m_mixpanelIsReady;
    public string m_mixpanelTokeniOS = "MIXPANEL_IOS_TOKEN";
    public string m_mixpanelTokenAndroid = "MIXPANEL_ANDROID_TOKEN";
	public string m_mixpanelTokenFacebook = "MIXPANEL_FACEBOOK_TOKEN";
	public bool m_mixpanelEnabled = true;
	
	//MainInit
	void Awake()
	{
		// A duplicate destroys only this component. The Instance checks in the other callbacks
		// keep it from touching the analytics.
		if(Instance != null)
        {
            Destroy(this);
            return;
        }

        Instance = this;
        
		DontDestroyOnLoad(this);
	}

	void Start()
    {	
		if(Instance != this)
			return;
		
        //FLURRY
		FlurryAndroid.onStartSession(m_flurryKeyAndroid, m_initializeAds, m_enableTestAdsAndLogging);
		// The flag lets pause and quit end the session exactly once.
		m_flurryAndroidSessionExists = true;
		
		//MIXPANEL
		if(m_mixpanelEnabled)
		{
			Mixpanel.Token = m_mixpanelTokenAndroid;
		}

		StartCoroutine(ProcessStart());
    }
	
	/// <summary>
	/// Polls once per frame, first for the account and then for server data. If ConstantObj is
	/// missing it gives up, so Mixpanel is never marked ready and the timed event never begins.
	/// </summary>
	IEnumerator ProcessStart()
	{
		//From ConstantObj
		if(!ConstantObj.Instance)
			yield break;
		while(!ConstantObj.Instance.IsAccountLoaded()) 
		yield return null;
        // The Flurry user ID is set before the server wait.
        FlurryAndroid.setUserID(ConstantObj.Instance.GetUserID());
        
        //Wait for server
		while(!ServerData.Instance.m_serverDataRetrieved)
		yield return null;
		
		if(m_mixpanelEnabled)
		{
			Mixpanel.DistinctID = ConstantObj.Instance.GetUserID();
			Mixpanel.SuperProperties.Add("platform", Application.platform.ToString());
			Mixpanel.SuperProperties.Add("deviceModel", SystemInfo.deviceModel);
			Mixpanel.SuperProperties.Add("deviceName", SystemInfo.deviceName);
			Mixpanel.SuperProperties.Add("deviceType", SystemInfo.deviceType);
			Mixpanel.SuperProperties.Add("operatingSystem", SystemInfo.operatingSystem);
			Mixpanel.SuperProperties.Add("graphicsMemorySize", SystemInfo.graphicsMemorySize);
			Mixpanel.SuperProperties.Add("resolution", Screen.width + "x" + Screen.height);
			
			// Setting ready here lets OnApplicationPause send App Returned only after setup.
			m_mixpanelIsReady = true;
			Mixpanel.SendEvent("App Init");
			
			if(ConstantObj.Instance && ConstantObj.Instance.m_debug)
				print("MIXPANEL -> APP INIT");
		}
		
        // Closed by LogEventTimedEnd in OnDestroy, so its duration spans the singleton's life.
        LogEventTimed("App Started");
	}
	
	
	void OnApplicationQuit()
    {
        if (m_flurryAndroidSessionExists)
        {
            if (Debug.isDebugBuild)
                Debug.Log("FC: End Session");

            FlurryAndroid.onEndSession();
            m_flurryAndroidSessionExists = false;
        }
    }

	void OnApplicationPause(bool a_paused)
    {
        // Pausing ends the session and resuming opens a new one with the user ID reattached. A
        // quit after a pause finds the flag false and ends nothing.
        if (a_paused)
        {
            if (m_flurryAndroidSessionExists)
            {
                if (Debug.isDebugBuild)
                    Debug.Log("FC: End Session");

                FlurryAndroid.onEndSession();
                m_flurryAndroidSessionExists = false;
            }
            else
            {
                if (Debug.isDebugBuild)
                    Debug.Log("FC: Session Doesn't Exist");
            }
        }
        else
        {
			if(m_mixpanelEnabled && m_mixpanelIsReady)
			{
				Mixpanel.SendEvent("App Returned");
				if(ConstantObj.Instance && ConstantObj.Instance.m_debug)
					print("MIXPANEL -> APP RETURNED");
			}
			
            if (!m_flurryAndroidSessionExists)
            {
                if (Debug.isDebugBuild)
                    Debug.Log("FC: Start Session");

                //Flurry
                FlurryAndroid.onStartSession(m_flurryKeyAndroid, m_initializeAds, m_enableTestAdsAndLogging);

                if (ConstantObj.Instance)
                {
                    FlurryAndroid.setUserID(ConstantObj.Instance.GetUserID());
                }

                m_flurryAndroidSessionExists = true;
            }
            else
            {
                if (Debug.isDebugBuild)
                    Debug.Log("FC: Session Exists");
            }
        }

    }

    void OnDestroy()
    {
        if(Instance != this)
            return;

        // Only the singleton closes the timed event, so a destroyed duplicate cannot end it early.
        LogEventTimedEnd("App Started");
    }
	
	void OnEnable()
    {
		if(Instance != this)
			return;
		
		// Unity calls OnEnable after Awake on the same object, so Instance is already set here.
		OnEnableAndroid();
    }
	
	void OnDisable()
    {
		if(Instance != this)
			return;
		
		OnDisableAndroid();
    }
	
	
	/*
	 * Methods
	 */
	
	public void LogEventTimed(string a_eventName)
	{
		// Passing true opens a timed event that stays open until endTimedEvent receives the same
		// name.
		FlurryAndroid.logEvent(a_eventName, true);
	}
	
	public void LogEventTimedEnd(string a_eventName)
	{
		FlurryAndroid.endTimedEvent(a_eventName);
	}
	
	public void LogEvent(string a_eventName)
	{
		FlurryAndroid.logEvent(a_eventName);
	}
	
	public void LogEventWithParameters(string a_eventName, Dictionary<string, string> a_dict)
	{
		FlurryAndroid.logEvent(a_eventName, a_dict);
	}
	
	
	
	/*
	 * Flurry
	 */
	void OnEnableAndroid()
	{
		// Each handler added here is removed in OnDisableAndroid. Keeping the pair balanced stops
		// a re-enabled component from logging each ad event twice.
		FlurryAndroidManager.adAvailableForSpaceEvent += adAvailableForSpaceEvent;
		FlurryAndroidManager.adNotAvailableForSpaceEvent += adNotAvailableForSpaceEvent;
		FlurryAndroidManager.onAdClosedEvent += onAdClosedEvent;
		FlurryAndroidManager.onApplicationExitEvent += onApplicationExitEvent;
		FlurryAndroidManager.onRenderFailedEvent += onRenderFailedEvent;
		FlurryAndroidManager.spaceDidFailToReceiveAdEvent += spaceDidFailToReceiveAdEvent;
		FlurryAndroidManager.spaceDidReceiveAdEvent += spaceDidReceiveAdEvent;
		FlurryAndroidManager.onAdClickedEvent += onAdClickedEvent;
		FlurryAndroidManager.onAdOpenedEvent += onAdOpenedEvent;
		FlurryAndroidManager.onVideoCompletedEvent += onVideoCompletedEvent;
	}
	
	void OnDisableAndroid()
	{
		FlurryAndroidManager.adAvailableForSpaceEvent -= adAvailableForSpaceEvent;
		FlurryAndroidManager.adNotAvailableForSpaceEvent -= adNotAvailableForSpaceEvent;
		FlurryAndroidManager.onAdClosedEvent -= onAdClosedEvent;
		FlurryAndroidManager.onApplicationExitEvent -= onApplicationExitEvent;
		FlurryAndroidManager.onRenderFailedEvent -= onRenderFailedEvent;
		FlurryAndroidManager.spaceDidFailToReceiveAdEvent -= spaceDidFailToReceiveAdEvent;
		FlurryAndroidManager.spaceDidReceiveAdEvent -= spaceDidReceiveAdEvent;
		FlurryAndroidManager.onAdClickedEvent -= onAdClickedEvent;
		FlurryAndroidManager.onAdOpenedEvent -= onAdOpenedEvent;
		FlurryAndroidManager.onVideoCompletedEvent -= onVideoCompletedEvent;
	}
	
	/// <summary>
	/// The ad handlers only log the event name and ad space.
	/// </summary>
	void adAvailableForSpaceEvent(string adSpace)
	{
		Debug.Log("adAvailableForSpaceEvent: " + adSpace);
	}

	void adNotAvailableForSpaceEvent(string adSpace)
	{
		Debug.Log("adNotAvailableForSpaceEvent: " + adSpace);
	}

	void onAdClosedEvent(string adSpace)
	{
		Debug.Log("onAdClosedEvent: " + adSpace);
	}

	void onApplicationExitEvent(string adSpace)
	{
		Debug.Log("onApplicationExitEvent: " + adSpace);
	}

	void onRenderFailedEvent(string adSpace)
	{
		Debug.Log("onRenderFailedEvent: " + adSpace);
	}

	void spaceDidFailToReceiveAdEvent(string adSpace)
	{	
		Debug.Log("spaceDidFailToReceiveAdEvent: " + adSpace);
	}

	void spaceDidReceiveAdEvent(string adSpace)
	{
		Debug.Log("spaceDidReceiveAdEvent: " + adSpace);
	}

	void onAdClickedEvent(string adSpace)
	{
		Debug.Log("onAdClickedEvent: " + adSpace);
	}

	void onAdOpenedEvent(string adSpace)
	{
		Debug.Log("onAdOpenedEvent: " + adSpace);
	}

	void onVideoCompletedEvent(string adSpace)
	{
		Debug.Log("onVideoCompletedEvent: " + adSpace);
	}
}
