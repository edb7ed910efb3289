using Telerik.XamarinForms.DataControls.ListView;
using Xamarin.Forms;

namespace RapidServiceRequest.Views.WorkRequests
{
    public partial class JobListView : RSRScreenContentView
    {
    }
}
