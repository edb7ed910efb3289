/*
 * Untyped, indexed read access to a collection's items and count.
 */
namespace RapidServiceRequest.Common
{
    public interface IRangeEnabledObservableCollection
    {
        object GetItem(int index);

        int Count { get; }
    }
}
