/*
 * Backs one entry in the item shop or inventory list with bindable properties that the UI reads.
 * The constructor looks up the entry's transaction, resource and character definitions by its id
 * to set title, icon, price and amount. It then builds the promo caption, the wheel caption and
 * the result text. The owning page calls Update, which re-reads the owned amount (unless a fixed
 * amount was passed), the price and the result text, because these depend on live game rates and
 * event state. OnClick and OnTooltip route user actions through the parent page to the shop and
 * game contexts.
 */
using System;
using Melnovia;
using Lean;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace IdleRocket
{
    public class ItemShopItemContext : UpdatedContext
    {
        private readonly Property<string> titleProperty = new Property<string>();
        private readonly DoubleProperty priceProperty = new DoubleProperty();
        private readonly Property<string> IconProperty = new Property<string>();
        private readonly Property<string> characterBackgroundProperty = new Property<string>();
        private readonly DoubleProperty amountProperty = new DoubleProperty();
        private readonly Property<string> resultProperty = new Property<string>();
        private readonly BoolProperty isBuyProperty = new BoolProperty();
        private readonly Property<Vector3> positionProperty = new Property<Vector3>();
        private readonly Property<string> promoTitleProperty = new Property<string>();
        private readonly Property<string> wheelTitleProperty = new Property<string>();
        private readonly BoolProperty tooltipDisplayedProperty = new BoolProperty();
        private readonly Property<string> transactionIdProperty = new Property<string>();
        private readonly BoolProperty isUsableProperty = new BoolProperty();
        private readonly BoolProperty isActiveProperty = new BoolProperty();

        /// <summary>
        /// Category chosen by the caller. It selects the branch in the promo caption, the result
        /// text, Update and click handling, and is not derived from the transaction's tags.
        /// </summary>
        public ItemType Type;
        /// <summary>
        /// Key for every definition and item-amount lookup in this class; the constructor also
        /// copies it into the bindable TransactionId.
        /// </summary>
        public string transactionId;

        private ItemShopOneColumnPageContext parentContext;
        /// <summary>
        /// True when the constructor received a nonzero amount. Amount then stays at that fixed
        /// value, and Update stops reading the owned count from the data manager.
        /// </summary>
        private bool amountSet = false;
        private IdleRocketGame game;

        public enum ItemType
        {
            Boost,
            ResourcePack,
            TimeWarp,
            Pod,
            InstantEvolve,
            SpecialOffer
        }

        /// <summary>
        /// An amount of 0, the default, means "show the owned count"; any other value is shown as
        /// given.
        /// </summary>
        public ItemShopItemContext(string transactionId, ItemType type, IdleRocketGame game,bool isBuy,ItemShopOneColumnPageContext parentContext, int amount = 0)
        {
            Type = type;
            this.game = game;
            this.transactionId = transactionId;
            this.parentContext = parentContext;
            IsBuy = isBuy;
            TransactionId = transactionId;
            // Reads the transaction once into a local, because the transaction property performs a
            // fresh lookup on every access.
            var transaction = this.transaction;
            var resourceDefinition = Definitions.GetResourceDefinition(transactionId);
            // Title priority: time warps show the duration from their first result's amount as a
            // time string. Ids that match a resource definition use its title. Any other id is
            // treated as a character id, whose id becomes the title and whose icon and background
            // come from the character data.
            if (type == ItemType.TimeWarp)
            {
                Title = LocaHelper.AsTimeString((float)transaction.Results[0].Amount, true);
            }else if (resourceDefinition != null){
                Title = resourceDefinition.Title;
            }else{
                var characterDefinition = Definitions.GetCharacterDefinition(transactionId);
                Title = transactionId;
                Icon = characterDefinition.Icon;
                CharacterBackground = game.Characters.GetCharacterById(transactionId).GetBackground();
                // Character entries always show the owned count, because forcing amount to 0
                // leaves amountSet false below.
                amount = 0;
            }
            if (type.Equals(ItemType.InstantEvolve))
            {
                Result = Definitions.GetResourceDefinition(transactionId).Description;
            }
            Price = transaction.Cost.Amount;
            // Example: amount 3 gives amountSet true and Amount 3.0; amount 0 gives amountSet
            // false and reads the owned count.
            amountSet = amount != 0;
            Amount = (!amountSet) ? MelnoviaMain.Instance.DataManager.GetItemAmount(transactionId) : (double)amount;
            // Keeps an icon already set by the character branch; otherwise falls back to the
            // resource definition's icon.
            Icon = Icon ?? resourceDefinition.Icon;
            // Both captions read Title and Amount, so they must run after those are set above.
            BuildPromoText();
            BuildWheelText();
            // Starts usable; fillResult may then clear this for event-currency items when no event
            // runs.
            IsUsable = true;
            fillResult(type);
        }

        public string Title
        {
            get { return titleProperty.Value; }
            set { titleProperty.Value = value; }
        }

        public double Price
        {
            get { return priceProperty.Value; }
            set { priceProperty.Value = value; }
        }

        public string Icon
        {
            get { return IconProperty.Value; }
            set { IconProperty.Value = value; }
        }

        public string CharacterBackground
        {
            get { return characterBackgroundProperty.Value; }
            set { characterBackgroundProperty.Value = value; }
        }

        public double Amount
        {
            get { return amountProperty.Value; }
            set { amountProperty.Value = value; }
        }

        public string Result
        {
            get { return resultProperty.Value; }
            set { resultProperty.Value = value; }
        }

        public bool IsBuy
        {
            get { return isBuyProperty.Value; }
            set { isBuyProperty.Value = value; }
        }

        public Vector3 Position
        {
            get { return positionProperty.Value; }
            set { positionProperty.Value = value; }
        }

        public string PromoTitle
        {
            get { return promoTitleProperty.Value; }
            set { promoTitleProperty.Value = value; }
        }

        public string WheelTitle
        {
            get { return wheelTitleProperty.Value; }
            set { wheelTitleProperty.Value = value; }
        }

        public bool TooltipDisplayed
        {
            get { return tooltipDisplayedProperty.Value; }
            set { tooltipDisplayedProperty.Value = value; }
        }

        public string TransactionId
        {
            get {return transactionIdProperty.Value;}
            set {transactionIdProperty.Value = value;}
        }

        public bool IsUsable
        {
            get {return isUsableProperty.Value;}
            set {isUsableProperty.Value = value;}
        }

        public bool IsActive
        {
            get {return isActiveProperty.Value;}
            set {isActiveProperty.Value = value;}
        }

        /// <summary>
        /// Looked up again on every access, so Price and the result text follow the data manager's
        /// current definition.
        /// </summary>
        private TransactionDefinition transaction => MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionId);

        /// <summary>
        /// Caption by Type: packs, pods, instant evolves and offers show the translated title. Time
        /// warps fill the translated time warp template with Title, which is already a time string.
        /// Boosts show their duration followed by the translated title.
        /// </summary>
        public void BuildPromoText()
        {
            switch (Type)
            {
                case ItemType.ResourcePack:
                case ItemType.Pod:
                case ItemType.InstantEvolve:
                case ItemType.SpecialOffer:
                    PromoTitle = LeanLocalization.GetTranslationText(Title);
                        break;
                case ItemType.TimeWarp:
                    PromoTitle = string.Format(LeanLocalization.GetTranslationText("TIMEWARP_TITLE"), Title);
                        break;
                case ItemType.Boost:
                    PromoTitle = LocaHelper.AsTimeString((float)transaction.Result.Amount, true) + " " +
                                 LeanLocalization.GetTranslationText(Title);
                        break;
                default:
                    Debug.LogError("Item not found " + Type);
                        break;

            }
        }

        /// <summary>
        /// Picks the caption style from the transaction's first tag rather than from Type. With no
        /// tags, or with a first tag not listed, it falls back to the SpecialOffer style, which is
        /// the icon sprite, the amount and the translated title. The other styles start with the
        /// amount, so Amount 2 on a resource pack gives "2x " plus the translated title.
        /// </summary>
        public void BuildWheelText()
        {
            var transactionDefinition = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionId);
            var type = ItemType.SpecialOffer;
            if (transactionDefinition.Tags != null)
            {
                switch (transactionDefinition.Tags[0])
                {
                    case "InstantEvolve":
                        type = ItemType.InstantEvolve;
                        break;
                    case "Boost":
                        type = ItemType.Boost;
                        break;
                    case "ResourcePack":
                        type = ItemType.ResourcePack;
                        break;
                    case "TimeWarp":
                        type = ItemType.TimeWarp;
                        // The TimeWarp tag also rewrites Title to the duration string, which the
                        // caption below then fills into the time warp template.
                        Title = LocaHelper.AsTimeString((float)MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionId).Results[0].Amount, true);
                        break;
                    case "Pod":
                        type = ItemType.InstantEvolve;
                        break;
                }
            }
                switch (type)
                {
                    case ItemType.ResourcePack:
                    case ItemType.Pod:
                    case ItemType.InstantEvolve:
                        WheelTitle = Amount + "x " + LeanLocalization.GetTranslationText(Title);
                        break;
                    case ItemType.TimeWarp:
                        WheelTitle = Amount + "x " + string.Format(LeanLocalization.GetTranslationText("TIMEWARP_TITLE"), Title);
                        break;
                    case ItemType.Boost:
                        WheelTitle = Amount + "x " + LocaHelper.AsTimeString((float)transaction.Result.Amount, true) + " " +
                                     LeanLocalization.GetTranslationText(Title);
                        break;
                    default:
                        WheelTitle = "<sprite name=\"" + Icon + "\">" + Amount + " " +
                                     LeanLocalization.GetTranslationText(Title);
                        break;

                }
        }

        /// <summary>
        /// Pods open through the parent and then have the shop refill its inventory boxes. Every
        /// other type builds a shop confirmation from the transaction, this item, the parent page
        /// and the buy-or-use flag, then shows it.
        /// </summary>
        public void OnClick()
        {
            if(Type == ItemType.Pod)
                {
                    
                    ((object)parentContext as BoxContext).OpenContainer();
                    parentContext.GetShopContext().FillInventoryBoxes();
                }else
                {
                    
                    parentContext.GetShopContext().Confirmation = new ItemShopConfirmation(MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionId), parentContext.GetShopContext(), this, parentContext, game, false,IsBuy);
                parentContext.GetShopContext().ShowConfirmation();
                }
        }

        /// <summary>
        /// Flips this item's tooltip flag, then passes the item to the game context's tooltip
        /// toggle.
        /// </summary>
        public void OnTooltip()
        {
            TooltipDisplayed = !TooltipDisplayed;
            parentContext.GetShopContext().GetGameContext().ToggleItemTooltip(this);
        }

        public override void Update(float elapsed)
        {
            // A fixed amount from the constructor is kept. Otherwise Amount tracks the owned
            // count, which the page reads to drop used-up inventory entries.
            if(!amountSet)
            Amount = MelnoviaMain.Instance.DataManager.GetItemAmount(transactionId);
            if (Type.Equals(ItemType.TimeWarp))
            {
                Title = LocaHelper.AsTimeString((float)transaction.Results[0].Amount, true);
            }
            // fillResult rebuilds the text on each call, because the per-second rates and the
            // event state it reads change during play.
            fillResult(Type);
            Price = transaction.Cost.Amount;
            // Contract resource packs replace the generic result with a price in contract
            // resource. The slot with the largest ContractResourceUnitsUsed is found, and the
            // speed-up price for the pack's amount is computed for that slot. Example: slots using
            // 5, 12 and 7 units pick slot 1. A tie keeps the earlier slot, and if no slot is above
            // 0, slot 0 is used.
            if(Type.Equals(ItemType.ResourcePack) && TransactionId.Contains("ContractResource")){
                var most = 0d;
                var mostCostIndex = 0;
                for(var i = 0; i < game.SaveData.Slots.Count; i++){
                    if(game.SaveData.Slots[i].ContractResourceUnitsUsed > most){
                        most = game.SaveData.Slots[i].ContractResourceUnitsUsed;
                        mostCostIndex = i;
                    }
                }
                var priceInContractResource = StructureModel.GetSpeedUpPriceForUnits(transaction.Result.Amount,game.SaveData.Slots[mostCostIndex]);
                Result = "<sprite name=\"" + Definitions.GetResourceDefinition("ContractResource").Icon + "\">" + LocaHelper.AsExponentialString(priceInContractResource);
            }
        }

        /// <summary>
        /// Builds the result text for one type. Money, science, contract resource and event
        /// currency gains are collected first, then appended in that order, each as a sprite plus
        /// an exponential string. A time warp gain is the result amount times the total per-second
        /// rate; a resource pack gain is the amount times the max per-second rate, except contract
        /// packs, which give the raw amount. Example: a MoneyTimewarp amount of 3600 at 10 money
        /// per second yields 36000.
        /// </summary>
        private void fillResult(ItemType type)
        {
            var moneyGain = 0d;
            var scienceGain = 0d;
            var eventGain = 0d;
            var contractGain = 0d;
            // Cleared first, so repeated calls from Update do not append to the previous text.
            Result = string.Empty;
            if (type == ItemType.TimeWarp)
            {
                for (int i = 0; i < transaction.Results.Count; i++)
                {
                    var result = transaction.Results[i];
                    if (result.Type.Equals("MoneyTimewarp"))
                    {
                        moneyGain = result.Amount * game.TotalMoneyPerSecond;
                    }
                    else if (result.Type.Equals("ScienceTimewarp"))
                    {
                        scienceGain = result.Amount * game.TotalSciencePerSecond;
                    }
                    else if (result.Type.Equals("EventCurrencyTimewarp"))
                    {
                        // Event-currency time warps are usable only while an event runs, but their
                        // gain is still computed and shown.
                        IsUsable = game.EventRunning;
                        eventGain = result.Amount * game.TotalEventCurrencyPerSecond;
                    }
                }
            }else if (type == ItemType.ResourcePack)
            {
                if (transaction.Result.Type.Equals("MoneyConversionEffect"))
                {
                    moneyGain = transaction.Result.Amount * game.MaxMoneyPerSecond;
                }else if (transaction.Result.Type.Equals("ScienceConversionEffect"))
                {
                    scienceGain = transaction.Result.Amount * game.MaxSciencePerSecond;
                }else if (transaction.Result.Type.Equals("ContractResourceConversionEffect"))
                {
                    contractGain = transaction.Result.Amount;
                }else if (transaction.Result.Type.Equals("EventCurrencyConversionEffect"))
                {
                    // Without a running event, event packs are marked unusable and show a warning
                    // instead of gains. The early return skips all the gain lines.
                    IsUsable = game.EventRunning;
                    if (game.EventRunning)
                    {
                        eventGain = transaction.Result.Amount * game.MaxEventCurrencyPerSecond;
                    }
                    else
                    {
                        Result = LeanLocalization.GetTranslationText("NoEventWarning");
                        return;
                    }
                }
            }else if (type == ItemType.Boost)
            {
                // Event-currency boosts get the same treatment: without a running event they are
                // marked unusable and show only the warning.
                if (transaction.Result.Type.Equals("EventCurrencyBoostEffect") && !game.EventRunning)
                {
                    IsUsable = game.EventRunning;
                    Result = LeanLocalization.GetTranslationText("NoEventWarning");
                    return;
                }
                // Boosts show only their duration. No gain is collected, so nothing is appended
                // after it.
                Result = LocaHelper.AsTimeString((float)transaction.Result.Amount, true);
            }else if (type == ItemType.InstantEvolve)
            {
                // Instant evolves show a tier text key: a result amount of exactly 1 selects tier
                // 1, and any other amount selects tier 2. Without a Result the text stays empty.
                if(transaction.Result != null){
                if (transaction.Result.Amount == 1)
                {
                    Result = "InstantEvolveTier1GetText";
                }
                else
                {
                    Result = "InstantEvolveTier2GetText";
                }
                }
            }

            // Line breaks go only between parts that are present; this first break is added only
            // when both money and science are positive.
            if (moneyGain > 0)
            {
                Result += "<sprite name=\"" + Definitions.GetResourceDefinition("Money").Icon + "\">" +
                          LocaHelper.AsExponentialString(moneyGain);
            }
            if (moneyGain > 0 && scienceGain > 0)
            {
                Result += "<br>";
            }
            if (scienceGain > 0)
            {
                Result += "<sprite name=\"" + Definitions.GetResourceDefinition("Science").Icon + "\">" +
                          LocaHelper.AsExponentialString(scienceGain);
            }
            if ((moneyGain > 0 || scienceGain > 0))
            {
                Result += "<br>";
            }
            if (contractGain > 0)
            {
                Result += "<sprite name=\"" + Definitions.GetResourceDefinition("ContractResource").Icon + "\">" +
                          LocaHelper.AsExponentialString(contractGain);
            }
            // A break before event currency is added only when some earlier gain was written, so
            // event-only results start without a leading break.
            if((moneyGain > 0 || scienceGain > 0 || contractGain > 0)){
                if(eventGain > 0){
                    Result += "<br>";
                }
            }
            if (eventGain > 0)
            {
                Result += "<sprite name=\"" + Definitions.GetResourceDefinition("EventCurrency").Icon + "\">" +
                          LocaHelper.AsExponentialString(eventGain);
            }
        }
    }

}
