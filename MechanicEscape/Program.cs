using System;
using System.IO;
using UnityEngine;

// The Unity player's part: load the first scene, run frames, feed the keys read from standard input.
public static class Program
{
	public static void Main()
	{
		Directory.SetCurrentDirectory(AppContext.BaseDirectory);
		EngineHost.onLog += Console.WriteLine;
		EngineHost.onSceneLoaded += name => Console.WriteLine("[scene] " + name);
		EngineHost.AddScene("Menu", MenuScene.Build);
		EngineHost.LoadScene("Menu");
		EngineHost.Run(0.5f);
		string line;
		while (Running() && (line = Console.ReadLine()) != null)
		{
			KeyCode key;
			if (!Enum.TryParse(line.Trim(), out key) || !Enum.IsDefined(typeof(KeyCode), key))
			{
				Console.WriteLine("[input] unknown key: " + line.Trim());
				continue;
			}
			Console.WriteLine("[input] " + key);
			Hold(key, true);
			EngineHost.Step();
			Hold(key, false);
			EngineHost.Run(0.5f);
		}
		EngineHost.Shutdown();
	}

	static bool Running()
	{
		if (EngineHost.quitRequested) Console.WriteLine("[quit] Application.Quit");
		else if (EngineHost.missingScene != null) Console.WriteLine("[scene] " + EngineHost.missingScene + " is not built by this program");
		return !EngineHost.quitRequested && EngineHost.missingScene == null;
	}

	// A key, and the axes "Keyboard Horizontal" and "Keyboard Vertical" that the game's input settings bind to the arrows.
	public static void Hold(KeyCode key, bool down)
	{
		if (down) EngineHost.Press(key);
		else EngineHost.Release(key);
		float value = down ? 1 : 0;
		if (key == KeyCode.UpArrow || key == KeyCode.DownArrow) EngineHost.SetAxis("Keyboard Vertical", key == KeyCode.UpArrow ? value : -value);
		if (key == KeyCode.RightArrow || key == KeyCode.LeftArrow) EngineHost.SetAxis("Keyboard Horizontal", key == KeyCode.RightArrow ? value : -value);
	}
}
