/*
 * Kinds of UI commands, numbered from zero in declaration order; every member but
 * AutoSuggestResult is named Show-something.
 */
namespace RapidServiceRequest.Common
{
    public enum UICommandType
    {
        ShowHome = 0,
        ShowRequests,
        ShowEquipment,
        ShowJobsites,
        ShowProfile,
        ShowProfileEdit,
        ShowChangePassword,
        ShowServiceClientsList,
        ShowServiceClientDetail,
        ShowDocuments,
        ShowPayments,
        ShowSupport,
        ShowJobsiteDetail,
        ShowAddEditJobsite,
        ShowWebView,
        /// <summary>
        /// This is the type ShowTabCommand passes to its base constructor.
        /// </summary>
        ShowTab,
        ShowAutoSuggest,
        AutoSuggestResult,
        ShowEquipmentDetail,
        ShowWorkRequestWizard,
        ShowJobDetails,
        ShowCompletedJobDetails,
    }
}
