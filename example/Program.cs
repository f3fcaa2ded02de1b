// The host: Unity's player for this game. Registers the scenes, loads the first one and runs the frame loop in real
// time, taking typed commands (click NAME, back, pause, resume, wait SECONDS, show, quit) from standard input.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Host
{
	public static int Main(string[] a_args)
	{
		string server = Scenes.ServerRoot;
		string check = Scenes.CheckURL;
		string scene = ConstantObj.SplashSceneName;
		string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "townbuilder");
		bool beta = false;
		for (int i = 0; i < a_args.Length; i += 2)
		{
			if (a_args[i] == "--beta")
			{
				beta = true;
				i--;
				continue;
			}
			if (i + 1 == a_args.Length)
			{
				Console.Error.WriteLine("no value for " + a_args[i]);
				return 2;
			}
			switch (a_args[i])
			{
				case "--server": server = a_args[i + 1]; break;
				case "--check": check = a_args[i + 1]; break;
				case "--scene": scene = a_args[i + 1]; break;
				case "--data": data = a_args[i + 1]; break;
				default: Console.Error.WriteLine("unknown option " + a_args[i]); return 2;
			}
		}

		EngineHost.LogWritten += Console.WriteLine;
		EngineHost.Reset(data);
		Scenes.Register(server, check, beta);

		BlockingCollection<string> commands = new BlockingCollection<string>();
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null)
				commands.Add(line.Trim());
			commands.Add("quit");
		}) { IsBackground = true }.Start();

		DateTime waitUntil = DateTime.MinValue;
		EngineHost.LoadScene(scene);
		EngineHost.Run(1f / 60f, () =>
		{
			while (DateTime.Now >= waitUntil && commands.TryTake(out string command))
			{
				string[] parts = command.Split(' ', 2);
				string argument = parts.Length > 1 ? parts[1].Trim() : string.Empty;
				switch (parts[0])
				{
					case "click":
						if (!Click(argument))
							Console.WriteLine("no active object named " + argument);
						break;
					case "back": EngineHost.PressKey(KeyCode.Escape); break;
					case "pause": EngineHost.Pause(true); break;
					case "resume": EngineHost.Pause(false); break;
					case "wait": waitUntil = DateTime.Now.AddSeconds(double.Parse(argument, System.Globalization.CultureInfo.InvariantCulture)); break;
					case "show": Show(); break;
					case "quit": Application.Quit(); break;
					case "": break;
					default: Console.WriteLine("commands: click NAME, back, pause, resume, wait SECONDS, show, quit"); break;
				}
			}
		});
		return 0;
	}

	// An NGUI click as its camera delivers it: press down, click, press up on the active object of that name.
	public static bool Click(string a_name)
	{
		GameObject go = EngineHost.Find(a_name);
		if (go == null)
			return false;
		go.SendMessage("OnPress", true);
		go.SendMessage("OnClick");
		go.SendMessage("OnPress", false);
		return true;
	}

	// The screen: every active label's text, sprite's name and texture.
	static void Show()
	{
		Console.WriteLine("--- screen: " + Application.loadedLevelName);
		foreach (GameObject go in EngineHost.Objects.Where(o => o.activeInHierarchy))
		{
			if (go.GetComponent<UILabel>())
				Console.WriteLine("label " + go.name + ": " + go.GetComponent<UILabel>().text);
			if (go.GetComponent<UISprite>())
				Console.WriteLine("sprite " + go.name + ": " + go.GetComponent<UISprite>().spriteName);
			if (go.GetComponent<UITexture>())
				Console.WriteLine("texture " + go.name + ": " + go.GetComponent<UITexture>().mainTexture);
			if (go.GetComponent<UIButton>())
				Console.WriteLine("button " + go.name);
		}
		Console.WriteLine("---");
	}
}
