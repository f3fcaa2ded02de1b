// The host's part of Unity's scene files: builds each scene's objects with their inspector values in code.
using System;
using UnityEngine;

/// <summary>
/// The default server root and check address are replaced by Register; BuildManagers copies the
/// current values into each new ConstantObj, so Register must run before any scene is built.
/// </summary>
public static class Scenes
{
	public static string ServerRoot = "http://127.0.0.1:5080/townbuilder.example/";
	public static string CheckURL = "http://127.0.0.1:5080/";
	public static bool BetaBuild;

	// a_betaBuild: the started build is a beta build, which the server can switch off.
	public static void Register(string a_serverRoot, string a_checkURL, bool a_betaBuild = false)
	{
		// The builders read these fields whenever a registered scene is built, so every later
		// scene load uses the values given here.
		ServerRoot = a_serverRoot;
		CheckURL = a_checkURL;
		BetaBuild = a_betaBuild;
		EngineHost.RegisterScene(ConstantObj.SplashSceneName, BuildSplash);
		EngineHost.RegisterScene(ConstantObj.MenuSceneName, BuildMenu);
		EngineHost.RegisterScene(ConstantObj.LoadingSceneName, BuildLoading);
		EngineHost.RegisterScene(ConstantObj.GameSceneName, BuildSandbox);
	}

	// An inactive object, so that inspector values are set before Awake; Activate wakes it.
	static GameObject New(string a_name, GameObject a_parent = null)
	{
		GameObject go = new GameObject(a_name);
		go.SetActive(false);
		// Unity's bool conversion is false for null as for a destroyed object, so a missing parent
		// leaves the new object at the scene root.
		if (a_parent)
			go.transform.parent = a_parent.transform;
		return go;
	}

	static T Add<T>(string a_name, GameObject a_parent = null) where T : Component
	{
		// The component is added while its object is inactive, so in Unity its Awake waits until
		// Activate or, for a child, until its parent is activated.
		return New(a_name, a_parent).AddComponent<T>();
	}

	static T Activate<T>(T a_component) where T : Component
	{
		// Activating a child whose parent is still inactive leaves it inactive in the hierarchy
		// until the parent wakes, so builders can activate children first and the parent last.
		a_component.gameObject.SetActive(true);
		return a_component;
	}

	static UILabel Label(string a_name, GameObject a_parent, string a_text = "")
	{
		UILabel label = Activate(Add<UILabel>(a_name, a_parent));
		// The text is set after activation; in every builder below the label's parent is still
		// inactive at that point, so the text is in place before the label wakes.
		label.text = a_text;
		return label;
	}

	static UIButton Button(string a_name, GameObject a_parent)
	{
		return Activate(Add<UIButton>(a_name, a_parent));
	}

	static AudioClip Clip(string a_name)
	{
		// A clip that carries only its name; nothing loads sound data into it here.
		return new AudioClip { name = a_name };
	}

	static void BuildManagers()
	{
		ConstantObj constant = Add<ConstantObj>("ConstantObj");
		// Inspector values go in before Activate, so the manager's Awake and Start already see
		// them.
		constant.m_appDirRoot = ServerRoot;
		constant.m_internetCheckURL = CheckURL;
		constant.m_isBetaBuild = BetaBuild;
		constant.m_refeshInGameNotificaitonCheckDelaySecs = 5;
		Activate(constant);

		Activate(Add<StatsController>("StatsController"));

		SoundManager sound = Add<SoundManager>("SoundManager");
		sound.m_sFXBtn = Clip("button");
		sound.m_sFXError = Clip("error");
		sound.m_sFXWarning = Clip("warning");
		sound.m_sFXSuccess = Clip("success");
		sound.m_sFXTrackPlace = Clip("track_place");
		sound.m_sFXUnlock = Clip("unlock");
		sound.m_mainMenuMusic = Clip("main_menu_music");
		sound.m_inGameBuildingMusic = Clip("in_game_building_music");
		Activate(sound);

		Activate(Add<PurchaseController>("PurchaseController"));
		Activate(Add<ServerData>("ServerData"));
		Activate(Add<ScreenshotUtils>("ScreenshotUtils"));
	}

	static void BuildSplash()
	{
		// BuildManagers runs in every scene builder, so each scene load creates a new set of
		// managers. ServerData's Awake removes a later copy's whole object once one instance
		// survives, while ScreenshotUtils removes only the copy's component.
		BuildManagers();
		Splash splash = Add<Splash>("Splash");
		splash.m_nextScene = ConstantObj.MenuSceneName;
		Activate(splash);
	}

	static void BuildLoading()
	{
		BuildManagers();
		Activate(Add<Loading>("Loading"));
	}

	static void BuildNotification()
	{
		Notification notification = Add<Notification>("Notification");
		GameObject go = notification.gameObject;
		// The notification starts at y 500 and slides to y 300, 200 units lower.
		go.transform.localPosition = new Vector3(0f, 500f, 0f);
		notification.m_slideToPosition = new Vector3(0f, 300f, 0f);
		notification.m_label = Label("NotificationLabel", go);
		notification.m_spriteBackground = Activate(Add<UISprite>("NotificationBackground", go));
		// Hidden until a message shows them.
		notification.m_btnUpgradeClose = Add<UIButton>("BtnUpgradeClose", go);
		notification.m_btnUpgrade = Button("BtnUpgrade", go);
		notification.m_btnUpgradeMoreTries = Button("BtnUpgradeMoreTries", go);
		notification.m_btnUpgradeTry = Button("BtnUpgradeTry", go);
		// Like BtnUpgradeClose, this button is left inactive.
		notification.m_btnUpgradeBuild = Add<UIButton>("BtnUpgradeBuild", go);
		notification.m_labelUpgradeCoinAmount = Label("LabelUpgradeCoinAmount", go);
		notification.m_labelUpgradeTryCoinAmount = Label("LabelUpgradeTryCoinAmount", go);
		notification.m_labelUpgradeTry = Label("LabelUpgradeTry", go);
		Activate(notification);
	}

	static PanelPurchase PurchasePanel(string a_name)
	{
		PanelPurchase panel = Add<PanelPurchase>(a_name);
		// The panel is never activated here, so it and its price label stay hidden until
		// PanelBase.Show activates the panel.
		panel.m_labelPrice = Label(a_name + "Price", panel.gameObject);
		return panel;
	}

	static void BuildMenu()
	{
		BuildManagers();

		MainMenu menu = Add<MainMenu>("MainMenu");
		menu.m_labelCoins = Label("LabelCoins", menu.gameObject);
		// Both progress objects are left inactive; MainMenu.ShowUploadProgress and
		// ShowOnlineSearchingProgress switch them on and off.
		menu.m_uploadProgress = New("UploadProgress", menu.gameObject);
		menu.m_onlineSearchingProgress = New("SearchingProgress", menu.gameObject);

		BuildNotification();

		UINagScreen nag = Add<UINagScreen>("NagScreen");
		nag.m_btnClose = Button("NagClose", nag.gameObject);
		nag.m_btnUse = Button("NagUse", nag.gameObject);
		nag.m_adImage = Activate(Add<UITexture>("NagImage", nag.gameObject));
		Activate(nag);

		PanelRateApp rateApp = Add<PanelRateApp>("PanelRateApp");
		rateApp.m_urlAndroid = "market://details?id=townbuilder.example";
		Activate(rateApp);

		// This is read only after BuildManagers has activated a PurchaseController.
		PurchaseController purchases = PurchaseController.Instance;
		purchases.m_panelPurchasePack1 = PurchasePanel("PanelPurchasePack1");
		purchases.m_panelPurchasePack2 = PurchasePanel("PanelPurchasePack2");
		purchases.m_panelPurchasePack3 = PurchasePanel("PanelPurchasePack3");

		// Each coin pack gets three labels named after its enum member, for example
		// VC_PACK_1Price, VC_PACK_1Coins and VC_PACK_1Name. PurchaseItemPack.Start later hands the
		// pack to PurchaseController.
		PurchaseController.PackID[] coinPacks = { PurchaseController.PackID.VC_PACK_1, PurchaseController.PackID.VC_PACK_2, PurchaseController.PackID.VC_PACK_3, PurchaseController.PackID.VC_PACK_4 };
		foreach (PurchaseController.PackID packID in coinPacks)
		{
			PurchaseItemPack pack = Add<PurchaseItemPack>("PurchaseItemPack_" + packID);
			pack.m_packID = packID;
			pack.m_labelPrice = Label(packID + "Price", pack.gameObject);
			pack.m_labelCoins = Label(packID + "Coins", pack.gameObject);
			pack.m_labelName = Label(packID + "Name", pack.gameObject);
			Activate(pack);
		}

		TutorialMainMenu tutorial = Add<TutorialMainMenu>("TutorialMainMenu");
		string[] texts = { "Welcome to your town!", "Build a new town here.", "Share your towns online." };
		// Phases keep the order of the texts: phase i shows texts[i] and has its own next button,
		// so phase 2 says "Share your towns online."
		tutorial.m_allTutorialPhases = new TutorialPhase[texts.Length];
		for (int i = 0; i < texts.Length; i++)
		{
			TutorialPhase phase = Add<TutorialPhase>("MenuTutorialPhase" + i, tutorial.gameObject);
			phase.m_label = Label("MenuTutorialLabel" + i, phase.gameObject, texts[i]);
			phase.m_btn = Button("MenuTutorialNext" + i, phase.gameObject);
			phase.m_showDelay = 0.5f;
			// As the NGUI inspector entry that points the button's click at PlayNextTutorialPhase.
			UIEventListener.Get(phase.m_btn.gameObject).onClick += a_go => tutorial.PlayNextTutorialPhase();
			tutorial.m_allTutorialPhases[i] = Activate(phase);
		}
		Activate(tutorial);

		TutorialManager manager = Add<TutorialManager>("TutorialManager");
		// TutorialManager.Start either starts this tutorial or, once the tutorial is complete,
		// destroys its whole object, phases included.
		manager.m_tutorial = tutorial;
		Activate(manager);

		// MainMenu is activated last, after the nag screen, panels and tutorial that it works
		// with.
		Activate(menu);
	}

	static UISubMenu SubMenu(string a_name, GameObject a_parent, Vector3 a_slideTo)
	{
		UISubMenu subMenu = Add<UISubMenu>(a_name, a_parent);
		// A sub-menu starts 400 units below its target. For example, a target of (-300, 0, 0)
		// places it at (-300, -400, 0).
		subMenu.transform.localPosition = a_slideTo + new Vector3(0f, -400f, 0f);
		subMenu.m_slideToPosition = a_slideTo;
		subMenu.m_slideSpeed = 0.5f;
		return Activate(subMenu);
	}

	static ObjectBase MapObject(string a_name, int a_id, string a_classId)
	{
		ObjectBase obj = Add<ObjectBase>(a_name);
		obj.m_id = a_id;
		// Every map object carries its class id on a PrefabIdentifier.
		obj.gameObject.AddComponent<PrefabIdentifier>().ClassId = a_classId;
		return Activate(obj);
	}

	static void BuildSandbox()
	{
		BuildManagers();

		GameController game = Add<GameController>("GameController");
		GameObject ui = game.gameObject;
		game.m_inputStatus = GameController.InputStatus.TRACK_MOVE;
		game.m_labelCoins = Label("LabelCoins", ui);
		// The four sub-menus sit 200 units apart on x, from -300 to 300.
		game.m_subMenuObjectControls = SubMenu("SubMenuObjectControls", ui, new Vector3(-300f, 0f, 0f));
		game.m_subMenuObjects = SubMenu("SubMenuObjects", ui, new Vector3(-100f, 0f, 0f));
		game.m_subMenuVehicles = SubMenu("SubMenuVehicles", ui, new Vector3(100f, 0f, 0f));
		game.m_subMenuCoins = SubMenu("SubMenuCoins", ui, new Vector3(300f, 0f, 0f));

		CurvySpline spline = Add<CurvySpline>("Track");
		// There are four segments at x 0, 10, 20 and 30, each with one control point whose sprite
		// object stays inactive.
		for (int i = 0; i < 4; i++)
		{
			CurvySplineSegment segment = Add<CurvySplineSegment>("Segment" + i, spline.gameObject);
			SplineControlPoint point = Add<SplineControlPoint>("ControlPoint" + i, segment.gameObject);
			point.m_sprite = New("ControlPointSprite" + i, point.gameObject);
			segment.transform.localPosition = new Vector3(10f * i, 0f, 0f);
			// Points and segments are activated before the spline, so they stay inactive in the
			// hierarchy until the spline itself is activated.
			Activate(point);
			Activate(segment);
		}
		game.m_spline = Activate(spline);
		// The controller wakes only after its spline, sub-menus and coin label have been assigned.
		Activate(game);

		MapCamera mapCamera = Add<MapCamera>("MapCamera");
		mapCamera.gameObject.AddComponent<Camera>();
		// LookAtTarget's target is not set here, so the map camera does not turn.
		mapCamera.gameObject.AddComponent<LookAtTarget>();
		mapCamera.transform.position = new Vector3(0f, 50f, -50f);
		Activate(mapCamera);
		// SkyCamera and VehicleCamera get no Camera component, unlike the map and world cameras.
		Activate(Add<SkyCamera>("SkyCamera"));
		Activate(Add<VehicleCamera>("VehicleCamera"));
		WorldCamera worldCamera = Add<WorldCamera>("WorldCamera");
		worldCamera.gameObject.AddComponent<Camera>();
		Activate(worldCamera);

		BuildNotification();

		// Map objects: the prefabs the live objects map to, one a pack.
		ObjectBase[] prefabs = { MapObject("PrefabHouse", 101, "house"), MapObject("PrefabTree", 102, "tree"), MapObject("PrefabTower", 103, "tower") };
		PurchaseController.Instance.m_allMapObjects = prefabs;
		// Packs pair with prefabs by index: house with PACK_1, tree with PACK_2 and tower with
		// PACK_3. The loop needs at least as many packs as prefabs.
		PurchaseController.PackID[] packs = { PurchaseController.PackID.PACK_1, PurchaseController.PackID.PACK_2, PurchaseController.PackID.PACK_3 };

		ListItemContainer category = Add<ListItemContainer>("CategoryBuildings");
		category.m_listItems = new ListItemObject[prefabs.Length];
		for (int i = 0; i < prefabs.Length; i++)
		{
			ListItemObject item = Add<ListItemObject>("ListItem" + prefabs[i].name, category.gameObject);
			item.m_packID = packs[i];
			item.m_prefab = prefabs[i];
			// The lock starts inactive; ListItemObject.Start turns it on when the item's pack is
			// neither bought nor unlocked.
			item.m_lock = New("Lock" + prefabs[i].name, item.gameObject);
			category.m_listItems[i] = Activate(item);
		}
		Activate(category);
		ListItemVehicle vehicle = Activate(Add<ListItemVehicle>("ListItemTrain"));

		// A placed house with id 0 and the same class id, "house", as PrefabHouse.
		MapObject("House", 0, "house");
		Obj smoke = Add<Obj>("Smoke");
		// Smoke lives 20 seconds and is then disabled.
		smoke.m_enableTimeToLive = true;
		smoke.m_timeToLive = 20f;
		smoke.m_disableOnTimeToLive = true;
		Activate(smoke);
		ObjPunchPosition windmill = Add<ObjPunchPosition>("Windmill");
		windmill.m_enableOnStart = true;
		windmill.m_delayOnStart = 1f;
		windmill.m_loopType = iTween.LoopType.none;
		// The sparkle is never activated here; ObjectPFX.Play activates it and turns on its
		// 1-second time to live.
		ObjectPFX sparkle = Add<ObjectPFX>("Sparkle", windmill.gameObject);
		sparkle.m_timeToLive = 1f;
		sparkle.m_disableOnTimeToLive = true;
		windmill.m_pFXToPlayOnComplete = sparkle;
		Activate(windmill);
		ObjPunchScale fountain = Add<ObjPunchScale>("Fountain");
		fountain.m_enableOnStart = true;
		fountain.m_loopType = iTween.LoopType.none;
		Activate(fountain);
		Activate(Add<ObjRotator>("Windwheel"));

		TutorialInGame tutorial = Add<TutorialInGame>("TutorialInGame");
		tutorial.m_btnNextPhase = Button("BtnTutorialNext", tutorial.gameObject);
		tutorial.m_categoryToSelect = category;
		tutorial.m_vehicleToSelect = vehicle;
		// Eighteen phases are labelled "Tutorial step 1" to "Tutorial step 18"; indices 0 to 3
		// block input, and index 4 onward passes it through.
		tutorial.m_allTutorialPhases = new TutorialPhase[18];
		for (int i = 0; i < 18; i++)
		{
			TutorialPhase phase = Add<TutorialPhase>("GameTutorialPhase" + i, tutorial.gameObject);
			phase.m_label = Label("GameTutorialLabel" + i, phase.gameObject, "Tutorial step " + (i + 1));
			phase.m_passThroughInput = i >= 4;
			if (i == 17)
				phase.m_btn = tutorial.m_btnFinishPhase = Button("BtnTutorialFinish", phase.gameObject);
			tutorial.m_allTutorialPhases[i] = Activate(phase);
		}
		Activate(tutorial);

		TutorialManager manager = Add<TutorialManager>("TutorialManager");
		manager.m_tutorial = tutorial;
		Activate(manager);
	}
}
