/*
 * Pairs a product id with its type and value, all read-only from outside. GetProductType
 * classifies a SKU by name prefix alone through BillingService and returns Unknown when neither
 * the coin nor the key prefix matches.
 */
namespace Pelrania
{
    public class BillingProduct
    {
        public BillingProduct(string id, ProductType type, int value)
        {
            ID = id;
            Type = type;
            Value = value;
        }

        public string ID { get; private set; }
        public ProductType Type { get; private set; }
        public int Value { get; private set; }

        public static ProductType GetProductType(string productId)
        {
            if (BillingService.IsGold(productId))
            {
                return ProductType.Coins;
            }
            else if (BillingService.IsKey(productId))
            {
                return ProductType.Keys;
            }
            return ProductType.Unknown;
        }
    }
}
