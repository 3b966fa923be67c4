// Stand-in for the in-app billing SDK behind PlatformManager: products with the prices the app
// registers, shown as display strings; every purchase is refused and nothing is granted,
// restoring restores nothing. Only a test's own call may set AcceptPurchases to make it accept.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Billing
{
	public class Product
	{
		public string Id;
		public int PriceInCents;
		public string Currency = "USD";

		public string PriceString
		{
			get { return "$" + (PriceInCents / 100m).ToString("0.00", CultureInfo.InvariantCulture); }
		}
	}

	public static class Store
	{
		/// <summary>
		/// False: every purchase is refused. Set only by a test's own call.
		/// </summary>
		public static bool AcceptPurchases = false;

		static readonly Dictionary<string, Product> products = new Dictionary<string, Product>();

		public static bool Initialized { get; private set; }

		public static void Initialize()
		{
			Initialized = true;
			Debug.Log("[Billing] Initialized");
		}

		/// <summary>
		/// Adds a product to the catalog with its price, as the store console would list it.
		/// </summary>
		public static void AddProduct(Product product)
		{
			products[product.Id] = product;
		}

		/// <summary>
		/// The product, or null when it isn't in the catalog.
		/// </summary>
		public static Product GetProduct(string productId)
		{
			Product product;
			return productId != null && products.TryGetValue(productId, out product) ? product : null;
		}

		/// <summary>
		/// onDone(accepted, receiptOrError).
		/// </summary>
		public static void Purchase(string productId, Action<bool, string> onDone)
		{
			Product product = GetProduct(productId);
			if (product == null)
			{
				Debug.Log("[Billing] Purchase of unknown product " + productId + " refused");
				onDone(false, "Unknown product");
				return;
			}
			if (!AcceptPurchases)
			{
				Debug.Log("[Billing] Purchase of " + productId + " refused: not paid");
				onDone(false, "Payment declined");
				return;
			}
			Debug.Log("[Billing] Purchase of " + productId + " accepted (" + product.PriceString + ")");
			onDone(true, "receipt-" + productId);
		}

		/// <summary>
		/// onDone gets the product ids restored: none.
		/// </summary>
		public static void RestorePurchases(Action<List<string>> onDone)
		{
			Debug.Log("[Billing] RestorePurchases: nothing to restore");
			onDone(new List<string>());
		}
	}
}
