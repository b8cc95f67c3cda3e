// Stand-in for the Google Play in-app billing plugin (not the billing service): it answers unpaid.
// A query reports the account's purchases and the SKUs asked for; a purchase fails unless the account
// owns the product. Only a test's own call puts a product into the account. It makes and checks no key.
using System;
using System.Collections.Generic;

public class GooglePurchase {
	public enum GooglePurchaseState { Purchased, Canceled, Refunded }

	public string productId;
	public GooglePurchaseState purchaseState;
}

public class GoogleSkuInfo {
	public string productId;
}

public static class GoogleIABManager {
	public static Action billingSupportedEvent;
	public static Action<string> billingNotSupportedEvent;
	public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static Action<string> queryInventoryFailedEvent;
	public static Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static Action<GooglePurchase> purchaseSucceededEvent;
	public static Action<string> purchaseFailedEvent;
	public static Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static Action<string> consumePurchaseFailedEvent;

	// forgets every subscriber, as a new run of the program would
	public static void reset() {
		billingSupportedEvent = null;
		billingNotSupportedEvent = null;
		queryInventorySucceededEvent = null;
		queryInventoryFailedEvent = null;
		purchaseCompleteAwaitingVerificationEvent = null;
		purchaseSucceededEvent = null;
		purchaseFailedEvent = null;
		consumePurchaseSucceededEvent = null;
		consumePurchaseFailedEvent = null;
	}
}

public static class GoogleIAB {
	// what the account holds; empty (unpaid) unless a test puts a product in
	public static Dictionary<string, GooglePurchase.GooglePurchaseState> account = new Dictionary<string, GooglePurchase.GooglePurchaseState>();

	private static GooglePurchase purchase(string sku) {
		GooglePurchase p = new GooglePurchase();
		p.productId = sku;
		p.purchaseState = account[sku];
		return p;
	}

	public static void init(string publicKey) {
		if(GoogleIABManager.billingSupportedEvent != null) GoogleIABManager.billingSupportedEvent();
	}

	public static void queryInventory(string[] skus) {
		List<GooglePurchase> purchases = new List<GooglePurchase>();
		foreach(string sku in account.Keys) purchases.Add(purchase(sku));
		List<GoogleSkuInfo> infos = new List<GoogleSkuInfo>();
		foreach(string sku in skus) {
			GoogleSkuInfo info = new GoogleSkuInfo();
			info.productId = sku;
			infos.Add(info);
		}
		GoogleIABManager.queryInventorySucceededEvent(purchases, infos);
	}

	public static void purchaseProduct(string sku) {
		if(account.ContainsKey(sku) && account[sku] == GooglePurchase.GooglePurchaseState.Purchased) GoogleIABManager.purchaseSucceededEvent(purchase(sku));
		else GoogleIABManager.purchaseFailedEvent("purchase of " + sku + " not paid");
	}

	public static void consumeProduct(string sku) {
		if(!account.ContainsKey(sku)) {
			GoogleIABManager.consumePurchaseFailedEvent("product " + sku + " not owned");
			return;
		}
		GooglePurchase p = purchase(sku);
		account.Remove(sku);
		GoogleIABManager.consumePurchaseSucceededEvent(p);
	}
}
