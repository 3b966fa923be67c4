/*
 * Backs the event information panel. The constructor fills the display text from an event type and
 * builds one EventRewardContext per reward of the announced event. Update refreshes the countdown
 * for the current phase and polls each reward's reached state. ClaimReward pays out every reached
 * reward and tears the event down. PreEvent, InEvent and PostEvent are public and are not written
 * in this class; Update only reads them. Every property writes through a data-binding Property so
 * bound UI sees each change.
 */
using System;
using Slash.Unity.DataBind.Core.Data;
using Melnovia;
using Lean;
using UnityEngine;

namespace IdleRocket
{
    public class EventInformationContext : UpdatedContext
    {
        private readonly Property<string> titleProperty = new Property<string>();
        private readonly Property<string> descriptionProperty = new Property<string>();
        private readonly Property<string> characterImageProperty = new Property<string>();
        private readonly Property<string> timeLeftProperty = new Property<string>();
        private readonly Property<bool> preEventProperty = new Property<bool>();
        private readonly Property<bool> postEventProperty = new Property<bool>();
        private readonly Property<bool> inEventProperty = new Property<bool>();
        private readonly Property<bool> joinedEventProperty = new Property<bool>();
        private readonly Property<Collection<EventRewardContext>> rewardsProperty = new Property<Collection<EventRewardContext>>();
        private readonly Property<bool> CanCollectProperty = new Property<bool>();
        private readonly Property<string> shortDescriptionProperty = new Property<string>();
        private readonly Property<ItemShopItemFeedbackContext> feedbackProperty = new Property<ItemShopItemFeedbackContext>();

        private IdleRocketGameContext parentContext;

        public EventInformationContext(IdleRocketGameContext parentContext, string eventTitle)
        {
            this.parentContext = parentContext;
            // Display strings come from the event type named by eventTitle, but the reward list
            // below is read from SaveData.AnnouncedEvent and not from eventTitle.
            var eventDef = Definitions.GetEventType(eventTitle);
            this.Title = eventDef.Title;
            this.Description = eventDef.Description;
            this.ShortDescription = eventDef.ShortDescription;
            this.CharacterImage = eventDef.EventInformationCharacter;
            this.Rewards = new Collection<EventRewardContext>();
            var definition = Definitions.GetEvent(parentContext.Model.SaveData.AnnouncedEvent);
            foreach(var rewardDef in definition.Rewards)
            {
                // Each reward gets this instance so it can reach the game model through GetGame.
                this.Rewards.Add(new EventRewardContext(rewardDef, this));
            }
        }

        public string Title
        {
            get { return this.titleProperty.Value; }
            set { this.titleProperty.Value = value; }
        }

        public string Description
        {
            get { return this.descriptionProperty.Value; }
            set { this.descriptionProperty.Value = value; }
        }

        public string CharacterImage
        {
            get { return this.characterImageProperty.Value; }
            set { this.characterImageProperty.Value = value; }
        }

        public string TimeLeft
        {
            get { return this.timeLeftProperty.Value; }
            set { this.timeLeftProperty.Value = value; }
        }

        public bool PreEvent
        {
            get { return this.preEventProperty.Value; }
            set { this.preEventProperty.Value = value; }
        }

        public bool PostEvent
        {
            get { return this.postEventProperty.Value; }
            set { this.postEventProperty.Value = value; }
        }

        public bool InEvent
        {
            get { return this.inEventProperty.Value; }
            set { this.inEventProperty.Value = value; }
        }

        public bool JoinedEvent
        {
            get { return this.joinedEventProperty.Value; }
            set { this.joinedEventProperty.Value = value; }
        }

        public Collection<EventRewardContext> Rewards
        {
            get { return this.rewardsProperty.Value; }
            set { this.rewardsProperty.Value = value; }
        }

        public bool CanCollect
        {
            get { return this.CanCollectProperty.Value; }
            set { this.CanCollectProperty.Value = value; }
        }

        public string ShortDescription
        {
            get { return this.shortDescriptionProperty.Value; }
            set { this.shortDescriptionProperty.Value = value; }
        }

        public ItemShopItemFeedbackContext Feedback
        {
            get { return this.feedbackProperty.Value; }
            set { this.feedbackProperty.Value = value; }
        }

        /// <summary>
        /// Only one countdown is written per call. InEvent wins over PostEvent, and the pre-event
        /// text needs PreEvent with both other flags false. With no flag set, TimeLeft keeps its
        /// old value.
        /// </summary>
        public override void Update(float elapsed)
        {
            float endTime = 0f;
            if(PreEvent && !InEvent && !PostEvent)
            {
                endTime = MelnoviaMain.Instance.DataManager.GetTimeToPromoStart(this.parentContext.Model.SaveData.AnnouncedEvent);
                TimeLeft = string.Format(LeanLocalization.GetTranslationText("EventAnnouncementFormat"), LocaHelper.AsTimeString(endTime, true, false));
            }
            else if (InEvent)
            {
                endTime = MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(this.parentContext.Model.SaveData.AnnouncedEvent);
                TimeLeft = string.Format(LeanLocalization.GetTranslationText("EventRunningFormat"), LocaHelper.AsTimeString(endTime, true, false));
            }
            else if(PostEvent)
            {
                // The claim window after the event is timed by a separate promo named after the
                // event plus "Announcement", e.g. event "Summer" reads the remaining time of
                // "SummerAnnouncement".
                endTime = MelnoviaMain.Instance.DataManager.GetRemainingPromoTime(this.parentContext.Model.SaveData.AnnouncedEvent + "Announcement");
                TimeLeft = string.Format(LeanLocalization.GetTranslationText("EventClaimUntilFormat"), LocaHelper.AsTimeString(endTime, true, false));
            }

            // CanCollect turns true as soon as any reward is reached, and this loop never sets it
            // back to false.
            for (var i = 0; i < Rewards.Count; i++)
            {
                Rewards[i].Update(elapsed);
                if (Rewards[i].IsReached)
                    CanCollect = true;
            }
        }

        public IdleRocketGame GetGame()
        {
            return parentContext.Model;
        }

        /// <summary>
        /// Pays each reached reward by running its transaction. It then reads that transaction's
        /// results to drive UI feedback and to record a character reward, and runs EventReset after
        /// each paid reward. Finally it clears the event from the save data and refreshes the
        /// dependent views.
        /// </summary>
        public void ClaimReward()
        {
            // reloadSkins and skinName keep the last character result seen, so with several
            // character rewards only the last one decides the refresh; skinName stays empty when
            // there is none.
            var reloadSkins = false;
            var skinName = string.Empty;
            for (var i = 0; i < Rewards.Count; i++)
            {
                if (Rewards[i].IsReached)
                {
                    MelnoviaMain.Instance.DataManager.ExecuteTransaction(Rewards[i].TransactionName, false, true);
                    Debug.LogError(Rewards[i].TransactionName);
                    var def = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(Rewards[i].TransactionName);
                    for (var j = 0; j < def.Results.Count; j++)
                    {
                        var result = def.Results[j];
                        // Any result type containing "Char" is looked up as a character id.
                        // reloadSkins is true when that character reports locked, read after its
                        // transaction has already run.
                        if (result.Type.Contains("Char"))
                        {
                            var character = parentContext.Model.Characters.GetCharacterById(result.Type);
                            if (character != null)
                            {
                                reloadSkins = !character.Unlocked;
                                skinName = result.Type;
                            }
                        }
                        else if (result.Type.Equals("Premium"))
                        {
                            // Premium currency produces a single feedback entry that carries the
                            // amount as text.
                            Feedback = new ItemShopItemFeedbackContext(false, Definitions.GetResourceDefinition(result.Type).Icon,
                                result.Amount.ToString(), ItemFeedbackTarget.Premium);
                        }
                        else
                        {
                            // Other resources produce one feedback per unit, each a new context
                            // assigned to the bound property, e.g. an amount of 3 assigns Feedback
                            // three times.
                            for (var k = 0; k < result.Amount; k++)
                            {
                                Feedback = new ItemShopItemFeedbackContext(false, Definitions.GetResourceDefinition(result.Type).Icon, 
                                    string.Empty, ItemFeedbackTarget.Inventory, false, 0);
                            }
                        }
                    }
                    MelnoviaMain.Instance.DataManager.ExecuteTransaction("EventReset", false, true);
                    // Clearing Feedback leaves the bound property null once this reward is paid.
                    Feedback = null;
                }
            }
            // Teardown runs even when no reward was reached: event structures and both event ids
            // are dropped, and the slot display is flagged for rebuild before the first structure
            // is selected.
            this.parentContext.Model.RemoveEventStructures();
            this.parentContext.Model.SaveData.AnnouncedEvent = null;
            this.parentContext.Model.SaveData.CurrentEvent = null;
            this.parentContext.Model.ForceRebuildSlotDisplay = true;
            this.parentContext.AllStructures[0].OnSelectNewStructure();
            // Receives the recorded character id, which is an empty string when no character
            // reward was paid.
            parentContext.Model.Characters.UpdateCharacter(skinName);
            // Character counts and their bonuses are recomputed only when a character that was
            // locked was rewarded.
            if (reloadSkins)
            {
                parentContext.Model.Characters.CharacterCountChanged();
                parentContext.Model.BonusManager.CharacterAmountsChange();
                parentContext.Model.UpdateCharacterAmount();
            }

            // Views showing characters, inventory and the event panel are refreshed last, after
            // the model changes above.
            this.parentContext.CharacterOverview.FillCharacters(true);
            this.parentContext.CharacterOverview.UpdateCharacters();
            this.parentContext.ItemShop.FillInventoryBoxes();
            this.parentContext.ToggleEventInformationDisplay(true);
            this.parentContext.CharacterOverview.SetOverview.Update(0);
            this.parentContext.Model.BonusManager.CharacterMaxLevelChange();

        }

        /// <summary>
        /// Adds the event structure to the model and reports the join to tracking.
        /// </summary>
        public void JoinEvent()
        {
            this.parentContext.Model.AddEventStructure();
            Tracking.TrackEvent("EventJoined");
        }
    }
}
