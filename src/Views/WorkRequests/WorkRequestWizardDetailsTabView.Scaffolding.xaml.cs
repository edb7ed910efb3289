/*
 * Supplies code-behind for a compiled XAML view whose screen lifecycle overrides do nothing, apart
 * from rotation, which it hands to the base class. The constructor loads the XAML, then links
 * control handlers, and that override attaches none.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.WorkRequests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkRequestWizardDetailsTabView : RSRScreenContentView
    {

        #region . . .  Scaffolding  . . .

        public override void InitializeRuntimeScreen() { }
        public override void ReLinkControlEvents() { }
        public override void SaveState() { }

        public override void RestoreEditorForDeviceConditions(bool RestoreState)
        {
            return;
        }

        public override void AdjustContentForRotation(int RotationDelta)
        {
            // Rotation is left to the base class, which is told to treat this view as square.
            base.RotateScreenElements(RotationDelta, XYRatioSize.Square);

        }

        #endregion

        #region . . .  Bootstrapping  . . .

        public WorkRequestWizardDetailsTabView()
        {
            InitializeComponent();
            // Runs after InitializeComponent so any handlers linked here can reach the controls it
            // creates.
            LinkControlEventHandlers();

            return;
        }

        #endregion

        #region . . .   Control Events Handlers  . . .

        public override void LinkControlEventHandlers()
        {
            return;
        }

        #endregion

    }

}
