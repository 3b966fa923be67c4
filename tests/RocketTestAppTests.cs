/*
 * Tests the "rockettest" start, a viewer that steps through structures, visual tiers, animations
 * and resource slots. Each test builds its own session with Start, sends commands such as NextTop,
 * NextStructure or GetNextAnim, and reads the active rocket's bound values. Shown looks into the
 * scene instead of the model: it lists the images of the parts instantiated under a position
 * setter. Checks made through Shown come after a tick, so the scene has rebuilt its parts first.
 */
using System.Collections.Generic;
using System.Linq;
using IdleRocket;
using Slash.Unity.DataBind.Core.Presentation;
using Xunit;

namespace Game.Tests
{
	/// <summary>The rocket test start: the shown rocket, its tiers, animations, structures and resource slots.</summary>
	public class RocketTestAppTests
	{
		static Session Start()
		{
			var s = new Session("rockettest");
			s.Run("tick 0.1");
			return s;
		}

		/// <summary>The images the scene's parts setter N shows, in child order.</summary>
		static List<string> Shown(Session s, int setter)
		{
			// Each child is expected to carry a ContextHolder whose context is a part context; any
			// other kind of child makes the cast throw.
			var t = ((List<RocketPartPositionSetter>)s.Scene.Views["RocketPartPositionSetter"])[setter].transform;
			return Enumerable.Range(0, t.childCount)
				.Select(i => ((RocketVisualComponentContext.ComponentPartContext)t.GetChild(i).GetComponent<ContextHolder>().Context).Image).ToList();
		}

		[Fact]
		public void StartShowsTheFirstRocketAtTierZero()
		{
			var s = Start();
			Assert.Equal("Rocket1", s.Get("ActiveRocket.Definition.StructureId"));
			Assert.Equal("3", s.Get("ActiveRocket.VisualComponents.Count"));
			// Removing "\r" makes the comparison hold whether the combination text uses \n or \r\n
			// line breaks.
			Assert.Equal("Top: 0\nCenter: 0\nLower: 0", s.Get("CurrentCombination").Replace("\r", ""));
			// Setter 1's child count must equal the foreground part count of visual component 0,
			// one instantiated child per part.
			Assert.Equal(s.Get("ActiveRocket.VisualComponents.0.ForegroundParts.Count"), s.Get("RocketPartPositionSetter.1.transform.childCount"));
			Assert.Contains("Part-Cockpit1-T0-Light", Shown(s, 1));
		}

		[Fact]
		public void NextTopShowsTheNextVisualTierInTheScene()
		{
			var s = Start();
			// "ok" is what a successful call prints, and the top counter moves from 0 to 2.
			Assert.Equal("ok", s.Run("call NextTop"));
			// The tick lets the scene replace its parts, so the new tier's image appears and the
			// tier-0 image is gone.
			s.Run("tick 0.1");
			Assert.Equal("Top: 2\nCenter: 0\nLower: 0", s.Get("CurrentCombination").Replace("\r", ""));
			Assert.Contains("Part-Cockpit1-T2-Light", Shown(s, 1));
			Assert.DoesNotContain("Part-Cockpit1-T0-Light", Shown(s, 1));
		}

		[Fact]
		public void TierStepsSkipSharedVisualsAndHoldAtTheEnds()
		{
			var s = Start();
			// Below the first tier the counter stays at 0.
			s.Run("call PreviousCenter");
			// Taking the second line picks the Center entry, and Trim drops any trailing "\r".
			Assert.Equal("Center: 0", s.Get("CurrentCombination").Split('\n')[1].Trim());
			// Center 0 -> 2 (first tier of the second visuals), then past the last visuals to the 101 cap.
			s.Run("call NextCenter");
			Assert.Equal("Center: 2", s.Get("CurrentCombination").Split('\n')[1].Trim());
			s.Run("call NextCenter");
			Assert.Equal("Center: 101", s.Get("CurrentCombination").Split('\n')[1].Trim());
			// Back from 101 lands on 1, the top tier of the first visuals; then 0.
			s.Run("call PreviousCenter");
			Assert.Equal("Center: 1", s.Get("CurrentCombination").Split('\n')[1].Trim());
			s.Run("call PreviousCenter");
			Assert.Equal("Center: 0", s.Get("CurrentCombination").Split('\n')[1].Trim());
			// Each slot moves only its own counter.
			s.Run("call NextLower");
			Assert.Equal("Top: 0\nCenter: 0\nLower: 2", s.Get("CurrentCombination").Replace("\r", ""));
		}

		[Fact]
		public void AnimationsCycleAndWrapAndApplyOnShow()
		{
			var s = Start();
			Assert.Equal("EarthIdle", s.Get("CurrentAnimation"));
			Assert.Equal("RocketIdle01", s.Get("ActiveRocket.Animation"));
			s.Run("call GetNextAnim");
			Assert.Equal("Flying", s.Get("CurrentAnimation"));
			// Only the name changes until ShowCurrentAnim.
			Assert.Equal("RocketIdle01", s.Get("ActiveRocket.Animation"));
			s.Run("call ShowCurrentAnim");
			Assert.Equal("RocketFlying01", s.Get("ActiveRocket.Animation"));
			// Wraps first -> last and last -> first.
			s.Run("call GetPreviousAnim", "call GetPreviousAnim");
			Assert.Equal("EventIdle", s.Get("CurrentAnimation"));
			s.Run("call GetNextAnim");
			Assert.Equal("EarthIdle", s.Get("CurrentAnimation"));
		}

		[Fact]
		public void StructuresStepWithoutWrapAndResetTiers()
		{
			var s = Start();
			// Stepping back from the first structure keeps Rocket1, because structure stepping
			// does not wrap.
			s.Run("call PreviousStructure");
			Assert.Equal("Rocket1", s.Get("ActiveRocket.Definition.StructureId"));
			s.Run("call NextTop", "call NextStructure");
			Assert.Equal("SpaceStationEarth", s.Get("ActiveRocket.Definition.StructureId"));
			// Changing the structure resets every tier counter, so the earlier NextTop leaves no
			// trace.
			Assert.Equal("Top: 0\nCenter: 0\nLower: 0", s.Get("CurrentCombination").Replace("\r", ""));
			s.Run("tick 0.1");
			Assert.Equal("Part-ChemicalLab1-T0", s.Get("ActiveRocket.VisualComponents.0.Image"));
		}

		[Fact]
		public void LastStructureHoldsAndSkipsTheEventPlaceholder()
		{
			var s = Start();
			// Three steps go from Rocket1 to SpaceStationEarth, then SpaceBaseMoon, then Event1.
			s.Run("call NextStructure", "call NextStructure", "call NextStructure");
			Assert.Equal("Event1", s.Get("ActiveRocket.Definition.StructureId"));
			// GenericEvent (no component types) is not a rocket to show: the last step holds.
			Assert.Equal("ok", s.Run("call NextStructure"));
			Assert.Equal("Event1", s.Get("ActiveRocket.Definition.StructureId"));
			s.Run("call PreviousStructure");
			Assert.Equal("SpaceBaseMoon", s.Get("ActiveRocket.Definition.StructureId"));
		}

		[Fact]
		public void ResourceSlotsSelectThePartOfTheShownStructure()
		{
			var s = Start();
			// On Rocket1 the top slot selects Navigation and the center slot selects Acceleration;
			// after two steps, on SpaceBaseMoon, the lower slot selects Drilling.
			s.Run("call SetActiveResourceSlotTop");
			Assert.Equal("Navigation", s.Get("ActiveRocket.ActiveComponent"));
			s.Run("call SetActiveResourceSlotCenter");
			Assert.Equal("Acceleration", s.Get("ActiveRocket.ActiveComponent"));
			s.Run("call NextStructure", "call NextStructure", "call SetActiveResourceSlotLower");
			Assert.Equal("Drilling", s.Get("ActiveRocket.ActiveComponent"));
		}
	}
}
