/*
 * Connects the game to the Android in-app billing plugin. Awake clears the plugin's event
 * listeners, subscribes to the purchase, consume and setup-finished events, and sends a product
 * list request to the game server. SetupProductList registers ids and loads the store; when setup
 * succeeds, product details are fetched, and once they arrive every purchase still in the plugin's
 * inventory is sent to the server for verification. A purchase locks game input and shows the
 * network dialog. After a successful store purchase the server verifies it and returns new gold
 * and key balances, the SKU is consumed, and the consume event unlocks input and closes the
 * dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnionAssets.FLE;
using UnityEngine;

namespace Pelrania
{
    public class AndroidBillingService : BillingService
    {
        /// <summary>
        /// Platform is set when the component is created, before Awake runs.
        /// </summary>
        AndroidBillingService()
        {
            Platform = "android";
        }

        void Awake()
        {
            // Clearing first leaves only the handlers registered below, so events are not
            // delivered to listeners added earlier.
            AndroidInAppPurchaseManager.instance.clearEvents();
            AndroidInAppPurchaseManager.instance.addEventListener("on_product_purchased", OnProductPurchased);
            AndroidInAppPurchaseManager.instance.addEventListener("on_product_consumed", OnProductConsumed);
            AndroidInAppPurchaseManager.instance.addEventListener("on_billing_setup_finished", OnBillingConnected);
            NetRequest request = NetRequestFactory.BuildGetProductListRequest(string.Empty, string.Empty);
            NetServiceLocator.GetService().SendRequest(request);
        }

        public override void Purchase(string sku)
        {
            AndroidInAppPurchaseManager.instance.purchase(sku);
            // Input stays locked and the network dialog stays open until OnProductConsumed or
            // OnPurchaseFailed undoes both.
            GameMain.SetOperate(false);
            NetServiceLocator.GetService().StartNetDialog();
        }

        public override void Cancel(string sku)
        {
        }

        private void Consume(string sku)
        {
            AndroidInAppPurchaseManager.instance.consume(sku);
            // num stays 0 when the micro-unit price does not parse. Integer division turns micros
            // into whole price units and drops the fraction: 1990000 becomes 1, and 990000 becomes
            // 0.
            int num =0;
            int.TryParse(AndroidInAppPurchaseManager.instance.inventory.GetProductDetails(sku).priceAmountMicros, out num);
            eeafPlugin.CPA(GameConst.EEAFId, "4", GameSave.PlayerID != null ? GameSave.PlayerID : string.Empty, (num/1000000).ToString());
        }

        public override List<string> GetProductList()
        {
            // Products are ordered by product type first and then by ascending price in micro
            // units. Within one type, for example, a 990000 SKU comes before a 4990000 one.
            var products = AndroidInAppPurchaseManager.instance.inventory.products
                .Select(x => x.SKU)
                .OrderBy(x => GetProductType(x))
                .ThenBy(x => long.Parse(AndroidInAppPurchaseManager.instance.inventory.GetProductDetails(x).priceAmountMicros));
            return products.ToList();
        }

        public override void SetupProductList(ICollection ids)
        {
            foreach (string id in ids)
            {
                AndroidInAppPurchaseManager.instance.addProduct(id);
            }
            AndroidInAppPurchaseManager.instance.loadStore();
        }

        public override string GetProductName(string sku)
        {
            // Falls back to the SKU itself when the plugin has no details for it. The name shown
            // is the store's description field.
            return AndroidInAppPurchaseManager.instance.inventory.GetProductDetails(sku) != null ? AndroidInAppPurchaseManager.instance.inventory.GetProductDetails(sku).description : sku;
        }

        public override string GetProductPrice(string sku)
        {
            // Returns the store's already formatted price string unchanged.
            return AndroidInAppPurchaseManager.instance.inventory.GetProductDetails(sku).price;
        }

        protected override void OnProcessingPurchasedProduct(object obj)
        {
            // The object is treated as a Google purchase record, and the base hook runs before
            // server verification starts.
            GooglePurchaseTemplate purchase = obj as GooglePurchaseTemplate;
            base.OnProcessingPurchasedProduct(obj);
            VerifyPurchaseWithServer(purchase);
        }

        protected override void OnProductPurchased(CEvent e)
        {
            BillingResult result = e.data as BillingResult;

            // Only a successful result goes on to verification. Responses 1 and -1005 only unlock
            // input, with no dialog. Response 2 also shows a no-connection dialog, and any other
            // code shows a purchase-failed dialog that includes the code.
            if (result.isSuccess)
            {
                OnProcessingPurchasedProduct(result.purchase);
            }
            else if (result.response == 1 || result.response == -1005)
            {
                OnPurchaseFailed(e);
            }
            else if (result.response == 2)
            {
                OnPurchaseFailed(e);
                CreateBillingDialog(NetErrorMessage.NoNetConnection);
            }
            else
            {
                OnPurchaseFailed(e);
                CreateBillingDialog(NetErrorMessage.PurchaseFailed, new List<string>(){ result.response.ToString() });
            }

            // Every result is logged, in green on success and in red on failure.
            LogBillingResponse("Purchase response", result.response + " " + result.message, result.isSuccess);
        }

        protected void OnProductConsumed(CEvent e)
        {
            BillingResult result = e.data as BillingResult;
            // Input and the network dialog are restored whatever the result, because this event
            // ends the flow started by Purchase. A success needs nothing more here, since the
            // verification callback has already applied the balances.
            GameMain.SetOperate(true);
            NetServiceLocator.GetService().EndNetDialog();

            if (result.isSuccess)
            {
                
            }
            else if (result.response == 2)
            {
                CreateBillingDialog(NetErrorMessage.NoNetConnection);
            }
            else
            {
                CreateBillingDialog(NetErrorMessage.PurchaseFailed, new List<string>(){ result.response.ToString() });
            }
            LogBillingResponse("Consume response", result.response + " " + result.message, result.isSuccess);
        }

        protected override void OnBillingConnected(CEvent e)
        {
            BillingResult result = e.data as BillingResult;
            // The listener is removed so this handler runs once per setup. Detail retrieval is
            // requested only after a successful connection.
            AndroidInAppPurchaseManager.instance.removeEventListener("on_billing_setup_finished", OnBillingConnected);

            if (result.isSuccess)
            {
                AndroidInAppPurchaseManager.instance.addEventListener("on_retrieve_produc_finished", OnRetriveProductsFinised);
                AndroidInAppPurchaseManager.instance.retrieveProducDetails();
            }
            LogBillingResponse("Connection response", result.response + " " + result.message, result.isSuccess);
        }

        protected override void OnRetriveProductsFinised(CEvent e)
        {
            BillingResult result = e.data as BillingResult;
            // This handler also runs once. A successful retrieval triggers UpdateStoreData, while
            // a failure shows a dialog and leaves stored purchases unverified.
            AndroidInAppPurchaseManager.instance.removeEventListener("on_retrieve_produc_finished", OnRetriveProductsFinised);

            if (result.isSuccess)
            {
                UpdateStoreData();
            }
            else if (result.response == 2)
            {
                CreateBillingDialog(NetErrorMessage.NoNetConnection);
            }
            else
            {
                CreateBillingDialog(NetErrorMessage.RetrieveProductsFailed, new List<string>(){ result.response.ToString() });
            }
            LogBillingResponse("Retrieve products response", result.response + " " + result.message, result.isSuccess);
        }

        protected override void UpdateStoreData()
        {
            // The loop works on a copied list, so changes to the inventory's purchase list while
            // requests go out do not affect it.
            foreach (var purchase in AndroidInAppPurchaseManager.instance.inventory.purchases.ToList())
            {
                VerifyPurchaseWithServer(purchase);
            }
        }

        protected void VerifyPurchaseWithServer(GooglePurchaseTemplate purchase)
        {
            // The purchase's original JSON goes to the server. On success the SKU is consumed, and
            // the server's gold and keys replace the local balances.
            NetRequest request = NetRequestFactory.BuildConsumePurchaseRequest(purchase.originalJson);
            request.Callback += delegate(IDictionary<string, object> response)
            {
                this.Consume(purchase.SKU);
                this.UpdateGoldAndKeys(int.Parse(response["gold"].ToString()), int.Parse(response["keys"].ToString()));
            };
            request.ErrorCallback += delegate(IDictionary<string, object> response)
            {
                // A 400 status whose error is PurchaseTokenAlreadyRegistered still consumes the
                // SKU, because the server already holds that token. Any other error leaves the
                // purchase unconsumed in the plugin inventory.
                if (int.Parse(response["status"].ToString()) == 400)
                {
                    var error = NetErrorMessage.GetError((response["error"] as Dictionary<string, object>)["msgID"].ToString());

                    if (error.Equals(NetErrorMessage.PurchaseTokenAlreadyRegistered))
                    {
                        this.Consume(purchase.SKU);
                    }
                }
            };
            NetServiceLocator.GetService().SendRequest(request);
        }
    }
}
