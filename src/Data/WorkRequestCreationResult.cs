/*
 * Outcomes of creating a work request, from NoNetwork to Success.
 */
namespace RapidServiceRequest.Data
{
    public enum WorkRequestCreationResult
    {
        NoNetwork, SendError, ServerError, DbError, Success
    }
}
