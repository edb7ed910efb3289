using RapidServiceRequest.PopUpContent.WorkRequests;
using RapidServiceRequest.Queuing;
using RapidServiceRequest.Resources;
using RapidServiceRequest.ViewModels.Base;
using RapidServiceRequest.ViewModels.Base.WorkRequests;
using RapidServiceRequest.ViewModels.WorkRequests;
using RapidServiceRequest.ViewModels.WorkRequests.WorkRequestWizard;
using RapidServiceRequest.Views.Base;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.WorkRequests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [Preserve(AllMembers = true)]
    public partial class WorkRequestWizardDetailsTabView : RSRScreenContentView
	{
	}
}
