/*
 * Shows one job's details and lets the user confirm the job or verify its location. OnShown takes
 * the job from a ShowJobDetailsCommand and stores it on the JobViewModel bound to the page. Both
 * tap handlers read and change that same job, then call NotifyUIChanges so the bindings refresh. A
 * shared isBusy flag stops one handler from starting while the other is running.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.ViewModels.WorkRequests;
using RapidServiceRequest.Views.Controls;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NodaTime.Text;
using System.Runtime.CompilerServices;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Services;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Models;

namespace RapidServiceRequest.Views.WorkRequests
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobDetailsView : RSRScreenContentView
    {
        private readonly JobViewModel viewModel;
        /// <summary>
        /// Set only after a handler's guards pass, and cleared in its finally block, so a handler
        /// that fails still releases it.
        /// </summary>
        private bool isBusy;

        public override string HeaderIcon => "playlist_add_check";
        public override string HeaderLabel => AppResources.Requests;

        public JobDetailsView()
        {
            InitializeComponent();

            BindingContext = viewModel = new JobViewModel();
        }

        public override void OnShown(object sender, UICommand arg)
        {
            base.OnShown(sender, arg);
            SetHeaderFlags(UIHeaderFlags.BackPrevious, UIHeaderFlags.ActionProfile);

            // Other commands keep the job that is already shown; only a ShowJobDetailsCommand
            // replaces it and recomputes whether the actions are visible.
            if (arg is ShowJobDetailsCommand c)
            {
                viewModel.Job = c.Job;
                ShowHideActionsContainer();
            }
        }

        public override void BackCommandReceived(CommandRouteArg arg)
        {
            arg.Handled = NavigateBackwards(this);
        }

        private async void ConfirmJobButton_Tapped(object sender, EventArgs args)
        {
            // After a successful confirm the job is no longer awaiting confirmation, so later taps
            // on the button do nothing.
            if (isBusy || !viewModel.Job.StatusIsAwaitingConfirmation)
                return;

            if (await App.DialogService.ShowJobConfirmationDialogAsync(App.Data, viewModel.Job.JobDateLocalString, viewModel.Job.JobTimeLocalString))
            {
                // Set only after the user accepts the dialog, so cancelling leaves the flag
                // untouched.
                isBusy = true;

                var loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.Updating);

                try
                {
                    // On success, if the job also has no verification requested,
                    // ShowHideActionsContainer then hides the actions.
                    await App.Data.JobTable.UpdateStatusLocalAndRemote(viewModel.Job, (int)Home.JobStatus.Confirmed, "Confirmed");
                    viewModel.NotifyUIChanges();
                    ShowHideActionsContainer();
                }
                catch (NoNetworkConnectionException)
                {
                    await App.DialogService.ShowErrorDialogAsync(
                        App.Data,
                        AppResources.Error,
                        AppResources.NoNetworkErrorMessage,
                        "");
                    // Returning inside a catch still runs finally, so isBusy is cleared and the
                    // loading dialog is hidden.
                    return;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e?.Message);

                    await App.DialogService.ShowErrorDialogAsync(
                        App.Data,
                        AppResources.Error,
                        AppResources.JobConfirmationError,
                        "");
                    return;
                }
                finally
                {
                    isBusy = false;
                    loadingDialog?.Hide();
                }
            }
        }

        private async void VerifyJobLocationButton_Tapped(object sender, EventArgs args)
        {
            if (isBusy || !viewModel.Job.IsVerifyRequested)
                return;

            isBusy = true;

            try
            {
                var job = viewModel.Job;
                // The dialog receives this copy; once it is accepted, the copy's Latitude and
                // Longitude are written back onto the job.
                var jobsite = new Jobsite
                {
                    JobsiteID = job.JobsiteID,
                    Location = job.Location,
                    City = job.City,
                    State = job.State,
                    PostalCode = job.PostalCode,
                    Latitude = job.Latitude,
                    Longitude = job.Longitude,
                };

                if (await RSRApp.Instance.DialogService.ShowVerifyJobsiteDialog(
                    App.Data,
                    jobsite,
                    job.ClientID,
                    job.ContactPersonID,
                    job.RequestSiteID))
                {
                    // This updates only the local table; the remote side is not called here.
                    App.Data.JobTable.UpdateLocalJobLocationToVerified(
                        job.ClientID, job.JobsiteID, null);

                    viewModel.Job.VerifyStatus = (int)VerifyStatus.Verified;
                    viewModel.Job.IsVerifyRequested = false;
                    viewModel.Job.Latitude = jobsite.Latitude;
                    viewModel.Job.Longitude = jobsite.Longitude;

                    // Visibility is not recomputed here, so the actions container keeps its
                    // current state until ShowHideActionsContainer runs again.
                    viewModel.NotifyUIChanges();
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e?.Message);

                await App.DialogService.ShowErrorDialogAsync(
                        App.Data,
                        AppResources.Error,
                        AppResources.VerifyJobLocationError,
                        "");
            }
            finally
            {
                isBusy = false;
            }
        }

        private void ShowHideActionsContainer()
        {
            // For example, a job that is not awaiting confirmation and has no verification
            // requested hides the container; either flag alone shows it.
            ActionsContainer.IsVisible = viewModel.Job.StatusIsAwaitingConfirmation || viewModel.Job.IsVerifyRequested;
        }
    }
}
