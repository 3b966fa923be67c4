using System;
using Slash.Unity.DataBind.Core.Data;
using UnityEngine;

namespace Melnovia.Demo {
	public class ItemContext : Context {
		//== Read-only
		private readonly IntProperty itemCountProperty = new IntProperty(0);
		private readonly IntProperty premiumPriceProperty = new IntProperty(0);
		private readonly BoolProperty enoughPremiumProperty = new BoolProperty();
		private readonly Property<string> itemNameProperty = new Property<string>();

		private TransactionDefinition itemDefinition;

		/// <summary>
		/// The transaction definition is loaded eagerly, so an unknown item name fails here rather
		/// than on use.
		/// </summary>
		public ItemContext(string itemName) {
			ItemName = itemName;

			itemDefinition = MelnoviaMain.Instance.DataManager.GetTransactionDefinition(itemName);
			PremiumPrice = itemDefinition.Cost.Amount;
		}

		//== Properties
		public int ItemCount {
			get { return itemCountProperty.Value; }
			set { itemCountProperty.Value = value; }
		}

		public int PremiumPrice {
			get { return premiumPriceProperty.Value; }
			set { premiumPriceProperty.Value = value; }
		}

		public bool EnoughPremium {
			get { return enoughPremiumProperty.Value; }
			set { enoughPremiumProperty.Value = value; }
		}

		public string ItemName {
			get { return itemNameProperty.Value; }
			set { itemNameProperty.Value = value; }
		}

		//== Update
		public void Update(float elapsed) {
			//== Amount Sync
			ItemCount = MelnoviaMain.Instance.DataManager.GetItemAmount(ItemName);
			EnoughPremium = hasEnoughPremium();
		}

		//-- Util
		private bool hasEnoughPremium(int amount=1) {
			// A transaction of several items costs the price for each of them
			return MelnoviaMain.Instance.DataManager.GetItemAmount("Premium") >= PremiumPrice * amount;
		}

		private void openIAPShop() {
			Debug.Log("Open IAP Shop");
		}

		//== UI Commands

		public void OnBuyItem() {
			if(hasEnoughPremium()) {
				MelnoviaMain.Instance.DataManager.ExecuteTransaction(ItemName, true, false);
			} else {
				openIAPShop();
			}
		}

		public void OnBuyItemX3() {
			if(hasEnoughPremium(3)) {
				MelnoviaMain.Instance.DataManager.ExecuteTransaction(ItemName, true, false, 3);
			} else {
				openIAPShop();
			}
		}

		public void OnUseItem() {
			// Owned items are used for free first; premium is charged only when none are left.
			if (ItemCount > 0) {
				// we already have the item, execute without cost
				//! remember: every transaction supports multiples, not only those with randomResult, but simple ones like MoneyBoost, too.
				if(itemDefinition.RandomResults != null) {
					// Random items always go through the "RandomLoot" transaction, whatever this
					// item's name.
					OnUseRandomItem(buy: false);
				} else {
					MelnoviaMain.Instance.DataManager.ExecuteTransaction(ItemName, false);
				}
			} else if (hasEnoughPremium()) {
				// execute anyway because of may having enough premium
				if(itemDefinition.RandomResults != null) {
					OnUseRandomItem(buy: true);
				} else {
					MelnoviaMain.Instance.DataManager.ExecuteTransaction(ItemName, true);
				}
			} else {
				openIAPShop();
			}
		}

		public void OnUseItemX3() {
			// Random-result items cannot be used in threes here and are ignored silently.
			if(itemDefinition.RandomResults != null) {
				//==  not supported
				return;
			}

			// Needs at least three owned items; with one or two it falls back to buying all three
			// with premium.
			if (ItemCount > 2) {
				// we already have the item, execute without cost
				MelnoviaMain.Instance.DataManager.ExecuteTransaction(ItemName, false, amount: 3);
			} else if (hasEnoughPremium(3)) {
				// execute anyway because of may having enough premium
				MelnoviaMain.Instance.DataManager.ExecuteTransaction(ItemName, true, amount: 3);
			} else {
				openIAPShop();
			}
		}


		//== For a RandomResult we could execute a TransactionDefinition by referencing the TransactionResults we have in ItemDefinition.
		public void OnUseRandomItem(bool buy) {
			// one possibility to execute a transaction for a random result
			MelnoviaMain.Instance.DataManager.ExecuteTransactionAsync("RandomLoot", buy, true, result => {
				// A null result means no reward was built, so nothing is logged per item.
				if (result == null) {
					//!! building an aggregated reward was not possible. Transaction.Cost not fulfilled or "Reward" item has no TransactionResults
					Debug.LogWarning("RandomLoot Roll failed!");
				} else {
					//== log random results 
					for (int i = 0; i < result.Length; ++i) {
						var r = result[i];
						Debug.Log("RandomLoot rolled " + r.Amount + " " + r.Type);
					}
				}
			});
		}
	}
}
