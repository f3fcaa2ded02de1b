/*
 * Checks the sound manager, the menu and in-game tutorials, the sliding sub menus, the animated
 * map objects, the camera singletons and the spline control points in the Menu and Sandbox scenes,
 * all offline. Helpers pick scene objects by name from EngineHost.Objects, collect the pooled
 * GlobalSounds sources in scene order and create clips that have only a name. Tests call the
 * components, step frames through the base class, and compare positions, flags, volumes and log
 * lines. One private field of the game controller, its GUI input flag, is read through reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class SandboxTests : GameTest
{
	static GameObject Get(string a_name)
	{
		// Searches EngineHost.Objects with First, so it throws when no object has the name and
		// returns the first match when several do. Tests use it for objects such as Sparkle that
		// they later expect to be inactive.
		return EngineHost.Objects.First(o => o.name == a_name);
	}

	static AudioSource Source(string a_name)
	{
		return Get(a_name).GetComponent<AudioSource>();
	}

	static AudioSource[] Pool()
	{
		// Keeps the scene order of the sources; the pool tests rely on index i being the i-th slot
		// the manager fills.
		return EngineHost.Objects.Where(o => o.name == "GlobalSounds").Select(o => o.GetComponent<AudioSource>()).ToArray();
	}

	static AudioClip Clip(string a_name)
	{
		return new AudioClip { name = a_name };
	}

	static bool Near(Vector3 a_a, Vector3 a_b)
	{
		// Treats vectors as equal when their difference is shorter than 0.001, which allows for
		// rounding in rotations.
		return (a_a - a_b).magnitude < 0.001f;
	}

	[Fact]
	public void Sound_plays_effects_loops_and_music_and_keeps_volumes()
	{
		Load("Menu");
		SoundManager sound = SoundManager.Instance;
		AudioSource music = Source("BackgroundMusic");
		// A button sound takes pool slot 0 with a random pitch between 0.8 and 1.2.
		sound.PlayButtonSound();
		Assert.Equal("button", Pool()[0].clip.name);
		Assert.True(Pool()[0].isPlaying);
		Assert.InRange(Pool()[0].pitch, 0.8f, 1.2f);
		AudioClip engine = Clip("engine");
		sound.PlayVehicleEngine(engine);
		Assert.True(sound.GetVehicleEngineSource().isPlaying);
		sound.PlayBackgroundMusic(sound.m_mainMenuMusic, true);
		Assert.True(music.isPlaying);
		sound.PauseMusic(true);
		Assert.False(music.isPlaying);
		sound.PauseMusic(false);
		Assert.True(music.isPlaying);
		// The music volume is stored under music_volume and applied to the music source straight
		// away.
		sound.SetMusicValue(0.25f);
		Assert.Equal(0.25f, PlayerPrefs.GetFloat("music_volume"));
		Assert.Equal(0.25f, music.volume);
	}

	[Fact]
	public void Music_of_the_Menu_then_of_the_Sandbox_plays_in_a_loop()
	{
		Load("Menu");
		Frames(0.1f);
		AudioSource music = Source("BackgroundMusic");
		Assert.True(music.isPlaying && music.loop && music.clip.name == "main_menu_music");
		// The music source is fetched before the load and checked after it, so the same
		// BackgroundMusic source must carry on with the in-game clip.
		ConstantObj.Instance.LoadLevel(ConstantObj.GameSceneName, true);
		Frames(0.1f);
		Assert.True(music.isPlaying && music.clip.name == "in_game_building_music");
	}

	[Fact]
	public void Sound_pool_is_used_in_turn_and_wraps()
	{
		Load("Menu");
		AudioClip a = Clip("a"), b = Clip("b"), c = Clip("c");
		// The third and fourth arguments are the pitch range and the last is the number of sources
		// to play the clip. Here it is 24, filling slots 0 to 23 and leaving slot 24, the 25th,
		// idle.
		SoundManager.Instance.PlayClipAtPoint(a, new Vector3(1f, 2f, 3f), 1f, 1f, 24);
		AudioSource[] pool = Pool();
		Assert.Equal(25, pool.Length);
		Assert.All(pool.Take(24), s => Assert.True(s.isPlaying && s.clip == a && s.pitch == 1f));
		Assert.Equal(new Vector3(1f, 2f, 3f), pool[23].transform.position);
		Assert.False(pool[24].isPlaying);
		// A null clip uses no slot, so b starts at slot 24, just after the 24 already used.
		SoundManager.Instance.PlayClipAtPoint(null);
		SoundManager.Instance.PlayClipAtPoint(b, Vector3.zero, 0.5f, 0.6f, 2);
		Assert.Same(b, pool[24].clip);
		// Two plays starting at the last slot, 24, wrap around to slot 0.
		Assert.Same(b, pool[0].clip);
		Assert.InRange(pool[0].pitch, 0.5f, 0.6f);
		SoundManager.Instance.PlayClipAtPoint(c);
		Assert.Same(c, pool[1].clip);
		// c takes the next slot, 1, and slot 2 still holds a.
		Assert.Same(a, pool[2].clip);
	}

	[Fact]
	public void Sound_loops_music_and_stops()
	{
		Load("Menu");
		SoundManager sound = SoundManager.Instance;
		AudioSource engine = sound.GetVehicleEngineSource(), weather = Source("WeatherSourceSound"), music = Source("BackgroundMusic");
		AudioClip a = Clip("a"), b = Clip("b");
		sound.PlayVehicleEngine(a);
		sound.PlayWeather(a);
		sound.PlayBackgroundMusic(a, false);
		sound.PlayButtonSound();
		// StopAllSoundsFX stops the engine, the weather and the pool, but the music keeps playing.
		sound.StopAllSoundsFX();
		Assert.False(engine.isPlaying || weather.isPlaying || Pool()[0].isPlaying);
		Assert.True(music.isPlaying);
		sound.PlayVehicleEngine(a);
		sound.PlayWeather(a);
		Assert.True(engine.isPlaying && weather.isPlaying);
		sound.PlayVehicleEngine(b);
		sound.PlayWeather(b);
		// A new clip replaces the one playing on the engine and weather sources.
		Assert.True(engine.isPlaying && engine.clip == b && weather.isPlaying && weather.clip == b);
		sound.StopWeather();
		Assert.False(weather.isPlaying);
		Assert.True(engine.isPlaying);
		// The same clip, while it plays, changes nothing but the volume.
		music.volume = 1f;
		sound.PlayBackgroundMusic(a, true);
		Assert.False(music.loop);
		Assert.Equal(sound.GetMusicVolume(), music.volume);
		sound.PlayBackgroundMusic(b, true);
		Assert.True(music.isPlaying && music.clip == b && music.loop);
		// A null clip leaves the current clip in place.
		sound.PlayBackgroundMusic(null, false);
		Assert.Same(b, music.clip);
		sound.StopBackgroundMusic();
		Assert.False(music.isPlaying);
		// A stopped clip plays again, with the loop flag it is given.
		sound.PlayBackgroundMusic(b, false);
		Assert.True(music.isPlaying && music.clip == b && !music.loop);
	}

	[Fact]
	public void Sound_volumes_are_read_at_start_and_applied_to_their_sources()
	{
		// Set before Load, because the volumes are read when the scene starts.
		PlayerPrefs.SetFloat("music_volume", 0.2f);
		PlayerPrefs.SetFloat("soundfx_volume", 0.7f);
		Load("Menu");
		SoundManager sound = SoundManager.Instance;
		AudioSource engine = sound.GetVehicleEngineSource(), weather = Source("WeatherSourceSound"), music = Source("BackgroundMusic");
		Assert.Equal(0.2f, music.volume);
		Assert.All(Pool().Append(engine).Append(weather), s => Assert.Equal(0.7f, s.volume));
		// The effects volume is stored and applied to the pool, the engine and the weather, but
		// not to the music. SetMusicValue likewise changes only the music.
		sound.SetSoundFXValue(0.1f);
		Assert.Equal(0.1f, PlayerPrefs.GetFloat("soundfx_volume"));
		Assert.All(Pool().Append(engine).Append(weather), s => Assert.Equal(0.1f, s.volume));
		Assert.Equal(0.2f, music.volume);
		sound.SetMusicValue(0.4f);
		Assert.Equal(0.4f, music.volume);
		Assert.Equal(0.1f, engine.volume);
	}

	[Fact]
	public void Sound_GetLRU_and_GetNIL_pick_and_rotate()
	{
		Load("Menu");
		List<AudioClip> clips = Enumerable.Range(0, 10).Select(i => Clip("c" + i)).ToList();
		for (int i = 0; i < 30; i++)
		{
			List<AudioClip> before = clips.ToList();
			AudioClip pick = SoundManager.Instance.GetLRU(clips);
			// Each pick comes from the first five entries and moves to the end while the others
			// keep their order. A clip just played sits at index 9, so it cannot come back within
			// the next five calls.
			Assert.InRange(before.IndexOf(pick), 0, 4);
			Assert.Equal(before.Where(c => c != pick).Append(pick), clips);
		}
		List<AudioClip> one = new List<AudioClip> { clips[0] };
		Assert.Same(clips[0], SoundManager.Instance.GetLRU(one));
		List<AudioClip> nil = new List<AudioClip> { clips[0], clips[1] };
		// GetNIL alternates through a two-clip list, starting with the first. An empty list gives
		// null.
		Assert.Same(clips[0], SoundManager.Instance.GetNIL(nil));
		Assert.Same(clips[1], SoundManager.Instance.GetNIL(nil));
		Assert.Same(clips[0], SoundManager.Instance.GetNIL(nil));
		Assert.Null(SoundManager.Instance.GetNIL(new List<AudioClip>()));
	}

	[Fact]
	public void Menu_tutorial_shows_phases_in_turn_then_is_removed()
	{
		Load("Menu");
		Assert.Null(EngineHost.Find("MenuTutorialPhase0"));
		Frames(0.2f);
		Assert.NotNull(EngineHost.Find("MenuTutorialPhase0"));
		// Phase 0 appears only after 0.2 s and its next button comes later still, so each round
		// first steps 0.6 s.
		Assert.Null(EngineHost.Find("MenuTutorialNext0"));
		for (int i = 0; i < 3; i++)
		{
			Frames(0.6f);
			Assert.NotNull(EngineHost.Find("MenuTutorialLabel" + i));
			Assert.True(Click("MenuTutorialNext" + i));
			Assert.Null(EngineHost.Find("MenuTutorialPhase" + i));
			// Each click logs the next phase number: Next0 logs Phase=1.
			Assert.True(Logged("Flurry logEvent: Tutorial {Phase=" + (i + 1) + "}"));
		}
		Frames(0.1f);
		Assert.DoesNotContain(EngineHost.Objects, o => o.name.StartsWith("MenuTutorial"));
		// After the last phase, every MenuTutorial object is gone and the TutorialMainMenu
		// component has been removed from its object.
		Assert.Null(Get("TutorialMainMenu").GetComponent<TutorialMainMenu>());
	}

	[Fact]
	public void Tutorials_do_not_start_once_complete()
	{
		// With TutorialComplete set to 1, neither scene starts a tutorial or logs a phase.
		PlayerPrefs.SetInt("TutorialComplete", 1);
		Load("Menu");
		Frames(1f);
		Assert.DoesNotContain(EngineHost.Objects, o => o.name.StartsWith("MenuTutorialPhase") && o.activeSelf);
		Load("Sandbox");
		Frames(0.1f);
		Assert.DoesNotContain(EngineHost.Objects, o => o.name == "BtnTutorialNext" || o.name.StartsWith("GameTutorialPhase"));
		Assert.False(Logged("Tutorial {Phase"));
	}

	[Fact]
	public void InGame_tutorial_acts_at_its_phases_and_completes()
	{
		Load("Sandbox");
		Frames(0.1f);
		Assert.True(Logged("Flurry logEvent: Tutorial {Phase=Start}"));
		GameController game = GameController.Instance;
		// m_ignoreGUIInput is not public, so it is read through reflection.
		FieldInfo passThrough = typeof(GameController).GetField("m_ignoreGUIInput", BindingFlags.NonPublic | BindingFlags.Instance);
		Action next = () => Assert.True(Click("BtnTutorialNext"));
		for (int i = 0; i < 4; i++)
			next();
		Assert.False(game.m_spline.Closed);
		Assert.False((bool)passThrough.GetValue(game));
		// The fifth click closes the spline and sets the GUI input flag.
		next();
		Assert.True(game.m_spline.Closed);
		Assert.True((bool)passThrough.GetValue(game));
		next();
		next();
		Frames(0.6f);
		Assert.Equal(new Vector3(-300f, 0f, 0f), game.m_subMenuObjectControls.transform.localPosition);
		Assert.Equal(new Vector3(-100f, 0f, 0f), game.m_subMenuObjects.transform.localPosition);
		// The tree list item is hidden by hand, so the eighth click must bring it back to where
		// Find can see it.
		EngineHost.Find("ListItemPrefabTree").SetActive(false);
		next();
		Assert.NotNull(EngineHost.Find("ListItemPrefabTree"));
		next();
		Assert.Equal("PrefabHouse", game.m_objectToPlace.name);
		// Clicks ten to sixteen; after them the vehicle sub menu is showing and the coins sub menu
		// is not.
		for (int i = 9; i < 16; i++)
			next();
		Assert.True(game.m_subMenuVehicles.IsShowing());
		Assert.False(game.m_subMenuCoins.IsShowing());
		next();
		Assert.Equal("ListItemTrain", game.m_vehicleToUse.name);
		Frames(0.1f);
		Assert.Null(EngineHost.Find("BtnTutorialNext"));
		// Seventeen clicks leave the phase index at 17 and remove the next button. Completion
		// waits for the finish button.
		Assert.Equal(17, TutorialInGame.Instance.GetCurrentTutorialPhaseIndex());
		Assert.False(ConstantObj.Instance.IsTutorialComplete());
		Assert.True(Click("BtnTutorialFinish"));
		Assert.True(Logged("Flurry logEvent: Tutorial {Phase=Finished}"));
		Assert.True(ConstantObj.Instance.IsTutorialComplete());
		Frames(0.1f);
		Assert.DoesNotContain(EngineHost.Objects, o => o.name.StartsWith("GameTutorialPhase"));
	}

	[Fact]
	public void SubMenu_slides_and_blocks_during_a_slide()
	{
		Load("Sandbox");
		UISubMenu coins = GameController.Instance.m_subMenuCoins;
		GameController.Instance.ShowCoinsPanel();
		Frames(0.2f);
		// 0.2 s after ShowCoinsPanel the panel is partway between y -400 and y 0.
		Assert.InRange(coins.transform.localPosition.y, -399f, -1f);
		// This Hide comes in the middle of the slide and is ignored: the panel ends at (300, 0,
		// 0).
		coins.Hide();
		Frames(0.4f);
		Assert.Equal(new Vector3(300f, 0f, 0f), coins.transform.localPosition);
		Assert.True(coins.IsShowing());
		coins.Hide();
		Frames(0.2f);
		// This Show comes 0.2 s into the slide started by Hide and is ignored, so the panel ends
		// at (300, -400, 0).
		coins.Show();
		Frames(0.4f);
		Assert.Equal(new Vector3(300f, -400f, 0f), coins.transform.localPosition);
		Assert.False(coins.IsShowing());
	}

	[Fact]
	public void Map_objects_live_punch_and_turn()
	{
		Load("Sandbox");
		Transform windmill = EngineHost.Find("Windmill").transform, fountain = EngineHost.Find("Fountain").transform;
		ObjectPFX sparkle = Get("Sparkle").GetComponent<ObjectPFX>();
		GameObject smoke = EngineHost.Find("Smoke");
		Frames(0.9f);
		// At 0.9 s the windmill has not moved yet, while the fountain's scale is already changing.
		Assert.Equal(Vector3.zero, windmill.position);
		Assert.NotEqual(Vector3.one, fountain.localScale);
		Frames(1f);
		Assert.NotEqual(Vector3.zero, windmill.position);
		Assert.False(sparkle.gameObject.activeSelf);
		Frames(1.5f);
		// By 3.4 s the punch has finished: the windmill is back at zero, the fountain's scale is
		// one and the sparkle is on. It goes off again by 4.5 s.
		Assert.Equal(Vector3.zero, windmill.position);
		Assert.Equal(Vector3.one, fountain.localScale);
		Assert.True(sparkle.gameObject.activeSelf);
		Frames(1.1f);
		Assert.False(sparkle.gameObject.activeSelf);
		// 90 frames at 25 degrees a second: 112.5 degrees about the up axis.
		Assert.True(Near(new Vector3(0.92388f, 0f, -0.38268f), EngineHost.Find("Windwheel").transform.rotation * Vector3.forward));
		// By 19.5 s of game time the smoke is on, and 1 s later it is off.
		Frames(15f);
		Assert.True(smoke.activeSelf);
		Frames(1f);
		Assert.False(smoke.activeSelf);
		// Enable starts the smoke's timer again: 19.5 s later it is on once more.
		smoke.GetComponent<Obj>().Enable();
		Frames(19.5f);
		Assert.True(smoke.activeSelf);
	}

	[Fact]
	public void Obj_is_destroyed_at_its_time_to_live_and_keeps_its_material_instance()
	{
		Load("Sandbox");
		GameObject lamp = new GameObject("Lamp");
		Material shared = new Material { name = "lamp" };
		lamp.AddComponent<Renderer>().sharedMaterial = shared;
		Obj obj = lamp.AddComponent<Obj>();
		// The renderer's material is expected to be the same instance that the Obj already holds.
		Assert.Same(lamp.GetComponent<Renderer>().material, obj.GetOriginalMaterial());
		obj.m_timeToLive = 0.5f;
		obj.m_enableTimeToLive = true;
		Frames(0.4f);
		// A destroyed GameObject converts to false, so the lamp is still alive at 0.4 s and gone
		// by 0.6 s.
		Assert.True(lamp);
		Frames(0.2f);
		Assert.False(lamp);
	}

	[Fact]
	public void Punch_restarts_after_a_disable_stops_on_DisablePunch_and_restores_its_start_position()
	{
		Load("Sandbox");
		ObjPunchPosition punch = EngineHost.Find("Windmill").GetComponent<ObjPunchPosition>();
		ObjectPFX sparkle = Get("Sparkle").GetComponent<ObjectPFX>();
		// Disabled during its start delay, then enabled: the punch can be started again.
		Frames(0.5f);
		punch.Disable();
		punch.Enable();
		punch.EnablePunch();
		Frames(1.9f);
		// DisablePunch holds the windmill where it is, away from zero, and the sparkle stays off.
		punch.DisablePunch();
		Vector3 held = punch.transform.position;
		Assert.NotEqual(Vector3.zero, held);
		Frames(2f);
		Assert.Equal(held, punch.transform.position);
		Assert.False(sparkle.gameObject.activeSelf);
		// Re-enabled, the punch waits out its start delay again: unmoved 0.9 s later, then back at
		// zero with the sparkle on 2.5 s after that.
		punch.EnablePunch();
		Frames(0.9f);
		Assert.Equal(held, punch.transform.position);
		Frames(2.5f);
		Assert.Equal(Vector3.zero, punch.transform.position);
		Assert.True(sparkle.gameObject.activeSelf);
	}

	[Fact]
	public void Cameras_are_single_and_MapCamera_faces_its_target()
	{
		Load("Sandbox");
		MapCamera map = MapCamera.Instance;
		GameObject dup = new GameObject("Cameras2");
		dup.AddComponent<MapCamera>();
		dup.AddComponent<SkyCamera>();
		dup.AddComponent<VehicleCamera>();
		Frames(0.05f);
		// One frame later the duplicate camera components are removed but their object remains,
		// and each Instance still points at the scene's own camera.
		Assert.Null(dup.GetComponent<MapCamera>());
		Assert.Null(dup.GetComponent<SkyCamera>());
		Assert.Null(dup.GetComponent<VehicleCamera>());
		Assert.Contains(dup, EngineHost.Objects);
		Assert.Same(Get("MapCamera").GetComponent<MapCamera>(), MapCamera.Instance);
		Assert.Same(Get("SkyCamera").GetComponent<SkyCamera>(), SkyCamera.Instance);
		Assert.Same(Get("VehicleCamera").GetComponent<VehicleCamera>(), VehicleCamera.Instance);
		GameObject target = new GameObject("Target");
		target.transform.position = new Vector3(30f, 0f, -50f);
		map.SetTarget(target.transform);
		Frames(0.05f);
		// For a target at (30, 0, -50) the expected forward is (30, -50, 0) normalised, about
		// (0.514, -0.857, 0).
		Assert.True(Near(new Vector3(30f, -50f, 0f).normalized, map.transform.rotation * Vector3.forward));
		target.transform.position = new Vector3(0f, 50f, 0f);
		Frames(0.05f);
		Assert.True(Near(new Vector3(0f, 0f, 1f), map.transform.rotation * Vector3.forward));
	}

	[Fact]
	public void Control_points_register_and_show_their_sprite_in_TRACK_MOVE()
	{
		Load("Sandbox");
		Frames(0.05f);
		for (int i = 0; i < 4; i++)
		{
			// Each control point is registered with the segment of the same number, shows its
			// sprite and sits at that segment's position.
			Assert.Same(Get("ControlPoint" + i).GetComponent<SplineControlPoint>(), Get("Segment" + i).GetComponent<CurvySplineSegment>().m_splineControlPoint);
			Assert.True(Get("ControlPointSprite" + i).activeInHierarchy);
			Assert.True(Get("ControlPoint" + i).transform.position == Get("Segment" + i).transform.position);
		}
	}

	[Fact]
	public void Control_point_sprites_hidden_outside_TRACK_MOVE_or_when_disabled_on_start()
	{
		Load("Sandbox");
		SplineControlPoint point = Get("ControlPoint1").GetComponent<SplineControlPoint>();
		// Set before the first frame, so it is read at start and hides only this point's sprite.
		point.m_disableOnStart = true;
		Frames(0.05f);
		Assert.False(Get("ControlPointSprite1").activeSelf);
		Assert.True(Get("ControlPointSprite2").activeSelf);
		point.ActiveObj(false);
		Assert.False(point.gameObject.activeSelf || point.m_sprite.activeSelf || point.m_disableOnStart);
		// Switching back on with the second argument true makes the object and the sprite active
		// again and sets m_disableOnStart back to true.
		point.ActiveObj(true, true);
		Assert.True(point.gameObject.activeSelf && point.m_sprite.activeSelf && point.m_disableOnStart);
		Load("Sandbox");
		// Outside the TRACK_MOVE input mode no control point sprite is active.
		GameController.Instance.m_inputStatus = GameController.InputStatus.NONE;
		Frames(0.05f);
		Assert.DoesNotContain(EngineHost.Objects, o => o.name.StartsWith("ControlPointSprite") && o.activeSelf);
	}
}
