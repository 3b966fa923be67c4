/*
 * Shop-page view model for one loot box type. The constructor reads the box's title, icon and two
 * tier prices from definitions. Update keeps the owned count and CanOpen current. OpenContainer
 * spends one box through an async transaction and turns the returned rewards into the unlock
 * screen. Buy1 and Buy12 either open a purchase confirmation or fall through to the premium
 * currency shop.
 */
using System;
using Melnovia;
using UnityEngine;
using Lean;
using Slash.Unity.DataBind.Core.Data;
using Slash.Unity.DataBind.Core.Utils;
using TMPro;

namespace IdleRocket {
	public class BoxContext : ItemShopOneColumnPageContext {
		/// <summary>
		/// Key of the box's own transaction; it is also the item id counted as owned and the prefix
		/// for the Tier1 and Tier2 purchase transactions.
		/// </summary>
		public string TransactionID;

		private IdleRocketGameContext gameContext;
		/// <summary>
		/// When true, a successful opening refreshes the inventory box list even if more boxes of
		/// this kind remain.
		/// </summary>
		private bool isEventBox;

		private readonly Property<string> boxTypeProperty = new Property<string>();
		private readonly Property<string> contentsProperty = new Property<string>();
		private readonly Property<string> iconProperty = new Property<string>();
		private readonly DoubleProperty amountProperty = new DoubleProperty();
		private readonly BoolProperty canOpenProperty = new BoolProperty();
		private readonly BoolProperty failFlashProperty = new BoolProperty();
		private readonly BoolProperty iapDisplayedProperty = new BoolProperty();
		private readonly BoolProperty isBuyProperty = new BoolProperty();
		private readonly DoubleProperty price1Property = new DoubleProperty();
		private readonly DoubleProperty price12Property = new DoubleProperty();
		private readonly Property<string> amount1Property = new Property<string>();
		private readonly Property<string> amount2Property = new Property<string>();
		
		/// <summary>
		/// Pricing depends on the id: LootTokenTutorial reads both prices from its own transaction,
		/// while any other id needs definitions named id plus Tier1 and id plus Tier2, e.g.
		/// LootToken1Tier1 and LootToken1Tier2.
		/// </summary>
		public BoxContext(string transactionID, IdleRocketGameContext gameContext, ItemShopContext parentContext, IdleRocketGame game, bool isBuy, bool isEventBox = false) : base("Pod", game, parentContext) {
			this.TransactionID = transactionID;
			this.gameContext = gameContext;
			this.isEventBox = isEventBox;
			IsBuy = isBuy;
			var trans = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionID);
			var def = Definitions.GetResourceDefinition(transactionID);
			BoxType = def.Title;
			Icon = def.Icon;
			// Contents, Amount1 and Amount2 hold keys rather than display text; the description
			// key is the title plus Description.
			Contents = def.Title + "Description";
			Amount1 = "InstantEvolveTier1GetText";
			Amount2 = "InstantEvolveTier2GetText";
			if (transactionID.Equals("LootTokenTutorial")) {
				Price1 = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionID).Cost.Amount;
				Price12 = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionID).Cost.Amount;
			}else {
				Price1 = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionID + "Tier1").Cost.Amount;
				Price12 = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionID + "Tier2").Cost.Amount;
			}
			// The in-app purchase entry is shown only while cloud save is in use.
			IapDisplayed = MelnoviaMain.Instance.DataManager.UseCloudSave;
		}
			
		public string BoxType
		{
			get { return this.boxTypeProperty.Value; }
			set { this.boxTypeProperty.Value = value; }
		}

		public string Contents
		{
			get { return this.contentsProperty.Value; }
			set { this.contentsProperty.Value = value; }
		}

		public string Icon
		{
			get { return this.iconProperty.Value; }
			set { this.iconProperty.Value = value; }
		}

		public double Amount
		{
			get { return this.amountProperty.Value; }
			set { this.amountProperty.Value = value; }
		}

		public bool CanOpen
		{
			get { return this.canOpenProperty.Value; }
			set { this.canOpenProperty.Value = value; }
		}

		public bool FailFlash
        {
			get { return failFlashProperty.Value; }
			set { this.failFlashProperty.Value = value; }
        }

		public bool IapDisplayed
        {
			get { return iapDisplayedProperty.Value; }
			set { this.iapDisplayedProperty.Value = value; }
		}

		public bool IsBuy
		{
			get { return isBuyProperty.Value; }
			set { this.isBuyProperty.Value = value; }
		}

		public double Price1
		{
			get { return this.price1Property.Value; }
			set { this.price1Property.Value = value; }
		}

		public double Price12
        {
			get { return this.price12Property.Value; }
			set { this.price12Property.Value = value; }
		}
		
		public string Amount1
		{
			get { return this.amount1Property.Value; }
			set { this.amount1Property.Value = value; }
		}

		public string Amount2
		{
			get { return this.amount2Property.Value; }
			set { this.amount2Property.Value = value; }
		}


		/// <summary>
		/// Runs each tick. The tutorial box also counts LootToken1 items, so owning either kind
		/// enables opening; the check is on BoxType, the definition title, not on TransactionID.
		/// </summary>
		public override void Update(float elapsed) {
			Amount = MelnoviaMain.Instance.DataManager.GetItemAmount(TransactionID);
			if (BoxType.Equals("LootTokenTutorial")) {
				Amount += MelnoviaMain.Instance.DataManager.GetItemAmount("LootToken1");
			}			
			CanOpen = Amount > 0;
		}

		public void OpenContainer() {			
			if (!gameContext.ValidateInternet()) {
				return;
			}
			Amount = MelnoviaMain.Instance.DataManager.GetItemAmount(TransactionID);

			// The count is re-read here without the tutorial LootToken1 addition, so only the
			// box's own item counts. Setting FailFlash true then false leaves it false for the
			// next failed attempt.
			if (Amount <= 0) {
				FailFlash = true;
				FailFlash = false;
				return;
			}
			// Loading stays on until the async callback runs, on success or failure.
			gameContext.IsLoading = true;
			MelnoviaMain.Instance.DataManager.ExecuteTransactionAsync(TransactionID, false, true, (TransactionDefinition.TransactionResult[] randomRewards) => {
				gameContext.IsLoading = false;
				// A null or empty reward list counts as a failed roll: only the popup is shown and
				// nothing is refreshed.
				if (randomRewards == null || randomRewards.Length == 0)
				{
					Debug.LogWarning("RandomLoot Roll failed!");
					shopContext.GetGameContext().OpenRollFailPopup();
				}
				else
				{
					gameContext.Unlocks = new BoxOpeningContext(gameContext);

					gameContext.Unlocks.Unlocks = new Collection<UnlockedCharacterContext>();
					bool needCharacterCountChanged = false;
					for (int i = 0; i < randomRewards.Length; i++) {
						TransactionDefinition.TransactionResult t = randomRewards[i];
						CharacterManager.Character character = game.Characters.GetCharacterById(t.Type);
						string rarity = string.Empty;


						if (character != null) {
							// Rarity becomes a two-digit key, e.g. a rarity of 3 gives Tier03.
							rarity = "Tier" + (character.Rarity.ToString("D2"));
							// Read before the model update at the end of this iteration, so it
							// reflects whether the character was locked before this reward.
							bool newCharacter = !character.Unlocked;

							// Accumulates across rewards: one new character is enough to run the
							// count-dependent updates below.
							needCharacterCountChanged |= newCharacter;

							gameContext.Unlocks.Unlocks.Add(
								new UnlockedCharacterContext(
									LeanLocalization.GetTranslationText(t.Type),
									LeanLocalization.GetTranslationText(rarity),
									character.Definition.Icon,
									character.GetBackground(),
									newCharacter,
									t.Amount, gameContext
								)
							);
						}
						else {
							// Non-character rewards keep an empty rarity, use a fixed common
							// background and are never flagged as new.
							ResourceDefinition characterInfo = Definitions.GetResourceDefinition(t.Type);
							gameContext.Unlocks.Unlocks.Add(
								new UnlockedCharacterContext(
									LeanLocalization.GetTranslationText(t.Type),
									LeanLocalization.GetTranslationText(rarity),
									characterInfo.Icon,
									"Character-CharacterBGCommon",
									false,
									t.Amount, gameContext
								)
							);
						}

						gameContext.Model.Characters.UpdateCharacter(t.Type);
                    }
            		// Shows the unlock screen once all rewards are listed;
            		// BoxOpeningContext.OnClick calls the same toggle.
            		gameContext.ToggleCharacterUnlock();

					if (needCharacterCountChanged) {
						game.Characters.CharacterCountChanged();
						game.BonusManager.CharacterAmountsChange();
						game.UpdateCharacterAmount();
					}

					gameContext.CharacterOverview.FillCharacters(false);
					gameContext.CharacterOverview.UpdateCharacters();
					gameContext.CharacterOverview.SetOverview.Update(0f);
        		// The inventory list is rebuilt only for tutorial or event boxes, or when none of
        		// this item remains.
        		if (BoxType.Equals("LootTokenTutorial") || isEventBox || (MelnoviaMain.Instance.DataManager.GetItemAmount(TransactionID) == 0)) {
					shopContext.FillInventoryBoxes();
				}
				game.BonusManager.CharacterMaxLevelChange();
				}
			});
		}

		public void Buy1() {
			Debug.Log(IsBuy + " " + Price1 + " " + MelnoviaMain.Instance.DataManager.GetItemAmount("Premium")); 
			// Both conditions must hold. Otherwise the premium shop opens, asking for the price
			// truncated to an int, e.g. 49.9 becomes 49.
			if (MelnoviaMain.Instance.DataManager.GetItemAmount("Premium") >= Price1 && IsBuy) {
				ShowConfirmation(TransactionID + "Tier1", Amount1, true);
			}else {
				OpenPodIapShop((int)Price1);
			}
		}

		public void Buy12()
		{
			if (MelnoviaMain.Instance.DataManager.GetItemAmount("Premium") >= Price12 && IsBuy) {
				ShowConfirmation(TransactionID + "Tier2", Amount2, true);
			}else {
				OpenPodIapShop((int)Price12);
			}


		}

		public void OpenConfirmation() {
			// Uses the bare box transaction instead of a tier and passes isBuy false.
			ShowConfirmation(TransactionID, String.Empty, false);
		}

		public void OpenShop() {
			gameContext.ItemShop.DisplayShop("Pods");
			gameContext.ItemShop.ScrollToTarget = "Pods";
		}

		public void OpenPodIapShop(int price) {
			gameContext.ItemShop.DisplayIapShop("Premium", price);
		}

		public void ShowConfirmation(string transactionID, String description, bool isBuy) {
			// The item context receives the IsBuy property, while the confirmation receives the
			// isBuy argument, so the two can differ, as in OpenConfirmation.
			shopContext.Confirmation = new ItemShopConfirmation(MelnoviaMain.Instance.DataManager.GetTransactionDefinition(transactionID), shopContext, new ItemShopItemContext(transactionID, ItemShopItemContext.ItemType.Pod, gameContext.Model, IsBuy, this), this, game, false, isBuy, description);
			shopContext.ShowConfirmation();
		}
	}
}
