/*
 * Builds the job list screen by loading its XAML layout, which the XamlCompilation attribute has
 * compiled ahead of time.
 */
using NodaTime;
using RapidServiceRequest.Interfaces;
using RapidServiceRequest.Models;
using RapidServiceRequest.Models.Messages;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Services;
using RapidServiceRequest.ViewModels;
using RapidServiceRequest.Views.WorkRequests.Dialogs;
using RapidServiceRequest.Xam.Droid.Custom_Controls;
using Telerik.XamarinForms.Primitives;
using Telerik.XamarinForms.Primitives.Layouts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.WorkRequests
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class JobListView : RSRScreenContentView
  {
    public JobListView()
    {
      // This creates the XAML-declared elements and fills their named fields, so any code that
      // touches those elements must run after this call.
      InitializeComponent();
    }
  }
}
