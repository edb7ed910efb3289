/*
 * A base for views that fill a screen area and drive the shared header. Header flags are stored
 * locally and copied to the nearest IHeaderAction ancestor. Header action taps and back taps route
 * downward. Each view first passes the argument to its ActiveContentView, and only if it is still
 * unhandled does the view call its own received hook, so the innermost active view gets the first
 * chance. Backward navigation goes through the nearest IShowFromViewContextMananger ancestor. The
 * two protected helpers ask an edit view model for confirmation before leaving.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.ViewModels;
using RapidServiceRequest.Views.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RapidServiceRequest.Views
{
    public class RSRScreenContentView : RSRContentView, IHeaderAction
    {
        /// <summary>
        /// This stays ActionNone until SetHeaderFlags changes it.
        /// </summary>
        UIHeaderFlags headerActionFlags = UIHeaderFlags.ActionNone;
        public virtual string HeaderIcon { get { return ""; } }
        public virtual IconFontType HeaderIconType { get { return IconFontType.Material; } }
        public virtual string HeaderLabel { get { return ""; } }
        public UIHeaderFlags HeaderFlags { get { return headerActionFlags; } }
        public virtual void SetHeaderFlags(params UIHeaderFlags[] flags)
        {
            // The flags are merged by Aggregate and stored before being pushed up, so HeaderFlags
            // reflects the last call even with no header ancestor.
            headerActionFlags = HeaderActionExtensions.Aggregate(flags);
            this.GetParent<IHeaderAction>()?.SetHeaderFlags(headerActionFlags);
        }
        public virtual void ReplaceHeaderFlag(UIHeaderFlags groupFlags, UIHeaderFlags newFlag)
        {
            headerActionFlags.ReplaceGroupFlag(groupFlags, newFlag);
            this.GetParent<IHeaderAction>()?.ReplaceHeaderFlag(groupFlags, newFlag);
        }

        /// <summary>
        /// This is the nested screen currently shown inside this one. When it is null, routing
        /// stops at this view.
        /// </summary>
        protected RSRScreenContentView ActiveContentView { get; set; }

        #region Header actions
        public virtual void RouteHeaderActionTapCommand(HeaderActionTapCommandArg arg)
        {
            // A null argument throws here, whereas the back route below makes one up.
            if (arg == null) throw new Exception("Invalid action mode");
            if (ActiveContentView != null)
            {
                ActiveContentView.RouteHeaderActionTapCommand(arg);
            }

            if (!arg.Handled)
            {
                HeaderActionTapCommandReceived(arg);
            }
        }

        public virtual void HeaderActionTapCommandReceived(HeaderActionTapCommandArg arg)
        {
            
        }

        public virtual void RouteHeaderBackTapCommand(CommandRouteArg arg = null)
        {
            // Back taps may come with no argument, so a fresh one is created to carry Handled
            // through the chain.
            if (arg == null) arg =  new CommandRouteArg();
            if (ActiveContentView != null)
            {
                ActiveContentView.RouteHeaderBackTapCommand(arg);
            }

            if (!arg.Handled)
            {
                BackCommandReceived(arg);
            }
        }

        public virtual void BackCommandReceived(CommandRouteArg arg)
        {
            
        }
       
        #endregion

        public virtual bool NavigateBackwards(object sender)
        {
            // The comparison with true turns a missing manager ancestor (null) into false.
            return this.GetParent<IShowFromViewContextMananger>()?.ShowBackwardsFromActiveContext(sender) == true;
        }

        public virtual bool NavigateToCallerContext(object sender)
        {
            return this.GetParent<IShowFromViewContextMananger>()?.ShowCallerContextFromActiveContext(sender) == true;
        }

        public virtual void PreShown(object sender, UICommand arg)
        {
            
        }
        public virtual void OnShown(object sender, UICommand arg)
        {
            
        }
        public virtual void OnHide()
        {
            // Hiding cascades to RSRScreenContentView children, so nested screens also get OnHide.
            this.GetChildren<RSRScreenContentView>().ForEach(p =>
            {
                p.OnHide();
            });
        }

        protected void ProcessBackCommandInternal(BaseEditViewModel viewModel, CommandRouteArg arg)
        {
            // Handled is set at once, so routing stops now even though the confirmation runs
            // later.
            arg.Handled = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                // A busy view model makes the tap do nothing, yet the tap stays consumed.
                if (viewModel.IsBusy) return;
                if(await viewModel.ConfirmBackCommand())
                {
                    NavigateBackwards(this);
                }
            });
        }

        protected void ProcessFullScreenBackCommandInternal(BaseEditViewModel viewModel, CommandRouteArg arg)
        {
            arg.Handled = true;
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (await viewModel.ConfirmBackCommand())
                {
                    // This view closes itself, passed as both sender and control, with no command
                    // sent to the previous view.
                    HideViewOnFullScreen(this, this);
                }
            });
        }

    }
}
