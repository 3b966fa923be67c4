using System;
using System.Globalization;
using System.IO;
using Player;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Starts a start exactly as the player does (the shared scene set-up) in a data folder of its
	/// own, and drives it with the player's commands.
	/// </summary>
	public class Session
	{
		public readonly string DataDir;
		public Scene Scene { get; private set; }
		Commands commands;
		StringWriter output;

		public Session(string start = "game", string dataDir = null)
		{
			DataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
			EngineLoop.Reset();
			Scene = Scene.Build(start);
			output = new StringWriter();
			commands = new Commands(Scene, output);
		}

		/// <summary>Runs command lines and returns what they printed, trimmed.</summary>
		public string Run(params string[] lines)
		{
			output.GetStringBuilder().Clear();
			foreach (var line in lines) commands.Run(line);
			return output.ToString().Trim();
		}

		public string Get(string path) => Run("get " + path);

		public double Number(string path) => double.Parse(Get(path), CultureInfo.InvariantCulture);

		string StartName => Scene.Start is Melnovia.Demo.MelnoviaDemo ? "demo" : "game";

		/// <summary>The start's component and the game's context and model: a test's own calls reach them, the player's don't.</summary>
		public Melnovia.MelnoviaMain Main => (Melnovia.MelnoviaMain)Scene.Start;
		public IdleRocket.IdleRocketGameContext Game => (IdleRocket.IdleRocketGameContext)Scene.Root;
		public IdleRocket.IdleRocketGame Model => Game.Model;

		/// <summary>An item's amount, as the game's data manager counts it.</summary>
		public int Item(string id) => Main.DataManager.GetItemAmount(id);

		/// <summary>A resource's amount in the save data.</summary>
		public double Resource(string name) => Model.SaveData.Resources[name];

		/// <summary>Sets a resource as a reward would, and lets a frame pass so the HUD sees it.</summary>
		public void Give(string resource, double amount)
		{
			Model.SaveData.Resources[resource] = amount;
			Run("tick 0.1");
		}

		/// <summary>Starts and ticks through the loading states, as `tick 1` does in the player.</summary>
		public static Session Running(string start = "game", string dataDir = null) => new Session(start, dataDir).TickToRunning();

		/// <summary>Ticks a second through the loading states (after a start or a hard reset) and asserts the game runs.</summary>
		public Session TickToRunning()
		{
			Run("tick 1");
			Assert.Equal("RUNNING", Get("Main.LoadingState"));
			return this;
		}

		/// <summary>Quits as the player does and starts again on the same data folder, running.</summary>
		public Session Restart()
		{
			Run("quit");
			return Running(StartName, DataDir);
		}

		/// <summary>
		/// Quits, and starts again as if the given seconds had passed away from the game: the
		/// unbiased clock's stored wall time is moved back by them.
		/// </summary>
		public Session Away(double seconds)
		{
			// A save within a second of the last one is skipped on pause: let the game save first.
			Run("tick 1.5", "quit");
			// The old scene is torn down first, as the app's process would end, so nothing saves over the edit.
			EngineLoop.Reset();
			string path = Path.Combine(DataDir, "PlayerPrefs.json");
			var prefs = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(path));
			long ticks = (long)prefs["Strings"]["UnbiasedTime.WallClockTicks"];
			prefs["Strings"]["UnbiasedTime.WallClockTicks"] = (ticks - (long)(seconds * TimeSpan.TicksPerSecond)).ToString(CultureInfo.InvariantCulture);
			File.WriteAllText(path, prefs.ToString());
			return Running(StartName, DataDir);
		}
	}
}
