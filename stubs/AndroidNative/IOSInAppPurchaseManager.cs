// Stand-in for the native plug-in's iOS StoreKit billing (IOSInAppPurchaseManager and its product/response types): the store answers unpaid.
using System;
using System.Collections.Generic;

public class IOSInAppPurchaseManager : SA_Singleton<IOSInAppPurchaseManager>
{
	// Whether a purchase goes through: unpaid unless a test sets IOSInAppPurchaseManager.instance.Paid = true (for that run).
	public bool Paid;

	public List<IOSProductTemplate> products = new List<IOSProductTemplate>();
	readonly List<string> ids_ = new List<string>();

	public void addProductId(string id) { if (!ids_.Contains(id)) ids_.Add(id); }
	public void removeProductId(string id) { ids_.Remove(id); products.RemoveAll(p => p.id == id); }
	public IOSProductTemplate GetProductById(string id) { return products.Find(p => p.id == id); }

	public void loadStore()
	{
		Answer(() => {
			// each product the game added, named by its id (the store holds no names or prices of its own)
			products = ids_.ConvertAll(i => new IOSProductTemplate { id = i, title = i, price = "0" });
			dispatch("store_kit_initialized");
		});
	}

	public void buyProduct(string id)
	{
		var r = new IOSStoreKitResponse { productIdentifier = id, state = InAppPurchaseState.Failed };
		if (Paid) {
			r.state = InAppPurchaseState.Purchased;
			r.receipt = Guid.NewGuid().ToString("N");
		} else {
			r.error.description = "Store unavailable";
		}
		Answer("transaction_complete", r);
	}
}

public class IOSProductTemplate
{
	public string id;
	public string title;
	public string price;
	public string currencyCode;
	public string currencySymbol;
}

public enum InAppPurchaseState { Purchased, Restored, Deferred, Failed }

public class IOSStoreKitError
{
	public string description = string.Empty;
}

public class IOSStoreKitResponse
{
	public string productIdentifier;
	public InAppPurchaseState state;
	public string receipt;
	public IOSStoreKitError error = new IOSStoreKitError();
}
