using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class PurchaseTests : GameTest
{
	/// <summary>
	/// Both shorthands read the Instance property again on every use, so after a Load they return
	/// whatever instance the property then holds.
	/// </summary>
	static PurchaseController P => PurchaseController.Instance;
	static Notification N => Notification.Instance;

	static string Text(string a_name)
	{
		// Active shows that Find can return null, so calling Text on a missing object throws and
		// fails the test rather than returning an empty string.
		return EngineHost.Find(a_name).GetComponent<UILabel>().text;
	}

	static bool Active(string a_name)
	{
		return EngineHost.Find(a_name) != null;
	}

	static int Count(string a_text)
	{
		// Counts matching log lines, so a test can compare the count before and after a call
		// instead of only testing whether a line is present.
		return EngineHost.Log.Count(l => l.Contains(a_text));
	}

	static bool BannerAt(float a_y)
	{
		// The check uses exact coordinates with x and z at 0, so a banner still sliding fails it;
		// callers step frames or use Until first.
		return N.transform.localPosition == new Vector3(0f, a_y, 0f);
	}

	static bool Playing(string a_clip)
	{
		// True if any pooled GlobalSounds source is playing the named clip at this moment.
		return EngineHost.Objects.Any(o => o.name == "GlobalSounds" && o.GetComponent<AudioSource>().isPlaying && o.GetComponent<AudioSource>().clip.name == a_clip);
	}

	// The store's answer to queryInventory, as a test raises it: owned products and store prices.
	static void Inventory(string[] a_owned, params string[] a_skuPrices)
	{
		List<GoogleSkuInfo> skus = new List<GoogleSkuInfo>();
		// Reads the arguments as id and price pairs, so an odd last entry is ignored and no
		// arguments give an empty price list. For example ("twb_pack_3", "1.49") adds one entry.
		for (int i = 0; i + 1 < a_skuPrices.Length; i += 2)
			skus.Add(new GoogleSkuInfo { productId = a_skuPrices[i], price = a_skuPrices[i + 1] });
		// Calls the success callback directly, as if the store had answered, and marks each listed
		// product id as owned.
		GoogleIABManager.OnQueryInventorySucceeded(a_owned.Select(id => new GooglePurchase { productId = id }).ToList(), skus);
	}

	[Fact]
	public void Notification_slides_in_and_out_and_replays_the_queued_message()
	{
		Load("Menu");
		N.Show("First", Notification.NotificationStatus.SUCCESS);
		N.Show("Second", Notification.NotificationStatus.WARNING);
		// After 1.1 s the first message has slid in. The second message waits in the queue until
		// the first has gone.
		Frames(1.1f);
		Assert.True(BannerAt(300f));
		Assert.Equal("First", Text("NotificationLabel"));
		Assert.True(Until(() => BannerAt(500f)));
		// The first message is expected to stay up for more than 5 s of game time in total before
		// it slides out.
		Assert.True(Time.time > 5f);
		Assert.Equal("First", Text("NotificationLabel"));
		float hidden = Time.time;
		Assert.True(Until(() => Text("NotificationLabel") == "Second"));
		// The queued message must replace the first within 1.05 s of the banner reaching its
		// hidden position, which is 21 frames of 0.05 s.
		Assert.True(Time.time - hidden <= 1.05f);
		Frames(1.1f);
		Assert.True(BannerAt(300f));
	}

	[Fact]
	public void Notification_drops_non_persistant_messages_and_offers_the_upgrade_once()
	{
		Load("Menu");
		N.Show("Offer", Notification.NotificationStatus.WARNING, -1f, true);
		Frames(1.1f);
		Assert.True(BannerAt(300f));
		// 2750 is the coin cost of all three packs. The next test pays it from 3000 coins and has
		// 250 left, and another test pays 750 for PACK_1 and then sees 2000 remaining.
		Assert.Equal("2750", Text("LabelUpgradeCoinAmount"));
		Assert.Equal("Bring them back? (5)", Text("LabelUpgradeTry"));
		Assert.True(Active("BtnUpgrade") && Active("BtnUpgradeClose") && Active("BtnUpgradeTry"));
		Assert.False(Active("BtnUpgradeMoreTries"));
		// The try button: a free-trial unlock of the map objects, then the banner slides out.
		int unlocks = 0;
		P.unlockPack += a_pack => unlocks++;
		Assert.True(Click("BtnUpgradeTry"));
		// The click raises one unlockPack event for each of the three packs and uses one of the
		// five free tries, leaving 4.
		Assert.Equal(3, unlocks);
		Assert.Equal(4, P.GetFreeTrialShowObjects());
		Frames(1.1f);
		Assert.True(BannerAt(500f));
		Assert.False(Active("BtnUpgradeTry"));

		// A second offer in the same scene is not shown: the banner stays out and the label still
		// reads Offer.
		N.Show("Again", Notification.NotificationStatus.WARNING, -1f, true);
		Frames(1.1f);
		Assert.True(BannerAt(500f));
		Assert.Equal("Offer", Text("NotificationLabel"));

		N.Show("Shown", Notification.NotificationStatus.SUCCESS, 0f);
		N.Show("Dropped", Notification.NotificationStatus.SUCCESS, -1f, false, false);
		N.Show("Queued offer", Notification.NotificationStatus.WARNING, -1f, true);
		N.Show("Last", Notification.NotificationStatus.SUCCESS);
		// A queued offer would block the queue, a kept "Dropped" would come first.
		Frames(3.3f);
		Assert.Equal("Last", Text("NotificationLabel"));
	}

	[Fact]
	public void Notification_queue_replays_a_queued_offer_and_keeps_messages_past_a_direct_show()
	{
		Load("Menu");
		N.Show("First", Notification.NotificationStatus.SUCCESS);
		N.Show("Queued", Notification.NotificationStatus.SUCCESS);
		Frames(1.1f);
		Assert.True(Until(() => BannerAt(500f)));
		// Direct is shown while Queued is still waiting. Queued must still appear afterwards, so a
		// direct Show does not clear the queue.
		N.Show("Direct", Notification.NotificationStatus.SUCCESS);
		Assert.True(Until(() => Text("NotificationLabel") == "Queued"));
		N.Show("Offer", Notification.NotificationStatus.WARNING, -1f, true);
		N.Show("After", Notification.NotificationStatus.SUCCESS);
		// An offer from the queue comes back with its upgrade button, and the message queued
		// behind it still follows.
		Assert.True(Until(() => Text("NotificationLabel") == "Offer"));
		Assert.True(Active("BtnUpgrade"));
		Assert.True(Until(() => Text("NotificationLabel") == "After"));
	}

	[Fact]
	public void Notification_buttons_buy_all_packs_more_tries_close_and_open_the_rate_url()
	{
		Load("Sandbox");
		ConstantObj.Instance.SetCurrency(3000, false);
		Frames(0.1f);
		Assert.True(Active("LockPrefabHouse") && Active("LockPrefabTower"));
		N.Show("Offer", Notification.NotificationStatus.WARNING, -1f, true);
		Click("BtnUpgrade");
		// 3000 - 2750 for all three packs leaves 250.
		Assert.Equal(250, ConstantObj.Instance.GetCurrency());
		Assert.True(P.IsPurchased(PurchaseController.PackID.PACK_1) && P.IsPurchased(PurchaseController.PackID.PACK_2) && P.IsPurchased(PurchaseController.PackID.PACK_3));
		Assert.False(Active("LockPrefabHouse") || Active("LockPrefabTree") || Active("LockPrefabTower"));
		Assert.Equal("Unlock All Content successfully purchased", Text("NotificationLabel"));
		Assert.Equal("250", Text("LabelCoins"));

		// A new banner (scene reloaded): the rate button, then the offer with no free tries left, closed.
		Load("Menu");
		// The sixth argument, true, makes this a rate banner. Its build button opens a market link
		// for the id given to Scenes.Register.
		N.Show("Rate us", Notification.NotificationStatus.SUCCESS, -1f, false, true, true);
		Click("BtnUpgradeBuild");
		Assert.Contains("OpenURL: market://details?id=townbuilder.example", EngineHost.Log);
		Frames(0.5f);
		Assert.True(Until(() => BannerAt(500f)));
		P.SetFreeTrialShowObjects(0);
		N.Show("Offer", Notification.NotificationStatus.WARNING, -1f, true);
		// With every pack owned the remaining cost reads 0. With no free tries left, the try
		// button is gone and the more-tries price of 50 coins is shown.
		Assert.Equal("0", Text("LabelUpgradeCoinAmount"));
		Assert.Equal("50", Text("LabelUpgradeTryCoinAmount"));
		Assert.False(Active("BtnUpgradeTry"));
		Frames(0.5f);
		Click("BtnUpgradeClose");
		Frames(1.3f);
		Assert.True(BannerAt(500f));

		// Another scene's banner offers again: more tries for coins.
		Load("Menu");
		N.Show("Offer", Notification.NotificationStatus.WARNING, -1f, true);
		Click("BtnUpgradeMoreTries");
		// More tries cost 50 coins (250 - 50 = 200) and take the free tries from 0 to 5.
		Assert.Equal(200, ConstantObj.Instance.GetCurrency());
		Assert.Equal(5, P.GetFreeTrialShowObjects());
	}

	[Fact]
	public void Notification_status_sprites_sounds_and_message_texts()
	{
		Load("Menu");
		string[] sprites = { "icon_error", "icon_success", "icon_warning" };
		string[] clips = { "error", "success", "warning" };
		// The casts expect status values 0, 1 and 2 to follow the same error, success, warning
		// order as the two arrays.
		for (int i = 0; i < 3; i++)
		{
			N.Show("Status", (Notification.NotificationStatus)i, 0f);
			Assert.Equal(sprites[i], EngineHost.Find("NotificationBackground").GetComponent<UISprite>().spriteName);
			Assert.True(Playing(clips[i]));
			// Waits 2.2 s so that each new status is shown on a banner that has settled.
			Frames(2.2f);
		}
		Assert.Equal("Hi", N.ProcessMessage(Notification.NotificatoinType.MESSAGE, "7", "Hi"));
		Assert.Equal("Coins!", N.ProcessMessage(Notification.NotificatoinType.CLAIM_VC, "7", "Coins!"));
		// For power-ups and lives the text is built from the count string and the third argument
		// is ignored. MESSAGE and CLAIM_VC return the text as given.
		Assert.Equal("You just received 2 powerup!", N.ProcessMessage(Notification.NotificatoinType.CLAIM_POWERUP, "2", "x"));
		Assert.Equal("You just received 3 life!", N.ProcessMessage(Notification.NotificatoinType.CLAIM_LIFE, "3", "x"));
	}

	[Fact]
	public void Nag_screen_shows_the_ad_and_use_opens_its_url()
	{
		StartOnline("Menu", "--nag-url", "http://ads.example/town");
		Assert.True(Until(() => ServerData.Instance.m_serverDataRetrieved));
		Assert.False(Active("NagScreen"));
		// The first Menu load does not show the nag screen; this reload of the Menu scene does.
		ConstantObj.Instance.LoadLevel(ConstantObj.MenuSceneName, true);
		Assert.True(Until(() => Active("NagScreen")));
		Frames(0.1f);
		Assert.NotNull(EngineHost.Find("NagImage").GetComponent<UITexture>().mainTexture);
		// Use opens the ad URL set by --nag-url and closes the screen.
		Click("NagUse");
		Assert.Contains("OpenURL: http://ads.example/town", EngineHost.Log);
		Assert.False(Active("NagScreen"));
	}

	[Fact]
	public void Nag_screen_not_shown_when_the_server_disables_it()
	{
		StartOnline("Menu");
		Assert.True(Until(() => ServerData.Instance.m_serverDataRetrieved));
		// Without --nag-url the server leaves the nag screen off: an explicit Show does nothing
		// and the screen is not marked as seen.
		UINagScreen.Instance.Show();
		Frames(0.5f);
		Assert.False(Active("NagScreen"));
		Assert.False(ServerData.Instance.HasSeenAndroidNagScreen());
	}

	[Fact]
	public void Nag_screen_shop_forwarding_and_seen_before()
	{
		StartOnline("Menu", "--nag-url", "http://ads.example/town", "--url-forwarding", "shop");
		Assert.True(Until(() => ServerData.Instance.m_serverDataRetrieved));
		UINagScreen.Instance.Show();
		Assert.True(Until(() => Active("NagScreen")));
		Frames(0.1f);
		// With --url-forwarding shop, Use closes the screen without opening any URL.
		Click("NagUse");
		Assert.False(Active("NagScreen"));
		Assert.DoesNotContain(EngineHost.Log, l => l.StartsWith("OpenURL"));

		// Once seen, the nag screen is not shown again.
		UINagScreen.Instance.Show();
		Frames(0.5f);
		Assert.False(Active("NagScreen"));
	}

	[Fact]
	public async Task Nag_screen_offline_is_not_shown_and_not_used_up()
	{
		StartOnline("Menu", "--nag-url", "http://ads.example/town");
		Assert.True(Until(() => ServerData.Instance.m_serverDataRetrieved));
		// The server is stopped and the connection check is refreshed, so the game sees itself as
		// offline. The screen then neither shows nor counts as seen, and remains available for
		// later.
		await m_server.StopAsync();
		ConstantObj.Instance.RefreshCheckInternetConnection();
		Assert.True(Until(() => !ConstantObj.Instance.IsConnectedToInternet()));
		UINagScreen.Instance.Show();
		Frames(0.5f);
		Assert.False(Active("NagScreen"));
		Assert.False(ServerData.Instance.HasSeenAndroidNagScreen());
	}

	[Fact]
	public void Store_setup_takes_the_prices_and_a_purchase_for_money_ends_unpaid()
	{
		Load("Menu");
		Assert.True(Until(() => P.m_arePuchasesReady));
		P.ShowPack(PurchaseController.PackID.PACK_1);
		// The price comes from the offline store setup. Buying for money is then logged as a
		// failure with no payment taken, and the pack stays locked.
		Assert.Equal("2.99", Text("PanelPurchasePack1Price"));
		P.Purchase(PurchaseController.PackID.PACK_1);
		Assert.True(Until(() => Logged("purchaseFailedEvent: no payment taken for twb_pack_1")));
		Assert.False(P.IsPurchased(PurchaseController.PackID.PACK_1));
	}

	[Fact]
	public void Owned_store_purchases_are_applied_once_the_account_is_loaded()
	{
		StartServer();
		Load("Menu");
		// The inventory answer is raised only after the startup query has been answered. The owned
		// pack is applied only once the account has loaded, and 0.2 s later.
		Assert.True(Until(() => Logged("queryInventorySucceededEvent")));
		Inventory(new[] { "twb_pack_2" });
		Assert.True(Until(() => ConstantObj.Instance.IsAccountLoaded()));
		Frames(0.2f);
		Assert.True(P.IsPurchased(PurchaseController.PackID.PACK_2));
	}

	[Fact]
	public void Billing_guards_consumables_and_restore()
	{
		Load("Menu");
		P.Purchase(PurchaseController.PackID.PACK_1);
		Assert.True(Until(() => Logged("queryInventorySucceededEvent")));
		// A purchase made before the first inventory answer never reaches the store.
		Assert.False(Logged("preparing to purchase product"));
		P.SetFreeTrialShowObjects(0);
		Inventory(new[] { "twb_pack_1", "twb_more_tries_show" }, "twb_pack_3", "1.49");
		Frames(1f);
		// Offline: the account never loads, so owned products wait.
		Assert.False(P.IsPurchased(PurchaseController.PackID.PACK_1));
		Assert.Equal(0, P.GetFreeTrialShowObjects());

		GoogleIABManager.OnPurchaseSucceeded(new GooglePurchase { productId = "twb_pack_3" });
		// A purchase success for a pack applies at once, even with no account loaded.
		Assert.True(P.IsPurchased(PurchaseController.PackID.PACK_3));
		GooglePurchase tries = new GooglePurchase { productId = "twb_more_tries_show" };
		GoogleIABManager.OnPurchaseSucceeded(tries);
		Frames(0.1f);
		// The consumable is granted on a successful consume, not on the purchase: after this
		// failed consume the tries are still 0, and 5 after OnConsumePurchaseSucceeded.
		Assert.True(Logged("consumePurchaseFailedEvent: nothing owned to consume: twb_more_tries_show"));
		Assert.Equal(0, P.GetFreeTrialShowObjects());
		GoogleIABManager.OnConsumePurchaseSucceeded(tries);
		Assert.Equal(5, P.GetFreeTrialShowObjects());

		P.Purchase(PurchaseController.PackID.PACK_1);
		Assert.True(Logged("preparing to purchase product: twb_pack_1"));
		// Once billing is reported as unsupported, later purchases are not passed to the store.
		GoogleIABManager.OnBillingNotSupported("gone");
		P.Purchase(PurchaseController.PackID.PACK_2);
		Assert.False(Logged("preparing to purchase product: twb_pack_2"));

		// RestorePurchases asks the store again once billing is back.
		int queries = Count("queryInventorySucceededEvent");
		P.RestorePurchases();
		Frames(0.5f);
		Assert.Equal(queries, Count("queryInventorySucceededEvent"));
		GoogleIABManager.OnBillingSupported();
		Frames(0.2f);
		Assert.Equal(queries + 1, Count("queryInventorySucceededEvent"));
	}

	[Fact]
	public void Coin_purchase_unlocks_the_pack_and_its_list_items()
	{
		Load("Sandbox");
		ConstantObj.Instance.SetCurrency(1000, false);
		Frames(0.1f);
		// The third argument is the coin price: 1000 - 750 leaves 250.
		P.Purchase(PurchaseController.PackID.PACK_1, true, 750);
		Assert.Equal(250, ConstantObj.Instance.GetCurrency());
		Assert.Equal("250", Text("LabelCoins"));
		Assert.True(P.IsPurchased(PurchaseController.PackID.PACK_1));
		Assert.False(Active("LockPrefabHouse"));
		// PACK_1 removes the house's lock but not the tree's.
		Assert.True(Active("LockPrefabTree"));
		Assert.Equal("Green Pack has been unlocked", Text("NotificationLabel"));
		// 2750 - 750 = 2000 left for the other two packs.
		Assert.Equal(2000, P.AllRemainingPacksCoinCost());
	}

	[Fact]
	public void Coin_purchase_without_enough_coins_in_Sandbox_and_Menu()
	{
		Load("Sandbox");
		ConstantObj.Instance.SetCurrency(100, false);
		Frames(0.1f);
		// With only 100 coins and a price of 250, nothing is charged or unlocked. An error banner
		// is shown, and in Sandbox the coins sub menu slides to (300, 0, 0).
		P.Purchase(PurchaseController.PackID.PACK_2, true, 250);
		Assert.Equal(100, ConstantObj.Instance.GetCurrency());
		Assert.False(P.IsPurchased(PurchaseController.PackID.PACK_2));
		Assert.Equal("You need 250 coins to buy Blue Pack", Text("NotificationLabel"));
		Assert.Equal("icon_error", EngineHost.Find("NotificationBackground").GetComponent<UISprite>().spriteName);
		Frames(0.6f);
		Assert.True(EngineHost.Find("SubMenuCoins").transform.localPosition == new Vector3(300f, 0f, 0f));

		Load("Menu");
		P.Purchase(PurchaseController.PackID.PACK_3, true, 1750);
		// Amounts are formatted with a group separator, so 1750 appears as 1,750.
		Assert.Equal("You need 1,750 coins to buy Yellow Pack", Text("NotificationLabel"));
		Assert.False(P.IsPurchased(PurchaseController.PackID.PACK_3));
	}

	[Fact]
	public void PurchaseSuccessful_per_product_and_the_managed_guard()
	{
		Load("Menu");
		int unlocks = 0;
		P.unlockPack += a_pack => unlocks++;
		P.ShowPack(PurchaseController.PackID.PACK_2);
		// Before any store answer, the pack panel shows the default price field.
		Assert.Equal(P.m_productIDPack2DefaultPrice, Text("PanelPurchasePack2Price"));
		P.PurchaseSuccessful("twb_pack_2");
		Assert.Equal(1, unlocks);
		Assert.False(Active("PanelPurchasePack2"));
		// A second success for a pack that is already owned does not raise unlockPack again.
		P.PurchaseSuccessful("twb_pack_2");
		Assert.Equal(1, unlocks);

		P.SetFreeTrialUseObjects(0);
		// The use-object tries go from 0 to 5.
		P.PurchaseSuccessful("twb_more_tries_use");
		Assert.Equal(5, P.GetFreeTrialUseObjects());

		P.PurchaseSuccessful("twb_vc_pack_2");
		// Coins from a coin pack arrive with a delay: still 0 after 0.2 s, and 1750 by 0.3 s.
		Frames(0.2f);
		Assert.Equal(0, ConstantObj.Instance.GetCurrency());
		Frames(0.1f);
		Assert.Equal(1750, ConstantObj.Instance.GetCurrency());
		Assert.Equal("1750", Text("LabelCoins"));
		Assert.True(P.HasMadeAPurchase());
	}

	[Fact]
	public void Free_trials_unlocked_ids_map_objects_and_pack_setup()
	{
		Load("Sandbox");
		P.SetFreeTrialShowObjects(1);
		P.UseFreeTrialShowObjects();
		Assert.False(P.HasFreeTrialShowObjectsLeft());
		P.UseFreeTrialUseObjects();
		// A fresh profile starts with 5 use-object tries, as 5 - 1 = 4 shows.
		Assert.Equal(4, P.GetFreeTrialUseObjects());
		Assert.True(P.HasFreeTrialUseObjectsLeft());

		// Id 102 belongs to the tree's list item: unlocking it removes the tree's lock, keeps the
		// house's, and plays the unlock sound.
		P.UnlockListItemObject(102);
		Assert.True(P.CheckIfListItemObjectIsUnlocked(102));
		Assert.False(P.CheckIfListItemObjectIsUnlocked(103));
		Assert.True(Playing("unlock"));
		Frames(0.1f);
		Assert.False(Active("LockPrefabTree"));
		Assert.True(Active("LockPrefabHouse"));

		ObjectBase house = EngineHost.Find("House").GetComponent<ObjectBase>();
		// Mapping gives the live House the id of its prefab, 101.
		P.MapLiveObjectToPrefabObject(house);
		Assert.Equal(101, house.m_id);

		Assert.True(Until(() => P.m_arePuchasesReady));
		Load("Menu");
		Frames(0.1f);
		// After the store is ready, the Menu's coin pack entry shows the default price, its coin
		// amount and its name.
		Assert.Equal(P.m_productIDVCPack2DefaultPrice, Text("VC_PACK_2Price"));
		Assert.Equal("1750", Text("VC_PACK_2Coins"));
		Assert.Equal("Bucket of Coins", Text("VC_PACK_2Name"));
	}
}
