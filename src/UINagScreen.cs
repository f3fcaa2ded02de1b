/*
 * Shows a server-supplied advertisement panel. Show returns without showing when the server
 * disables the screen, when it has already been seen, or when there is no internet connection.
 * Otherwise it marks the screen viewed and starts a coroutine that waits for the server data,
 * assigns the downloaded image and runs the base panel show. The close button hides the panel. The
 * use button passes the server's URL on, which opens externally when URL forwarding is set to
 * external, and then hides the panel.
 */
using UnityEngine;
using System.Collections;

public class UINagScreen : PanelBase 
{
	public UIButton m_btnClose = null;
	public UIButton m_btnUse = null;
	public UITexture m_adImage;

	public static UINagScreen Instance { get; set; }

	private bool m_transitioning = false;
	
	private void Awake() 
	{
		if (Instance != null) 
		{
			Destroy(this);
			return;
		}
		
		Instance = this;

		Hide(true);
	}
	
	// Use this for initialization
	void Start() 
	{
		if (Instance != this) 
		{
			return;
		}

		if (m_btnClose) 
		{
			UIEventListener.Get(m_btnClose.gameObject).onClick += OnClick;	
		}
		
		if (m_btnUse) 
		{
			UIEventListener.Get(m_btnUse.gameObject).onClick += OnClick;
		}
	}

	private void OnClick(GameObject a_obj) 
	{
		if (Instance != this) 
		{
			return;
		}

		if (a_obj == m_btnClose.gameObject) 
		{
			Hide(true);	
		}
		else if (a_obj == m_btnUse.gameObject) 
		{
			if (ServerData.Instance) 
			{
				ProcessURL(ServerData.Instance.GetAndroidNagScreenURL());	
			}
			
			Hide(true);
		}
		
		if (SoundManager.Instance) 
		{
			SoundManager.Instance.PlayButtonSound();	
		}
	}
	
	private void ProcessURL(string a_url) 
	{
		if (!ServerData.Instance) 
		{
			return;
		}
		
		if (a_url == string.Empty) 
		{
			return;
		}
		
		switch (ServerData.Instance.m_inGameURLForwarding) 
		{
			case ServerData.InGameURLForwarding.EXTERTNAL:
				Application.OpenURL(a_url);	
				break;
			case ServerData.InGameURLForwarding.SHOP:
				break;
			default:
				break;
		}
	}
	
	public override void Show() 
	{
		if(ServerData.Instance)
		{
			if (!ServerData.Instance.m_androidEnableNagScreen) 
			{
				if (ConstantObj.Instance.m_debug) 
				{
					print ("^^^^^^^^^^^^^^^: ServerData.Instance.m_androidEnableNagScreen");
				}
				return;
			}

			if (ServerData.Instance.HasSeenAndroidNagScreen())
			{
				if (ConstantObj.Instance.m_debug) 
				{
					print ("^^^^^^^^^^^^^^^: ServerData.Instance.HasSeenAndroidNagScreen()");
				}
				return;
			}
		}
		
		if(ConstantObj.Instance)
		{
			if(!ConstantObj.Instance.IsConnectedToInternet())
			{
				return;
			}
		}
		
		// The screen is marked viewed before the image wait begins, so later calls to Show return
		// at the has-seen check even if this one never completes.
		if(ServerData.Instance)
		{
			ServerData.Instance.AndroidNagScreenViewed();
		}
		
		// Blocks a second coroutine while one is waiting; cleared after base.Show runs, or at once
		// when there is no server data.
		if (!m_transitioning) 
		{	
			m_transitioning = true;
			
			gameObject.SetActive(true);
		
			StartCoroutine(ProcessShow());
		}
	}
	
	private IEnumerator ProcessShow()
	{
		if (ConstantObj.Instance.m_debug) 
		{
			print ("^^^^^^^^^^^^^^^: ProcessShow 2");
		}
		
		if (!ServerData.Instance) 
		{
			// Without server data there is no image to wait for, so the flag is cleared and the
			// panel, which Show has just activated, is hidden again.
			m_transitioning = false;
			Hide(true);
			yield break;
		}
		
		if (ConstantObj.Instance.m_debug) 
		{
			print ("^^^^^^^^^^^^^^^: ProcessShow 4");
		}
		
		// WAIT UNTIL IMAGE HAS BEEN DOWNLOADED
		while (!ServerData.Instance.m_serverDataRetrieved) 
		{
			yield return null;
		}
		
		if (ConstantObj.Instance.m_debug) 
		{
			print ("^^^^^^^^^^^^^^^: ProcessShow 5");
		}

		if (ConstantObj.Instance.m_debug) 
		{
			print ("^^^^^^^^^^^^^^^: ProcessShow 8");
		}
		m_adImage.mainTexture = ServerData.Instance.m_androidNagScreenImage;
		if (ConstantObj.Instance.m_debug) 
		{
			print ("^^^^^^^^^^^^^^^: ANDROID TEXTURE: " + m_adImage.mainTexture);
		}

		base.Show();
		
		m_transitioning = false;
	}
}
