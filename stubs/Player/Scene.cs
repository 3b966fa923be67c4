// The player's scenes: builds the objects that a start's code reads, as the Unity scene would
// hold them, and the views whose own code carries a step of a job. Shared with the tests.
using System.Collections.Generic;
using Slash.Unity.DataBind.Core.Presentation;
using UnityEngine;

namespace Player
{
	public class Scene
	{
		public ContextHolder RootHolder { get; private set; }
		public MonoBehaviour Start { get; private set; }
		public Dictionary<string, object> Views { get; } = new Dictionary<string, object>();

		/// <summary>The root context: the game's, the demo's or the rocket test's.</summary>
		public object Root => RootHolder.Context;

		public static Scene Build(string start)
		{
			var scene = new Scene();
			var main = new GameObject(start);
			main.SetActive(false);
			if (start == "rockettest")
			{
				scene.RootHolder = main.AddComponent<ContextHolder>();
				scene.Start = main.AddComponent<IdleRocket.RocketTestApp>();
			}
			else
			{
				var gameHolder = main.AddComponent<ContextHolder>();
				var loadingHolder = main.AddComponent<ContextHolder>();
				Melnovia.MelnoviaMain melnovia = start == "demo"
					? main.AddComponent<Melnovia.Demo.MelnoviaDemo>()
					: main.AddComponent<IdleRocket.Main>();
				dynamic typed = melnovia;
				typed.GameContextHolder = gameHolder;
				typed.LoadingContextHolder = loadingHolder;
				scene.RootHolder = gameHolder;
				scene.Start = melnovia;
				scene.Views["Main"] = melnovia;
			}
			main.SetActive(true);
			return scene;
		}
	}
}
