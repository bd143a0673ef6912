// Stand-in for the store's billing (IAPManager over OnePF's OpenIAB). No payment can be made here:
// every purchase fails as the store's would. Only a test's own call to MakeOwned gives the account
// a product; buying it then delivers it once, and after that the store says it is already owned.
using System;
using System.Collections.Generic;
using OnePF;
using UnityEngine;

namespace OnePF
{
	public class Purchase
	{
		public string Sku, OrderId;
		public override string ToString() => Sku + " " + OrderId;
	}

	public static class OpenIAB
	{
		public static void consumeProduct(Purchase purchase) => Debug.Log("IAP: consumed " + purchase);
	}
}

public class IAPManager : MonoBehaviour
{
	public string selectedSku;
	readonly HashSet<string> owned = new HashSet<string>();
	readonly Dictionary<string, Purchase> delivered = new Dictionary<string, Purchase>();

	public void MakeOwned(string sku) => owned.Add(sku);

	public Purchase GetPurchase(string sku) => delivered.TryGetValue(sku, out var p) ? p : null;

	public void purchaseSubscription(string sku, Action<Purchase> onSuccess, Action<int, string> onFailure) => purchaseProduct(sku, onSuccess, onFailure);

	public void purchaseProduct(string sku, Action<Purchase> onSuccess, Action<int, string> onFailure)
	{
		selectedSku = sku;
		if (delivered.ContainsKey(sku)) onFailure(7, "Item Already Owned");
		else if (!owned.Contains(sku)) onFailure(6, "Payment declined: no payment method on this device");
		else onSuccess(delivered[sku] = new Purchase { Sku = sku, OrderId = "order-" + delivered.Count });
	}
}
