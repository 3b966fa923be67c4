// The player's scenes: builds the objects that a start's code reads, as the Unity scene would
// hold them, and the views whose own code carries a step of a job. Shared with the tests.
using System.Collections.Generic;
using System.Linq;
using IdleRocket;
using Melnovia;
using Melnovia.UI;
using Slash.Unity.DataBind.Core.Presentation;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
	public class Scene
	{
		public ContextHolder RootHolder { get; private set; }
		public MonoBehaviour Start { get; private set; }
		public Dictionary<string, object> Views { get; } = new Dictionary<string, object>();

		/// <summary>The root context: the game's, the demo's or the rocket test's.</summary>
		public object Root => RootHolder.Context;

		/// <summary>
		/// Unity would load these objects from a scene file; here they are made in code on an
		/// inactive object and switched on only at the end. That way every field is assigned before
		/// the components wake, as a scene's serialized fields are.
		/// </summary>
		public static Scene Build(string start)
		{
			var scene = new Scene();
			var main = new GameObject(start);
			main.SetActive(false);
			scene.RootHolder = main.AddComponent<ContextHolder>();
			if (start == "rockettest")
			{
				scene.Start = main.AddComponent<RocketTestApp>();
			}
			else
			{
				var loadingHolder = main.AddComponent<ContextHolder>();
				MelnoviaMain melnovia;
				if (start == "demo")
				{
					var demo = main.AddComponent<Melnovia.Demo.MelnoviaDemo>();
					demo.GameContextHolder = scene.RootHolder;
					demo.LoadingContextHolder = loadingHolder;
					melnovia = demo;
				}
				else
				{
					var game = main.AddComponent<IdleRocket.Main>();
					game.GameContextHolder = scene.RootHolder;
					game.LoadingContextHolder = loadingHolder;
					melnovia = game;
				}
				scene.Start = melnovia;
				scene.Views["Main"] = melnovia;
			}
			main.AddComponent<SceneViews>().Scene = scene;
			main.SetActive(true);
			return scene;
		}

		/// <summary>
		/// Stands for the scene's bindings: once the root context is there (and whenever it is
		/// replaced), it builds the views bound to it, and it follows the contexts they show.
		/// </summary>
		class SceneViews : MonoBehaviour
		{
			public Scene Scene;
			object bound;
			readonly List<GameObject> built = new List<GameObject>();
			GameObject prestige;
			readonly List<(GameObject popup, ContextHolder holder, System.Func<IdleRocketGameContext, object> context, System.Func<IdleRocketGameContext, bool> shown)> popups
				= new List<(GameObject, ContextHolder, System.Func<IdleRocketGameContext, object>, System.Func<IdleRocketGameContext, bool>)>();
			ContextHolder rocketHolder;
			readonly List<ContextHolder> upgradeHolders = new List<ContextHolder>();

			void Update()
			{
				// Where real bindings would follow the context, this checks every frame. A new,
				// non-null root destroys all top-level objects built for the old one and builds
				// the views for the new root's type. A root that turns null keeps the old views.
				if (Scene.Root != bound && Scene.Root != null)
				{
					foreach (var view in built) Destroy(view);
					built.Clear();
					upgradeHolders.Clear();
					popups.Clear();
					bound = Scene.Root;
					if (bound is IdleRocketGameContext game) BuildGameViews(game);
					if (bound is RocketTestAppContext) BuildRocketParts();
				}
				if (bound is IdleRocketGameContext context)
				{
					prestige.SetActive(context.PrestigeContext.EffectRunning);
					// The mission report's reveal: once the report has shown, it lifts the close block.
					var report = context.CharacterMissionReport;
					if (context.CharacterMissionReportDisplayed && report != null && !report.CanClosePopup) report.RemoveBackBlock();
					foreach (var popup in popups)
					{
						popup.holder.Context = popup.context(context);
						popup.popup.SetActive(popup.shown(context));
					}
					for (int i = 0; i < upgradeHolders.Count; i++)
					{
						var components = context.RocketHUD.UpgradeableComponents;
						// Only three rows are built. With two components, the third row's holder
						// gets null, and a fourth component would get no row.
						upgradeHolders[i].Context = i < components.Count ? components[i] : null;
					}
				}
				if (bound is RocketTestAppContext test && rocketHolder.Context != test.ActiveRocket)
				{
					rocketHolder.Context = test.ActiveRocket;
				}
			}

			/// <summary>
			/// Only parentless objects go into built, the list Update destroys on a rebind.
			/// Children are left to their parent.
			/// </summary>
			GameObject Inactive(string name, Transform parent = null)
			{
				var go = new GameObject(name);
				go.SetActive(false);
				if (parent != null) go.transform.SetParent(parent);
				else built.Add(go);
				return go;
			}

			void BuildGameViews(IdleRocketGameContext game)
			{
				// The blur over the screen: active while the prestige effect runs.
				prestige = Inactive("PrestigeBlur");
				prestige.AddComponent<Image>();
				var animation = prestige.AddComponent<PrestigeAnimation>();
				animation.Holder = Scene.RootHolder;
				animation.Curve = new AnimationCurve(new Keyframe(0, 0, 0, 0), new Keyframe(0.5f, 1, 0, 0), new Keyframe(1, 0, 0, 0));
				Scene.Views["PrestigeAnimation"] = animation;

				// The popups whose contexts the root doesn't update: their holders' updaters tick them while they show.
				Popup("SpeedUp", g => g.SpeedUp, g => g.SpeedUpDisplayed);
				Popup("InfoCharacter", g => g.InfoCharacter, g => g.CharacterPopupDisplayed);

				var wheelPopup = Inactive("WheelOfFortune");
				var wheelHolder = wheelPopup.AddComponent<ContextHolder>();
				wheelHolder.Context = game.WheelOfFortune;
				var wheel = new GameObject("Wheel");
				wheel.transform.SetParent(wheelPopup.transform);
				var setter = wheel.AddComponent<WheelOfFortuneSetter>();
				setter.animationCurves = new List<AnimationCurve> { new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1)) };
				setter.Highlight = new GameObject("Highlight").transform;
				setter.Highlight.SetParent(wheelPopup.transform);
				setter.ButtonHolder = new GameObject("SpinButtons").transform;
				setter.ButtonHolder.SetParent(wheelPopup.transform);
				setter.gameContextHolder = Scene.RootHolder;
				setter.wheelContextHolder = wheelHolder;
				setter.Data.Path = "Roll";
				wheelPopup.SetActive(true);
				Scene.Views["WheelOfFortuneSetter"] = setter;

				var languages = Inactive("LanguageDropdown");
				var dropdown = languages.AddComponent<TMP_Dropdown>();
				foreach (var language in game.Options.AvailableLanguages) dropdown.options.Add(new TMP_Dropdown.OptionData(language));
				var languageSetter = languages.AddComponent<LanguageDropdownSetter>();
				languageSetter.Dropdown = dropdown;
				languageSetter.GameContextHolder = Scene.RootHolder;
				dropdown.value = game.Options.CurrentLanguageInAvailable;
				dropdown.onValueChanged.AddListener(i => languageSetter.ChangeLanguage());
				languages.SetActive(true);
				Scene.Views["LanguageDropdownSetter"] = languageSetter;

				// The selected structure's background object: its view hands itself to the object's context.
				var bgObject = Inactive("BGObject");
				bgObject.AddComponent<ContextHolder>().Context = game;
				bgObject.AddComponent<BGObjectAnimationSetter>().Data.Path = "SelectedStructureContext.BgObjectContext";
				bgObject.SetActive(true);

				// One hold-to-upgrade button a component row of the HUD; its texts fly from a pool.
				var pool = Inactive("TextPool");
				var text = Inactive("ResourceText", pool.transform);
				text.AddComponent<ContextHolder>();
				var textPool = pool.AddComponent<TextPool>();
				textPool.Prefab = text;
				pool.SetActive(true);
				var buttons = new List<HoldButtonUpgrade>();
				for (int i = 0; i < 3; i++)
				{
					var row = Inactive("UpgradeButton" + i);
					var holder = row.AddComponent<ContextHolder>();
					upgradeHolders.Add(holder);
					var button = row.AddComponent<Button>();
					var hold = row.AddComponent<HoldButtonUpgrade>();
					var textAnimation = new GameObject("UpgradeText");
					textAnimation.transform.SetParent(row.transform);
					hold.UpgradeTextAnimator = textAnimation.AddComponent<OnButtonClickedTextAnimationWithTargetRocketStat>();
					hold.UpgradeTextAnimator.Button = button;
					hold.UpgradeTextAnimator.poolHolder = pool;
					hold.UpgradeTextAnimator.Data.Path = "ResourceList";
					row.SetActive(true);
					buttons.Add(hold);
				}
				Scene.Views["HoldButtonUpgrade"] = buttons;
			}

			void Popup(string name, System.Func<IdleRocketGameContext, object> context, System.Func<IdleRocketGameContext, bool> shown)
			{
				var popup = Inactive(name);
				var holder = popup.AddComponent<ContextHolder>();
				popup.AddComponent<ContextHolderUpdater>().Holder = holder;
				popups.Add((popup, holder, context, shown));
			}

			/// <summary>The rocket test's rocket: a parts setter for each visual component's back and front parts.</summary>
			void BuildRocketParts()
			{
				var root = Inactive("Rocket");
				rocketHolder = root.AddComponent<ContextHolder>();
				var node = new GameObject("AnimationNode");
				node.AddComponent<RectTransform>();
				node.transform.SetParent(root.transform);
				var layout = new GameObject("Layout");
				layout.transform.SetParent(node.transform);
				var layoutImage = layout.AddComponent<AspectImage>();
				var handlers = new GameObject("Handlers");
				handlers.transform.SetParent(root.transform);
				var prefab = Inactive("Part", root.transform);
				prefab.AddComponent<AspectImage>();
				prefab.AddComponent<ContextHolder>();
				new GameObject("Effect").AddComponent<RawImage>().transform.SetParent(prefab.transform);
				var frames = new[] { new Sprite(), new Sprite() };
				var setters = new List<RocketPartPositionSetter>();
				for (int v = 0; v < 3; v++)
				{
					foreach (var parts in new[] { "BackgroundParts", "ForegroundParts" })
					{
						var go = new GameObject("Parts" + v + parts);
						go.transform.SetParent(layout.transform);
						go.AddComponent<GridLayoutGroup>();
						var setter = go.AddComponent<RocketPartPositionSetter>();
						// Each public MonoBehaviour field that the setter declares itself, except
						// AspectImage ones, gets a new component of the field's type on Handlers.
						// Every sprite handler shares the same two blank frames.
						foreach (var field in typeof(RocketPartPositionSetter).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly)
							.Where(f => typeof(MonoBehaviour).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(AspectImage)))
						{
							var handler = handlers.AddComponent(field.FieldType);
							if (handler is RocketSpriteAnimEffectHandler sprites) sprites.Frames = frames;
							field.SetValue(setter, handler);
						}
						setter.LayoutImage = layoutImage;
						setter.Prefab = prefab;
						setter.Data.Path = "VisualComponents." + v + "." + parts;
						setters.Add(setter);
					}
				}
				rocketHolder.Context = ((RocketTestAppContext)bound).ActiveRocket;
				root.SetActive(true);
				Scene.Views["RocketPartPositionSetter"] = setters;
			}
		}
	}
}
