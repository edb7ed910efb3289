namespace RapidServiceRequest.ViewModels.Home
{
    #region Using Directives

    using RapidServiceRequest.Common;
    using RapidServiceRequest.Data;
    using RapidServiceRequest.Dto;
    using RapidServiceRequest.Models;
    using RapidServiceRequest.ViewModels.WorkRequests;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    #endregion

    public class StatusChangeViewModel : BaseViewModel
    {
        #region Properties

        public ICommand HideStatusChangeCommand { get; set; }

        /// <summary>
        /// Same action as the command for callers that need a function; it always returns true.
        /// </summary>
        public Func<JobStatusChange, bool> HideStatusChangeFunction { get; }

        public RangeEnabledObservableCollection<JobStatusChange> StatusChangeCollection { get; private set; } = new RangeEnabledObservableCollection<JobStatusChange>();

        #endregion
        
        #region Constructors

        public StatusChangeViewModel(AppData appData)
            : base(appData)
        {
            this.HideStatusChangeCommand = new Command((item) => HideStatusChange((JobStatusChange)item));
            this.HideStatusChangeFunction = ((item) => { HideStatusChange(item); return true; });
        }

        #endregion


        #region Methods

        public async Task LoadStatusChanges()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Errors in this load are only written to the console; no error dialog is shown.
                var statusChangeDtos = await this.appData.JobStatusChangeRemoteService.Get(this.appData.LoggedUser.UserID);

                // Called before the merge so dropped entries never reach the local table.
                RemoveConsecutiveDuplicateStatusChanges(statusChangeDtos);

                this.appData.JobStatusChangeTable.MergeStatusChanges(statusChangeDtos, this.appData.LoggedUser.UserID);
                // Newest first, with hidden entries left out.
                StatusChangeCollection.Replace(this.appData.JobStatusChangeTable.GetAllLocalByUserID(appData.LoggedUser.UserID)
                    .Where(r => !r.IsHidden)
                    .OrderByDescending(r => r.UpdateDate));

                this.OnPropertyChanged(nameof(StatusChangeCollection));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex?.Message);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Remove consecutive  status changes for the same job/client where the new status change and the previous change are the same,
        /// since it does not indicate a meaningful change, then we don't want to show this status change in our list.  For example,
        /// ClientID=4,InputUser 12:21:31 Status changed to Helper voice message, ClientID=4,InputUserID= 6 Status changed to Helper voice message
        /// </summary>
        public void RemoveConsecutiveDuplicateStatusChanges(List<JobStatusChangeDto> statusChangeDtos)
        {
            List<JobStatusChangeDto> statusChanges = statusChangeDtos.OrderBy(r => r.UpdateDate).ToList();

            // Iterates a sorted copy, so removing from the passed list does not disturb this loop.
            foreach (JobStatusChangeDto dto in statusChanges)
            {
                // The next entry for the same client and job in time order is taken.
                var nextDto = statusChanges.Skip(statusChanges.IndexOf(dto) + 1).FirstOrDefault(r => r.ClientID == dto.ClientID && r.JobID == dto.JobID);

                if (nextDto != null && nextDto.StatusID == dto.StatusID)
                {
                    // Remove this status change since the following one keeps the same status id
                    statusChangeDtos.Remove(dto);
                }
            }
        }

        public void HideStatusChange(JobStatusChange item)
        {
            item.IsHidden = true;
            // Saved locally so the entry stays hidden after the next merge and reload.
            this.appData.JobStatusChangeTable.UpdateItemLocal(item);

            StatusChangeCollection.Remove(item);
            this.OnPropertyChanged(nameof(StatusChangeCollection));
        }

        public void HideAllStatusChanges()
        {
            foreach (JobStatusChange statusChange in StatusChangeCollection)
            {
                statusChange.IsHidden = true;
            }

            // Saved before Clear because the same collection is passed to the update.
            this.appData.JobStatusChangeTable.UpdateItemsLocal(StatusChangeCollection);
            StatusChangeCollection.Clear();
            this.OnPropertyChanged(nameof(StatusChangeCollection));
        }

        #endregion
    }
}
