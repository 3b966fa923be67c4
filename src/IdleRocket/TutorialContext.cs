/*
 * Derives the player's first-time tutorial step and feature unlocks every frame from inventory
 * item amounts and the rocket in save slot 0, and publishes them as bindable properties. The
 * constructor keeps the ids of Money-income destinations. Update scans that list from the end and
 * passes the first destination that is a mission, or has an item amount of zero or less, to
 * updateStateForDestId. If none qualifies it passes null instead; updateStateForDestId then picks
 * the tutorial step and reports changed progress to tracking. Once no tutorial step is set, Update
 * chooses a post-tutorial tip and opens or closes the parent's popup for it, and it only ever
 * switches unlock flags on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
    public class TutorialContext : UpdatedContext
    {
        /// <summary>
        /// Last progress string sent to tracking; the comparison in updateStateForDestId reports
        /// each distinct value once in a row instead of every frame.
        /// </summary>
        private string currentState;

        private IdleRocketGame game;

        private IdleRocketGameContext parent;

        /// <summary>
        /// Tip that was last opened automatically, so the same tip does not reopen the popup after
        /// the player closes it, while a different tip can open it again.
        /// </summary>
        private string postTutorialStepAutoOpened;

        private readonly BoolProperty charactersUnlockedProperty = new BoolProperty(false);

        private readonly Property<string> currentStepProperty = new Property<string>();

        private readonly IntProperty currentStepNumberProperty = new IntProperty();

        /// <summary>
        /// Starts at the number of entries in ALL_STEPS, which is nine.
        /// </summary>
        private readonly IntProperty maxStepNumberProperty = new IntProperty(ALL_STEPS.Length);

        private readonly Property<string> postTutorialStepProperty = new Property<string>();

        private readonly BoolProperty showPostTutorialStepProperty = new BoolProperty(false);

        private readonly BoolProperty mapUnlockedProperty = new BoolProperty(false);

        private readonly BoolProperty navigationUnlockedProperty = new BoolProperty(false);

        private readonly BoolProperty offersUnlockedProperty = new BoolProperty(false);

        private readonly BoolProperty premiumUnlockedProperty = new BoolProperty(false);

        private readonly BoolProperty promosUnlockedProperty = new BoolProperty(false);

        /// <summary>
        /// Ids of destinations whose income type is Money, in definition order; Update walks this
        /// list backwards.
        /// </summary>
        private List<string> progressDestinations = new List<string>();

        /// <summary>
        /// The order defines CurrentStepNumber as a step's 1-based position here, so
        /// FTUE_BuyManeuver is step 6.
        /// </summary>
        private static string[] ALL_STEPS = new string[] {
            "FTUE_StartRocket",
            "FTUE_UpgradeAcceleration",
            "FTUE_ReachStratosphere",
            "FTUE_CollectReward",
            "FTUE_SelectSecondGoal",
            "FTUE_BuyManeuver",
            "FTUE_ReachSecondGoal",
            "FTUE_AssignCrew",
            "FTUE_ReachThirdGoal"
        };

        public TutorialContext(IdleRocketGame game, IdleRocketGameContext parent)
		{
			this.game = game;
            this.parent = parent;

            // IncomeType is compared exactly, so only destinations with the income type Money take
            // part in progress tracking.
            var destinations = Definitions.GetRocketDestinationDefinitions();
            for (int i = 0; i < destinations.Count; i++)
            {
                if (destinations[i].IncomeType.Equals("Money"))
                {
                    progressDestinations.Add(destinations[i].DestinationId);
                }
            }
        }

		/// <summary>
		/// Needs no loading, so it reports ready at once.
		/// </summary>
		public override bool Initialized
		{
			get
			{
				return true;
			}
		}

		public bool CharactersUnlocked
		{
			get
			{
				return this.charactersUnlockedProperty.Value;
			}
			set
			{
				this.charactersUnlockedProperty.Value = value;
			}
		}

		public bool PremiumUnlocked
		{
			get
			{
				return this.premiumUnlockedProperty.Value;
			}
			set
			{
				this.premiumUnlockedProperty.Value = value;
			}
		}

		public bool MapUnlocked
		{
			get
			{
				return this.mapUnlockedProperty.Value;
			}
			set
			{
				this.mapUnlockedProperty.Value = value;
			}
		}

		public bool NavigationUnlocked
		{
			get
			{
				return this.navigationUnlockedProperty.Value;
			}
			set
			{
				this.navigationUnlockedProperty.Value = value;
			}
		}

		public bool OffersUnlocked
		{
			get
			{
				return this.offersUnlockedProperty.Value;
			}
			set
			{
				this.offersUnlockedProperty.Value = value;
			}
		}

		public bool PromosUnlocked
		{
			get
			{
				return this.promosUnlockedProperty.Value;
			}
			set
			{
				this.promosUnlockedProperty.Value = value;
			}
		}

		public string CurrentStep
		{
			get
			{
				return this.currentStepProperty.Value;
			}
			set
			{
				this.currentStepProperty.Value = value;
			}
		}

		public int CurrentStepNumber
		{
			get
			{
				return this.currentStepNumberProperty.Value;
			}
			set
			{
				this.currentStepNumberProperty.Value = value;
			}
		}

		public int MaxStepNumber
		{
			get
			{
				return this.maxStepNumberProperty.Value;
			}
			set
			{
				this.maxStepNumberProperty.Value = value;
			}
		}

		public string PostTutorialStep
		{
			get
			{
				return this.postTutorialStepProperty.Value;
			}
			set
			{
				this.postTutorialStepProperty.Value = value;
			}
		}

		public bool ShowPostTutorialStep
		{
			get
			{
				return this.showPostTutorialStepProperty.Value;
			}
			set
			{
				this.showPostTutorialStepProperty.Value = value;
			}
		}

		/// <summary>
		/// Opens the tip popup on request, separately from the automatic opening in Update and
		/// without changing postTutorialStepAutoOpened.
		/// </summary>
		public void OnTutorialAdvice()
		{
			this.ShowPostTutorialStep = true;
			this.parent.OpenPopup();
		}

		/// <summary>
		/// Chooses CurrentStep from the destination handed over by Update and the first-slot
		/// rocket, appends a numeric sub-step for the reach steps, and tracks the combined progress
		/// string when it changes. Destinations other than null, RocketMoney01 and RocketMoney02
		/// clear CurrentStep, which ends the linear tutorial.
		/// </summary>
		private void updateStateForDestId(string destId)
		{
			string step = null;
			// Checks run top-down and the first that holds wins: below height 5 the rocket has to
			// be started, then component 1 raised past level 1, then the RocketMoney01 distance
			// reached.
			if (destId == null)
			{
				var rocket = this.game.SaveData.Slots[0];
				if (rocket.MaxHeightReached < 5.0)
				{
					this.CurrentStep = "FTUE_StartRocket";
				}
				else if (rocket.Components[1].Level <= 1)
				{
					this.CurrentStep = "FTUE_UpgradeAcceleration";
				}
				else if (rocket.MaxHeightReached < Definitions.GetDestinationDefinition("RocketMoney01").Distance)
				{
					var lvl = rocket.Components[1].Level;
					// This branch is reached only with level 2 or more, so levels 2 to 4 give
					// suffixes 1 to 3, and from level 5 on no suffix is added.
					if (lvl <= 4)
					{
						step = (lvl - 1).ToString();
					}
					this.CurrentStep = "FTUE_ReachStratosphere";
				}
				else
				{
					this.CurrentStep = "FTUE_CollectReward";
				}
			}
			else if (destId.Equals("RocketMoney01"))
			{
				var rocket = this.game.SaveData.Slots[0];
				if (rocket.Destination.Equals("RocketMoney01"))
				{
					this.CurrentStep = "FTUE_SelectSecondGoal";
				}
				else if (rocket.Components[2].Tier <= 0)
				{
					this.CurrentStep = "FTUE_BuyManeuver";
				}
				else
				{
					var maxDist = rocket.MaxHeightReached;
					// Sub-step counts 30000-unit bands of the best height: 65000 / 30000 truncates
					// to 2, plus 1 gives suffix 3. No suffix once the RocketMoney02 distance is
					// reached.
					if (maxDist < Definitions.GetDestinationDefinition("RocketMoney02").Distance)
					{
						step = ((int) (maxDist / 30000) + 1).ToString();
					}
					this.CurrentStep = "FTUE_ReachSecondGoal";
				}
			}
			else if (destId.Equals("RocketMoney02"))
			{
				if (!hasAssignedCrew())
				{
					this.CurrentStep = "FTUE_AssignCrew";
				}
				else
				{
					var rocket = this.game.SaveData.Slots[0];
					var maxDist = rocket.MaxHeightReached;
					// Same banding with 100000-unit bands, so a best height of 250000 yields
					// suffix 3.
					if (maxDist < Definitions.GetDestinationDefinition("RocketMoney03").Distance)
					{
						step = ((int) (maxDist / 100000) + 1).ToString();
					}
					this.CurrentStep = "FTUE_ReachThirdGoal";
				}
			}
			else
			{
				// An empty CurrentStep is what lets Update move on to the post-tutorial tips.
				this.CurrentStep = null;
			}

			if (this.CurrentStep != null)
			{
				// Linear search for the step's index; CurrentStepNumber is that index plus one and
				// keeps its old value while CurrentStep is null.
				int i = 0;
				for (; i < ALL_STEPS.Length && !ALL_STEPS[i].Equals(CurrentStep); i++)
				{
				}
				this.CurrentStepNumber = i + 1;
			}

			// After the tutorial the destination id itself becomes the progress value; during it a
			// value looks like FTUE_ReachSecondGoal3.
			string progress = this.CurrentStep ?? destId;
			if (step != null)
			{
				progress += step;
			}
			
			if (!progress.Equals(currentState))
			{
				currentState = progress;
				Tracking.TrackLinearProgress(progress);
				Debug.Log("Progress: " + progress + " Step: " + CurrentStep);
			}
		}

		private bool hasAssignedCrew()
		{
			var rocket = game.SaveData.Slots[0];
			// True when at least one crew slot holds something other than None; an empty crew list
			// gives 0 < 0, which is false.
			return rocket.AssignedCrew.Count(e => e.Equals("None")) < rocket.AssignedCrew.Count;
		}

		/// <summary>
		/// True as soon as any character is above level 1; it ends the XP tip once a character was
		/// upgraded.
		/// </summary>
		private bool hasUpgradedCharacter()
		{
			for (int i = 0; i < game.Characters.AllCharacters.Length; i++)
			{
				if (game.Characters.AllCharacters[i].Level > 1)
				{
					return true;
				}
			}

			return false;
		}

		#region Context implementation

        public override void Update(float elapsed)
        {
			// Scans from the last Money destination down; the first that is a mission or whose
			// item amount is zero or less decides the state, and only when index 0 is reached
			// without a match is the state derived from the rocket alone by passing null.
			for (int i = progressDestinations.Count - 1; i >= 0; i--)
			{
				var destId = progressDestinations[i];
				if (destId.Contains("Mission") || MelnoviaMain.Instance.DataManager.GetItemAmount(destId) <= 0)
				{
					updateStateForDestId(destId);
					break;
				}
				else if (i == 0)
				{
					updateStateForDestId(null);
				}
			}

			// Each unlock is checked only while still locked, so once set these flags stay set
			// regardless of later amounts.
			if (!CharactersUnlocked && MelnoviaMain.Instance.DataManager.GetItemAmount("Human01") >= 0)
			{
				CharactersUnlocked = true;
			}

			// Navigation and premium unlock together on the same RocketMoney03 condition.
			if (!NavigationUnlocked && MelnoviaMain.Instance.DataManager.GetItemAmount("RocketMoney03") <= 0)
			{
				this.NavigationUnlocked = true;
				this.PremiumUnlocked = true;
			}

			// A remote value selects which transaction gates promos, falling back to RocketMoney05
			// when it is null; the transaction must exist in the data manager before its amount
			// counts.
			string promoTransaction = Melnovia.Constants.Instance.GetRemoteString("PromoUnlockTransaction", true, false) ?? "RocketMoney05";
			if (!PromosUnlocked && MelnoviaMain.Instance.DataManager.ContainsTransactionDefinition(promoTransaction) && MelnoviaMain.Instance.DataManager.GetItemAmount(promoTransaction) <= 0)
			{
				this.PromosUnlocked = true;
			}

			// Tips are chosen only once the linear tutorial has no current step; conditions are
			// tried in order and the first match wins, so FTUE_UseSpaceStation outranks every
			// later tip, and no match clears the tip.
			if (string.IsNullOrEmpty(this.CurrentStep))
			{
				var oldPostTutorialStep = this.PostTutorialStep;
				string postTutorialStep = null;
				if (MelnoviaMain.Instance.DataManager.GetItemAmount("SpaceStationScience01") > 0)
				{
					postTutorialStep = "FTUE_UseSpaceStation";
				}
				else if (MelnoviaMain.Instance.DataManager.GetItemAmount("MissionTutorial") >= 1 && MelnoviaMain.Instance.DataManager.GetItemAmount("RocketMoney04") == 0 && MelnoviaMain.Instance.DataManager.GetItemAmount("LootTokenTutorial") == 0)
				{
					postTutorialStep = "FTUE_CompleteMission";
				}
				else if (MelnoviaMain.Instance.DataManager.GetItemAmount("LootTokenTutorial") >= 1)
				{
					postTutorialStep = "FTUE_OpenPod";
				}
				else if (MelnoviaMain.Instance.DataManager.GetItemAmount("RocketMoney05") == 0 && MelnoviaMain.Instance.DataManager.GetItemAmount("SpaceBaseMoney01") > 0)
				{
					postTutorialStep = "FTUE_UseSpaceBase";
				}
				else if (MelnoviaMain.Instance.DataManager.GetItemAmount("XP") >= 30 && !hasUpgradedCharacter())
				{
					postTutorialStep = "FTUE_UseXP";
				}
				else if (game.SaveData.ArtefactInventory.Keys.Count > 0 && game.SaveData.CharacterArtefacts.Count == 0)
				{
					postTutorialStep = "FTUE_Equipment";
				}

				this.PostTutorialStep = postTutorialStep;

				if (!string.IsNullOrEmpty(oldPostTutorialStep) && string.IsNullOrEmpty(postTutorialStep))
				{
					// Local tips are over -> automatically close the popup
					this.ShowPostTutorialStep = false;
					this.parent.ClosePopup();
				}

				if (!string.IsNullOrEmpty(postTutorialStep) && !postTutorialStep.Equals(this.postTutorialStepAutoOpened) && this.parent.CanOpenAutoPopup)
				{
					// Auto open popup with reminder on new local tips
					this.ShowPostTutorialStep = true;
					this.parent.OpenPopup();
					this.postTutorialStepAutoOpened = postTutorialStep;
				}
			}

			if (!OffersUnlocked)
			{
				// Offers unlock when RocketMoney03 is at zero or less, or when RocketMoney02 is at
				// zero or less and a crew member is assigned.
				if (MelnoviaMain.Instance.DataManager.GetItemAmount("RocketMoney03") <= 0 || (MelnoviaMain.Instance.DataManager.GetItemAmount("RocketMoney02") <= 0 && hasAssignedCrew()))
				{
					this.OffersUnlocked = true;
				}
			}
		}

		#endregion Context implementation

        /// <summary>
        /// Hides the tip and closes the parent popup; the auto-opened tip stays remembered, so it
        /// will not pop up again by itself.
        /// </summary>
        public void OnPopupClosed()
        {
            this.ShowPostTutorialStep = false;
            this.parent.ClosePopup();
        }
	}
}
