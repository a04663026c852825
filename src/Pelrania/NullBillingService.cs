/*
 * Fallback billing service that the locator returns when no platform service is registered.
 * Purchase, Cancel and SetupProductList do nothing, and queries return an empty list or empty
 * strings, with Platform set to "null".
 */
using System.Collections;
using System.Collections.Generic;

namespace Pelrania
{
    public class NullBillingService : BillingService
    {
        NullBillingService()
        {
            Platform = "null";
        }

        public override void Purchase(string sku)
        {
        }

        public override void Cancel(string sku)
        {
        }

        public override List<string> GetProductList()
        {
            return new List<string>();
        }

        public override void SetupProductList(ICollection ids)
        {
        }

        public override string GetProductName(string sku)
        {
            return string.Empty;
        }

        public override string GetProductPrice(string sku)
        {
            return string.Empty;
        }
    }
}
