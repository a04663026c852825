/*
 * Connects the game to the iOS in-app purchase plugin. Awake subscribes to the
 * transaction-complete and store-initialized events and requests the product list from the game
 * server. SetupProductList takes a dictionary from currency code to product ids, registers every
 * id and loads the store. When the store initializes, the first product's currency selects which
 * id list to keep, the other ids are removed, and that currency sets the symbol and decimal places
 * used for price text. A completed transaction sends its receipt to the server, whose reply
 * supplies the new gold and key balances and unlocks input.
 */
using System.Collections;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnionAssets.FLE;
using UnityEngine;

namespace Pelrania
{
    public class IOSBillingService : BillingService
    {
        /// <summary>
        /// Maps a currency code to a list of product ids. SetupProductList sets it, and
        /// OnBillingConnected reads it when the store initializes.
        /// </summary>
        private IDictionary productMap;
        /// <summary>
        /// These defaults format price text until a store currency present in productMap is found.
        /// </summary>
        private string currencyCode = "USD";
        private string currencySymbol = "$";
        private int decimalPlaces = 2;

        IOSBillingService()
        {
            Platform = "ios";
        }

        void Awake()
        {
            IOSInAppPurchaseManager.instance.clearEvents();
            IOSInAppPurchaseManager.instance.addEventListener("transaction_complete", OnProductPurchased);
            IOSInAppPurchaseManager.instance.addEventListener("store_kit_initialized", OnBillingConnected);
            NetRequest request = NetRequestFactory.BuildGetProductListRequest(string.Empty, string.Empty);
            NetServiceLocator.GetService().SendRequest(request);
        }

        public override void Purchase(string sku)
        {
            // Input is locked and the network dialog shown until the purchase is processed or
            // fails.
            IOSInAppPurchaseManager.instance.buyProduct(sku);
            GameMain.SetOperate(false);
            NetServiceLocator.GetService().StartNetDialog();
        }

        public override void Cancel(string sku)
        {
        }

        public override List<string> GetProductList()
        {
            // Products are ordered by product type and then by ascending numeric price.
            var products = IOSInAppPurchaseManager.instance.products
                .Select(x => x.id)
                .OrderBy(x => GetProductType(x))
                .ThenBy(x => decimal.Parse(IOSInAppPurchaseManager.instance.GetProductById(x).price));
            return products.ToList();
        }

        public override void SetupProductList(ICollection ids)
        {
            // The argument must be a dictionary whose values are lists of ids. Ids under every
            // currency are added here, and unmatched ones are pruned later in OnBillingConnected.
            productMap = ids as IDictionary;
            if (productMap.Count > 0)
            {
                foreach (object id in productMap.Keys)
                {
                    IList productIds = productMap[id] as IList;
                    foreach(object productId in productIds)
                    {
                        IOSInAppPurchaseManager.instance.addProductId(productId.ToString());
                    }
                }
            }

            IOSInAppPurchaseManager.instance.loadStore();
        }

        public override string GetProductName(string sku)
        {
            return IOSInAppPurchaseManager.instance.GetProductById(sku).title;
        }

        public override string GetProductPrice(string sku)
        {
            // Formatting starts from the invariant culture and applies this service's symbol and
            // decimal places. For example, a price of "1.99" with "$" and 2 places gives "$1.99",
            // and "120" with "￥" and 0 places gives "￥120".
            var regionFormat = CultureInfo.InvariantCulture;
            var fmt = (NumberFormatInfo)regionFormat.NumberFormat.Clone();
            fmt.CurrencySymbol = this.currencySymbol;
            fmt.CurrencyDecimalDigits = this.decimalPlaces;

            return decimal.Parse(IOSInAppPurchaseManager.instance.GetProductById(sku).price).ToString("C", fmt);
        }

        protected override void OnProcessingPurchasedProduct(object obj)
        {
            base.OnProcessingPurchasedProduct(obj);
            // Unlike Android there is no consume step, so input and the network dialog are
            // restored here.
            GameMain.SetOperate(true);
            NetServiceLocator.GetService().EndNetDialog();
        }

        protected override void OnProductPurchased(CEvent e)
        {
            IOSStoreKitResponse result = e.data as IOSStoreKitResponse;
            // Any state other than failed or deferred is sent to the server as a receipt. Balances
            // are applied only in the server's success callback.
            if (result.state != InAppPurchaseState.Failed && result.state != InAppPurchaseState.Deferred)
            {
                NetRequest request = NetRequestFactory.BuildProcessPurchaseRequest(result.receipt);
                request.Callback += delegate(IDictionary<string, object> response)
                {
                    this.OnProcessingPurchasedProduct(result);
                    this.UpdateGoldAndKeys(int.Parse(response["gold"].ToString()), int.Parse(response["keys"].ToString()));
                };
                NetServiceLocator.GetService().SendRequest(request);
                LogBillingResponse("Purchase response", result.productIdentifier);
            }
            else
            {
                this.OnPurchaseFailed(e);
            }
        }

        protected override void OnPurchaseFailed(CEvent e)
        {
            base.OnPurchaseFailed(e);
            IOSStoreKitResponse result = e.data as IOSStoreKitResponse;
            LogBillingResponse("Purchase failed", result.error.description, false);
        }

        protected override void OnBillingConnected(CEvent e)
        {
            IOSInAppPurchaseManager.instance.removeEventListener("store_kit_initialized", OnBillingConnected);
            LogBillingResponse("Connection response", string.Empty);

            if (IOSInAppPurchaseManager.instance.products.Count > 0)
            {
                // These locals shadow the fields, and the fields change only when the code is a
                // key of productMap. For example, with productMap {"USD": [a, b], "JPY": [c]} and
                // a store reporting jpy, the code becomes "JPY", the half-width yen sign is
                // swapped for the full-width one, decimals drop to 0, and a and b are later
                // removed.
                string currencyCode = IOSInAppPurchaseManager.instance.products[0].currencyCode.ToUpper();
                string currencySymbol = IOSInAppPurchaseManager.instance.products[0].currencySymbol;

                if (productMap.Contains(currencyCode))
                {
                    this.currencyCode = currencyCode;
                    this.currencySymbol = currencySymbol;
                    if (this.currencySymbol == "¥")
                    {
                        this.currencySymbol = "￥";
                    }
                    if (this.currencyCode.ToLower() == "jpy")
                    {
                        this.decimalPlaces = 0;
                    }
                }

                // Ids under other currencies are removed unless they also appear in the selected
                // currency's list. If the store currency is missing from productMap, the field's
                // current code, "USD" by default, is used. If that key is missing too, every id
                // under every key is removed.
                foreach (object key in productMap.Keys)
                {
                    if (key.ToString() != this.currencyCode)
                    {
                        IList productIds = productMap[key] as IList;
                        foreach(object id in productIds)
                        {
                            if (!productMap.Contains(this.currencyCode) || 
                                !(productMap[this.currencyCode] as IList).Contains(id.ToString()))
                            {
                                IOSInAppPurchaseManager.instance.removeProductId(id.ToString());
                            }
                        }
                    }
                }

                // A warning is logged when pruning leaves no products.
                if (IOSInAppPurchaseManager.instance.products.Count <= 0)
                {
                    Debug.LogWarning("No matching currency code found; all products removed!");
                }
            }
            else
            {
                Debug.Log("No products in IAP manager");
            }
        }
    }
}
