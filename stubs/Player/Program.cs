// The player: plays the engine's part for one of the three starts and reads typed commands,
// one a line, from standard input.
using System;

namespace Player
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			string start = args.Length > 0 ? args[0] : "game";
			var scene = Scene.Build(start);
			var commands = new Commands(scene, Console.Out);
			string line;
			while (!commands.Quit && !UnityEngine.Application.QuitRequested && (line = Console.ReadLine()) != null)
			{
				commands.Run(line);
			}
			return 0;
		}
	}
}
