/*
 * A documents screen that supplies its header icon and localized title, sets its header to no back
 * button and a profile action when shown, and hands back commands to backward navigation.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Documnets
{
    public partial class DocumentsView : RSRScreenContentView
    {
        public override string HeaderIcon => "description";
        public override string HeaderLabel => AppResources.Documents;

        public DocumentsView() => InitializeComponent();

        public override void OnShown(object sender, UICommand arg)
        {
            base.OnShown(sender, arg);
            SetHeaderFlags(UIHeaderFlags.BackNone, UIHeaderFlags.ActionProfile);
        }

        /// <summary>
        /// Handled takes the result of NavigateBackwards, so the back command counts as handled
        /// only when that call returns true.
        /// </summary>
        public override void BackCommandReceived(CommandRouteArg arg) => arg.Handled = NavigateBackwards(this);
    }
}
