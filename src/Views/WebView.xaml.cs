/*
 * A screen that displays a document in a web view. PreShown takes the header title and icon from a
 * ShowWebViewUICommand. OnShown sets the header to back plus profile actions, then loads the
 * command's path. On Android the path is URL-encoded and passed as the file parameter to a pdf.js
 * viewer page bundled as an app asset. On other platforms the path is the source itself. Other
 * command types leave the title, icon and source unchanged.
 */
using System.Net;

using Xamarin.Forms;

using RapidServiceRequest.Common;
using RapidServiceRequest.Extensions;

namespace RapidServiceRequest.Views
{
    public partial class WebView : RSRScreenContentView
    {
        /// <summary>
        /// These stay null until PreShown receives a ShowWebViewUICommand.
        /// </summary>
        string title = null;
        string icon = null;

        public override string HeaderLabel
        {
            get
            {
                return title;
            }
        }

        public override string HeaderIcon
        {
            get
            {
                return icon;
            }
        }

        public WebView()
        {
            InitializeComponent();
        }

        public override void PreShown(object sender, UICommand arg)
        {
            base.PreShown(sender, arg);
            if (arg is ShowWebViewUICommand)
            {
                title = ((ShowWebViewUICommand)arg).Title;
                icon = ((ShowWebViewUICommand)arg).Icon;
            }
        }

        public override void OnShown(object sender, UICommand arg)
        {
            base.OnShown(sender, arg);
            SetHeaderFlags(UIHeaderFlags.BackPrevious, UIHeaderFlags.ActionProfile);

            if (arg is ShowWebViewUICommand)
            {
                if(Device.RuntimePlatform == Device.Android)
                {
                    // Encoding keeps the whole path one query value even when it contains
                    // characters such as / or &.
                    webView.Source = "file:///android_asset/pdfjs/web/viewer.html?file=" + WebUtility.UrlEncode(((ShowWebViewUICommand)arg).Path);
                }
                else
                {
                    webView.Source = ((ShowWebViewUICommand)arg).Path;
                }
            }
        }

        #region Header Content actions
        public override void BackCommandReceived(CommandRouteArg arg)
        {
            // The tap counts as handled only if a backward context existed. Otherwise it stays
            // unhandled for the enclosing view.
            arg.Handled = NavigateBackwards(this);
        }
       
        #endregion
    }
}
