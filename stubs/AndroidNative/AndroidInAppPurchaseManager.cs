// Stand-in for the native plug-in's Google Play billing (AndroidInAppPurchaseManager and its inventory/result types): the store answers unpaid.
using System;
using System.Collections.Generic;

public class AndroidInAppPurchaseManager : SA_Singleton<AndroidInAppPurchaseManager>
{
	// The store's catalogue (empty unless a test fills it) and whether a purchase goes through (false unless a test sets it).
	public static List<GoogleProductTemplate> StoreProducts = new List<GoogleProductTemplate>();
	public static bool PurchasesSucceed;

	public AndroidInventory inventory = new AndroidInventory();
	readonly List<string> skus_ = new List<string>();

	public void addProduct(string sku) { skus_.Add(sku); }
	public void loadStore() { Answer("on_billing_setup_finished", new BillingResult(BillingResult.OK, "Setup successful.")); }

	public void retrieveProducDetails()
	{
		Answer(() => {
			inventory.products = StoreProducts.FindAll(p => skus_.Contains(p.SKU));
			dispatch("on_retrieve_produc_finished", new BillingResult(BillingResult.OK, "Inventory refresh done."));
		});
	}

	public void purchase(string sku)
	{
		if (!PurchasesSucceed) {
			Answer("on_product_purchased", new BillingResult(BillingResult.BILLING_UNAVAILABLE, "Billing service unavailable"));
			return;
		}
		var p = new GooglePurchaseTemplate { SKU = sku };
		p.originalJson = "{\"productId\":\"" + sku + "\",\"purchaseToken\":\"" + Guid.NewGuid().ToString("N") + "\",\"purchaseState\":0}";
		inventory.purchases.Add(p);
		Answer("on_product_purchased", new BillingResult(BillingResult.OK, "Success", p));
	}

	public void consume(string sku)
	{
		GooglePurchaseTemplate p = inventory.purchases.Find(x => x.SKU == sku);
		inventory.purchases.Remove(p);
		Answer("on_product_consumed", p != null ? new BillingResult(BillingResult.OK, "Success", p) : new BillingResult(BillingResult.ITEM_NOT_OWNED, "Item not owned"));
	}
}

public class AndroidInventory
{
	public List<GoogleProductTemplate> products = new List<GoogleProductTemplate>();
	public List<GooglePurchaseTemplate> purchases = new List<GooglePurchaseTemplate>();

	public GoogleProductTemplate GetProductDetails(string sku) { return products.Find(p => p.SKU == sku); }
}

public class GoogleProductTemplate
{
	public string SKU;
	public string price;
	public string priceAmountMicros;
	public string description;
}

public class GooglePurchaseTemplate
{
	public string SKU;
	public string originalJson;
}

public class BillingResult
{
	// Google Play billing response codes.
	public const int OK = 0, BILLING_UNAVAILABLE = 3, ITEM_NOT_OWNED = 8;

	public BillingResult(int response, string message, GooglePurchaseTemplate purchase = null) { this.response = response; this.message = message; this.purchase = purchase; }
	public int response { get; private set; }
	public string message { get; private set; }
	public GooglePurchaseTemplate purchase { get; private set; }
	public bool isSuccess { get { return response == OK; } }
}
