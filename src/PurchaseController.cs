/*
 * Sells content packs, coin packs and extra tries, either for real money through the GoogleIAB
 * plugin or for in-game coins held by ConstantObj, and keeps the results in EncryptedPlayerPrefs.
 * One PurchaseController survives scene loads. Awake initializes billing, and Start runs
 * ProcessSetupPurchases, which waits for the billing-supported event, queries the store inventory,
 * copies store prices into the price fields and then sets m_arePuchasesReady. Purchase sends a
 * pack either to a coin deduction or to GoogleIAB.purchaseProduct. Both paths end in
 * PurchaseSuccessful, which records packs, unlocks registered list objects, raises unlockPack,
 * credits coins or refills free tries, and each saved write schedules a debounced
 * ConstantObj.UpdateUserData.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// Singleton component: the first copy to wake claims Instance, and every later copy destroys its
/// own GameObject. GetProductIDFromPackID and GetPackIDFromProductID map ten of the PackID values
/// one-to-one onto the const product IDs.
/// </summary>
public class PurchaseController : MonoBehaviour
{
    /// <summary>
    /// Signature of the handlers that PurchaseSuccessful and UnlockAllObjectsInMap invoke once a
    /// content pack becomes unlocked.
    /// </summary>
    public delegate void UnlockPack(PurchaseController.PackID a_packID);

    /// <summary>
    /// The code here compares these values only by name, never by numeric value.
    /// GetPackIDFromProductID returns NONE for an unknown product ID, and VC_PACK_FREE has no
    /// product ID at all.
    /// </summary>
    public enum PackID
    { 
        NONE,
        PACK_1, 
        PACK_2, 
        ALL, 
        PACK_3,
        VC_PACK_1,
        VC_PACK_2,
        VC_PACK_3,
        VC_PACK_4,
        VC_PACK_FREE,
        MORE_TRIES_SHOW,
        MORE_TRIES_USE 
    }

    /// <summary>
    /// Multicast callback raised with PACK_1, PACK_2 or PACK_3 when that pack unlocks. Awake adds
    /// the empty ProcessUnlockPack, so on the singleton the direct invocations never hit a null
    /// delegate, even when nothing else has subscribed.
    /// </summary>
    public PurchaseController.UnlockPack unlockPack;

    /// <summary>
    /// Set in Awake by the first controller. Start, OnEnable and OnDisable do nothing on any
    /// instance that is not this one.
    /// </summary>
    static public PurchaseController Instance { get; set; }

    /// <summary>
    /// Store product IDs, also used as EncryptedPlayerPrefs keys for each pack's purchased flag.
    /// They are const so that ProcessSetupPurchases can use them as switch case labels.
    /// </summary>
    public const string m_productIDPack1 = "twb_pack_1";
    public const string m_productIDPack2 = "twb_pack_2";
    public const string m_productIDPack3 = "twb_pack_3";
    public const string m_productIDUnlockAll = "twb_unlock_all_packs";
    public const string m_productIDMoreTriesShow = "twb_more_tries_show";
    public const string m_productIDMoreTriesUse = "twb_more_tries_use";

    public const string m_productIDVCPack1 = "twb_vc_pack_1";
    public const string m_productIDVCPack2 = "twb_vc_pack_2";
    public const string m_productIDVCPack3 = "twb_vc_pack_3";
    public const string m_productIDVCPack4 = "twb_vc_pack_4";

    /// <summary>
    /// Display names for the four coin packs, returned by GetPackIDName and passed to
    /// PurchaseItemPack.Setup.
    /// </summary>
    public const string m_productIDVCPack1Name = "Handful of Coins";
    public const string m_productIDVCPack2Name = "Bucket of Coins";
    public const string m_productIDVCPack3Name = "Barrel of Coins";
    public const string m_productIDVCPack4Name = "Trailer of Coins";

    /// <summary>
    /// Per-pack settings: display name, the price text shown by ShowPack, whether the store product
    /// is managed, the tint returned by GetPackColor, and the coin price used when the pack is
    /// bought with in-game currency. The price text starts as the inspector default, and
    /// ProcessSetupPurchases overwrites it with the store's price string.
    /// </summary>
    public string m_productIDPack1Name = "Green Pack";
    public string m_productIDPack1DefaultPrice = "0.99";
    /// <summary>
    /// Managed products are delivered as soon as the store reports them. Unmanaged ones are
    /// consumed first and delivered from consumePurchaseSucceededEvent. PurchaseSuccessful also
    /// ignores a repeat delivery of a managed product that is already recorded.
    /// </summary>
    public bool m_productIDPack1Managed = true;
    public Color m_productIDPack1Color = Color.red;
    public int m_productIDPack1DefaultCoins = 750;

    public string m_productIDPack2Name = "Blue Pack";
    public string m_productIDPack2DefaultPrice = "0.99";
    public bool m_productIDPack2Managed = true;
    public Color m_productIDPack2Color = Color.blue;
    public int m_productIDPack2DefaultCoins = 250;

    public string m_productIDPack3Name = "Yellow Pack";
    public string m_productIDPack3DefaultPrice = "1.99";
    public bool m_productIDPack3Managed = true;
    public Color m_productIDPack3Color = Color.gray;
    public int m_productIDPack3DefaultCoins = 1750;

    public string m_productIDUnlockAllName = "Unlock All Content";
    public string m_productIDUnlockAllDefaultPrice = "1.99";
    public bool m_productIDUnlockAllManaged = true;
    /// <summary>
    /// With the defaults, unlocking everything for coins costs the same as buying the three packs
    /// separately: 750 + 250 + 1750 = 2750. AllRemainingPacksCoinCost sums only the packs not yet
    /// bought.
    /// </summary>
    public int m_productIDUnlockAllDefaultCoins = 2750;

    /// <summary>
    /// When true, Awake clears the purchased flags of the three packs on every launch, so they
    /// start locked again.
    /// </summary>
    public bool m_testingLockPacks = false;

    /// <summary>
    /// The two tries products cost coins and default to unmanaged, so a store purchase of either is
    /// consumed before delivery and can be bought again.
    /// </summary>
    public string m_productIDMoreTriesShowName = "More Tries (Restore Objects)";
    public int m_productIDMoreTriesShowCost = 50;
    public bool m_productIDMoreTriesShowManaged = false;

    public string m_productIDMoreTriesUseName = "More Tries (Use Objects)";
    public int m_productIDMoreTriesUseCost = 50;
    public bool m_productIDMoreTriesUseManaged = false;

    /// <summary>
    /// ListItemObjects added by RegisterObject, one list per content pack. UnlockObjects calls
    /// Unlock on each entry when its pack is delivered.
    /// </summary>
    private ArrayList m_pack1Objects = new ArrayList();
    private ArrayList m_pack2Objects = new ArrayList();
    private ArrayList m_pack3Objects = new ArrayList();

    /// <summary>
    /// Optional purchase panels. ShowPack fills in the price and shows them; PurchaseSuccessful
    /// hides them once the matching pack is unlocked.
    /// </summary>
    public PanelPurchase m_panelPurchasePack1;
    public PanelPurchase m_panelPurchasePack2;
    public PanelPurchase m_panelPurchasePack3;

    /// <summary>
    /// Coins credited per unit of each coin pack; PurchaseSuccessful multiplies these by the
    /// delivered quantity.
    /// </summary>
    public int m_productIDVCPack1CoinAmount = 500;
    public int m_productIDVCPack2CoinAmount = 1750;
    public int m_productIDVCPack3CoinAmount = 3000;
    public int m_productIDVCPack4CoinAmount = 5000;

    /// <summary>
    /// Price text for the coin packs. ProcessSetupPurchases replaces it with the store's string,
    /// and SetupPurchaseItemPack shows it.
    /// </summary>
    public string m_productIDVCPack1DefaultPrice = "1.99";
    public string m_productIDVCPack2DefaultPrice = "10.49";
    public string m_productIDVCPack3DefaultPrice = "20.99";
    public string m_productIDVCPack4DefaultPrice = "51.99";

    public bool m_productIDVCPack1Managed = true;
    public bool m_productIDVCPack2Managed = true;
    public bool m_productIDVCPack3Managed = true;
    public bool m_productIDVCPack4Managed = true;

    public int m_processSetupPurchasesAttempts = 3;
    private int m_processSetupPurchasesAttempt = 0;

    /// <summary>
    /// Set only at the end of ProcessSetupPurchases. Real-money purchases are not sent to the store
    /// until both this and m_googleBillingSupported are true.
    /// </summary>
    public bool m_arePuchasesReady = false;

    /// <summary>
    /// Key passed to GoogleIAB.init in Awake, after logging is switched on or off from
    /// m_googleEnableLogging.
    /// </summary>
    public string m_googleIABKey = string.Empty;
    public bool m_googleEnableLogging = false;
    /// <summary>
    /// Written by the billing-supported and billing-not-supported events. ProcessSetupPurchases
    /// keeps waiting until it becomes true.
    /// </summary>
    public bool m_googleBillingSupported = false;

    public int m_unlockLevelCost = 1000;
    /// <summary>
    /// Free-try counts, used as the starting value when nothing is saved yet and as the refill
    /// amount after a tries purchase.
    /// </summary>
    public int m_freeTrialShowObjectsAmount = 5;
    public int m_freeTrialUseObjectsAmount = 5;

    /// <summary>
    /// Currency markers that FilterPriceString removes, in this order.
    /// </summary>
    private string[] m_currencySymbols = new string[] { "$", "$b", "$U", "¢", "£", "¥", "₱", "﷼", "₤", "₭", "₦", "₨", "₩", "₮", "€", "฿", "₡", "៛", "؋", "₴", "₪", "₫", "B/.", "Bs", "BZ$", "C$", "CHF", "ƒ", "Ft", "Gs", "J$", "Kč", "KM", "kn", "kr", "L", "lei", "Ls", "Lt", "MT", "NT$", "P", "p.", "Q", "R", "R$", "RD$", "RM", "Rp", "S", "S/.", "TT$", "Z$", "zł", "ден", "Дин.", "лв", "ман", "руб" };

    /// <summary>
    /// True while a ProcessUpdateUserData coroutine is pending, so further UpdateUserData calls are
    /// absorbed into it.
    /// </summary>
    private bool m_transitioningProcessUpdateUserData = false;

    // GOOGLE IAP
    private List<GooglePurchase> m_purchases;
    /// <summary>
    /// Latest inventory from queryInventorySucceededEvent: owned purchases and store product
    /// details. ProcessSetupPurchases waits for m_skus to be non-null and non-empty before reading
    /// prices.
    /// </summary>
    private List<GoogleSkuInfo> m_skus;

    /// <summary>
    /// Prefab table searched by MapLiveObjectToPrefabObject; it must be assigned before that method
    /// runs.
    /// </summary>
    public ObjectBase[] m_allMapObjects;

    /// <summary>
    /// Each PackID except NONE and VC_PACK_FREE maps to exactly one const product ID. Purchase
    /// treats the empty string from the fallback as unknown and stops.
    /// </summary>
    public string GetProductIDFromPackID(PackID a_packID)
    {
        switch (a_packID)
        {
            case PackID.PACK_1:
                return m_productIDPack1;
            case PackID.PACK_2:
                return m_productIDPack2;
            case PackID.PACK_3:
                return m_productIDPack3;
            case PackID.ALL:
                return m_productIDUnlockAll;
            case PackID.VC_PACK_1:
                return m_productIDVCPack1;
            case PackID.VC_PACK_2:
                return m_productIDVCPack2;
            case PackID.VC_PACK_3:
                return m_productIDVCPack3;
            case PackID.VC_PACK_4:
                return m_productIDVCPack4;
            case PackID.MORE_TRIES_SHOW:
                return m_productIDMoreTriesShow;
            case PackID.MORE_TRIES_USE:
                return m_productIDMoreTriesUse;
        }
        return string.Empty;
    }
    /// <summary>
    /// Coin price of a pack when bought with currency. Coin packs, NONE and VC_PACK_FREE fall
    /// through to 0.
    /// </summary>
    public int GetUnlockVCAmountForPackID(PackID a_packID)
    {
        switch (a_packID)
        {
            case PackID.PACK_1:
                return m_productIDPack1DefaultCoins;
            case PackID.PACK_2:
                return m_productIDPack2DefaultCoins;
            case PackID.PACK_3:
                return m_productIDPack3DefaultCoins;
            case PackID.ALL:
                return m_productIDUnlockAllDefaultCoins;
            case PackID.MORE_TRIES_SHOW:
                return m_productIDMoreTriesShowCost;
            case PackID.MORE_TRIES_USE:
                return m_productIDMoreTriesUseCost;
        }
        return 0;
    }
    /// <summary>
    /// Display name used for analytics, notifications and messages. NONE and VC_PACK_FREE give an
    /// empty string.
    /// </summary>
    public string GetPackIDName(PackID a_packID)
    {
        switch (a_packID)
        {
            case PackID.PACK_1:
                return m_productIDPack1Name;
            case PackID.PACK_2:
                return m_productIDPack2Name;
            case PackID.PACK_3:
                return m_productIDPack3Name;
            case PackID.ALL:
                return m_productIDUnlockAllName;
            case PackID.VC_PACK_1:
                return m_productIDVCPack1Name;
            case PackID.VC_PACK_2:
                return m_productIDVCPack2Name;
            case PackID.VC_PACK_3:
                return m_productIDVCPack3Name;
            case PackID.VC_PACK_4:
                return m_productIDVCPack4Name;
            case PackID.MORE_TRIES_SHOW:
                return m_productIDMoreTriesShowName;
            case PackID.MORE_TRIES_USE:
                return m_productIDMoreTriesUseName;
        }
        return string.Empty;
    }
    /// <summary>
    /// Inverse of GetProductIDFromPackID, using ordinal string equality. Anything else, including
    /// store IDs outside this list, yields NONE.
    /// </summary>
    public PackID GetPackIDFromProductID(string a_productID)
    {
        if (a_productID == m_productIDPack1)
            return PackID.PACK_1;
        else if (a_productID == m_productIDPack2)
            return PackID.PACK_2;
        else if (a_productID == m_productIDPack3)
            return PackID.PACK_3;
        else if (a_productID == m_productIDUnlockAll)
            return PackID.ALL;
        else if (a_productID == m_productIDVCPack1)
            return PackID.VC_PACK_1;
        else if (a_productID == m_productIDVCPack2)
            return PackID.VC_PACK_2;
        else if (a_productID == m_productIDVCPack3)
            return PackID.VC_PACK_3;
        else if (a_productID == m_productIDVCPack4)
            return PackID.VC_PACK_4;
        else if (a_productID == m_productIDMoreTriesShow)
            return PackID.MORE_TRIES_SHOW;
        else if (a_productID == m_productIDMoreTriesUse)
            return PackID.MORE_TRIES_USE;
        else
            return PackID.NONE;
    }
    /// <summary>
    /// Looks up the managed flag for a known product ID. Unknown IDs count as managed, so
    /// purchaseSucceededEvent hands them straight to PurchaseSuccessful instead of consuming them.
    /// </summary>
    public bool IsProductIDManaged(string a_productID)
    {
        if (a_productID == m_productIDPack1)
            return m_productIDPack1Managed;
        else if (a_productID == m_productIDPack2)
            return m_productIDPack2Managed;
        else if (a_productID == m_productIDPack3)
            return m_productIDPack3Managed;
        else if (a_productID == m_productIDUnlockAll)
            return m_productIDUnlockAllManaged;
        else if (a_productID == m_productIDVCPack1)
            return m_productIDVCPack1Managed;
        else if (a_productID == m_productIDVCPack2)
            return m_productIDVCPack2Managed;
        else if (a_productID == m_productIDVCPack3)
            return m_productIDVCPack3Managed;
        else if (a_productID == m_productIDVCPack4)
            return m_productIDVCPack4Managed;
        else if (a_productID == m_productIDMoreTriesShow)
            return m_productIDMoreTriesShowManaged;
        else if (a_productID == m_productIDMoreTriesUse)
            return m_productIDMoreTriesUseManaged;
        else
            return true;
    }
    /// <summary>
    /// Adds the coin price of each content pack not yet recorded as bought. With the defaults and
    /// only PACK_2 owned, the result is 750 + 1750 = 2500; with all three owned it returns 0.
    /// </summary>
    public int AllRemainingPacksCoinCost()
    { 
        int coinAmount = 0;
        if (!IsPurchased(PackID.PACK_1))
            coinAmount += m_productIDPack1DefaultCoins;
        if (!IsPurchased(PackID.PACK_2))
            coinAmount += m_productIDPack2DefaultCoins;
        if (!IsPurchased(PackID.PACK_3))
            coinAmount += m_productIDPack3DefaultCoins;
        return coinAmount;
    }
    /// <summary>
    /// Unity's object truth test skips null or destroyed objects, and PackIDs other than the three
    /// content packs are ignored. Nothing removes entries, so an object registered twice is
    /// unlocked twice.
    /// </summary>
    public void RegisterObject(PackID a_packID, ListItemObject a_obj)
    {
        if (a_obj)
        {
            switch (a_packID)
            {
                case PackID.PACK_1:
                    m_pack1Objects.Add(a_obj);
                    break;
                case PackID.PACK_2:
                    m_pack2Objects.Add(a_obj);
                    break;
                case PackID.PACK_3:
                    m_pack3Objects.Add(a_obj);
                    break;
            }
        }
    }
    /// <summary>
    /// Gives a scene object the m_id of the first prefab in m_allMapObjects whose PrefabIdentifier
    /// ClassId matches its own. If either side lacks a PrefabIdentifier, or nothing matches, m_id
    /// is left unchanged.
    /// </summary>
    public void MapLiveObjectToPrefabObject(ObjectBase a_liveObj)
    {
        for (int i = 0; i < m_allMapObjects.Length; i++)
        {
            ObjectBase prefabObj = m_allMapObjects[i];
            if (prefabObj.GetComponent<PrefabIdentifier>() &&
                a_liveObj.GetComponent<PrefabIdentifier>() &&
                prefabObj.GetComponent<PrefabIdentifier>().ClassId == a_liveObj.GetComponent<PrefabIdentifier>().ClassId)
            {
                if (ConstantObj.Instance.m_debug)
                    print("liveObj ( " + a_liveObj.name + " linked to prefab ID: " + prefabObj.m_id);
                // Because the loop stops at the first match, a duplicate ClassId later in the
                // table is never used.
                a_liveObj.m_id = prefabObj.m_id;
                break;
            }
        }
    }
    /// <summary>
    /// Unlocks every registered object of one pack. Entries are cast back from the untyped
    /// ArrayList and tested for truth, which skips objects destroyed since registration. This
    /// method does not handle the unlock-all ID; PurchaseSuccessful calls it once per pack instead.
    /// </summary>
    private void UnlockObjects(string a_productID)
    {
        if (a_productID == m_productIDPack1)
        {
            for (int i = 0; i < m_pack1Objects.Count; i++)
            {
                ListItemObject loi = m_pack1Objects[i] as ListItemObject;
                if (loi)
                    loi.Unlock();
            }
        }
        else if (a_productID == m_productIDPack2)
        {
            for (int i = 0; i < m_pack2Objects.Count; i++)
            {
                ListItemObject loi = m_pack2Objects[i] as ListItemObject;
                if (loi)
                    loi.Unlock();
            }
        }
        else if (a_productID == m_productIDPack3)
        {
            for (int i = 0; i < m_pack3Objects.Count; i++)
            {
                ListItemObject loi = m_pack3Objects[i] as ListItemObject;
                if (loi)
                    loi.Unlock();
            }
        }
    }
    /// <summary>
    /// Tint for the three content packs; anything else gets white.
    /// </summary>
    public Color GetPackColor(PackID a_packID)
    {
        switch (a_packID)
        {
            case PackID.PACK_1:
                return m_productIDPack1Color;
            case PackID.PACK_2:
                return m_productIDPack2Color;
            case PackID.PACK_3:
                return m_productIDPack3Color;
        }
        return Color.white;
    }
    /// <summary>
    /// Appends an ID to a saved list kept as keys UnlockID0, UnlockID1, … plus UnlockIDCount. With
    /// a count of 2, the ID is written to UnlockID2 and the count becomes 3. No duplicate check is
    /// made, and the lookups stop at the first copy.
    /// </summary>
    public void UnlockListItemObject(int a_id)
    {
        int index = GetUnlockIDCount();
        EncryptedPlayerPrefs.SetInt("UnlockID" + GetUnlockIDCount(), a_id);
        SetUnlockIDCount(index + 1);
        if (SoundManager.Instance)
            SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.m_sFXUnlock, transform.position);
        if (ConstantObj.Instance.m_debug)
            print("ID unlocked SAVE: " + a_id);
    }
    /// <summary>
    /// Number of IDs stored by UnlockListItemObject; 0 when nothing has been unlocked.
    /// </summary>
    public int GetUnlockIDCount()
    {
        return EncryptedPlayerPrefs.GetInt("UnlockIDCount", 0);
    }
    private void SetUnlockIDCount(int a_count)
    {
        EncryptedPlayerPrefs.SetInt("UnlockIDCount", a_count);
    }
    /// <summary>
    /// Reads one slot of the unlock list; an unwritten slot returns the default 0.
    /// </summary>
    public int GetUnlockID(int a_index)
    {
        return EncryptedPlayerPrefs.GetInt("UnlockID" + a_index, 0);
    }
    /// <summary>
    /// Linear scan of the unlock list for the prefab's m_id, stopping at the first hit. For slots
    /// holding 12, 40 and 7, checking 40 returns true at index 1. An empty list returns false
    /// without reading any slot.
    /// </summary>
    public bool CheckIfListItemObjectIsUnlocked(ObjectBase a_prefab)
    {
        int unlockCount = GetUnlockIDCount();
        for (int i = 0; i < unlockCount; i++)
        {
            if (a_prefab.m_id == EncryptedPlayerPrefs.GetInt("UnlockID" + i, 0))
            {
                if (ConstantObj.Instance.m_debug)
                    print("Is unlocked: " + a_prefab.m_id);
                return true;
            }
        }
        if (ConstantObj.Instance.m_debug)
            print("Is locked: " + a_prefab.m_id);
        return false;
    }
    /// <summary>
    /// Same scan as the ObjectBase overload, keyed by a raw ID.
    /// </summary>
    public bool CheckIfListItemObjectIsUnlocked(int a_id)
    {
        int unlockCount = GetUnlockIDCount();
        for (int i = 0; i < unlockCount; i++)
        {
            if (a_id == EncryptedPlayerPrefs.GetInt("UnlockID" + i, 0))
            {
                if (ConstantObj.Instance.m_debug)
                    print("ID unlocked: " + a_id);
                return true;
            }
        }
        if (ConstantObj.Instance.m_debug)
            print("ID NOT unlocked: " + a_id);
        return false;
    }
    
    /// <summary>
    /// Overwrites the saved count of free show tries and schedules a user-data sync.
    /// </summary>
    public void SetFreeTrialShowObjects(int a_amount)
    {
        EncryptedPlayerPrefs.SetInt("FreeTrialShowObjects", a_amount);
        UpdateUserData();
    }
    /// <summary>
    /// Decrements the saved count with no lower bound. From the default 5 it writes 4; at 0 it
    /// writes -1, which HasFreeTrialShowObjectsLeft still reports as none left.
    /// </summary>
    public void UseFreeTrialShowObjects()
    {
        EncryptedPlayerPrefs.SetInt("FreeTrialShowObjects", GetFreeTrialShowObjects() - 1);
        UpdateUserData();
    }
    /// <summary>
    /// An unset key falls back to m_freeTrialShowObjectsAmount, so by default a new player starts
    /// with 5.
    /// </summary>
    public int GetFreeTrialShowObjects()
    {
        return EncryptedPlayerPrefs.GetInt("FreeTrialShowObjects", m_freeTrialShowObjectsAmount);
    }
    /// <summary>
    /// True only while the count is at least 1.
    /// </summary>
    public bool HasFreeTrialShowObjectsLeft()
    {
        if (GetFreeTrialShowObjects() <= 0)
            return false;
        return true;
    }
    /// <summary>
    /// The use tries follow the same pattern as the show tries, under a separate key and defaulting
    /// to m_freeTrialUseObjectsAmount.
    /// </summary>
    public void SetFreeTrialUseObjects(int a_amount)
    {
        EncryptedPlayerPrefs.SetInt("FreeTrialUseObjects", a_amount);
        UpdateUserData();
    }
    public void UseFreeTrialUseObjects()
    {
        EncryptedPlayerPrefs.SetInt("FreeTrialUseObjects", GetFreeTrialUseObjects() - 1);
        UpdateUserData();
    }
    public int GetFreeTrialUseObjects()
    {
        return EncryptedPlayerPrefs.GetInt("FreeTrialUseObjects", m_freeTrialUseObjectsAmount);
    }
    public bool HasFreeTrialUseObjectsLeft()
    {
        if (GetFreeTrialUseObjects() <= 0)
            return false;
        return true;
    }
    
    /// <summary>
    /// Stores 1 or 0 under the product ID itself and schedules a user-data sync. HasPurchased reads
    /// back only an exact 1 as bought.
    /// </summary>
    public void RecordPurchased(string a_productID, bool a_purchased)
    {
        if (a_purchased)
            EncryptedPlayerPrefs.SetInt(a_productID, 1);
        else
            EncryptedPlayerPrefs.SetInt(a_productID, 0);
        UpdateUserData();
    }
    /// <summary>
    /// A missing key counts as not purchased.
    /// </summary>
    private bool HasPurchased(string a_productID)
    {
        if (EncryptedPlayerPrefs.GetInt(a_productID, 0) == 1)
            return true;
        return false;
    }
    /// <summary>
    /// PurchaseSuccessful records the three content packs one by one, even for an unlock-all
    /// purchase, so this answer is kept up to date only for PACK_1 to PACK_3.
    /// </summary>
    public bool IsPurchased(PackID a_packID)
    {
        return HasPurchased(GetProductIDFromPackID(a_packID));
    }

    /// <summary>
    /// Opens the matching panel with the current price text: the store price once
    /// ProcessSetupPurchases has run, the inspector default before that. The analytics event is
    /// logged for any PackID, even one with no panel.
    /// </summary>
    public void ShowPack(PurchaseController.PackID a_packID)
    {
        switch (a_packID)
        {
            case PackID.PACK_1:
                if (m_panelPurchasePack1)
                {
                    m_panelPurchasePack1.SetPrice(m_productIDPack1DefaultPrice);
                    m_panelPurchasePack1.Show();
                }
                break;
            case PackID.PACK_2:
                if (m_panelPurchasePack2)
                {
                    m_panelPurchasePack2.SetPrice(m_productIDPack2DefaultPrice);
                    m_panelPurchasePack2.Show();
                }
                break;
            case PackID.PACK_3:
                if (m_panelPurchasePack3)
                {
                    m_panelPurchasePack3.SetPrice(m_productIDPack3DefaultPrice);
                    m_panelPurchasePack3.Show();
                }
                break;
        }
        if (StatsController.Instance)
        {
            Dictionary<string, string> cDic = new Dictionary<string, string>();
            cDic.Add("Show Pack", GetPackIDName(a_packID));
            StatsController.Instance.LogEventWithParameters("Purchase", cDic);
        }
    }

    /// <summary>
    /// Strips every occurrence of each currency marker from a price string, working through the
    /// array in order; for example "€1,99" becomes "1,99".
    /// </summary>
    private string FilterPriceString(string a_priceStr)
    {
        for ( int i = 0; i < m_currencySymbols.Length; i++ )
        {
            a_priceStr = a_priceStr.Replace(m_currencySymbols[i], string.Empty);
        }
        return a_priceStr;
    }

    /// <summary>
    /// Destroys the whole GameObject. OnDisable then unsubscribes the billing handlers, because
    /// this object is still Instance.
    /// </summary>
    public void Kill()
    {
        Destroy(gameObject);
    }

    void Awake()
    {
        // A second controller removes itself here, before billing init and before the delegate
        // subscription.
        if (Instance != null)
        {
            // Destroy Manager, we already have one
            Destroy(gameObject);
            return;
        }
        Instance = this;
        // Keeps the controller alive across scene loads.
        DontDestroyOnLoad(this);

        if ( m_testingLockPacks )
        {
            RecordPurchased(m_productIDPack1, false);
            RecordPurchased(m_productIDPack2, false);
            RecordPurchased(m_productIDPack3, false);
        }

        GoogleIAB.enableLogging(m_googleEnableLogging);
        GoogleIAB.init(m_googleIABKey);

        // Subscribes the no-op handler so that unlockPack is never null on the singleton.
        unlockPack += new UnlockPack(ProcessUnlockPack);
    }
    /// <summary>
    /// Default no-op subscriber to unlockPack.
    /// </summary>
    void ProcessUnlockPack(PurchaseController.PackID a_packID)
    {
    }
    /// <summary>
    /// By the time Start runs, OnEnable has already subscribed the billing handlers that
    /// ProcessSetupPurchases waits on.
    /// </summary>
    void Start()
    {
        if (Instance != this)
            return;
        SetupPurchases();
    }
    /// <summary>
    /// Starts buying a pack. With a_purchaseWithCurrency, the caller's coin cost is charged through
    /// ConstantObj and delivery is immediate. Otherwise the request goes to the store, and delivery
    /// happens later in the purchase callbacks. The coin cost comes from the caller, not from
    /// GetUnlockVCAmountForPackID.
    /// </summary>
    public void Purchase(PackID a_packID, bool a_purchaseWithCurrency = false, int a_currencyCost = 0)
    {
        string productID = GetProductIDFromPackID(a_packID);
        string packName = GetPackIDName(a_packID);
        // NONE and VC_PACK_FREE have no product ID and stop here.
        if(productID == string.Empty)
        {
            if(ConstantObj.Instance.m_debug)
                print("no product id");
            return;
        }

        if (StatsController.Instance)
        {
            if (a_purchaseWithCurrency)
            {
                Dictionary<string, string> cDic = new Dictionary<string, string>();
                cDic.Add("Attempt to Purchase VC", packName);
                StatsController.Instance.LogEventWithParameters("Purchase", cDic);
            }
            else
            {
                Dictionary<string, string> cDic = new Dictionary<string, string>();
                cDic.Add("Attempt to Purchase", packName);
                StatsController.Instance.LogEventWithParameters("Purchase", cDic);
            }
        }

        if (a_purchaseWithCurrency)
        {
            if (ConstantObj.Instance)
            {
                // Coins are taken before delivery. If CanPurchase fails, nothing is charged and
                // the player is told how many coins are needed: through GameController when
                // present, otherwise in a 3-second Notification. The cost is formatted with digit
                // grouping, so 2750 shows as 2,750 where the culture groups with commas.
                if (ConstantObj.Instance.CanPurchase(a_currencyCost))
                {
                    ConstantObj.Instance.RemoveCurrency(a_currencyCost);
                    PurchaseSuccessful(productID, 1, true);
                    
                }
                else
                {
                    Dictionary<string, string> cDic = new Dictionary<string, string>();
                    cDic.Add("Purchase VC Unsuccessful", packName);
                    StatsController.Instance.LogEventWithParameters("Purchase", cDic);
                    
                    if (GameController.Instance)
                        GameController.Instance.DisplayInvalidPurchase(a_currencyCost, packName);
                    else
                    {
                        if (Notification.Instance)
                            Notification.Instance.Show("You need " + string.Format("{0:###,###,##0}", a_currencyCost) + " coins to buy " + packName, Notification.NotificationStatus.ERROR, 3f);
                    }
                }
            }
        }
        else
        {
            if (ConstantObj.Instance.m_debug)
            {
                print("$$$->productID: " + productID);
                print("$$$->m_arePuchasesReady: " + m_arePuchasesReady);
                print("$$$->m_googleBillingSupported: " + m_googleBillingSupported);
            }
            // Otherwise the call ends here with only the debug prints, and nothing is queued for
            // later.
            if (m_arePuchasesReady && m_googleBillingSupported)
            {
                Debug.Log("preparing to purchase product: " + productID);
                GoogleIAB.purchaseProduct(productID);
            }
        }
    }
    /// <summary>
    /// Delivers a product after payment, whether from coin purchases, store callbacks or replayed
    /// inventory. Content packs are recorded before their objects are unlocked and unlockPack is
    /// raised, so handlers that call IsPurchased already see them as bought. Coin packs credit
    /// amount × quantity; for example VC_PACK_2 with quantity 2 adds 1750 × 2 = 3500 coins. Tries
    /// products reset the saved count to the configured amount rather than adding to it.
    /// </summary>
    public void PurchaseSuccessful(string a_productID, int a_quantity = 1, bool a_showNotifications = true)
    {
        // A managed product already recorded as bought is ignored, which makes inventory replays
        // harmless for the content packs. RecordPurchased is called here only for the three
        // content packs, so this check does not filter repeat deliveries of other products.
        if (HasPurchased(a_productID) && IsProductIDManaged(a_productID))
            return;
        // The first delivery of any product sets the saved HasMadeAPurchase flag.
        if(!HasMadeAPurchase())
            PurchaseMade(true);

        Dictionary<string, string> cDic = new Dictionary<string, string>();
        cDic.Add("Purchase Successful", GetPackIDName(GetPackIDFromProductID(a_productID)));
        StatsController.Instance.LogEventWithParameters("Purchase", cDic);
        
        if (a_productID == m_productIDPack1)
        {
            if (Notification.Instance && a_showNotifications)
                Notification.Instance.Show(m_productIDPack1Name + " has been unlocked", Notification.NotificationStatus.SUCCESS);
            RecordPurchased(a_productID, true);
            UnlockObjects(a_productID);

            // Raised after the record and unlock, with the PackID converted back from the product
            // ID.
            unlockPack(GetPackIDFromProductID(a_productID));

            if (m_panelPurchasePack1)
                m_panelPurchasePack1.Hide(true);
        }
        if (a_productID == m_productIDPack2)
        {
            if (Notification.Instance && a_showNotifications)
                Notification.Instance.Show(m_productIDPack2Name + " has been unlocked", Notification.NotificationStatus.SUCCESS);
            RecordPurchased(a_productID, true);
            UnlockObjects(a_productID);

            unlockPack(GetPackIDFromProductID(a_productID));

            if (m_panelPurchasePack2)
                m_panelPurchasePack2.Hide(true);
        }
        if (a_productID == m_productIDPack3)
        {
            if (Notification.Instance && a_showNotifications)
                Notification.Instance.Show(m_productIDPack3Name + " has been unlocked", Notification.NotificationStatus.SUCCESS);
            RecordPurchased(a_productID, true);
            UnlockObjects(a_productID);
            
            unlockPack(GetPackIDFromProductID(a_productID));
            
            if (m_panelPurchasePack3)
                m_panelPurchasePack3.Hide(true);
        }
        // Unlock-all records and unlocks each content pack separately, and ALL itself is never
        // recorded. UnlockAllObjectsInMap raises unlockPack for all three packs.
        if (a_productID == m_productIDUnlockAll)
        {
            RecordPurchased(m_productIDPack1, true);
            RecordPurchased(m_productIDPack2, true);
            RecordPurchased(m_productIDPack3, true);
            UnlockObjects(m_productIDPack1);
            UnlockObjects(m_productIDPack2);
            UnlockObjects(m_productIDPack3);
            UnlockAllObjectsInMap(a_showNotifications);
            if (Notification.Instance && a_showNotifications)
                Notification.Instance.Show(m_productIDUnlockAllName + " successfully purchased", Notification.NotificationStatus.SUCCESS);
            if (m_panelPurchasePack1)
                m_panelPurchasePack1.Hide(true);
            if (m_panelPurchasePack2)
                m_panelPurchasePack2.Hide(true);
            if (m_panelPurchasePack3)
                m_panelPurchasePack3.Hide(true);
        }
        // Plays for every product that gets past the early return, coins and tries included, when
        // a_showNotifications is true.
        if (SoundManager.Instance && a_showNotifications)
            SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.m_sFXUnlock, transform.position);

        // Coin credit is skipped when there is no ConstantObj. The coin-pack messages show the
        // per-unit amount and appear whatever a_showNotifications is.
        if ( a_productID == m_productIDVCPack1 )
        {
            if (ConstantObj.Instance)
                ConstantObj.Instance.PurchaseCurrency(m_productIDVCPack1CoinAmount * a_quantity);
            if (Notification.Instance)
                Notification.Instance.Show(string.Format("{0:###,###,##0}", m_productIDVCPack1CoinAmount) + " coins has been credited to your account", Notification.NotificationStatus.SUCCESS);
        }
        if (a_productID == m_productIDVCPack2)
        {
            if (ConstantObj.Instance)
                ConstantObj.Instance.PurchaseCurrency(m_productIDVCPack2CoinAmount * a_quantity);
            if (Notification.Instance)
                Notification.Instance.Show(string.Format("{0:###,###,##0}", m_productIDVCPack2CoinAmount) + " coins has been credited to your account", Notification.NotificationStatus.SUCCESS);
        }
        if (a_productID == m_productIDVCPack3)
        {
            if (ConstantObj.Instance)
                ConstantObj.Instance.PurchaseCurrency(m_productIDVCPack3CoinAmount * a_quantity);
            if (Notification.Instance)
                Notification.Instance.Show(string.Format("{0:###,###,##0}", m_productIDVCPack3CoinAmount) + " coins has been credited to your account", Notification.NotificationStatus.SUCCESS);
        }
        if (a_productID == m_productIDVCPack4)
        {
            if (ConstantObj.Instance)
                ConstantObj.Instance.PurchaseCurrency(m_productIDVCPack4CoinAmount * a_quantity);
            if (Notification.Instance)
                Notification.Instance.Show(string.Format("{0:###,###,##0}", m_productIDVCPack4CoinAmount) + " coins has been credited to your account", Notification.NotificationStatus.SUCCESS);
        }
        
        // A tries purchase overwrites the saved count, so buying with 2 left resets it to 5 by
        // default, not 7.
        if (a_productID == m_productIDMoreTriesShow)
        {
            SetFreeTrialShowObjects(m_freeTrialShowObjectsAmount);
            if (Notification.Instance)
                Notification.Instance.Show( m_productIDMoreTriesShowName + " restored. " + m_freeTrialShowObjectsAmount + " free tries remaining.", Notification.NotificationStatus.SUCCESS);
        }
        if (a_productID == m_productIDMoreTriesUse)
        {
            SetFreeTrialUseObjects(m_freeTrialUseObjectsAmount);
            if (Notification.Instance)
                Notification.Instance.Show(m_productIDMoreTriesUseName + " restored. " + m_freeTrialUseObjectsAmount + " free tries remaining.", Notification.NotificationStatus.SUCCESS);
        }
    }
    /// <summary>
    /// Raises unlockPack once for each content pack, in pack order. It records no purchase, so on
    /// its own this unlock is not saved.
    /// </summary>
    public void UnlockAllObjectsInMap(bool a_playSound = false)
    {
        unlockPack(GetPackIDFromProductID(m_productIDPack1));
        unlockPack(GetPackIDFromProductID(m_productIDPack2));
        unlockPack(GetPackIDFromProductID(m_productIDPack3));

        if (SoundManager.Instance && a_playSound)
            SoundManager.Instance.PlayClipAtPoint(SoundManager.Instance.m_sFXUnlock, transform.position);
    }

    /// <summary>
    /// Fills a coin-pack shop entry with its price text, coin amount and name; other PackIDs leave
    /// the entry untouched.
    /// </summary>
    public void SetupPurchaseItemPack(PurchaseItemPack a_pIP)
    {
        switch (a_pIP.m_packID)
        {
            case PurchaseController.PackID.VC_PACK_1:
                a_pIP.Setup(m_productIDVCPack1DefaultPrice, m_productIDVCPack1CoinAmount, m_productIDVCPack1Name);
                break;
            case PurchaseController.PackID.VC_PACK_2:
                a_pIP.Setup(m_productIDVCPack2DefaultPrice, m_productIDVCPack2CoinAmount, m_productIDVCPack2Name);
                break;
            case PurchaseController.PackID.VC_PACK_3:
                a_pIP.Setup(m_productIDVCPack3DefaultPrice, m_productIDVCPack3CoinAmount, m_productIDVCPack3Name);
                break;
            case PurchaseController.PackID.VC_PACK_4:
                a_pIP.Setup(m_productIDVCPack4DefaultPrice, m_productIDVCPack4CoinAmount, m_productIDVCPack4Name);
                break;
        }
    }
    
    /// <summary>
    /// Debounces syncs: the first call starts a coroutine, and later calls are absorbed until it
    /// finishes. For example, Awake with m_testingLockPacks makes three RecordPurchased calls in a
    /// row, which produce a single ConstantObj.UpdateUserData about one second later.
    /// </summary>
    public void UpdateUserData()
    {
        if(m_transitioningProcessUpdateUserData == false)
        {
            m_transitioningProcessUpdateUserData = true;
            StartCoroutine(ProcessUpdateUserData());
        }
    }

    private IEnumerator ProcessUpdateUserData()
    {
        // The delay lets a burst of writes land before the single sync.
        yield return new WaitForSeconds(1.0f);

        if (ConstantObj.Instance)
            ConstantObj.Instance.UpdateUserData();

        // The flag is cleared one frame after the sync, so a call made during that frame is still
        // absorbed.
        yield return null;

        m_transitioningProcessUpdateUserData = false;
    }

    /// <summary>
    /// RestorePurchases also uses this; each call starts another coroutine and bumps the attempt
    /// counter.
    /// </summary>
    public void SetupPurchases()
    {
        StartCoroutine(ProcessSetupPurchases());
    }

    /// <summary>
    /// Waits until billing is reported supported, queries the store for the eight content and coin
    /// products, then waits for queryInventorySucceededEvent to fill m_skus and copies each
    /// returned price into its price field. If billing never becomes supported, or the query
    /// returns no products, the coroutine keeps waiting one frame at a time.
    /// </summary>
    IEnumerator ProcessSetupPurchases()
    {
        m_processSetupPurchasesAttempt++;

        if (ConstantObj.Instance.m_debug)
            print("$$$ -> ProcessSetupPurchases Attempt " + m_processSetupPurchasesAttempt);

        while (m_googleBillingSupported == false)
        {
            yield return null;
        }

        if (ConstantObj.Instance.m_debug)
            print("$$$ -> google billing supported");

        // Get a list of your available inventory items
        string[] skus = new string[]{
            m_productIDPack1,
            m_productIDPack2,
            m_productIDPack3,
            m_productIDUnlockAll,
            m_productIDVCPack1,
            m_productIDVCPack2,
            m_productIDVCPack3,
            m_productIDVCPack4,
        };

        // The result arrives asynchronously: success fills m_skus and replays owned purchases,
        // while failure re-issues the same query.
        GoogleIAB.queryInventory(skus);

        // On a repeat run, an m_skus left by an earlier query ends this wait at once, so prices
        // come from that earlier list.
        while (m_skus == null || m_skus.Count <= 0)
        {
            yield return null;
        }

        if (ConstantObj.Instance.m_debug)
            print("$$$ -> before pricing ");

        for (int i = 0; i < m_skus.Count; i++)
        {
            GoogleSkuInfo product = m_skus[i];

            if (ConstantObj.Instance.m_debug)
                print("$$$ -> preparing to setup product " + product.productId);

            Debug.Log("preparing to setup product: " + product.price);
            // Store price strings are stored as returned, currency symbol included, and IDs not
            // listed here are ignored.
            switch (product.productId)
            {
                case m_productIDPack1:
                    m_productIDPack1DefaultPrice = product.price;
                    if (ConstantObj.Instance.m_debug)
                        print("$$$ -> product.price " + product.price);
                    break;
                case m_productIDPack2:
                    m_productIDPack2DefaultPrice = product.price;
                    if (ConstantObj.Instance.m_debug)
                        print("$$$ -> product.price " + product.price);
                    break;
                case m_productIDPack3:
                    m_productIDPack3DefaultPrice = product.price;
                    if (ConstantObj.Instance.m_debug)
                        print("$$$ -> product.price " + product.price);
                    break;
                case m_productIDUnlockAll:
                    m_productIDUnlockAllDefaultPrice = product.price;
                    if (ConstantObj.Instance.m_debug)
                        print("$$$ -> product.price " + product.price);
                    break;
                case m_productIDVCPack1:
                    m_productIDVCPack1DefaultPrice = product.price;
                    if (ConstantObj.Instance.m_debug)
                        print("$$$ -> product.price " + product.price);
                    break;
                case m_productIDVCPack2:
                    m_productIDVCPack2DefaultPrice = product.price;
                    if (ConstantObj.Instance.m_debug)
                        print("$$$ -> product.price " + product.price);
                    break;
                case m_productIDVCPack3:
                    m_productIDVCPack3DefaultPrice = product.price;
                    if (ConstantObj.Instance.m_debug)
                        print("$$$ -> product.price " + product.price);
                    break;
                case m_productIDVCPack4:
                    m_productIDVCPack4DefaultPrice = product.price;
                    if (ConstantObj.Instance.m_debug)
                        print("$$$ -> product.price " + product.price);
                    break;
            }
        }

        if (ConstantObj.Instance.m_debug)
            print("$$$ -> m_arePuchasesReady TRUE");

        // From this point on, Purchase sends real-money requests to the store.
        m_arePuchasesReady = true;

        yield return null;
    }

    /// <summary>
    /// Stores the flag as 1 or 0; HasMadeAPurchase treats any nonzero value as true.
    /// </summary>
    public void SetHasMadeAPurchase(bool a_value)
    {
        if (a_value)
            EncryptedPlayerPrefs.SetInt("HasMadeAPurchase", 1);
        else
            EncryptedPlayerPrefs.SetInt("HasMadeAPurchase", 0);
    }
    public bool HasMadeAPurchase()
    {
        int v = EncryptedPlayerPrefs.GetInt("HasMadeAPurchase", 0);
        if (v == 0)
            return false;
        return true;
    }
    /// <summary>
    /// Writes the saved flag through SetHasMadeAPurchase; PurchaseSuccessful calls this on the
    /// first delivery.
    /// </summary>
    public void PurchaseMade(bool a_updateServer)
    {
        SetHasMadeAPurchase(true);
    }

    /// <summary>
    /// Subscribes the billing handlers only on the singleton, so a duplicate that is about to be
    /// destroyed never receives store events.
    /// </summary>
    void OnEnable()
    {
        if (Instance != this)
            return;
        
        // Listen to all events for illustration purposes
        GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent += queryInventoryFailedEvent;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += purchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent += purchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent += consumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent += consumePurchaseFailedEvent;
    }

    /// <summary>
    /// Mirrors OnEnable, so the handlers are removed whenever the singleton is disabled or
    /// destroyed, and added back if it is enabled again.
    /// </summary>
    void OnDisable()
    {
        if (Instance != this)
            return;
        
        // Remove all event handlers
        GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
        GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
        GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
        GoogleIABManager.queryInventoryFailedEvent -= queryInventoryFailedEvent;
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= purchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
        GoogleIABManager.purchaseFailedEvent -= purchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent -= consumePurchaseSucceededEvent;
        GoogleIABManager.consumePurchaseFailedEvent -= consumePurchaseFailedEvent;
    }
    
    /// <summary>
    /// Re-runs setup, whose inventory query replays every owned purchase through
    /// purchaseSucceededEvent.
    /// </summary>
    public void RestorePurchases()
    {
        SetupPurchases();
    }

    // GOOGLE IAP
    void billingSupportedEvent()
    {
        // Ends the first wait in ProcessSetupPurchases and lets Purchase reach the store.
        Debug.Log("billingSupportedEvent");
        m_googleBillingSupported = true;
    }


    void billingNotSupportedEvent( string error )
    {
        Debug.Log( "billingNotSupportedEvent: " + error );
        // Leaves ProcessSetupPurchases waiting and store purchases blocked.
        m_googleBillingSupported = false;
    }


    /// <summary>
    /// Saves the owned purchases and starts one replay coroutine per purchase. It then saves the
    /// product list, which ends the price wait in ProcessSetupPurchases.
    /// </summary>
    void queryInventorySucceededEvent( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus )
    {
        Debug.Log( string.Format( "queryInventorySucceededEvent. total purchases: {0}, total skus: {1}", purchases.Count, skus.Count ) );
        Prime31.Utils.logObject( purchases );
        Prime31.Utils.logObject( skus );

        m_purchases = purchases;
        if (ConstantObj.Instance.m_debug)
            print("$$$ -> purchases.Count " + purchases.Count);
        if (ConstantObj.Instance.m_debug)
            print("$$$ -> m_purchases.Count " + m_purchases.Count);
        // Each owned purchase goes back through purchaseSucceededEvent, where content packs
        // already recorded are skipped and unmanaged products are consumed before delivery.
        for (int i = 0; i < m_purchases.Count; i++)
        {
            StartCoroutine(ProcessInventoryItem(m_purchases[i]));
        }
        
        m_skus = skus;
        if (ConstantObj.Instance.m_debug)
            print("$$$ -> skus.Count " + skus.Count);
        if (ConstantObj.Instance.m_debug)
            print("$$$ -> m_skus.Count " + m_skus.Count);
    }

    /// <summary>
    /// Holds back replay of an owned purchase until ConstantObj reports the account loaded,
    /// checking once per frame, so delivery happens only after loading. Without a ConstantObj, the
    /// purchase is not replayed.
    /// </summary>
    IEnumerator ProcessInventoryItem(GooglePurchase a_purchase)
    {

        if (!ConstantObj.Instance)
            yield break;

        while (!ConstantObj.Instance.IsAccountLoaded())
        {
            yield return null;
        }

        purchaseSucceededEvent( a_purchase );
    }
    /// <summary>
    /// Retries immediately with the same eight products; each failure triggers another query, with
    /// no limit or delay.
    /// </summary>
    void queryInventoryFailedEvent( string error )
    {
        Debug.Log( "queryInventoryFailedEvent: " + error );

        // Get a list of your available inventory items
        string[] skus = new string[]{
            m_productIDPack1,
            m_productIDPack2,
            m_productIDPack3,
            m_productIDUnlockAll,
            m_productIDVCPack1,
            m_productIDVCPack2,
            m_productIDVCPack3,
            m_productIDVCPack4,
        };

        GoogleIAB.queryInventory(skus);
    }


    /// <summary>
    /// Logs only; delivery waits for purchaseSucceededEvent.
    /// </summary>
    void purchaseCompleteAwaitingVerificationEvent( string purchaseData, string signature )
    {
        Debug.Log( "purchaseCompleteAwaitingVerificationEvent. purchaseData: " + purchaseData + ", signature: " + signature );
    }


    /// <summary>
    /// Routes a store purchase: managed products are delivered now, and unmanaged ones are consumed
    /// first and delivered from consumePurchaseSucceededEvent. With the defaults, the content and
    /// coin packs are managed and the two tries products are unmanaged.
    /// </summary>
    void purchaseSucceededEvent( GooglePurchase purchase )
    {
        Debug.Log( "purchaseSucceededEvent: " + purchase.productId );
        if (IsProductIDManaged(purchase.productId))
        {
            PurchaseSuccessful(purchase.productId);
            Debug.Log("PurchaseSuccessful-> " + purchase.productId);
        }
        else
        {
            Debug.Log("GoogleIAB.consumeProduct-> " + purchase.productId);
            GoogleIAB.consumeProduct(purchase.productId);
        }
    }


    void purchaseFailedEvent( string error )
    {
        // Logs only and changes no state, so Purchase can simply be called again.
        Debug.Log( "purchaseFailedEvent: " + error );
    }


    /// <summary>
    /// Delivery point for unmanaged products. PurchaseSuccessful does not filter these, because
    /// they are never recorded as bought, so each completed consume grants the product once more.
    /// </summary>
    void consumePurchaseSucceededEvent( GooglePurchase purchase )
    {
        Debug.Log("consumePurchaseSucceededEvent: " + purchase.productId);
        PurchaseSuccessful(purchase.productId);
    }


    void consumePurchaseFailedEvent( string error )
    {
        // Logs only; the product is not delivered.
        Debug.Log( "consumePurchaseFailedEvent: " + error );
    }
}
