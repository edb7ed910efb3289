/*
 * Support screen content that supplies its header icon and label, sets its header to show no back
 * button and a profile action when shown, and passes back commands to backward navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Support
{
    using Common;
    using AR = RapidServiceRequest.Resx.AppResources;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupportView : RSRScreenContentView
    {
 #region Properties

        public override string HeaderIcon => "help";

        public override string HeaderLabel => AR.Support;

        #endregion
        #region Constructors

        public SupportView()
        {
            InitializeComponent();
        }

        #endregion
        #region Events

        public override void OnShown(object sender, UICommand arg)
        {
            base.OnShown(sender, arg);

            SetHeaderFlags(UIHeaderFlags.BackNone, UIHeaderFlags.ActionProfile);
        }

        #endregion
        #region Navigation

        public override void BackCommandReceived(CommandRouteArg arg)
        {
            // The back command counts as handled only when NavigateBackwards reports success, so
            // other handlers can still act when it returns false.
            arg.Handled = NavigateBackwards(this);
        }

        #endregion
    }
}
