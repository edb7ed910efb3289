/*
 * Result of a flags update: success, with or without values to load.
 */
namespace RapidServiceRequest.ViewModels.WorkRequests
{
    public enum UpdateFlagsResult
    {
        SuccessAndNoActionNeeded,
        SuccessAndLoadValues
    }
}
