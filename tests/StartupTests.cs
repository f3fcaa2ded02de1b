/*
 * xUnit tests that start scenes of a Unity game through the GameTest base and check scene changes,
 * coin balances and labels, server account data, analytics log lines and quitting. Each test loads
 * a scene, then either advances game time with Frames or polls with Until, and inspects shared
 * static state: Application.loadedLevelName, ConstantObj.Instance, PurchaseController.Instance,
 * EngineHost's log and quit flag, and the accounts held in m_store. Tests that need a server call
 * StartServer or StartOnline before loading a scene, while offline tests only call Load. Private
 * helpers at the end read the first account's user data, a UILabel's text and how many log lines
 * contain a string.
 */
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

public class StartupTests : GameTest
{
	[Fact]
	public void Splash_loads_the_next_scene_after_its_delay()
	{
		Load("Splash");
		// The two steps bracket the one-second splash delay: after 0.9 s the game is still on
		// Splash, and after a further 0.2 s (1.1 s in all) it is on Menu.
		Frames(0.9f);
		Assert.Equal("Splash", Application.loadedLevelName);
		Frames(0.2f);
		Assert.Equal("Menu", Application.loadedLevelName);
	}

	[Fact]
	public void First_start_creates_the_folders_and_the_account_on_the_server()
	{
		StartOnline("Menu");
		Assert.True(Directory.Exists(Path.Combine(m_data, "layouts")));
		Assert.True(Directory.Exists(Path.Combine(m_data, "screenshots")));
		ServerStore.Account account = Assert.Single(m_store.Accounts);
		Assert.Equal(EngineHost.DeviceId, account.DeviceId);
		// A new account starts with its coins stored as the string "0" in its JSON user data.
		Assert.Contains("\"coins\": \"0\"", account.UserData);
		// The online index kept by ConstantObj must equal the id the server store gave the new
		// account.
		Assert.Equal(account.Id, ConstantObj.Instance.GetUserOnlineIndex());
	}

	[Fact]
	public void User_data_reaches_the_server_and_PurchaseControllers_only_after_a_second()
	{
		StartOnline("Menu");
		ConstantObj.Instance.AddCurrency(25);
		Assert.True(Until(() => UserData().Contains("\"coins\": \"25\"")));

		PurchaseController.Instance.UnlockListItemObject(7);
		PurchaseController.Instance.RecordPurchased(PurchaseController.m_productIDPack2, true);
		float start = Time.time;
		// Frames covers 0.9 s of game time and the sleep gives any background upload 300 ms. The
		// pack still reads "0" on the server at that point, so its write waits at least one second
		// of game time, measured from start.
		Frames(0.9f);
		Thread.Sleep(300);
		Assert.Contains("\"twb_pack_2\": \"0\"", UserData());
		Assert.True(Until(() => UserData().Contains("\"twb_pack_2\": \"1\"")));
		Assert.True(Time.time - start >= 1f);
		// This is an exact string match, so any change to key order, spacing or default values in
		// the serialised user data fails the assert.
		Assert.Equal("[{\"coins\": \"25\", \"obj_ids\": [7],\"twb_pack_1\": \"0\", \"twb_pack_2\": \"1\", \"twb_pack_3\": \"0\", "
			+ "\"twb_more_tries_show\": \"5\", \"twb_more_tries_use\": \"5\"}]", UserData());
	}

	[Fact]
	public void Coins_add_and_spend_and_both_coin_labels_follow()
	{
		Load("Menu");
		ConstantObj constant = ConstantObj.Instance;
		// The trace 100 + 20 - 30 = 90 must show both in the stored value and in the Menu label.
		constant.SetCurrency(100, false);
		constant.AddCurrency(20);
		constant.MakePurchase(30);
		Assert.Equal(90, constant.GetCurrency());
		Assert.Equal("90", Text("LabelCoins"));

		// LabelCoins is looked up again after the Sandbox load, so the new scene's label must
		// start at 90 and then follow RemoveCurrency: 90 - 15 = 75.
		constant.LoadLevel(ConstantObj.GameSceneName, true);
		Frames(0.1f);
		Assert.Equal("90", Text("LabelCoins"));
		constant.RemoveCurrency(15);
		Assert.Equal("75", Text("LabelCoins"));
	}

	[Fact]
	public void Through_Loading_to_Sandbox_and_back_to_Menu_then_quit_with_the_back_key()
	{
		Load("Menu");
		// Without the true flag, the load passes through the Loading scene, as the scene log below
		// shows in both directions.
		ConstantObj.Instance.LoadLevel(ConstantObj.GameSceneName);
		Frames(0.1f);
		Assert.Equal("Sandbox", Application.loadedLevelName);
		EngineHost.PressKey(KeyCode.Escape);
		Frames(0.1f);
		Assert.Equal("Menu", Application.loadedLevelName);
		// Log lines are filtered to scene entries so that the exact order Menu, Loading, Sandbox,
		// Loading, Menu is checked.
		Assert.Equal(new[] { "Scene: Menu", "Scene: Loading", "Scene: Sandbox", "Scene: Loading", "Scene: Menu" }, EngineHost.Log.Where(l => l.StartsWith("Scene: ")));
		Assert.False(EngineHost.HasQuit);
		// On Menu the back key quits instead of changing scene.
		EngineHost.PressKey(KeyCode.Escape);
		Frames(0.05f);
		Assert.True(EngineHost.HasQuit);
	}

	[Fact]
	public void Server_messages_are_shown_and_coin_gifts_credited()
	{
		// The 30 in the message is the amount credited, as the currency check below shows.
		StartServer("--message", "1:30:Thirty free coins");
		Load("Menu");
		// A zero delay lets the notification check run at once instead of waiting.
		ConstantObj.Instance.m_refeshInGameNotificaitonCheckDelaySecs = 0;
		Assert.True(Until(() => ConstantObj.Instance.GetCurrency() == 30));
		Assert.Equal("Thirty free coins", Text("NotificationLabel"));
		Assert.Equal("30", Text("LabelCoins"));
	}

	[Fact]
	public void Beta_build_switched_off_by_the_server_shows_the_error_and_quits_after_5_s()
	{
		StartServer("--disable-beta-builds");
		// The test without the true argument is not shut down by the same server flag.
		Load("Menu", true);
		Assert.True(Until(() => Text("NotificationLabel").StartsWith("This beta build is out of date")));
		Assert.Equal("icon_error", EngineHost.Find("NotificationBackground").GetComponent<UISprite>().spriteName);
		// 4.8 s and then 0.3 s bracket the 5 s quit timer: the game has not quit at 4.8 s and has
		// quit by 5.1 s.
		Frames(4.8f);
		Assert.False(EngineHost.HasQuit);
		Frames(0.3f);
		Assert.True(EngineHost.HasQuit);
	}

	[Fact]
	public void Flurry_session_per_run_Mixpanel_init_once_the_account_and_server_data_are_there()
	{
		StartOnline("Menu");
		Assert.True(Until(() => Logged("Mixpanel SendEvent: App Init")));
		string id = ConstantObj.Instance.GetUserID();
		Assert.True(Logged("Flurry setUserID: " + id));
		Assert.True(Logged("Mixpanel SendEvent: App Init distinct_id=" + id + " {platform=Android"));
		Assert.True(Logged("Flurry logEvent: App Started (timed)"));
		// Only one Flurry session starts in a run, even though Menu is loaded again just after.
		Assert.Equal(1, Count("Flurry onStartSession"));
		ConstantObj.Instance.LoadLevel(ConstantObj.MenuSceneName, true);
		Frames(0.1f);
		// Reloading a scene must not end the timed App Started event; that event ends only on
		// quit.
		Assert.False(Logged("Flurry endTimedEvent: App Started"));

		EngineHost.Pause(true);
		Assert.Equal(1, Count("Flurry onEndSession"));
		Assert.False(Logged("FC: Session Doesn't Exist"));
		EngineHost.Pause(false);
		// A second resume with no pause in between starts no new Flurry session, so the total
		// stays at two. Both resumes still log setUserID and App Returned.
		EngineHost.Pause(false);
		Assert.Equal(2, Count("Flurry onStartSession"));
		Assert.Equal(2, Count("Flurry setUserID: " + id));
		Assert.Equal(2, Count("Mixpanel SendEvent: App Returned"));
		// Quitting ends the second session and the timed App Started event.
		Application.Quit();
		Assert.Equal(2, Count("Flurry onEndSession"));
		Assert.True(Logged("Flurry endTimedEvent: App Started"));
	}

	[Fact]
	public void Account_is_not_loaded_offline_nor_on_a_server_error_and_a_later_InitUser_loads_it()
	{
		Load("Menu");
		Assert.True(Until(() => Logged("Server data error")));
		// With no server, the account stays unloaded and the game reports no internet.
		Frames(1f);
		Assert.False(ConstantObj.Instance.IsConnectedToInternet());
		Assert.False(ConstantObj.Instance.IsAccountLoaded());

		EngineHost.Reset(m_data);
		StartServer();
		// Registering scenes with the missing/ path makes the server data request fail with 404,
		// while the server itself stays reachable.
		Scenes.Register(m_root + "missing/", m_root);
		EngineHost.LoadScene("Menu");
		Assert.True(Until(() => Logged("Server data error: 404")));
		// The sleep and frames let the failed start finish before the test checks that no account
		// was created.
		Thread.Sleep(200);
		Frames(1f);
		Assert.True(ConstantObj.Instance.IsConnectedToInternet());
		Assert.False(ConstantObj.Instance.IsAccountLoaded());
		Assert.Empty(m_store.Accounts);
		// Once the failed start has ended, InitUser against the server's own scripts loads it.
		ConstantObj.Instance.m_appScripts = m_root + "townbuilder.example/scripts/";
		// InitUser is called again on each poll until an account is loaded.
		Assert.True(Until(() => { ConstantObj.Instance.InitUser(); return ConstantObj.Instance.IsAccountLoaded(); }));
	}

	[Fact]
	public void Existing_account_is_loaded_and_its_user_data_applied()
	{
		StartServer();
		// The stored user data sets coins, pack 1, both trial counts and two unlocked object ids,
		// which the checks below expect back.
		m_store.CreateAccount(EngineHost.DeviceId, EngineHost.DeviceId, "", "[{\"coins\": \"40\", \"twb_pack_1\": \"1\", "
			+ "\"twb_more_tries_show\": \"2\", \"twb_more_tries_use\": \"3\", \"obj_ids\": [7, 9]}]");
		Load("Menu");
		Assert.True(Until(() => ConstantObj.Instance.IsAccountLoaded()));
		PurchaseController purchases = PurchaseController.Instance;
		// Loading an existing account must not create a second one.
		Assert.Single(m_store.Accounts);
		Assert.Equal(40, ConstantObj.Instance.GetCurrency());
		Assert.Equal("40", Text("LabelCoins"));
		Assert.True(purchases.IsPurchased(PurchaseController.PackID.PACK_1));
		Assert.False(purchases.IsPurchased(PurchaseController.PackID.PACK_2));
		Assert.Equal(2, purchases.GetFreeTrialShowObjects());
		Assert.Equal(3, purchases.GetFreeTrialUseObjects());
		Assert.Equal(2, purchases.GetUnlockIDCount());
		Assert.True(purchases.CheckIfListItemObjectIsUnlocked(7) && purchases.CheckIfListItemObjectIsUnlocked(9));
	}

	[Fact]
	public void Coins_never_below_zero_CanPurchase_at_the_boundary_and_delete()
	{
		Load("Menu");
		ConstantObj constant = ConstantObj.Instance;
		constant.SetCurrency(10, false);
		Assert.True(constant.CanPurchase(10));
		Assert.False(constant.CanPurchase(11));
		// Spending more than the balance leaves it at zero, not negative.
		constant.MakePurchase(11);
		Assert.Equal(0, constant.GetCurrency());
		Assert.Equal("0", Text("LabelCoins"));
		constant.SetCurrency(7, false);
		// DeleteCurrency zeroes a non-zero balance.
		constant.DeleteCurrency();
		Assert.Equal(0, constant.GetCurrency());
	}

	[Fact]
	public void PurchaseCurrency_credits_after_a_quarter_second_and_ignores_a_second_call_meanwhile()
	{
		Load("Menu");
		ConstantObj constant = ConstantObj.Instance;
		constant.PurchaseCurrency(50);
		// This second call, made while the first is still pending, is dropped, so 70 is never
		// credited.
		constant.PurchaseCurrency(70);
		Frames(0.2f);
		// Nothing is credited at 0.2 s and the 50 is credited by 0.3 s, so the delay lies between
		// the two.
		Assert.Equal(0, constant.GetCurrency());
		Frames(0.1f);
		Assert.Equal(50, constant.GetCurrency());
		Assert.Equal("50", Text("LabelCoins"));
		constant.PurchaseCurrency(5);
		// A call made after the first one has completed is credited: 50 + 5 = 55.
		Frames(0.5f);
		Assert.Equal(55, constant.GetCurrency());
	}

	[Fact]
	public void Back_key_quits_Splash_leaves_Loading_for_Menu_and_saves_the_build_in_Sandbox()
	{
		Load("Splash");
		// On Splash the back key quits.
		EngineHost.PressKey(KeyCode.Escape);
		Frames(0.05f);
		Assert.True(EngineHost.HasQuit);

		EngineHost.Reset(m_data);
		Load("Loading");
		Frames(0.05f);
		// On Loading the back key goes to Menu.
		EngineHost.PressKey(KeyCode.Escape);
		Frames(0.1f);
		Assert.Equal("Menu", Application.loadedLevelName);

		ConstantObj.Instance.LoadLevel(ConstantObj.GameSceneName, true);
		Frames(0.05f);
		// With the true flag, Sandbox follows Menu directly with no Loading entry in between.
		Assert.Equal(new[] { "Scene: Loading", "Scene: Loading", "Scene: Menu", "Scene: Sandbox" }, EngineHost.Log.Where(l => l.StartsWith("Scene: ")));
		ConstantObj.Instance.CreatePlayer();
		// Setting a local build lets the back key in Sandbox save it under layouts, named from the
		// device id and the build's first argument, 0, before returning to Menu.
		ConstantObj.Instance.SetCurrentBuild(new Build(0, "My town", Build.BuildStatus.LOCAL, 0, "", "", 0, 0f));
		EngineHost.PressKey(KeyCode.Escape);
		Frames(0.1f);
		Assert.True(File.Exists(Path.Combine(m_data, "layouts", EngineHost.DeviceId + "-0.twb")));
		Assert.Equal("Menu", Application.loadedLevelName);
	}

	[Fact]
	public void Messages_on_resume_type_0_credits_nothing()
	{
		StartServer("--message", "0:15:Hello there", "--message", "1:40:Forty coins");
		Load("Menu");
		// A 300 s delay keeps the periodic check from fetching messages, so they arrive only when
		// the game resumes.
		ConstantObj.Instance.m_refeshInGameNotificaitonCheckDelaySecs = 300;
		Assert.True(Until(() => ConstantObj.Instance.IsAccountLoaded()));
		Frames(1f);
		Assert.Equal(0, ConstantObj.Instance.GetCurrency());
		EngineHost.Pause(false);
		// Type 0 credits nothing, so only the 40 from the type 1 message is added.
		Assert.True(Until(() => ConstantObj.Instance.GetCurrency() == 40));
		Assert.Equal("Hello there", Text("NotificationLabel"));
		// The messages show in order: Hello there first, then Forty coins.
		Assert.True(Until(() => Text("NotificationLabel") == "Forty coins"));
	}

	[Fact]
	public void Beta_build_is_not_switched_off_without_the_servers_flag()
	{
		StartServer();
		Load("Menu", true);
		Assert.True(Until(() => ServerData.Instance.m_serverDataRetrieved));
		// Waits past the 5 s quit delay once server data has arrived.
		Frames(6f);
		Assert.False(EngineHost.HasQuit);
		Assert.DoesNotContain("beta build", Text("NotificationLabel"));
	}

	[Fact]
	public void Build_that_is_not_beta_is_not_switched_off_by_the_servers_flag()
	{
		StartServer("--disable-beta-builds");
		Load("Menu");
		Assert.True(Until(() => ServerData.Instance.m_serverDataRetrieved));
		Frames(6f);
		Assert.False(EngineHost.HasQuit);
	}

	string UserData()
	{
		// Reads only the first account, so callers expect exactly one.
		return m_store.Accounts[0].UserData;
	}

	static string Text(string a_name)
	{
		return EngineHost.Find(a_name).GetComponent<UILabel>().text;
	}

	static int Count(string a_text)
	{
		// Counts every log line that contains the text, so longer lines that include it are
		// counted too.
		return EngineHost.Log.Count(l => l.Contains(a_text));
	}
}
