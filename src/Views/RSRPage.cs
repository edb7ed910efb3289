/*
 * A base page for the app's screens. It detects orientation changes from size allocations, records
 * the orientation on the app and notifies IRSRContentView children. It reapplies iOS safe-area
 * insets when the page appears and after every size change. Back presses go to the app's
 * navigation service. UI commands from the page climb to the nearest IUICommandProcess ancestor,
 * as in RSRContentView. Overriding ProcessCommand here is where commands sent up by the page's
 * content views can be intercepted.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Extensions;

namespace RapidServiceRequest.Views
{
    public class RSRPage : ContentPage, IUICommandProcess
    {
        /// <summary>
        /// Holds the last allocated size. It starts at 0, so the first real allocation always
        /// counts as a change.
        /// </summary>
        double width = 0;
        double height = 0;
        protected RSRApp App { get { return RSRApp.Instance; } }
        protected INavigationService NavigationService { get { return App.NavigationService; } }
        protected AppData Data { get { return App.Data; } }

        public RSRPage()
        {
            
        }
      
        protected override bool OnBackButtonPressed()
        {
            // Handled only when there is a page to go back to, so the platform does not pop a
            // second one; on a root page its default back runs and leaves the app.
            var canGoBack = Navigation.NavigationStack.Count > 1;
            // GoBack is called even on a root page. The return value alone decides whether the
            // platform also acts.
            NavigationService.GoBack();
            return canGoBack;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The insets are applied on every appearance, so views shown again after navigation
            // get current padding.
            var safeAreaInsets = On<iOS>().SafeAreaInsets();
            UpdateSafeAreaPaddingForIos(safeAreaInsets);
        }
       
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Layout can report the same size many times, and this guard reacts only to real
            // changes. For example, 375x667 gives Portrait and a later 667x375 gives Landscape.
            // Equal width and height fall to Portrait.
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;
                //Device orientation changed
                if (width > height)
                {
                    OnOrientationChangedInternal(Orientation.Landscape);
                }
                else
                {
                    OnOrientationChangedInternal(Orientation.Portrait);
                }

                // The call is queued on the main thread, so it runs after this size callback
                // returns rather than inside it.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var safeAreaInsets = On<iOS>().SafeAreaInsets();
                    UpdateSafeAreaPaddingForIos(safeAreaInsets);
                });

            }
        }

        protected virtual void OnOrientationChanged(Orientation orientation)
        {
        }

        protected virtual void OnOrientationChangedInternal(Orientation orientation)
        {
            // The app-wide value is set before the page hook and children run, so they can read
            // App.Orientation.
            App.Orientation = orientation;
            OnOrientationChanged(orientation);
            this.GetChildren<IRSRContentView>().ForEach(p =>
            {
                p.OnOrientationChanged(orientation);
            });
        }

        protected virtual void UpdateSafeAreaPaddingForIos(Thickness safeAreaInsets)
        {
            // On other platforms children are never told, so safe-area padding starting from a
            // page only reaches views on iOS.
            if (Device.RuntimePlatform != Device.iOS) return;
            this.GetChildren<IRSRContentView>().ForEach(p =>
            {
                p.UpdateSafeAreaPaddingForIos(safeAreaInsets);
            });
        }

        #region UIActionProcess

        public void SendCommand(object sender, UICommandType commandType)
        {
            SendCommand(sender, new UICommand(commandType));
        }

        public void SendCommand(object sender, UICommand command)
        {
            SendCommandInternal(sender, command);
        }

        private void SendCommandInternal(object sender, UICommand command)
        {
            var parent = this.GetParent<IUICommandProcess>();
            if (parent != null)
            {
                parent.ProcessCommand(sender, command);
            }
        }

        /// <summary>
        /// Commands sent up by child views arrive here. By default they continue to this page's own
        /// ancestors.
        /// </summary>
        public virtual void ProcessCommand(object sender, UICommand command)
        {
            SendCommandInternal(sender, command);
        }
        #endregion
    }
}
