// Stand-in for the native plug-in's Google Play billing (AndroidInAppPurchaseManager and its inventory/result types): the store answers unpaid.
using System;
using System.Collections.Generic;

public class AndroidInAppPurchaseManager : SA_Singleton<AndroidInAppPurchaseManager>
{
	// Whether a purchase goes through: unpaid unless a test sets AndroidInAppPurchaseManager.instance.Paid = true (for that run).
	public bool Paid;

	public AndroidInventory inventory = new AndroidInventory();
	readonly List<string> skus_ = new List<string>();

	public void addProduct(string sku) { if (!skus_.Contains(sku)) skus_.Add(sku); }
	public void loadStore() { Answer("on_billing_setup_finished", new BillingResult(BillingResult.OK, "Setup successful.")); }

	public void retrieveProducDetails()
	{
		Answer(() => {
			// the store lists each product the game added; it holds no names or prices of its own, so it names them by SKU
			inventory.products = skus_.ConvertAll(s => new GoogleProductTemplate { SKU = s, description = s, price = "-", priceAmountMicros = "0" });
			dispatch("on_retrieve_produc_finished", new BillingResult(BillingResult.OK, "Inventory refresh done."));
		});
	}

	public void purchase(string sku)
	{
		if (!Paid) {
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
