using RapidServiceRequest.ViewModels.WorkRequests;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.WorkRequests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkRequestWizardDetailsTabView : RSRScreenContentView
    {
    }
}
