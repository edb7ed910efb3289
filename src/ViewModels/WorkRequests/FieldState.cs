/*
 * Display state of a work request field: enabled, disabled or in error.
 */
namespace RapidServiceRequest.ViewModels.WorkRequests
{
    public enum FieldState
    {
        Enabled,
        Disabled,
        Error
    }
}
