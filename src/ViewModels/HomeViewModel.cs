/*
 * Backs the home screen: it holds the pull-to-refresh state and a refresh command that requests a
 * manual job sync. It also passes through the expand and collapse commands supplied by the caller.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using RapidServiceRequest.Data;
using Xamarin.Forms;

namespace RapidServiceRequest.ViewModels
{
    public class HomeViewModel : BaseViewModel
    {
        private bool isRefreshing;
        public ICommand RefreshCommand { get; set; }
        public ICommand ExpandCollapseCommand { get; }
        public ICommand ExpandCollapseAllCommand { get; }


        public bool IsRefreshing
        {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        public HomeViewModel(AppData appData, ICommand expandCollapseCommand, ICommand expandCollapseAllCommand) : base(appData)
        {
            RefreshCommand = new Command(async () => await RefreshRemote());
            ExpandCollapseCommand = expandCollapseCommand;
            ExpandCollapseAllCommand = expandCollapseAllCommand;
        }


        /// <summary>
        /// Starts a background sync of jobs; returns at once if a busy operation is already
        /// running. The pull sets IsRefreshing (two-way) before it runs this command.
        /// </summary>
        public async Task RefreshRemote()
        {
            // IsBusy is only checked, never set, so starting a refresh does not block other busy
            // operations.
            if (IsBusy) return;

            try
            {
                IsRefreshing = true;
                // Runs inside the try, so an exception from the sync request shows the generic
                // error dialog instead of escaping the command.
                RSRApp.Instance.SynchronizationProcessor.TrySyncUserData(false, ManualSyncType.Jobs);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex?.Message);
                await DisplayError();
            }
        }
    }
}
