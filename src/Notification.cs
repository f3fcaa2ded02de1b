/*
 * Shows one message at a time in a panel that slides with iTween to m_slideToPosition, waits a
 * per-message duration, and slides back to the position recorded in Awake. Show either displays a
 * message at once or, while m_showing is set, queues persistent requests. The ProcessNotifications
 * coroutine re-sends the head of the queue every second until Show accepts it and removes it. The
 * slide-in callback starts Hide, and the slide-out callback clears m_showing, which frees the
 * panel for the next message. Upgrade offers add purchase and trial buttons, do not hide on their
 * own, and are closed through the shared OnClick handler.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Notification : MonoBehaviour
{
    private static Notification mInstance;
    public static Notification Instance
    {
        get { return mInstance; }
        set { mInstance = value; }
    }

    public UILabel m_label; // reference to the UILabel
    public UISprite m_spriteBackground; // reference to the UISprite

    /// <summary>
    /// True from the moment Show accepts a message until OnCompleteHide runs. While it is true,
    /// Show queues or drops new requests.
    /// </summary>
    private bool m_showing = false;

    public UIButton m_btnUpgradeClose; // reference to the close button
    public UIButton m_btnUpgrade; // reference to the upgrade btn
    public UILabel m_labelUpgrade;
    public UILabel m_labelUpgradeCoinAmount; // reference to the UILabel which displays the coin cost
    public UIButton m_btnUpgradeMoreTries; // reference to the upgrade more tries button
    public UILabel m_labelUpgradeTryCoinAmount;
    public UIButton m_btnUpgradeTry;
    public UILabel m_labelUpgradeTry;

    /// <summary>
    /// Set the first time an upgrade offer is shown or queued. After that, persistent upgrade
    /// requests are refused.
    /// </summary>
    private bool m_hasShownUpgrade = false;

    public UIButton m_btnUpgradeBuild; // reference to the upgrade build button

    public Vector3 m_slideToPosition = Vector3.zero; // the position to tween to
    private Vector3 m_originalPosition = Vector3.zero; // the original position
    public float m_slideSpeed = 1.0f; // the duration of the two tweens in seconds
    public float m_showDuration = 3.0f; // the show duration of the panel before it tweens back
    /// <summary>
    /// Wait used by the next Hide. Show sets it for each message, and the button handlers set it to
    /// 0 so the panel slides back without lingering.
    /// </summary>
    private float m_showDurationStore = 3.0f;

    public string m_spriteNameError = "icon_error";
    public string m_spriteNameSuccess = "icon_success";
    public string m_spriteNameWarning = "icon_warning";

    public enum NotificationStatus
    { 
        ERROR = 0,
        SUCCESS,
        WARNING,
    }

    public enum NotificatoinType
    {
        MESSAGE = 0,
        CLAIM_VC,
        CLAIM_POWERUP,
        CLAIM_LIFE,
    }

    /// <summary>
    /// Holds NotificationMsg entries in arrival order. Only the head is replayed, and Show removes
    /// it once that replay is accepted.
    /// </summary>
    private ArrayList m_notifications = new ArrayList();

    /// <summary>
    /// Compares against the resting position, so this is also true during both slide tweens, not
    /// only while the panel is fully shown.
    /// </summary>
    public bool IsShowing()
    {
        if (m_originalPosition == this.transform.localPosition)
            return false;
        return true;
    }

	private void Awake () 
	{
        // A duplicate destroys its whole GameObject, so only the first instance hooks buttons and
        // runs the queue coroutine.
        if (Notification.Instance != null)
        {
            Destroy(gameObject);
            return;
        }
        Notification.Instance = this;

        m_showDurationStore = m_showDuration;

        // store the original position
        m_originalPosition = transform.localPosition;

        // The purchase and trial buttons start hidden and are turned on per message by Show. The
        // close and build buttons keep their scene state until Show sets them.
        if (m_btnUpgrade)
        {
            UIEventListener.Get(m_btnUpgrade.gameObject).onClick += OnClick;
            m_btnUpgrade.gameObject.SetActive(false);
        }
        if (m_btnUpgradeMoreTries)
        {
            UIEventListener.Get(m_btnUpgradeMoreTries.gameObject).onClick += OnClick;
            m_btnUpgradeMoreTries.gameObject.SetActive(false);
        }
        if (m_btnUpgradeTry)
        {
            UIEventListener.Get(m_btnUpgradeTry.gameObject).onClick += OnClick;
            m_btnUpgradeTry.gameObject.SetActive(false);
        }
        if (m_btnUpgradeClose)
        {
            UIEventListener.Get(m_btnUpgradeClose.gameObject).onClick += OnClick;
        }
        if (m_btnUpgradeBuild)
        {
            UIEventListener.Get(m_btnUpgradeBuild.gameObject).onClick += OnClick;
        }

        StartCoroutine(ProcessNotifications());
	}

    /// <summary>
    /// One handler serves every panel button and picks the action by comparing the clicked object.
    /// Each click plays the button sound and logs the object's name before the action runs.
    /// </summary>
    private void OnClick(GameObject a_obj)
    {
        if (Notification.Instance != this)
            return;

        if (SoundManager.Instance)
            SoundManager.Instance.PlayButtonSound();
        if (StatsController.Instance)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("OnClick", a_obj.name);
            StatsController.Instance.LogEventWithParameters("Game Menu", dict);
        }

        if (m_btnUpgrade && a_obj == m_btnUpgrade.gameObject)
        {
            // The panel is snapped back and m_showing is cleared before the purchase starts, so
            // any notification the purchase raises can show at once instead of being queued.
            m_showDurationStore = 0.0f;
            StartCoroutine(Hide(true));

            if (PurchaseController.Instance)
                PurchaseController.Instance.Purchase(PurchaseController.PackID.ALL, true, PurchaseController.Instance.AllRemainingPacksCoinCost());
        }
        else if (m_btnUpgradeMoreTries && a_obj == m_btnUpgradeMoreTries.gameObject)
        {
            m_showDurationStore = 0.0f;
            StartCoroutine(Hide(true));

            // purchase more tries for the show with coins
            if (PurchaseController.Instance)
                PurchaseController.Instance.Purchase(PurchaseController.PackID.MORE_TRIES_SHOW, true, PurchaseController.Instance.m_productIDMoreTriesShowCost);
        }
        else if (m_btnUpgradeTry && a_obj == m_btnUpgradeTry.gameObject)
        {
            m_showDurationStore = 0.0f;
            // A non-instant Hide with a zero wait starts the slide-back right away. Objects are
            // unlocked only while free trials remain, and one trial is used per click.
            StartCoroutine(Hide());

            if (PurchaseController.Instance && PurchaseController.Instance.HasFreeTrialShowObjectsLeft())
            {
                PurchaseController.Instance.UnlockAllObjectsInMap(true);
                PurchaseController.Instance.UseFreeTrialShowObjects();
            }
        }
        else if (m_btnUpgradeClose && a_obj == m_btnUpgradeClose.gameObject)
        {
            m_showDurationStore = 0.0f;
            StartCoroutine(Hide());
        }
        else if (m_btnUpgradeBuild && a_obj == m_btnUpgradeBuild.gameObject)
        {
            // Opens the link and leaves the panel where it is. Only the other buttons start a
            // hide.
            if (PanelRateApp.Instance)
                Application.OpenURL(PanelRateApp.Instance.m_urlAndroid);
        }
    }

    /// <summary>
    /// A showDuration of -1 means the m_showDuration default. A persistent call made while busy is
    /// queued, and a non-persistent one is dropped. A build request takes priority over an upgrade
    /// request.
    /// </summary>
    public void Show(string a_text, NotificationStatus a_status, float a_showDuration = -1.0f, bool a_showUpgradeBtn = false, bool a_persistant = true, bool a_showUpgradeBuild = false)
    {
        if (Notification.Instance != this)
            return;

        if (!m_showing)
        {
            m_showing = true;

            if (a_showUpgradeBuild)
            {
                if (m_btnUpgradeBuild)
                    m_btnUpgradeBuild.gameObject.SetActive(true);
            }
            else if (a_showUpgradeBtn)
            {
                // The upgrade offer appears at most once per instance. Later new requests are
                // dropped and m_showing is reset so other messages still show.
                if (m_hasShownUpgrade && a_persistant)
                {
                    m_showing = false;
                    return;
                }
                else
                {
                    if (StatsController.Instance)
                    {
                        Dictionary<string, string> dict = new Dictionary<string, string>();
                        dict.Add("Show Pack", "Notification - Unlock All Content");
                        StatsController.Instance.LogEventWithParameters("Purchase", dict);
                    }

                    // update the coin counter
                    if (GameController.Instance)
                        GameController.Instance.ShowCoinsPanel();
                    if (m_labelUpgradeCoinAmount)
                    {
                        if (PurchaseController.Instance)
                            m_labelUpgradeCoinAmount.text = PurchaseController.Instance.AllRemainingPacksCoinCost().ToString();
                    }

                    if (m_btnUpgradeClose)
                        m_btnUpgradeClose.gameObject.SetActive(true);

                    // While free trials remain, the try button replaces the more-tries button. For
                    // example, with 2 trials left the label reads "Bring them back? (2)".
                    // Otherwise the more-tries coin cost is shown.
                    if (PurchaseController.Instance && PurchaseController.Instance.HasFreeTrialShowObjectsLeft() && m_labelUpgradeTry)
                    {
                        m_labelUpgradeTry.text = "Bring them back? ("+ PurchaseController.Instance.GetFreeTrialShowObjects() + ")";
                        if (m_btnUpgradeMoreTries)
                            m_btnUpgradeMoreTries.gameObject.SetActive(false);
                        if (m_btnUpgradeTry)
                            m_btnUpgradeTry.gameObject.SetActive(true);
                    }
                    else
                    {
                        if (m_btnUpgradeMoreTries)
                            m_btnUpgradeMoreTries.gameObject.SetActive(true);
                        if (m_labelUpgradeTryCoinAmount)
                        {
                            if (PurchaseController.Instance)
                                m_labelUpgradeTryCoinAmount.text = PurchaseController.Instance.m_productIDMoreTriesShowCost.ToString();
                        }
                        if (m_btnUpgradeTry)
                            m_btnUpgradeTry.gameObject.SetActive(false);
                    }


                    m_hasShownUpgrade = true;
                    // Clearing m_showing here means a later Show call is not queued. It takes over
                    // the panel at once, even while the upgrade offer is on screen.
                    m_showing = false;
                }
            }
            else
            {
                // Plain messages hide the close and build buttons that an earlier upgrade or build
                // message may have turned on.
                if (m_btnUpgradeClose)
                    m_btnUpgradeClose.gameObject.SetActive(false);
                if (m_btnUpgradeBuild)
                    m_btnUpgradeBuild.gameObject.SetActive(false);
            }

            // An exact match with the -1 sentinel picks the default. Any other value, including 0,
            // is used as given, and 0 starts the slide-back as soon as the slide-in ends.
            if (a_showDuration == -1.0f)
                m_showDurationStore = m_showDuration;
            else
                m_showDurationStore = a_showDuration;

            // set the correct background
            if (m_spriteBackground)
            {
                // The status picks both the sound and the sprite. Nothing changes when the
                // background sprite reference is unset.
                if (a_status == NotificationStatus.ERROR)
                {
                    if (SoundManager.Instance)
                        SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.m_sFXError, this.transform.position);
                    m_spriteBackground.spriteName = m_spriteNameError;
                }
                else if (a_status == NotificationStatus.SUCCESS)
                {
                    if (SoundManager.Instance)
                        SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.m_sFXSuccess, this.transform.position);
                    m_spriteBackground.spriteName = m_spriteNameSuccess;
                }
                else if (a_status == NotificationStatus.WARNING)
                {
                    if (SoundManager.Instance)
                        SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.m_sFXWarning, this.transform.position);
                    m_spriteBackground.spriteName = m_spriteNameWarning;
                }
            }

            // deactive the other close buttons
            if (m_btnUpgrade && m_btnUpgradeMoreTries && m_btnUpgradeTry)
            {
                if (a_showUpgradeBtn)
                {
                    m_btnUpgrade.gameObject.SetActive(true);
                }
                else
                {
                    m_btnUpgrade.gameObject.SetActive(false);
                }
            }

            // set the correct text
            if (m_label)
                m_label.text = a_text;

            // start tweening to the target position
            if (!a_showUpgradeBtn)
                iTween.MoveTo(gameObject, iTween.Hash("name", gameObject.name, "position", m_slideToPosition, "islocal", true, "time", m_slideSpeed, "looptype", iTween.LoopType.none, "easetype", iTween.EaseType.easeOutSine, "oncomplete", "OnCompleteShow", "oncompletetarget", gameObject));
            else
                iTween.MoveTo(gameObject, iTween.Hash("name", gameObject.name, "position", m_slideToPosition, "islocal", true, "time", m_slideSpeed, "looptype", iTween.LoopType.none, "easetype", iTween.EaseType.easeOutSine));

            // Removes the queued entry that ProcessNotifications just re-sent.
            if (!a_persistant && m_notifications.Count > 0)
                m_notifications.RemoveAt(0);
        }
        else
        {
            // When the panel is busy, a non-persistent call does nothing. A replayed queue head
            // therefore stays in place and is retried on the next one-second tick.
            if (a_persistant)
            {
                #region Add the notification to the queue
                bool add = true;

                // An upgrade request is queued at most once. The flag is set at queue time, so
                // later upgrade requests are dropped before they ever display.
                if (a_showUpgradeBtn)
                {
                    if (m_hasShownUpgrade)
                    {
                        add = false;
                    }
                    else
                    {
                        m_hasShownUpgrade = true;
                        add = true;
                    }
                }

                if (add)
                {
                    NotificationMsg msg = new NotificationMsg();
                    msg.m_text = a_text;
                    msg.m_status = a_status;
                    msg.m_showDuration = a_showDuration;
                    msg.m_showUpgradeBtn = a_showUpgradeBtn;

                    m_notifications.Add(msg);
                }
                #endregion
            }
        }
    }

    /// <summary>
    /// iTween calls this by name when the slide-in completes, so the name must match the
    /// "oncomplete" string in Show.
    /// </summary>
    private void OnCompleteShow()
    {
        StartCoroutine(Hide());
    }

    /// <summary>
    /// With a_hideInstantly true, the panel jumps home and resets in the same call with no tween.
    /// Otherwise it waits m_showDurationStore seconds and then slides back.
    /// </summary>
    private IEnumerator Hide(bool a_hideInstantly = false)
    {
        if (a_hideInstantly)
        {
            this.transform.localPosition = m_originalPosition;
            OnCompleteHide();
            yield break;
        }

        yield return new WaitForSeconds(m_showDurationStore);

        iTween.MoveTo(gameObject, iTween.Hash("name", gameObject.name, "position", m_originalPosition, "islocal", true, "time", m_slideSpeed, "looptype", iTween.LoopType.none, "easetype", iTween.EaseType.easeOutSine, "oncomplete", "OnCompleteHide", "oncompletetarget", gameObject));
    }

    /// <summary>
    /// Runs at the end of the slide-back, or directly from an instant Hide. It hides the offer
    /// buttons and clears m_showing, which lets the next queued message through.
    /// </summary>
    private void OnCompleteHide()
    {
        if (m_btnUpgrade)
            m_btnUpgrade.gameObject.SetActive(false);

        if (m_btnUpgradeMoreTries)
            m_btnUpgradeMoreTries.gameObject.SetActive(false);

        if (m_btnUpgradeTry)
            m_btnUpgradeTry.gameObject.SetActive(false);

        m_showing = false;
    }

    /// <summary>
    /// MESSAGE and CLAIM_VC return a_message unchanged. The claim types ignore it and format
    /// a_value as an integer, for example "3" gives "You just received 3 powerup!". int.Parse
    /// throws FormatException for a non-integer value.
    /// </summary>
    public string ProcessMessage(NotificatoinType a_type, string a_value, string a_message)
    {
        string str = string.Empty;

        switch (a_type)
        {
            case NotificatoinType.MESSAGE:
                str = a_message;
                break;

            case NotificatoinType.CLAIM_VC:
                str = a_message;
                break;

            case NotificatoinType.CLAIM_POWERUP:
                str = string.Format("You just received {0} powerup!", int.Parse(a_value));
                break;

            case NotificatoinType.CLAIM_LIFE:
                str = string.Format("You just received {0} life!", int.Parse(a_value));
                break;
        }

        return str;
    }

    /// <summary>
    /// Runs for as long as the coroutine is alive. It only peeks at the head, and removal happens
    /// inside Show when the replay is accepted, so a busy panel simply causes another try a second
    /// later.
    /// </summary>
    private IEnumerator ProcessNotifications()
    {
        while (true)
        {
            yield return new WaitForSeconds(1.0f);
            if (m_notifications.Count > 0)
            {
                // The as cast yields null for any entry that is not a NotificationMsg.
                NotificationMsg notification = m_notifications[0] as NotificationMsg;
                if (notification != null)
                    Show(notification.m_text, notification.m_status, notification.m_showDuration, notification.m_showUpgradeBtn, false);
            }
        }
    }
}

/// <summary>
/// Stores the Show arguments for a queued message. It has no persistent or build flag, so replays
/// always pass persistent false and never request the build button.
/// </summary>
public class NotificationMsg
{
    public string m_text = string.Empty;
    public Notification.NotificationStatus m_status = Notification.NotificationStatus.SUCCESS;
    /// <summary>
    /// Show overwrites this with the caller's value, including the -1 default sentinel.
    /// </summary>
    public float m_showDuration = 3.0f;
    public bool m_showUpgradeBtn;
}
