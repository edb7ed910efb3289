/*
 * Dialog view model offering two ways to get support. One dials the support number from resources.
 * The other launches a remote-support app and falls back to its store page. Its dialog result
 * defaults to false.
 */
using Newtonsoft.Json;
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Threading.Tasks;
using RapidServiceRequest.Views.Controls;
using System;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.ViewModels.Dialogs;

namespace RapidServiceRequest.ViewModels.Profile
{
    public class RequestSupportViewModel : BaseDialogViewModel<bool>
    {
		public RequestSupportViewModel(AppData appData) : base(appData)
		{
			Title = AppResources.RequestSupportTitle;

            CallSupportCommand = new Command(() =>
			{
				CallSupport();
			});
            LaunchQuickSupportCommand = new Command(async () =>
            {
                await LaunchQuickSupport();
            });
        }

		protected override bool DefaultResult => false;
		public Command CallSupportCommand { get; set; }
        public Command LaunchQuickSupportCommand { get; set; }

		public void CallSupport()
		{
			// The number comes from the localized resources, so it can differ per language.
			PhoneDialer.Open(AppResources.SupportPhoneNumber);
		}

        /// <summary>
        /// Tries the custom URI scheme through the platform IAppLauncher first. If that reports no
        /// launch, it opens the store link only when the system says it can handle it; otherwise it
        /// does nothing.
        /// </summary>
        public async Task LaunchQuickSupport()
        {
            var appLauncher = DependencyService.Get<IAppLauncher>();
            if (await appLauncher.LaunchApp("tvsqcustomer1://"))
            {
                return;
            }
            if (await Launcher.CanOpenAsync("market://details?id=com.teamviewer.quicksupport.market"))
            {
                await Launcher.OpenAsync("market://details?id=com.teamviewer.quicksupport.market");
            }
        }
    }
}
