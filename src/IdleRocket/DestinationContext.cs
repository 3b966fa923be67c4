/*
 * Shows one destination or mission choice in the destination picker and carries out selecting it
 * and collecting its reward. The constructor reads the destination's transaction definition to
 * fill in the reward icon and amount. For an ordinary destination whose reward was already used,
 * it also adds that destination's follow-up ids to the save slot's unlocked list. The parent
 * DestinationSelectionContext builds these objects and calls Update on them each frame, which
 * recomputes CanCollect. OnClickSelect and OnClickReward report back through the parent, which
 * sets the structure's destination, defers removal of a finished mission, and rebuilds the whole
 * list.
 */
using Melnovia;
using Slash.Unity.DataBind.Core.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace IdleRocket
{
    public class DestinationContext : UpdatedContext
    {
        #region Context Properties
        private readonly Property<string> typeProperty = new Property<string>();
        public string Type
        {
            get { return this.typeProperty.Value; }
            set { this.typeProperty.Value = value; }
        }

        private readonly Property<string> typeIconProperty = new Property<string>();

        public string TypeIcon
        {
            get { return this.typeIconProperty.Value; }
            set { this.typeIconProperty.Value = value; }
        }

        private readonly Property<string> destinationIdProperty = new Property<string>();
        public string DestinationId
        {
            get { return this.destinationIdProperty.Value; }
            set { this.destinationIdProperty.Value = value; }
        }

        private readonly Property<string> destinationTitleProperty = new Property<string>();
        public string DestinationTitle
        {
            get { return this.destinationTitleProperty.Value; }
            set { this.destinationTitleProperty.Value = value; }
        }

        /// <summary>
        /// Prefix text for the title: empty for missions, otherwise the tier followed by a colon
        /// and space, so tier 3 gives "3: ".
        /// </summary>
        public string DestinationTier
        {
            get
            {
                return this.destination.IsMission ? string.Empty : this.destination.Tier + ": ";
            }
        }

        private readonly Property<string> iconProperty = new Property<string>();
        public string Icon
        {
            get { return this.iconProperty.Value; }
            set { this.iconProperty.Value = value; }
        }

        private readonly DoubleProperty factorProperty = new DoubleProperty();
        public double Factor
        {
            get { return this.factorProperty.Value; }
            set { this.factorProperty.Value = value; }
        }

        private readonly BoolProperty isSelectedProperty = new BoolProperty();
        public bool IsSelected
        {
            get { return this.isSelectedProperty.Value; }
            set { this.isSelectedProperty.Value = value; }
        }

        private readonly BoolProperty canCollectProperty = new BoolProperty();
        public bool CanCollect
        {
            get { return this.canCollectProperty.Value; }
            set { this.canCollectProperty.Value = value; }
        }

        private readonly Property<string> unlockStringProperty = new Property<string>(string.Empty);
        public string UnlockString
        {
            get { return this.unlockStringProperty.Value; }
            set { this.unlockStringProperty.Value = value; }
        }

        private readonly Property<string> rewardIconProperty = new Property<string>(string.Empty);
        public string RewardIcon
        {
            get { return this.rewardIconProperty.Value; }
            set { this.rewardIconProperty.Value = value; }
        }

        private readonly DoubleProperty rewardAmountProperty = new DoubleProperty();
        public double RewardAmount
        {
            get { return this.rewardAmountProperty.Value; }
            set { this.rewardAmountProperty.Value = value; }
        }

        private readonly DoubleProperty resourcePerSecondProperty = new DoubleProperty();
        public double ResourcePerSecond
        {
            get { return this.resourcePerSecondProperty.Value; }
            set { this.resourcePerSecondProperty.Value = value; }
        }

        private readonly DoubleProperty resourcePerCycleProperty = new DoubleProperty();
        public double ResourcePerCylcle
        {
            get { return this.resourcePerCycleProperty.Value; }
            set { this.resourcePerCycleProperty.Value = value; }
        }

        private readonly BoolProperty isMissionProperty = new BoolProperty();
        public bool IsMission
        {
            get { return this.isMissionProperty.Value; }
            set { this.isMissionProperty.Value = value; }
        }

        private readonly Property<string> missionTimeLeftProperty = new Property<string>();
        public string MissionTimeLeftProperty
        {
            get { return this.missionTimeLeftProperty.Value; }
            set { this.missionTimeLeftProperty.Value = value; }
        }

        private readonly BoolProperty endOfContentProperty = new BoolProperty();
        public bool EndOfContent
        {
            get { return this.endOfContentProperty.Value; }
            set { this.endOfContentProperty.Value = value; }
        }

        private readonly BoolProperty isInEventProperty = new BoolProperty();
        public bool IsInEvent
        {
            get { return this.isInEventProperty.Value; }
            set { this.isInEventProperty.Value = value; }
        }
        #endregion
        private DestinationSelectionContext parentContext;
        private string missionTransactionName;
        /// <summary>
        /// Kept so DestinationTier can read IsMission and Tier straight from the definition rather
        /// than from the bound properties.
        /// </summary>
        private DestinationDefinition destination;

        /// <summary>
        /// Recomputed on every read, so Update and OnClickReward use the transaction that applies
        /// at that moment, while missionTransactionName keeps the one chosen in the constructor.
        /// Event slots use their event type's mission. Otherwise it is "MissionTutorial" while at
        /// least one MissionTutorial item is held, else "Mission1".
        /// </summary>
        private string currentMissionTransaction
        {
            get
            {
                return parentContext.Structure.Slot.IsEvent ? Definitions.GetEventType(parentContext.Structure.Slot.StructureId).EventMission : MelnoviaMain.Instance.DataManager.GetItemAmount("MissionTutorial", 0, 0) >= 1 ? "MissionTutorial" : "Mission1";
            }
        }

        public DestinationContext(DestinationDefinition destination, DestinationSelectionContext parentContext, double resourcePerSecond, bool isSelected)
        {
            // IsInEvent starts false and is switched on at the end only if the structure's
            // definition is an event structure.
            this.IsInEvent = false;

            this.destination = destination;
            this.Type = destination.IncomeType;
            this.TypeIcon = Definitions.GetResourceDefinition(this.Type).Icon;
            this.DestinationId = destination.DestinationId;
            this.DestinationTitle = destination.Title;
            this.Factor = destination.Factor;
            this.Icon = destination.TargetGraphic;

            // Any id containing "Mission" shows the mission graphic instead of the definition's
            // TargetGraphic.
            if (this.DestinationId.Contains("Mission"))
            {
                Icon = "UI-DestinationMission";
            }

            this.parentContext = parentContext;
            this.IsSelected = isSelected;
            this.ResourcePerSecond = resourcePerSecond;
            this.IsMission = destination.IsMission;

            // Missions take their rewards from the current mission transaction, and ordinary
            // destinations from the transaction named by their own id.
            if (IsMission)
            {
                missionTransactionName = currentMissionTransaction;
            }

            var td = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(IsMission ? missionTransactionName : destination.DestinationId);
            // Reward candidates are the definition's Results list followed by its single Result,
            // if set. Only the first entry decides the reward shown below.
            var tdResults = td.Results == null ? new List<TransactionDefinition.TransactionResult>() : new List<TransactionDefinition.TransactionResult>(td.Results);
            if (td != null && td.Result != null)
                tdResults.Add(td.Result);

            // Conversion rewards scale with the game's maximum rate per second. For example,
            // Amount 60 with MaxMoneyPerSecond 2.5 gives RewardAmount 150 and ResourcePerCylcle
            // 2.5.
            if (tdResults[0].Type.Equals("MoneyConversionEffect"))
            {
                this.ResourcePerCylcle = parentContext.Structure.Game.MaxMoneyPerSecond;
                this.RewardIcon = "UI-ResourceMoney";
                this.RewardAmount = tdResults[0].Amount * this.ResourcePerCylcle;
            }
            else if (tdResults[0].Type.Equals("ScienceConversionEffect"))
            {
                this.ResourcePerCylcle = parentContext.Structure.Game.MaxSciencePerSecond;
                this.RewardIcon = "UI-ResourceScience";
                this.RewardAmount = tdResults[0].Amount * this.ResourcePerCylcle;
            }
            else if (tdResults[0].Type.Equals("XP") || tdResults[0].Type.Equals("DestinationXP"))
            {
                this.RewardIcon = "UI-ResourceExperience";
                this.RewardAmount = tdResults[0].Amount;
            }
            else if (tdResults[0].Type.Contains("Human"))
            {
                this.RewardIcon = "UI-Human";
                this.RewardAmount = 1;
            }
            else
            {
                this.RewardIcon = getIconForMission(currentMissionTransaction);
                this.RewardAmount = 1;
            }

            // After a destination's reward has been used, building its context unlocks its
            // follow-up destinations in the save slot, but only those with the same income type
            // that are not yet unlocked. When there are no follow-ups, the destination is marked
            // as the end of content.
            if (!destination.IsMission)
            {
                if (parentContext.Structure.Game.UsedReward(destination.DestinationId))
                {
                    string[] unlocked = destination.NextDestinationIDs;
                    string type = destination.IncomeType;
                    if (unlocked != null)
                    {
                        for (int i = 0; i < unlocked.Length; i++)
                        {
                            if (!parentContext.Structure.Slot.UnlockedDestinations.Contains(unlocked[i]) && Definitions.GetDestinationDefinition(unlocked[i]).IncomeType.Equals(type))
                            {
                                parentContext.Structure.Slot.UnlockedDestinations.Add(unlocked[i]);
                            }
                        }
                    }
                    else
                    {
                        this.EndOfContent = true;
                    }
                }
            }
                
            
            if (parentContext.Structure.GetStructureDefinition().IsEventStructure)
            {
                this.IsInEvent = true;
            }
        }

        /// <summary>
        /// Marks this entry as selected straight away. The parent then moves the structure to it
        /// and rebuilds the list, and its Update re-derives IsSelected for every entry from the
        /// current destination id.
        /// </summary>
        public void OnClickSelect()
        {
            this.IsSelected = true;
            parentContext.SetNewDestination(this.DestinationId);
        }

        /// <summary>
        /// Uses the transaction's single Result when present, otherwise the first of its Results,
        /// and returns that resource's icon.
        /// </summary>
        private string getIconForMission(string missionTransaction)
        {
            TransactionDefinition td = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(missionTransaction);
            TransactionDefinition.TransactionResult result = td.Result ?? td.Results[0];
            return Definitions.GetResourceDefinition(result.Type).Icon;
        }

        /// <summary>
        /// The follow-up ids are read before the reward is applied, because the mission branch
        /// switches the structure to another destination. The ids therefore belong to the
        /// destination that was current when the click happened.
        /// </summary>
        public void OnClickReward()
        {
            var unlocked = parentContext.Structure.CurrentDestinationDefinition.NextDestinationIDs;
            if (this.IsMission)
            {
                // Mission completion applies the mission reward and queues this entry for removal,
                // which the parent's next Update carries out. It then moves the structure to the
                // most recently unlocked destination and clears the mission. Finally it bumps the
                // completed-missions counter and notifies the bonus manager and the game.
                this.parentContext.Structure.Game.ApplyReward(currentMissionTransaction);
                parentContext.RemoveDestination(this);
                parentContext.SetNewDestination(parentContext.Structure.Slot.UnlockedDestinations.Last());
                parentContext.Structure.RemoveMission();
                parentContext.Structure.Game.SaveData.MissionsCompleted++;
                parentContext.Structure.Game.BonusManager.MissionsCompletedChange();
                parentContext.Structure.Game.UpdateMissionsCompleted();
                string icon = getIconForMission(currentMissionTransaction);
                // The feedback context is assigned with the mission reward's icon and then set
                // back to null.
                parentContext.GetParentContext().GetParentContext().SelectedStructureContext.Feedback = new ItemShopItemFeedbackContext(false, icon, string.Empty, ItemFeedbackTarget.Inventory, false, 0);
                parentContext.GetParentContext().GetParentContext().SelectedStructureContext.Feedback = null;
                Melnovia.Tracking.TrackEvent("MissionCompleted");
            }
            else
            {
                this.parentContext.Structure.Game.ApplyReward(this.DestinationId);
                // EndOfContent follows whether the structure's current destination has any
                // follow-up ids.
                EndOfContent = parentContext.Structure.CurrentDestinationDefinition.NextDestinationIDs == null;
            }

            // Unlike the constructor, this unlocks every follow-up id regardless of income type,
            // then rebuilds the parent's list so the new entries appear.
            if (unlocked != null)
            {
                for (int i = 0; i < unlocked.Length; i++)
                {
                    if (!parentContext.Structure.Slot.UnlockedDestinations.Contains(unlocked[i]))
                    {
                        parentContext.Structure.Slot.UnlockedDestinations.Add(unlocked[i]);
                    }
                }

                parentContext.CheckForDestinations();
            }

            // Stays false until the next Update recomputes it from the structure and item amounts.
            this.CanCollect = false;
            // A character reward refills the game's characters and tells the bonus manager,
            // character model and character overview that counts changed.
            if (this.RewardIcon.Equals("UI-Human"))
            {
                parentContext.RefillGameCharacters();

                parentContext.GetParentContext().GetParentContext().Model.BonusManager.CharacterAmountsChange();
                parentContext.GetParentContext().GetParentContext().Model.Characters.CharacterCountChanged();
                parentContext.GetParentContext().GetParentContext().CharacterOverview.SetOverview.Update(0);
            }
            // Destination leaderboards are updated only for slots that are not events.
            if (!parentContext.Structure.Slot.IsEvent)
                parentContext.Structure.UpdateDestinationLeaderboards();
        }

        /// <summary>
        /// Collection needs three things: this entry is selected, the structure has reached its
        /// destination, and the matching item, named by the mission transaction or by the
        /// destination id, has a positive amount.
        /// </summary>
        public override void Update(float elapsed)
        {
            this.CanCollect = this.IsSelected ? this.parentContext.Structure.ReachedDestination : false;

            if (this.CanCollect)
            {
                if (this.IsMission)
                {
                    this.CanCollect = MelnoviaMain.Instance.DataManager.GetItemAmount(currentMissionTransaction, 0, 0) > 0;
                }
                else
                {
                    this.CanCollect = MelnoviaMain.Instance.DataManager.GetItemAmount(this.DestinationId, 0, 0) > 0;
                }
            }
        }

    }
}
