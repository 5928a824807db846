// Stand-in for the Plugin.InAppBilling package (store purchases). There is no store here: the
// user has bought nothing, so the purchase list is always empty and a purchase never goes
// through. Nothing can change that.
namespace Plugin.InAppBilling;

public static class CrossInAppBilling
{
    public static IInAppBilling Current { get; } = new InAppBilling();
}

public enum ItemType
{
    InAppPurchase,
    Subscription
}

public class InAppBillingPurchase
{
    public string Id { get; set; }

    public string ProductId { get; set; }
}

public interface IInAppBilling
{
    Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);

    /// <summary>Returns the purchase made, or null when none was made.</summary>
    Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType);
}

internal class InAppBilling : IInAppBilling
{
    public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
    {
        return Task.FromResult(Enumerable.Empty<InAppBillingPurchase>());
    }

    public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
    {
        return Task.FromResult<InAppBillingPurchase>(null);
    }
}
