/*
 * Payments screen that supplies its header icon and localized label, sets its header flags each
 * time it is shown, and turns back commands into backward navigation.
 */
using RapidServiceRequest.Common;

namespace RapidServiceRequest.Views.Payments
{
    public partial class PaymentsView : RSRScreenContentView
    {
        public override string HeaderIcon => "payment";
        public override string HeaderLabel => Resx.AppResources.Payments;

        public PaymentsView()
        {
            InitializeComponent();
        }

        public override void OnShown(object sender, UICommand arg)
        {
            base.OnShown(sender, arg);

            SetHeaderFlags(UIHeaderFlags.BackNone, UIHeaderFlags.ActionProfile);
        }

        public override void BackCommandReceived(CommandRouteArg arg)
        {
            // Handled takes the result of NavigateBackwards, so a failed backward navigation
            // leaves the command unhandled.
            arg.Handled = NavigateBackwards(this);
        }
    }
}
