/*
 * Wraps a service outcome. IsSuccess carries Value. NotReady is neither success nor invalid and
 * means state or data was unavailable. Invalid sets InvalidRequest for a bad caller argument. Both
 * failures leave Value default.
 */
namespace CyneTra.AssetModule.SavedItems;

public sealed record SavedAssetItemResult<T>(
    bool IsSuccess,
    bool InvalidRequest,
    T? Value,
    string? Message)
{
    public static SavedAssetItemResult<T> Success(T value, string? message = null)
    {
        return new SavedAssetItemResult<T>(true, false, value, message);
    }

    public static SavedAssetItemResult<T> NotReady(string message)
    {
        return new SavedAssetItemResult<T>(false, false, default, message);
    }

    public static SavedAssetItemResult<T> Invalid(string message)
    {
        return new SavedAssetItemResult<T>(false, true, default, message);
    }
}
