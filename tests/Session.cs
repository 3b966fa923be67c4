using System;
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

		public double Number(string path) => double.Parse(Get(path), System.Globalization.CultureInfo.InvariantCulture);

		/// <summary>Quits as the player does and starts again on the same data folder.</summary>
		public Session Restart()
		{
			Run("quit");
			return new Session(Scene.Start is Melnovia.Demo.MelnoviaDemo ? "demo" : "game", DataDir);
		}
	}
}
