/*
 * Chooses a display template for each list item from the item's type and, for jobs, from the job's
 * request status text, using four templates assigned through the public properties.
 */
using Rg.Plugins.Popup.Services;

using RapidServiceRequest.ViewModels.WorkRequests;


using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Jobsites
{
    public class JobsiteJobTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ActiveTemplate
        {
            get; set;
        }

        public DataTemplate UpcomingTemplate
        {
            get; set;
        }

        public DataTemplate FinishedTemplate
        {
            get; set;
        }

        public DataTemplate PendingTemplate
        {
            get; set;
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is JobViewModel viewModel)
            {
                // Statuses are matched as exact, case-sensitive strings; any other status skips
                // every case and falls to the final null.
                switch (viewModel.Job.RequestStatus)
                {
                    case "Active":
                        return ActiveTemplate;
                    case "Upcoming":
                        return UpcomingTemplate;
                    // A "Completed" status is shown with FinishedTemplate, so the status text and
                    // the property name differ.
                    case "Completed":
                        return FinishedTemplate;
                }
            }
            else if (item is PendingRequestViewModel)
            {
                return PendingTemplate;
            }

            // Reached for unmatched job statuses and for any item that is neither view model type.
            return null;
        }
    }
}
