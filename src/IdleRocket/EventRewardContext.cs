/*
 * Represents one event reward tier. It is built from a destination id paired with a transaction
 * name, shows the destination's tier, picks a trophy image from the transaction name, and lists
 * the transaction's results as item contexts. Update marks the tier reached from the player's item
 * count for the destination and switches its items on or off to match.
 */
using System;
using System.Collections.Generic;
using Slash.Unity.DataBind.Core.Data;
using Melnovia;
using UnityEngine;

namespace IdleRocket
{
    public class EventRewardContext : UpdatedContext
    {
        /// <summary>
        /// Name of the transaction that pays this reward; EventInformationContext runs it when
        /// rewards are claimed.
        /// </summary>
        public string TransactionName;
        private readonly Property<string> destinationToRechProperty = new Property<string>();
        private readonly Property<Collection<ItemShopItemContext>> rewardsProperty = new Property<Collection<ItemShopItemContext>>();
        private readonly Property<bool> IsReachedProperty = new Property<bool>();
        private readonly Property<string> trophyImageProperty = new Property<string>();

        /// <summary>
        /// Destination id kept for the item-count check in Update; DestinationToReach holds only
        /// its tier, for display.
        /// </summary>
        private string targetDestination;

        public EventRewardContext(KeyValuePair<string, string> eventReward, EventInformationContext parentContext)
        {
            DestinationToReach = Definitions.GetDestinationDefinition(eventReward.Key).Tier.ToString();
            targetDestination = eventReward.Key;

            Rewards = new Collection<ItemShopItemContext>();
            TransactionName = eventReward.Value;
            // The last character of the transaction name picks the trophy, e.g. a name ending in
            // "1" is gold, "2" is silver, and anything else, including "3" or no digit, is bronze.
            if (TransactionName.EndsWith("1"))
            {
                TrophyImage = "UI-EventTrophyGold";
            }
            else if(TransactionName.EndsWith("2"))
            {
                TrophyImage = "UI-EventTrophySilver";
            }
            else
            {
                TrophyImage = "UI-EventTrophyBronze";
            }
            var transDef = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(eventReward.Value);
            for(var i = 0; i < transDef.Results.Count; i++)
            {
                // Each transaction result becomes a special-offer item with its type and amount,
                // tied to the game model taken from the parent context.
                Rewards.Add(new ItemShopItemContext(transDef.Results[i].Type, ItemShopItemContext.ItemType.SpecialOffer, 
                    parentContext.GetGame(), false, null, transDef.Results[i].Amount));
            }
        }

        public string DestinationToReach
        { 
            get
            {
                return this.destinationToRechProperty.Value;
            }
            set
            {
                this.destinationToRechProperty.Value = value;
            }
        }

        public Collection<ItemShopItemContext> Rewards
        {
            get { return this.rewardsProperty.Value; }
            set { this.rewardsProperty.Value = value; }
        }

        public bool IsReached
        {
            get { return this.IsReachedProperty.Value; }
            set { this.IsReachedProperty.Value = value; }
        }

        public string TrophyImage
        {
            get { return this.trophyImageProperty.Value; }
            set { this.trophyImageProperty.Value = value; }
        }

        public override void Update(float elapsed)
        {
            // The tier counts as reached exactly when the item amount for the destination id is
            // zero, and every reward item's IsActive mirrors that value.
            IsReached = MelnoviaMain.Instance.DataManager.GetItemAmount(targetDestination) == 0;
            foreach(var reward in Rewards)
            {
                reward.IsActive = IsReached;
            }
        }
    }
}
