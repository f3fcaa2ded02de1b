// Base of the tests: a reset engine with its own persistentDataPath, the scenes as the host builds them, the game
// server stand-in on a free loopback port, and frames stepped with a fixed delta.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
	protected const float Delta = 0.05f;
	protected readonly string m_data = Path.Combine(Path.GetTempPath(), "townbuilder-test-" + Guid.NewGuid().ToString("N"));
	protected WebApplication m_server;
	protected ServerStore m_store;
	// Nothing listens on port 9: without StartServer the game is offline.
	protected string m_root = "http://127.0.0.1:9/";

	protected GameTest()
	{
		EngineHost.Reset(m_data);
		Mixpanel.SuperProperties.Clear();
	}

	// Starts the server stand-in with these options (--message, --nag-url, ...).
	protected void StartServer(params string[] a_args)
	{
		m_server = GameServerApp.Build(new[] { "--urls", "http://127.0.0.1:0", "--data", Path.Combine(m_data, "server") }.Concat(a_args).ToArray());
		m_server.StartAsync().Wait();
		m_root = m_server.Urls.First().TrimEnd('/') + "/";
		m_store = m_server.Services.GetRequiredService<ServerStore>();
	}

	// Registers the host's scenes against the server (or the offline address) and loads one.
	protected void Load(string a_scene, bool a_betaBuild = false)
	{
		Scenes.Register(m_root + "townbuilder.example/", m_root, a_betaBuild);
		EngineHost.LoadScene(a_scene);
	}

	// Runs frames for that much game time.
	protected void Frames(float a_seconds)
	{
		for (float t = 0f; t < a_seconds - 0.0001f; t += Delta)
			EngineHost.Step(Delta);
	}

	// Runs frames until the condition holds (false after 15 s of real time); the sleep lets HTTP answers arrive.
	protected bool Until(Func<bool> a_condition)
	{
		DateTime end = DateTime.Now.AddSeconds(15);
		while (!a_condition())
		{
			if (DateTime.Now > end)
				return false;
			EngineHost.Step(Delta);
			Thread.Sleep(1);
		}
		return true;
	}

	// Starts the server and the Splash-less Menu scene, and waits until the account is loaded.
	protected void StartOnline(string a_scene, params string[] a_serverArgs)
	{
		StartServer(a_serverArgs);
		Load(a_scene);
		Assert.True(Until(() => ConstantObj.Instance.IsAccountLoaded()), "account not loaded");
	}

	protected static bool Logged(string a_text)
	{
		return EngineHost.Log.Any(l => l.Contains(a_text));
	}

	protected static bool Click(string a_name)
	{
		return Host.Click(a_name);
	}

	public void Dispose()
	{
		EngineHost.Reset(m_data);
		if (m_server != null)
			m_server.StopAsync().Wait();
		try { Directory.Delete(m_data, true); } catch (IOException) { }
	}
}
