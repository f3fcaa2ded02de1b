/*
 * Tests for player and build bookkeeping through ConstantObj: prefs records, layout and screenshot
 * files under m_data, scene changes through the Loading scene, and uploads, searches, votes and
 * deletes against a test server whose store the tests read directly. The helpers above the tests
 * make a current player and build, save a moved house in Sandbox and return to Menu, and poll with
 * Until while the menu's progress objects are active. Most tests open a scene with Load or
 * StartOnline from the GameTest base before anything else. They then assert on files, ConstantObj
 * getters, the server store, logged lines and label text.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using Xunit;

public class BuildTests : GameTest
{
	static ConstantObj C { get { return ConstantObj.Instance; } }

	/// <summary>
	/// Folder where the tests expect saved layouts (.twb) and cached online layout info (.llc).
	/// </summary>
	string LayoutsDir { get { return m_data + "/layouts/"; } }

	string ShotsDir { get { return m_data + "/screenshots/"; } }

	// A new local build of the current player (created if needed), made current.
	static Build NewBuild(string a_name)
	{
		// A player is created only when none is current, so a test that already made one keeps it
		// as the owner.
		if (C.GetCurrentPlayer() == null)
			C.CreatePlayer();
		// The id comes from GetNextBuildID, so on a fresh player the first call gives 0 and the
		// second 1, as players_and_builds_are_kept_in_the_prefs asserts.
		Build build = new Build(C.GetNextBuildID(C.GetCurrentPlayer()), a_name, Build.BuildStatus.LOCAL, 0, "", "", 0, 0f);
		// Stores the attributes under the current player; this is the record LoadBuildAttributes
		// reads back after EngineHost.Reset.
		C.SaveBuildAttributes(C.GetCurrentPlayer(), build);
		C.SetCurrentBuild(build);
		return build;
	}

	// Online, a build saved in the Sandbox scene with its house moved, then the Menu scene.
	Build SavedBuildInMenu(string a_name)
	{
		StartOnline("Sandbox");
		Build build = NewBuild(a_name);
		// The house is moved to (5, 0, 7) so a later load can be told from a fresh Sandbox, where
		// it sits at zero.
		EngineHost.Find("House").transform.localPosition = new Vector3(5f, 0f, 7f);
		C.SaveCurrentBuild(true);
		// The build is saved in Sandbox before the switch to Menu, where the upload and search UI
		// lives.
		C.LoadLevel("Menu", true);
		Frames(0.1f);
		return build;
	}

	/// <summary>
	/// True only if Until sees both a positive online id on the build and the upload progress
	/// object turned off; callers assert on the result.
	/// </summary>
	bool Uploaded(Build a_build)
	{
		return Until(() => a_build.GetOnlineID() > 0 && !MainMenu.Instance.m_uploadProgress.activeSelf);
	}

	// A layout put on the server by someone.
	ServerStore.Layout Online(string a_name, string a_userId = "someone")
	{
		// The upload file is saved first, and CreateLayout then takes that same file name, with
		// a_userId as the owner.
		m_store.SaveTempUpload(a_name + ".twb", new byte[] { 1, 2 });
		return m_store.CreateLayout(a_name + ".twb", a_name, a_userId, "1");
	}

	List<string> Search(string a_text, MainMenu.OnlineLayoutListing a_listing, int a_limit = 100)
	{
		C.SearchLayoutOnline(a_text, a_listing, a_limit);
		// The progress object must already show when the call returns, so the search is still
		// running; the names then come from m_onlineBuilds in list order.
		Assert.True(MainMenu.Instance.m_onlineSearchingProgress.activeSelf);
		Assert.True(Until(() => !MainMenu.Instance.m_onlineSearchingProgress.activeSelf));
		return MainMenu.Instance.m_onlineBuilds.Select(b => b.GetName()).ToList();
	}

	static string Text(string a_name)
	{
		return EngineHost.Find(a_name).GetComponent<UILabel>().text;
	}

	static string[] ScenesLogged()
	{
		// Scene-change lines in log order; the loading tests compare them to check the route
		// through the Loading scene.
		return EngineHost.Log.Where(l => l.StartsWith("Scene: ")).ToArray();
	}

	[Fact]
	public void players_and_builds_are_kept_in_the_prefs()
	{
		Load("Menu");
		C.CreatePlayer();
		// A new player's default name is "Player " followed by the user id.
		Assert.Equal("Player " + C.GetUserID(), C.GetCurrentPlayer().GetName());
		Build first = NewBuild("First Town");
		// IsPlayerBrandNew is expected true after SetIsNew(true) and false again once a second
		// build is made.
		C.SetIsNew(true);
		Assert.True(C.IsPlayerBrandNew());
		Build second = NewBuild("Second Town");
		Assert.False(C.IsPlayerBrandNew());
		Assert.Equal(new[] { 0, 1 }, new[] { first.GetID(), second.GetID() });
		Assert.Equal(2, C.GetBuildIndexCountOnCurrentPlayer());
		// The file name is the unique id, a dash, the current build's id (here 1) and ".twb".
		Assert.Equal(C.GetUniqueID() + "-1.twb", C.GetCurrentBuildFilename());

		// A later start reads them back.
		EngineHost.Reset(m_data);
		Load("Menu");
		// After the restart CreatePlayer must reuse the saved player rather than add one: the
		// count stays 1.
		C.CreatePlayer();
		Assert.Equal(1, C.GetPlayerIndexCount());
		Assert.Equal("Player " + C.GetUserID(), C.GetCurrentPlayer().GetName());
		// A build with id 1 and an empty name is filled in from the saved attributes.
		Build loaded = new Build(1, string.Empty, Build.BuildStatus.LOCAL, 0, "", "", 0, 0f);
		C.LoadBuildAttributes(C.GetCurrentPlayer(), loaded);
		Assert.Equal("Second Town", loaded.GetName());
		Assert.Equal(2, C.GetNextBuildID(C.GetCurrentPlayer()));
	}

	[Fact]
	public void DeletePlayer_hides_player_and_builds_and_online_ids_stay_per_build()
	{
		Load("Menu");
		Build first = NewBuild("First");
		C.SaveCurrentBuild(true);
		// The path is taken now, because NewBuild on the next line changes the current build and
		// so its file name.
		string firstFile = LayoutsDir + C.GetCurrentBuildFilename();
		Build second = NewBuild("Second");
		Player player = C.GetCurrentPlayer();
		// Stored ids read back as 7 and 9, but of the two Build objects only second, which is
		// current, has its own online id changed; first's stays 0.
		C.SetLocalBuildsOnlineID(player, first, 7);
		C.SetLocalBuildsOnlineID(player, second, 9);
		Assert.Equal(7, C.GetLocalBuildsOnlineID(player, first));
		Assert.Equal(9, C.GetLocalBuildsOnlineID(player, second));
		Assert.Equal(0, first.GetOnlineID());
		Assert.Equal(9, second.GetOnlineID());
		Assert.True(File.Exists(firstFile));
		// Player 0 and both its builds are visible before the delete.
		Assert.False(C.IsPlayerHidden(0) || C.IsBuildHidden(0, 0) || C.IsBuildHidden(0, 1));

		C.DeletePlayer(player);
		Assert.True(C.IsPlayerHidden(0) && C.IsBuildHidden(0, 0) && C.IsBuildHidden(0, 1));
		// Deleting the player also removes the first build's saved layout file.
		Assert.False(File.Exists(firstFile));
		// Hidden ones still count: ids are not reused.
		Assert.Equal(1, C.GetNextPlayerID());
		Assert.Equal(2, C.GetNextBuildID(player));
	}

	[Fact]
	public void a_saved_build_loads_back_through_Loading_from_its_file()
	{
		Load("Sandbox");
		NewBuild("My Town");
		EngineHost.Find("House").transform.localPosition = new Vector3(5f, 0f, 7f);
		// The object is turned off before saving so the reload must restore an inactive state too.
		EngineHost.Find("Smoke").SetActive(false);
		C.SaveCurrentBuild(true);
		Assert.True(C.CheckCurrentBuildSaveExists(false));
		// Saving with true is expected to write a screenshot as well as the layout.
		Assert.True(C.CheckCurrentBuildScreenshotExists());

		C.LoadCurrentBuild();
		Frames(0.2f);
		// Loading runs through the Loading scene: the log shows Sandbox, Loading, Sandbox.
		Assert.Equal(new[] { "Scene: Sandbox", "Scene: Loading", "Scene: Sandbox" }, ScenesLogged());
		Assert.Equal(new Vector3(5f, 0f, 7f), EngineHost.Find("House").transform.localPosition);
		// Looked up in EngineHost.Objects by name; the test expects exactly one Smoke after the
		// reload, still inactive.
		Assert.False(EngineHost.Objects.Single(o => o.name == "Smoke").activeSelf);
	}

	[Fact]
	public void LoadCurrentBuild_new_opens_a_fresh_Sandbox_and_RestartCurrentBuild_drops_the_save()
	{
		Load("Sandbox");
		NewBuild("My Town");
		EngineHost.Find("House").transform.localPosition = new Vector3(5f, 0f, 7f);
		C.SaveCurrentBuild(true);

		// With true the build opens as a fresh Sandbox: the house is back at zero and the layout
		// is flagged new with autosave on start, while the earlier save file stays.
		C.LoadCurrentBuild(true);
		Frames(0.2f);
		Assert.Equal(new[] { "Scene: Sandbox", "Scene: Loading", "Scene: Sandbox" }, ScenesLogged());
		Assert.Equal(Vector3.zero, EngineHost.Find("House").transform.localPosition);
		Assert.True(C.IsLayoutNew() && C.GetAutoSaveOnStart());
		Assert.True(C.CheckCurrentBuildSaveExists(false));

		// Restart is expected to remove the save, clear the new flag and pass through Loading
		// again, adding two scene lines for five in all and ending in Sandbox.
		C.RestartCurrentBuild();
		Frames(0.2f);
		Assert.False(C.CheckCurrentBuildSaveExists(false));
		Assert.False(C.IsLayoutNew());
		Assert.Equal(5, ScenesLogged().Length);
		Assert.Equal("Sandbox", Application.loadedLevelName);
	}

	[Fact]
	public void Quitting_or_restarting_a_town_found_online_keeps_the_local_town_of_the_same_id()
	{
		Load("Sandbox");
		NewBuild("Mine");
		C.SaveCurrentBuild(true);
		string localFile = LayoutsDir + C.GetCurrentBuildFilename();
		// An ONLINE build with the same local id 0 but online id 42 is made current; its file is
		// 42.twb.
		C.SetCurrentBuild(new Build(0, "Theirs", Build.BuildStatus.ONLINE, 42, "someone", "", 3, 1f));
		// Quit is expected to leave both the local town's file and 42.twb on disk.
		GameController.Instance.Quit();
		Frames(0.1f);
		Assert.True(File.Exists(localFile) && File.Exists(LayoutsDir + "42.twb"));
		// Restart removes only the online town's file, not the local one that shares id 0.
		C.RestartCurrentBuild();
		Assert.True(File.Exists(localFile));
		Assert.False(File.Exists(LayoutsDir + "42.twb"));
	}

	[Fact]
	public void DeleteBuild_hides_a_local_build_and_drops_an_online_ones_cache()
	{
		Load("Sandbox");
		Build local = NewBuild("Mine");
		C.SaveCurrentBuild(true);
		// The screenshot is named by BuildNameString of the build plus ".png".
		string localShot = ShotsDir + C.BuildNameString(local) + ".png";
		Build online = new Build(1, "Theirs", Build.BuildStatus.ONLINE, 42, "someone", "", 3, 1f);
		Assert.True(C.CheckBuildSaveExists(local));
		// The online build has no save until it is made current and saved below.
		Assert.False(C.CheckBuildSaveExists(online));
		C.SetCurrentBuild(online);
		C.SaveCurrentBuild(false);
		// Caching writes 42.llc and the online town's screenshot is expected as 42.png.
		C.CacheOnlineLayoutInfoLocally();
		Assert.True(C.CheckBuildSaveExists(online));
		Assert.True(File.Exists(localShot) && File.Exists(LayoutsDir + "42.llc") && File.Exists(ShotsDir + "42.png"));
		// Menu is loaded before deleting, and the notification label read below is looked up
		// there.
		Load("Menu");

		C.DeleteBuild(local);
		Assert.False(C.CheckBuildSaveExists(local) || File.Exists(localShot));
		Assert.True(C.IsBuildHidden(0, local.GetID()));
		Assert.True(C.CheckBuildSaveExists(online));
		Assert.Equal("Town deleted successful", Text("NotificationLabel"));

		// For the online build the cached files go, but it is not marked hidden, unlike the local
		// one.
		C.DeleteBuild(online);
		Assert.False(C.CheckBuildSaveExists(online));
		Assert.False(File.Exists(LayoutsDir + "42.llc") || File.Exists(ShotsDir + "42.png"));
		Assert.False(C.IsBuildHidden(0, online.GetID()));
	}

	[Fact]
	public void UploadLayoutFile_creates_the_layout_online_and_keeps_its_id()
	{
		Build build = SavedBuildInMenu("My Town");
		C.UploadLayoutFile();
		// The progress object must be showing right after the call, before the upload completes.
		Assert.True(MainMenu.Instance.m_uploadProgress.activeSelf);
		Assert.True(Uploaded(build));
		ServerStore.Layout layout = m_store.Layouts.Single();
		Assert.Equal(layout.Id, build.GetOnlineID());
		Assert.Equal(layout.Id, C.GetLocalBuildsOnlineID(C.GetCurrentPlayer(), build));
		// The server name has the space replaced by an underscore.
		Assert.Equal("My_Town", layout.Name);
		Assert.Equal(C.GetUserID(), layout.UserId);
		// Server files sit in LayoutFolder(id) under the id as their name; the .twb must match the
		// local layout byte for byte.
		string folder = m_store.LayoutFolder(layout.Id) + "/" + layout.Id;
		Assert.Equal(File.ReadAllBytes(LayoutsDir + C.GetCurrentBuildFilename()), File.ReadAllBytes(folder + ".twb"));
		Assert.True(File.Exists(folder + ".png"));
		Assert.Equal("Town upload successful", Text("NotificationLabel"));
	}

	[Fact]
	public void Upload_without_a_screenshot_creates_the_layout_and_a_failed_upload_says_so()
	{
		Build build = SavedBuildInMenu("Bare Town");
		// Every local screenshot is removed so the upload has none to send.
		foreach (string shot in Directory.GetFiles(ShotsDir))
			File.Delete(shot);
		C.UploadLayoutFile();
		Assert.True(Uploaded(build));
		Assert.False(File.Exists(m_store.LayoutFolder(build.GetOnlineID()) + "/" + build.GetOnlineID() + ".png"));

		// With the server stopped, the next upload must end with the failure text and the progress
		// object hidden.
		m_server.StopAsync().Wait();
		C.UploadLayoutFile();
		Assert.True(Until(() => Text("NotificationLabel") == "Town upload failed" && !MainMenu.Instance.m_uploadProgress.activeSelf));
	}

	[Fact]
	public void SaveCurrentBuildToServer_uploads_and_uploading_again_updates_that_layout()
	{
		Build build = SavedBuildInMenu("Old Name");
		C.SaveCurrentBuildToServer();
		Assert.True(Uploaded(build));
		ServerStore.Layout first = m_store.Layouts.Single();
		Assert.Equal("Old_Name", first.Name);

		// Renaming and uploading again must update the same layout: still one entry with the same
		// id and a higher LastUpdatedOrder.
		build.SetName("New Name");
		C.UploadLayoutFile();
		// Waits for the new name because the old layout entry exists throughout.
		Assert.True(Until(() => m_store.Layouts.Any(l => l.Name == "New_Name") && !MainMenu.Instance.m_uploadProgress.activeSelf));
		ServerStore.Layout updated = m_store.Layouts.Single();
		Assert.Equal(first.Id, updated.Id);
		Assert.True(updated.LastUpdatedOrder > first.LastUpdatedOrder);
	}

	[Fact]
	public void SearchLayoutOnline_lists_the_found_layouts_newest_first()
	{
		StartOnline("Menu");
		// Created in the order Harbour, Farm, Hill; the lowercase "town" matches both names
		// containing "Town", and NEWEST puts Hill, the last created, first.
		ServerStore.Layout harbour = Online("Harbour Town"), farm = Online("Farm"), hill = Online("Hill Town");
		Assert.Equal(new[] { "Hill Town", "Harbour Town" }, Search("town", MainMenu.OnlineLayoutListing.NEWEST));
		List<Build> found = MainMenu.Instance.m_onlineBuilds;
		Assert.Equal(new[] { hill.Id, harbour.Id }, found.Select(b => b.GetOnlineID()));
		// Found builds are expected to be online and to carry the owner given to Online.
		Assert.True(found.All(b => b.IsOnline() && b.GetOwnerID() == "someone"));
	}

	[Fact]
	public void a_town_found_online_is_fetched_from_the_server_and_played()
	{
		Build build = SavedBuildInMenu("Sea View");
		C.UploadLayoutFile();
		Assert.True(Uploaded(build));
		Search("sea", MainMenu.OnlineLayoutListing.NEWEST);
		C.SetCurrentBuild(MainMenu.Instance.m_onlineBuilds.Single());
		// With false the town found online is fetched from the server; the wait ends once Sandbox
		// is the loaded scene.
		C.LoadCurrentBuild(false);
		Assert.True(Until(() => Application.loadedLevelName == "Sandbox"));
		Frames(0.1f);
		// The house is back where SavedBuildInMenu moved it before the upload.
		Assert.Equal(new Vector3(5f, 0f, 7f), EngineHost.Find("House").transform.localPosition);
	}

	[Fact]
	public void VoteOnLayoutOnline_counts_the_vote_and_remembers_it()
	{
		StartOnline("Menu");
		ServerStore.Layout lake = Online("Lake"), hill = Online("Hill"), farm = Online("Farm");
		Assert.False(C.HasVotedOnLayout(lake.Id));
		C.VoteOnLayoutOnline(lake.Id);
		C.VoteOnLayoutOnline(hill.Id);
		// The two votes may finish in either order, so the wait checks both.
		Assert.True(Until(() => C.HasVotedOnLayout(lake.Id) && C.HasVotedOnLayout(hill.Id)));
		Assert.False(C.HasVotedOnLayout(farm.Id));
		// The server counts one vote each for the voted layouts and none for the third.
		Assert.Equal(new[] { 1, 1, 0 }, new[] { lake, hill, farm }.Select(l => m_store.GetLayout(l.Id).Votes));
	}

	[Fact]
	public void DeleteLayoutOnline_deletes_that_layout()
	{
		StartOnline("Menu");
		// The layout is owned by the current user id, the same owner given in the Build passed to
		// DeleteLayoutOnline.
		ServerStore.Layout layout = Online("Old Town", C.GetUserID());
		C.DeleteLayoutOnline(new Build(0, "Old Town", Build.BuildStatus.ONLINE, layout.Id, C.GetUserID(), "", 0, 1f));
		Assert.True(Until(() => m_store.GetLayout(layout.Id) == null));
		Assert.False(Directory.Exists(m_store.LayoutFolder(layout.Id)));
	}

	[Fact]
	public void tutorial_flag_layout_cache_purge_and_helpers()
	{
		// A device id that begins with a digit, so local screenshot names do too.
		EngineHost.DeviceId = "7" + EngineHost.DeviceId.Substring(1);
		Load("Menu");
		Assert.False(C.IsTutorialComplete());
		C.SetTutorialComplete(true);
		// The flag is kept in PlayerPrefs as the int 1 under "TutorialComplete".
		Assert.Equal(1, PlayerPrefs.GetInt("TutorialComplete"));

		C.SetCurrentBuild(new Build(0, "Sea View", Build.BuildStatus.ONLINE, 42, "u7", "http://host/layouts/42/", 5, 1f));
		C.CacheOnlineLayoutInfoLocally();
		// The .llc written by the cache is parsed back as an ONLINE_LOCAL build, and the next
		// lines check that name, online id, owner, votes and location survive the round trip.
		MainMenu.Instance.LoadOnlineLayouts(File.ReadAllText(LayoutsDir + "42.llc"), Build.BuildStatus.ONLINE_LOCAL);
		Build cached = MainMenu.Instance.m_onlineBuilds.Single();
		Assert.Equal(("Sea View", 42, "u7", 5, true), (cached.GetName(), cached.GetOnlineID(), cached.GetOwnerID(), cached.GetVotes(), cached.IsOnlineLocal()));
		Assert.Equal("http://host/layouts/42/", cached.GetFileLocation());

		// Name of the local screenshot for player 0, build 0, which begins with a digit because of
		// the device id set above.
		string localShot = ShotsDir + C.BuildNameString(0, 0) + C.m_screenshotFileExt;
		File.WriteAllBytes(ShotsDir + "42.png", new byte[] { 1 });
		File.WriteAllBytes(localShot, new byte[] { 1 });
		// The purge must remove the online town's 42.png yet keep the local screenshot, though
		// both names begin with a digit.
		C.PurgeLayoutOnlineScreenshots();
		Assert.False(File.Exists(ShotsDir + "42.png"));
		Assert.True(File.Exists(localShot));

		GameObject parent = new GameObject("Parent") { layer = 5 }, child = new GameObject("Child");
		child.transform.localPosition = new Vector3(1f, 2f, 3f);
		C.AddChild(parent, child);
		// AddChild is expected to parent the child, reset its local position to zero and copy the
		// parent's layer.
		Assert.Equal((parent.transform, Vector3.zero, 5), (child.transform.parent, child.transform.localPosition, child.layer));
		// The expected value is the well-known MD5 of "abc", as lowercase hex.
		Assert.Equal("900150983cd24fb0d6963f7d28e17f72", C.GetMd5Hash(MD5.Create(), "abc"));
		C.DebugPrint("quiet line");
		C.m_debug = true;
		C.DebugPrint("debug line");
		// DebugPrint logs only while m_debug is true.
		Assert.False(Logged("quiet line"));
		Assert.True(Logged("debug line"));
		// The flag is set back to false after the two DebugPrint checks.
		C.m_debug = false;

		// Offline at start; a refresh against a live address connects.
		Frames(0.2f);
		Assert.False(C.IsConnectedToInternet());
		StartServer();
		// The check URL is pointed at the test server just started, so the refresh finds it
		// reachable.
		C.m_internetCheckURL = m_root;
		C.RefreshCheckInternetConnection();
		Assert.True(Until(() => C.IsConnectedToInternet()));
	}
}
