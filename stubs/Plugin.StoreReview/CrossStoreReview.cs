// Stand-in for the Plugin.StoreReview package (the store's "rate this app" dialog):
// CrossStoreReview.Current.RequestReview. There is no store here, so a request completes
// without showing anything.
namespace Plugin.StoreReview;

public static class CrossStoreReview
{
    public static IStoreReview Current { get; } = new StoreReview();
}

public interface IStoreReview
{
    Task RequestReview(bool testMode);
}

internal class StoreReview : IStoreReview
{
    public Task RequestReview(bool testMode)
    {
        return Task.CompletedTask;
    }
}
