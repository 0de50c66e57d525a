using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in's state is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the program as the example host does: its own data folder, the scenes registered, "Logo" loaded.
public static class Play
{
	public static string Data;

	// A first install (data null) or the install kept in `data`, run until the lobby is up.
	// policy: the privacy policy was already accepted.
	public static void Start(string data = null, bool policy = true, bool singleBottomA = false)
	{
		Data = data ?? Directory.CreateTempSubdirectory("brick").FullName;
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", Data);
		Host.Reset();
		if (policy) PlayerPrefs.SetInt("GOSPOLICY", 1);
		Scenes.Register(singleBottomA);
		Host.LoadScene("Logo");
		Host.Run(1);
		Assert.Equal("Lobby", Host.CurrentScene);
	}

	// From a new lobby (`setup` done there) into the game scene at `stage` (-1 classic, 99999 hundred
	// balls), the start popup closed unless closeStart is false.
	public static StageManager Game(int stage, bool singleBottomA = false, Action setup = null, bool closeStart = true)
	{
		Start(singleBottomA: singleBottomA);
		setup?.Invoke();
		Shared.setStageNum(stage);
		Host.LoadScene("Game");
		Host.Run(0.5f);
		if (closeStart) Program.Click("ButtonStart");
		return Get<StageManager>("StageManager");
	}

	public static T Get<T>(string name) where T : Component { return GameObject.Find(name).GetComponent<T>(); }
	public static SharedData Shared => Get<SharedData>("SharedData");

	// Presses a UI button by name and checks that it was there and interactable.
	public static void Click(string name) { Assert.Equal("clicked " + name, Program.Click(name)); }

	// Aims from the shooter through (x, y) by dragging the board, releases and lets the volley play out.
	public static void Shoot(float x, float y, float seconds = 10)
	{
		Program.Run(FormattableString.Invariant($"drag 0 -4 {x} {y}"));
		Host.Run(seconds);
	}

	// A private instance method, for the rules no public path reaches.
	public static object Call(object o, string method, params object[] args)
	{
		return o.GetType().GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(o, args);
	}

	public static bool Active(string name) { return GameObject.Find(name) != null; }
}
