/*
 * Contract to open auto-suggest for a work request field, saying whether manual input and an empty
 * selection are allowed.
 */
using RapidServiceRequest.ViewModels.WorkRequests;

namespace RapidServiceRequest.Views.WorkRequests
{
    public interface IWorkRequestFieldNavigate
    {
        void NavigateToAutoSuggest(WorkRequestFieldListSelection field, bool allowManualInput, bool allowEmptySelection);
    }
}
