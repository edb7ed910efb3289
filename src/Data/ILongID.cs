/*
 * Exposes a 64-bit ID, the long counterpart of IID.
 */
namespace RapidServiceRequest.Data
{
    public interface ILongID
    {
        long ID { get; }
    }
}
