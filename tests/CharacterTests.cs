/*
 * Exercises the crew side of a running session through the same command paths the UI uses: crew
 * for rocket slots, the character overview's tabs, training with shared experience, character sets
 * and their boosts, artefacts and tooltips. Many tests open a character's info popup through
 * OpenInfo and then act on the InfoCharacter view it fills. Tests that check persistence tick long
 * enough for the pending save to finish before Restart loads a new session from the same data.
 */
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// Crew assignment, the character overview, training, character sets, artefacts and tooltips,
	/// driven through the player's commands.
	/// </summary>
	public class CharacterTests
	{
		// In a new game the overview lists characters by rarity: index 5 is Human04 (Dana, a pilot),
		// 6 is Human05 (Eli, an engineer), 7 is Human06 (an acrobat), 0 is the locked Human03.
		const string Dana = "CharacterOverview.AllCharacters.5";
		/// <summary>
		/// Engineer at index 6; the 10 experience left after Dana's training is too little for
		/// Eli's next level.
		/// </summary>
		const string Eli = "CharacterOverview.AllCharacters.6";
		/// <summary>
		/// Acrobat at index 7, whose skills neither test artefact boosts, so its artefact button
		/// stays off.
		/// </summary>
		const string Acrobat = "CharacterOverview.AllCharacters.7";

		/// <summary>
		/// Opens the character overview, ticks once so its list is filled, then clicks the given
		/// character's icon to show the info popup. The character argument is one of the index
		/// paths above, so it relies on the new-game list order.
		/// </summary>
		static void OpenInfo(Session s, string character)
		{
			s.Run("call ToggleCharacterOverview", "tick 0.1", "call " + character + ".OnClickIcon");
		}

		[Fact]
		public void AssigningCrewLaunchesTheRocketAndUnassigningEmptiesTheSlot()
		{
			var s = Session.Running();
			// Clicking an empty, unlocked crew slot opens the crew selection instead of assigning
			// anyone.
			s.Run("call RocketHUD.AssignedCrew.0.OnCrewSelection");
			Assert.Equal("True", s.Get("RocketHUD.CrewSelectionDisplayed"));

			// Choosing the first listed character assigns Dana to slot 0 and closes the selection.
			// Ten seconds with crew aboard earn money, which the crewless test below shows does
			// not happen otherwise.
			s.Run("call RocketHUD.CrewSelection.PageSelection.SelectableObjects.0.OnClick", "tick 10");
			Assert.Equal("False", s.Get("RocketHUD.CrewSelectionDisplayed"));
			Assert.Equal("Dana", s.Get("RocketHUD.AssignedCrew.0.CharacterName"));
			Assert.Equal("Human04", s.Get("Model.SaveData.Slots.0.AssignedCrew.0"));
			Assert.True(s.Number("Money") > 0);

			// On reopening, Dana is shown selected; clicking her again deselects her and returns
			// "ok".
			s.Run("call RocketHUD.AssignedCrew.0.OnCrewSelection");
			Assert.Equal("True", s.Get("RocketHUD.CrewSelection.PageSelection.SelectableObjects.0.IsSelected"));
			Assert.Equal("ok", s.Run("call RocketHUD.CrewSelection.PageSelection.SelectableObjects.0.OnClick"));
			Assert.Equal("False", s.Get("RocketHUD.CrewSelection.PageSelection.SelectableObjects.0.IsSelected"));
			// Hiding the selection applies the deselection: the slot becomes None and all 12
			// characters count as unassigned.
			s.Run("call RocketHUD.HideCrewSelection", "tick 0.1");
			Assert.Equal("False", s.Get("RocketHUD.CrewSelectionDisplayed"));
			Assert.Equal("null", s.Get("RocketHUD.AssignedCrew.0.CharacterName"));
			Assert.Equal("None", s.Get("Model.SaveData.Slots.0.AssignedCrew.0"));
			Assert.Equal("12", s.Get("Model.Characters.UnassignedCount"));
		}

		[Fact]
		public void WithoutCrewTheRocketStaysOnTheGround()
		{
			var s = Session.Running();
			s.Run("tick 10");
			// With no crew in slot 0 the rocket never flies, so money stays at exactly 0 after ten
			// seconds.
			Assert.Equal(0, s.Number("Money"));
		}

		[Fact]
		public void ALockedCrewSlotShowsItsUnlockLevelInsteadOfTheSelection()
		{
			var s = Session.Running();
			// Slot 1 is locked in a new game; clicking it shows a popup naming the unlock level
			// and never opens the selection.
			Assert.Equal("False", s.Get("RocketHUD.AssignedCrew.1.Unlocked"));
			s.Run("call RocketHUD.AssignedCrew.1.OnCrewSelection");
			Assert.Equal("False", s.Get("RocketHUD.CrewSelectionDisplayed"));
			Assert.Equal("True", s.Get("GenericPopupDisplayed"));
			Assert.Equal("This crew slot unlocks at level 1.", s.Get("GenericPopup.Text"));
		}

		[Fact]
		public void PickingAnotherCharacterSwapsTheSlotAndTheCrewIsKeptOverARestart()
		{
			var s = Session.Running();
			// Dana is assigned first so the swap below has someone to replace.
			s.Run("call RocketHUD.AssignedCrew.0.OnCrewSelection", "call RocketHUD.CrewSelection.PageSelection.SelectableObjects.0.OnClick", "tick 0.1");
			s.Run("call RocketHUD.AssignedCrew.0.OnCrewSelection");
			// The assigned character is listed first in the selection, so index 1 is someone else.
			Assert.Equal("Dana", s.Get("RocketHUD.CrewSelection.PageSelection.SelectableObjects.0.CharacterName"));
			string other = s.Get("RocketHUD.CrewSelection.PageSelection.SelectableObjects.1.CharacterName");
			Assert.NotEqual("Dana", other);
			s.Run("call RocketHUD.CrewSelection.PageSelection.SelectableObjects.1.OnClick", "tick 0.1");

			// The swap puts the new pick in slot 0 and frees Dana, AllCharacters.1, whose
			// structure becomes None; with one still assigned the unassigned count is 11.
			Assert.Equal(other, s.Get("RocketHUD.AssignedCrew.0.CharacterName"));
			Assert.Equal("11", s.Get("Model.Characters.UnassignedCount"));
			Assert.Equal("None", s.Get("Model.Characters.AllCharacters.1.AssignedStructure"));

			// Two seconds let the swap's save finish before Restart reloads, so the new assignment
			// and Dana's freed state survive.
			s.Run("tick 2");
			var s2 = s.Restart();
			Assert.Equal(other, s2.Get("RocketHUD.AssignedCrew.0.CharacterName"));
			Assert.Equal("None", s2.Get("Model.Characters.AllCharacters.1.AssignedStructure"));
		}

		[Fact]
		public void TheCharacterOverviewShowsOneTabAtATime()
		{
			var s = Session.Running();
			// The overview opens on the crew tab, with 40 shared experience and 12 unlocked
			// characters in a new game.
			s.Run("call ToggleCharacterOverview", "tick 0.1");
			Assert.Equal("True", s.Get("ShowCharacterOverview"));
			Assert.Equal("True", s.Get("CharacterOverview.ShowCrew"));
			Assert.Equal("40", s.Get("CharacterOverview.Experience"));
			Assert.Equal("12", s.Get("CharacterOverview.UnlockedCharacterCount"));

			// Crew and collection tabs exclude each other: opening one hides the other.
			s.Run("call CharacterOverview.ToggleCollection");
			Assert.Equal("True", s.Get("CharacterOverview.ShowCollection"));
			Assert.Equal("False", s.Get("CharacterOverview.ShowCrew"));

			s.Run("call CharacterOverview.ToggleCrew");
			Assert.Equal("True", s.Get("CharacterOverview.ShowCrew"));
			Assert.Equal("False", s.Get("CharacterOverview.ShowCollection"));

			// Box opening leaves the overview altogether and opens the item shop.
			s.Run("call CharacterOverview.ToggleBoxOpening");
			Assert.Equal("False", s.Get("ShowCharacterOverview"));
			Assert.Equal("True", s.Get("ItemShopDisplayed"));
		}

		[Fact]
		public void MissionsStayLockedWithoutTheMoonBase()
		{
			var s = Session.Running();
			// With 12 crew members but no Moon Base the mission tab is refused. The crew tab stays
			// and a popup names both conditions and the current count.
			s.Run("call ToggleCharacterOverview", "call CharacterOverview.ToggleMissionOverview");
			Assert.Equal("False", s.Get("CharacterOverview.MissionOverviewDisplayed"));
			Assert.Equal("True", s.Get("CharacterOverview.ShowCrew"));
			Assert.Equal("Crew missions unlock with 12 crew members and the Moon Base. You have 12 crew members.", s.Get("GenericPopup.Text"));
		}

		[Fact]
		public void TrainingSpendsTheCharactersXpAndRaisesItsLevelForGood()
		{
			var s = Session.Running();
			OpenInfo(s, Dana);
			Assert.Equal("True", s.Get("CharacterPopupDisplayed"));
			Assert.Equal("Dana", s.Get("InfoCharacter.CharacterName"));
			// Dana's next level needs 30 of the shared 40 experience, so training leaves 40 - 30 =
			// 10.
			Assert.Equal("30", s.Get("InfoCharacter.ExperienceNeeded"));

			// Training raises Dana from level 1 to 2 and takes its cost from the overview's shared
			// pool.
			s.Run("call InfoCharacter.OnLevelUp", "tick 0.1");
			Assert.Equal("2", s.Get("InfoCharacter.Level"));
			Assert.Equal("10", s.Get("CharacterOverview.Experience"));

			// the training's own save must be done before quitting (a pause within 1 s of it skips)
			s.Run("tick 2");
			// After the restart both the level and the remaining 10 experience are reloaded, so
			// training is not undone.
			var s2 = s.Restart();
			s2.Run("call ToggleCharacterOverview", "tick 0.1");
			Assert.Equal("2", s2.Get(Dana + ".Level"));
			Assert.Equal("10", s2.Get("CharacterOverview.Experience"));
		}

		[Fact]
		public void TrainingIsRefusedWhenTheXpDoesNotCoverTheNextLevel()
		{
			var s = Session.Running();
			OpenInfo(s, Dana);
			// Dana's training leaves 10 experience, less than Eli's next level costs, so Eli's
			// training is off.
			s.Run("call InfoCharacter.OnLevelUp", "call ToggleCharacterInfo", "call " + Eli + ".OnClickIcon");
			Assert.Equal("False", s.Get("InfoCharacter.CanUpgrade"));

			// Pressing train anyway changes nothing: Eli stays at level 1 and the pool stays at
			// 10.
			s.Run("call InfoCharacter.OnLevelUp", "tick 0.1");
			Assert.Equal("1", s.Get("InfoCharacter.Level"));
			Assert.Equal("10", s.Get("CharacterOverview.Experience"));
		}

		[Fact]
		public void TheSetPopupShowsTheChosenSetWithItsTier()
		{
			var s = Session.Running();
			// Index 0 opens the popup on one set only, SetRocketCrew, rather than listing them
			// all.
			s.Run("call OpenCharacterSetPopup 0");
			Assert.Equal("True", s.Get("CharacterSetPopupDisplayed"));
			Assert.Equal("1", s.Get("SetPopup.CharacterSets.SelectableObjects.Count"));
			Assert.Equal("SetRocketCrew", s.Get("SetPopup.CharacterSets.SelectableObjects.0.Id"));
			// Three of its four members start unlocked: Silver, worth 10.
			Assert.Equal("3", s.Get("SetPopup.CharacterSets.SelectableObjects.0.UnlockedCount"));
			Assert.Equal("10", s.Get("SetPopup.CharacterSets.SelectableObjects.0.CurrentEffect"));
			// Slider 0 not reached and slider 1 reached mark the Silver tier; Characters.0 is the
			// member not yet owned, so it is not Enough.
			Assert.Equal("False", s.Get("SetPopup.CharacterSets.SelectableObjects.0.Sliders.0.Reached"));
			Assert.Equal("True", s.Get("SetPopup.CharacterSets.SelectableObjects.0.Sliders.1.Reached"));
			Assert.Equal("False", s.Get("SetPopup.CharacterSets.SelectableObjects.0.Characters.0.Enough"));

			// Index 2 selects SetMoonCrew, whose current effect is 5.
			s.Run("call OpenCharacterSetPopup 2");
			Assert.Equal("SetMoonCrew", s.Get("SetPopup.CharacterSets.SelectableObjects.0.Id"));
			Assert.Equal("5", s.Get("SetPopup.CharacterSets.SelectableObjects.0.CurrentEffect"));

			s.Run("call CloseCharacterSetPopup");
			Assert.Equal("False", s.Get("CharacterSetPopupDisplayed"));
		}

		[Fact]
		public void UnlockingTheLastMemberRaisesTheSetToGoldAndItsBoost()
		{
			var s = Session.Running();
			// Before the reward, the set's Silver effect of 10 shows as a 1.1 acceleration
			// multiplier.
			Assert.Equal(1.1, s.Model.Characters.GetCharacterSetInfluenceForResource("Acceleration"), 6);
			// the Stratosphere reward brings Human01, the set's fourth member
			s.Model.ApplyReward("RocketMoney02");
			s.Run("call OpenCharacterSetPopup 0");
			// With all four members owned the set moves to Gold: effect 20, slider 2 reached
			// instead of slider 1, and the multiplier rises to 1.2.
			Assert.Equal("4", s.Get("SetPopup.CharacterSets.SelectableObjects.0.UnlockedCount"));
			Assert.Equal("20", s.Get("SetPopup.CharacterSets.SelectableObjects.0.CurrentEffect"));
			Assert.Equal("True", s.Get("SetPopup.CharacterSets.SelectableObjects.0.Characters.0.Enough"));
			Assert.Equal("False", s.Get("SetPopup.CharacterSets.SelectableObjects.0.Sliders.1.Reached"));
			Assert.Equal("True", s.Get("SetPopup.CharacterSets.SelectableObjects.0.Sliders.2.Reached"));
			Assert.Equal(1.2, s.Model.Characters.GetCharacterSetInfluenceForResource("Acceleration"), 6);
		}

		[Fact]
		public void ASetIndexPastTheEndShowsTheLastSetAndTheCollectionShowsThemAll()
		{
			var s = Session.Running();
			// Index 9 is past the three sets and falls back to the last one, SetMoonCrew, while
			// the collection tab lists all three.
			s.Run("call OpenCharacterSetPopup 9");
			Assert.Equal("SetMoonCrew", s.Get("SetPopup.CharacterSets.SelectableObjects.0.Id"));

			s.Run("call CloseCharacterSetPopup", "call ToggleCharacterOverview", "call CharacterOverview.ToggleCollection", "tick 0.1");
			Assert.Equal("3", s.Get("CharacterOverview.SetOverview.CharacterSets.SelectableObjects.Count"));
		}

		[Fact]
		public void AnArtefactIsEquippedFromTheSelectionAndTwoMergeIntoTheNextLevel()
		{
			var s = Session.Running();
			// Artefacts come from mission bonuses; the model gives three as a mission would.
			s.Model.Artefacts.AddArtefact("Artefact1", 3);
			OpenInfo(s, Dana);
			// Dana is a pilot, whose skills Artefact1 boosts, so her artefact button is active.
			Assert.Equal("True", s.Get("InfoCharacter.ArtefactButtonActive"));

			s.Run("call InfoCharacter.OnClickReplaceArtefact");
			Assert.Equal("True", s.Get("ArtefactSelectionDisplayed"));
			Assert.Equal("1", s.Get("ArtefactSelection.PageSelection.SelectableObjects.Count"));
			s.Run("call ArtefactSelection.PageSelection.SelectableObjects.0.OnClickApply");
			Assert.Equal("False", s.Get("ArtefactSelectionDisplayed"));
			Assert.Equal("Artefact1 I", s.Get("InfoCharacter.Artefact.Title"));
			Assert.Equal("Artefact1", s.Get("Model.Characters.AllCharacters.1.AssignedArtefacts.0"));

			// A second equip asks first; aborting keeps the equipped one and the inventory.
			s.Run("call InfoCharacter.OnClickReplaceArtefact", "call ArtefactSelection.PageSelection.SelectableObjects.0.OnClickApply");
			// Replacing an equipped artefact asks for confirmation first. After the abort two
			// copies remain, since one is on Dana.
			Assert.Equal("True", s.Get("GenericConfirmPopupDisplayed"));
			s.Run("call GenericConfirmPopup.OnAbort");
			Assert.Equal("2", s.Get("ArtefactSelection.PageSelection.SelectableObjects.0.Amount"));

			// Two free copies let the info popup merge them into level II, leaving one copy, so
			// merging is then off again.
			s.Run("call ArtefactSelection.PageSelection.SelectableObjects.0.OnClickIcon");
			Assert.Equal("True", s.Get("ArtefactInfoPopupDisplayed"));
			Assert.Equal("True", s.Get("InfoArtefact.CanUpgrade"));
			s.Run("call InfoArtefact.OnClickUpgrade");
			Assert.Equal("2", s.Get("InfoArtefact.Level"));
			Assert.Equal("Artefact1 II", s.Get("InfoArtefact.Title"));
			Assert.Equal("1", s.Get("InfoArtefact.Amount"));
			Assert.Equal("False", s.Get("InfoArtefact.CanUpgrade"));
		}

		[Fact]
		public void MergingIsRefusedWithFewerThanTwoCopies()
		{
			var s = Session.Running();
			s.Model.Artefacts.AddArtefact("Artefact1", 1);
			OpenInfo(s, Dana);
			s.Run("call InfoCharacter.OnClickReplaceArtefact", "call ArtefactSelection.PageSelection.SelectableObjects.0.OnClickIcon");
			// With a single copy, upgrade is off, and pressing it leaves the level, the amount and
			// the inventory's one entry unchanged.
			Assert.Equal("False", s.Get("InfoArtefact.CanUpgrade"));

			s.Run("call InfoArtefact.OnClickUpgrade");
			Assert.Equal("1", s.Get("InfoArtefact.Level"));
			Assert.Equal("1", s.Get("InfoArtefact.Amount"));
			Assert.Equal("1", s.Get("Model.SaveData.ArtefactInventory.Count"));
		}

		[Fact]
		public void OnlyArtefactsBoostingTheCharactersSkillsAreOffered()
		{
			var s = Session.Running();
			s.Model.Artefacts.AddArtefact("Artefact1", 1);
			s.Model.Artefacts.AddArtefact("Artefact2", 1);
			OpenInfo(s, Acrobat);
			// The acrobat's skills match neither artefact, so its button is off; Dana is offered
			// only Artefact1, as Artefact2 boosts none of her skills.
			Assert.Equal("False", s.Get("InfoCharacter.ArtefactButtonActive"));

			s.Run("call ToggleCharacterInfo", "call " + Dana + ".OnClickIcon", "call InfoCharacter.OnClickReplaceArtefact");
			Assert.Equal("1", s.Get("ArtefactSelection.PageSelection.SelectableObjects.Count"));
			Assert.Equal("Artefact1 I", s.Get("ArtefactSelection.PageSelection.SelectableObjects.0.Title"));
		}

		[Fact]
		public void ASkillAndAnItemOpenAndCloseTheirTooltips()
		{
			var s = Session.Running();
			OpenInfo(s, Dana);
			// Each click on a skill toggles its tooltip: the first shows the pilot skill's title
			// and text, the second hides both the shared tooltip and the skill's own flag.
			s.Run("call InfoCharacter.Skills.0.OnClick");
			Assert.Equal("True", s.Get("SkillToolTipDisplayed"));
			Assert.Equal("SkillPilot", s.Get("SkillTooltip.Title"));
			Assert.Equal("Boosts Navigation and Acceleration.", s.Get("SkillTooltip.Text"));
			s.Run("call InfoCharacter.Skills.0.OnClick");
			Assert.Equal("False", s.Get("SkillToolTipDisplayed"));
			Assert.Equal("False", s.Get("InfoCharacter.Skills.0.TooltipDisplayed"));

			// Shop item tooltips toggle the same way; the first item on the boosts page is
			// MoneyBoost01.
			s.Run("call ToggleCharacterInfo", "call ToggleItemShop", "tick 0.1", "call ItemShop.BoostsPage.Items.0.OnTooltip");
			Assert.Equal("True", s.Get("ItemToolTipDisplayed"));
			Assert.Equal("MoneyBoost01", s.Get("ItemTooltip.TransactionId"));
			s.Run("call ItemShop.BoostsPage.Items.0.OnTooltip");
			Assert.Equal("False", s.Get("ItemToolTipDisplayed"));
		}
	}
}
