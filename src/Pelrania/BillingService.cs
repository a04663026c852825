/*
 * Abstract base for the platform billing components, attached to a Unity object. It keeps a table
 * of server-defined products keyed by id, declares the store operations each platform must supply,
 * and offers overridable event hooks. Shared helpers write new gold and key balances into the
 * inventory and refresh the current town sequence's list. Other helpers show a one-button error
 * dialog that locks input until it is closed, and log colored results. SKUs can be classified in
 * two ways: by name prefix through IsGold and IsKey, or by lookup in the products table through
 * IsProductType.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnionAssets.FLE;

namespace Pelrania
{
    public abstract class BillingService : MonoBehaviour
    {
        public string Platform { get; protected set; }

        protected Dictionary<string, BillingProduct> Products = new Dictionary<string, BillingProduct>();

        private void OnApplicationQuit()
        {
        }

        /// <summary>
        /// Each value of the dictionary must itself be a dictionary with "id", "type" and "value"
        /// entries; the outer keys are ignored. The type string is parsed by enum member name.
        /// Dictionary.Add throws if an id is already present, so calling this twice with
        /// overlapping ids fails.
        /// </summary>
        public void SetupProducts(IDictionary products)
        {
            foreach (var key in products.Keys)
            {
                var product = products[key] as IDictionary;
                var billingProduct = new BillingProduct(product["id"].ToString(),
                            (ProductType)Enum.Parse(typeof(ProductType), product["type"].ToString()),
                            int.Parse(product["value"].ToString()));
                Products.Add(billingProduct.ID, billingProduct);
            }
        }

        public ProductType GetProductType(string productId)
        {
            return BillingProduct.GetProductType(productId);
        }

        public abstract void Purchase(string sku);

        public abstract void Cancel(string sku);

        public abstract List<string> GetProductList();

        public abstract void SetupProductList(ICollection ids);

        public abstract string GetProductName(string sku);

        public abstract string GetProductPrice(string sku);

        protected virtual void OnProcessingPurchasedProduct(object obj)
        {
        }

        protected virtual void OnProductPurchased(CEvent e)
        {
        }

        /// <summary>
        /// Undoes the input lock and network dialog that Purchase started.
        /// </summary>
        protected virtual void OnPurchaseFailed(CEvent e)
        {
            GameMain.SetOperate(true);
            NetServiceLocator.GetService().EndNetDialog();
        }

        protected virtual void OnBillingConnected(CEvent e)
        {
        }

        protected virtual void OnRetriveProductsFinised(CEvent e)
        {
        }

        protected virtual void UpdateStoreData()
        {
        }

        protected virtual void LogBillingResponse(string title, string response, bool success = true)
        {
            string result = title + ": " + response;
            // For example, title "Purchase response" with response "0 OK" on success logs
            // "BILLING: <color=green>Purchase response: 0 OK</color>". Newlines are removed so the
            // entry stays on one line.
            solritor.Debug.Print("BILLING: " + (success ? "<color=green>" : "<color=red>") + result.Replace("\n", string.Empty) + "</color>");
        }

        protected void UpdateGold(int gold)
        {
            InventoryData.Inventory.Gold = gold;
            // The current sequence is cast to TownSeqObj, so these updates require the town
            // sequence to be active; otherwise the cast throws.
            TownSeqObj seq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
            seq.SetupInventoryList();
        }

        protected void UpdateKeys(int keys)
        {
            InventoryData.Inventory.ChestKey = keys;
            TownSeqObj seq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
            seq.SetupInventoryList();
        }

        protected void UpdateGoldAndKeys(int gold, int keys)
        {
            InventoryData.Inventory.Gold = gold;
            InventoryData.Inventory.ChestKey = keys;
            TownSeqObj seq = (TownSeqObj)SequenceMng.GetInstance().GetCurrentSequence();
            seq.SetupInventoryList();
        }

        protected void CreateBillingDialog(NetErrorMessage error, IList<string> presetText = null)
        {
            // Input is locked while the dialog is open. The close callback unlocks it and destroys
            // the dialog. presetText is passed through unchanged, and the platform services use it
            // to carry the response code.
            DialogWindow dialog = DialogWindowMng.GetInstance().CreateDialogWindow(0, "NetService");
            dialog.Async = true;
            dialog.SetFullWidth(false);
            GameMain.SetOperate(false);

            dialog.StartDialog(
                DialogWindow.DlgType.OK,
                error.TextName,
                null,
                null,
                presetText,
                string.Empty,
                string.Empty,
                0,
                0,
                true,
                true
            );
            dialog.Callback += delegate(DialogWindow.DlgResult result, DialogWindow window)
            {
                DialogWindowMng.GetInstance().DestroyDialogWindow(dialog);
                GameMain.SetOperate(true);
            };
            dialog.SetPos(Vector3.zero);
            dialog.SetTailAlign(DialogWindow.TailAlign.Center);
            dialog.SetTailDisp(false);
            dialog.SetForefront(true);
            dialog.SetTransparent(false);
            dialog.SetEnterType(DialogWindow.EnterType.None);
        }

        public static bool IsGold(string sku)
        {
            // The match ignores case, so a SKU made of the header followed by "Coins_500" counts
            // as gold. A null or empty SKU is never gold or a key.
            return !string.IsNullOrEmpty(sku) && sku.StartsWith(GameConst.BILLING_SKU_HEADER + "coins_", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsKey(string sku)
        {
            return !string.IsNullOrEmpty(sku) && sku.StartsWith(GameConst.BILLING_SKU_HEADER + "key_", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsProductType(string sku, ProductType productType)
        {
            if (string.IsNullOrEmpty(sku))
            {
                return false;
            }

            // The lookup uses the products table of whichever service the locator returns, so an
            // id that was never loaded through SetupProducts yields false.
            Dictionary<string, BillingProduct> products = BillingServiceLocator.GetService().Products;
            if (products.ContainsKey(sku))
            {
                return products[sku].Type == productType;
            }
            return false;
        }
    }
}
