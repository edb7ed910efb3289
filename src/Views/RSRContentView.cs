/*
 * A base view that passes UI commands up the visual tree and pushes layout notices down it.
 * SendCommand and the default ProcessCommand both hand the command to the nearest ancestor that
 * implements IUICommandProcess. A command therefore climbs until some override consumes it, or
 * until no such ancestor is left and it is dropped without error. Full-screen show and hide
 * requests go to the nearest IShowOnFullScreen ancestor in the same way. Safe-area insets and
 * orientation changes travel the other way, to IRSRContentView children.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RapidServiceRequest.Views
{
    public class RSRContentView : ContentView, IUICommandProcess, IRSRContentView, IDisposable
    {
        protected RSRApp App { get { return RSRApp.Instance; } }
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
            // The lookup starts from this view. If no ancestor handles commands, the command is
            // silently lost.
            var parent = this.GetParent<IUICommandProcess>();
            if (parent != null)
            {
                parent.ProcessCommand(sender, command);
            }
        }

        /// <summary>
        /// By default this only forwards upward. An override that handles some commands should call
        /// base for the rest, or they stop here.
        /// </summary>
        public virtual void ProcessCommand(object sender, UICommand command)
        {
            SendCommandInternal(sender, command);
        }

        public void ShowViewOnFullScreen(RSRScreenContentView sender, RSRScreenContentView control, UICommand command, bool keepPrevious = false)
        {
            this.GetParent<IShowOnFullScreen>()?.ShowOnFullScreen(sender, control, command, keepPrevious);
        }

        public void HideViewOnFullScreen(RSRScreenContentView sender, RSRScreenContentView control, UICommand sendToPreviousCommand = null)
        {
            this.GetParent<IShowOnFullScreen>()?.HideOnFullScreen(sender, control, sendToPreviousCommand);
        }

        public void HideAllViewsOnFullScreen(RSRScreenContentView sender)
        {
            this.GetParent<IShowOnFullScreen>()?.HideAllOnFullScreen(sender);
        }

        /// <summary>
        /// Empty by default. Subclasses that hold resources override it.
        /// </summary>
        public virtual void Dispose()
        {
            
        }

        public virtual void UpdateSafeAreaPaddingForIos(Thickness safeAreaInsets)
        {
            // Each child that keeps this default implementation repeats the call for its own
            // children, so the insets can reach nested views.
            this.GetChildren<IRSRContentView>().ForEach(p =>
            {
                p.UpdateSafeAreaPaddingForIos(safeAreaInsets);
            });
        }

        public virtual void OnOrientationChanged(Orientation orientation)
        {
            // Orientation is passed down the same way, from the page through every content view
            // that does not override this.
            this.GetChildren<IRSRContentView>().ForEach(p =>
            {
                p.OnOrientationChanged(orientation);
            });
        }
    }
}
