/*
 * Exposes an integer ID; ILongID is the long counterpart.
 */
namespace RapidServiceRequest.Data
{
    public interface IID
    {
        int ID { get; }
    }
}
