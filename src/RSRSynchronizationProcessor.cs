/*
 * Runs periodic and on-demand background synchronisation between the local AppData store and
 * remote services. A timer ticks every five seconds and, when online and no other sync is running,
 * starts CheckAndPullContent, which pulls base data every two hours, resends pending work requests
 * every five minutes and clears expired records daily. TrySyncUserData starts a manual sync of
 * chosen data kinds. Both paths share the syncRoutines counter under lock(this): a routine may
 * start only when it is zero, and every start must end in DecrementSyncRoutine. A manual request
 * made while busy is remembered in scheduleFullSync, and the last finishing routine runs a full
 * sync in its place.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Models;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Services;

namespace RapidServiceRequest
{
	public class RSRSynchronizationProcessor : IDisposable
	{
		private ISessionProvider sessionProvider;
		private AppData dataProvider;

		private Timer syncTimer;

		/// <summary>
		/// Number of sync routines holding the sync slot; zero means idle.
		/// </summary>
		private volatile int syncRoutines;
        /// <summary>
        /// Set when a manual sync arrived while busy; DecrementSyncRoutine consumes it.
        /// </summary>
        private bool scheduleFullSync;
        private bool locationRequested;

        /// <summary>
        /// Per-task timestamps of the last run; null forces that task on the next tick.
        /// </summary>
        private DateTime? lastContentSyncDateTime;
        private DateTime? lastUnsentWorkRequestsSyncDateTime;
        private DateTime? lastExpiredRecordsRemoveDateTime;

        public RSRSynchronizationProcessor(ISessionProvider sessionProvider, AppData dataProvider)
		{
			this.sessionProvider = sessionProvider;
			this.dataProvider = dataProvider;
		}

        public void Start()
        {
            // Stopping first means a second Start never leaves an older timer running.
            Stop();

            System.Console.WriteLine($"Starting sync");

            if (syncTimer == null)
            {
                // Only the content timestamp is reset, so base data is pulled on the first tick
                // while the other two tasks keep their schedule.
                lastContentSyncDateTime = null;
                // Due time 0 fires the first tick at once; ticks repeat every 5000 ms.
                syncTimer = new Timer(SyncTimerCallback, null, 0, 5000);
            }
        }

        public void Stop()
        {
            System.Console.WriteLine($"Stopping sync");

            if (syncTimer == null)
                return;

            // Changing to Infinite halts further ticks before disposal; the null assignment makes
            // any tick already in flight return at the null check in SyncTimerCallback.
            syncTimer.Change(Timeout.Infinite, Timeout.Infinite);
            syncTimer.Dispose();
            syncTimer = null;
        }

        private void SyncTimerCallback(object state)
		{
			if (Connectivity.NetworkAccess != NetworkAccess.Internet)
				return;

			if (syncTimer == null)
				return;

            // Passing false means a tick arriving while busy does not request a full sync, and it
            // overwrites any pending request with false.
            if (!TryGetSyncRoutine(false))
                return;

            // Trace: TryGetSyncRoutine takes the count from 0 to 1, this makes it 2, the decrement
            // below returns it to 1, and CheckAndPullContent's own final decrement brings it back
            // to 0.
            IncrementSyncRoutines();

            // Not awaited; the callback returns while the content check continues on the thread
            // pool.
            Task.Run(CheckAndPullContent);

            DecrementSyncRoutine();
		}

        private bool TryGetSyncRoutine(bool elseScheduleFullSync, bool sendNotificationMessage = false)
		{
            bool routineAcquired = false;
			lock (this)
			{
                // Only a caller that finds the count at zero gets the slot, so at most one sync
                // starts at a time.
                if (syncRoutines == 0)
                {
                    ++syncRoutines;

                    routineAcquired = true;
                }
                else
                {
                    // The caller's flag decides whether a full sync should follow the running one.
                    scheduleFullSync = elseScheduleFullSync;
                }                
			}

			return routineAcquired;
		}

        private void IncrementSyncRoutines(bool sendNotification = false)
        {
            lock (this)
            {
                ++syncRoutines;
            }
        }

        private void DecrementSyncRoutine(bool sendNotification = false)
		{
			bool performScheduled = false;
			lock (this)
			{
				// When the last holder (count 1) finishes and a full sync is pending, the count is
				// kept at 1 and handed to the scheduled sync, whose CollectUserDataRoutine does
				// the final decrement.
				if (scheduleFullSync && syncRoutines == 1)
				{
					performScheduled = true;
					scheduleFullSync = false;
				}
				else if (syncRoutines > 0)
				{
					--syncRoutines;
				}
            }

			if (performScheduled)
            {
                // The scheduled run covers every ManualSyncType value and always runs in the
                // background.
                CollectUserData(true, (ManualSyncType[])Enum.GetValues(typeof(ManualSyncType)));
            }                
		}

		private async Task CheckAndPullContent()
		{
			// One timestamp is used for all three interval checks and stored as their last-run
			// time.
			var now = DateTime.Now;
			if (sessionProvider.LoggedUser == null)
			{
				// Every exit path must release the slot taken by the timer callback.
				DecrementSyncRoutine();
				return;
			}

			// Example: last sync 10:00 and a tick at 12:01 gives 121 minutes, so it syncs; at
			// exactly 12:00 it is 120, not over, so it waits.
			if (lastContentSyncDateTime == null || (now - lastContentSyncDateTime.Value).TotalMinutes > 120)
			{
                RSRMessagingCenter.UserDataSyncing.NotifyObservableSubscribers(this, UserDataSyncingState.Syncing);

                Console.WriteLine($"In content sync");

				// SyncBaseData logs its own errors, so the timestamp is updated even when the pull
				// failed.
				await SyncBaseData();

				lastContentSyncDateTime = now;

                RSRMessagingCenter.UserDataSyncing.NotifyObservableSubscribers(this, UserDataSyncingState.Completed);
            }

			if(lastUnsentWorkRequestsSyncDateTime == null || (now - lastUnsentWorkRequestsSyncDateTime.Value).TotalMinutes > 5)
			{
                Console.WriteLine($"In send request");

                // SendPendingRequests is async void, so this only starts the resend; the timestamp
                // is set without waiting for it to finish.
                SendPendingRequests();

				lastUnsentWorkRequestsSyncDateTime = now;
			}

			// Runs when more than a full day has passed since the last clear.
			if(lastExpiredRecordsRemoveDateTime == null || (now - lastExpiredRecordsRemoveDateTime.Value).TotalDays > 1)
			{
                Console.WriteLine($"In expired records clear");

                RemoveExpiredRecords();

				lastExpiredRecordsRemoveDateTime = now;
			}

			DecrementSyncRoutine();
        }

        public void TrySyncUserData(bool inBackground, params ManualSyncType[] syncTypes) 
        {
            // When busy, the caller is told Completed straight away and a full sync is queued to
            // follow the running routine.
            if(!TryGetSyncRoutine(true))
            {
                RSRMessagingCenter.UserDataSyncing.NotifyObservableSubscribers(this, UserDataSyncingState.Completed);
                return;
            }

            CollectUserData(inBackground, syncTypes);
        }

        private void CollectUserData(bool inBackground, params ManualSyncType[] syncTypes)
        {
            // In the background the routine runs on the thread pool; otherwise it runs on the
            // caller's thread up to its first await.
            if(inBackground)
                Task.Run(() => CollectUserDataRoutine(true, syncTypes));
            else
                CollectUserDataRoutine(false, syncTypes);
        }

        /// <summary>
        /// async void: callers cannot await it or catch its exceptions, so it reports outcomes only
        /// through UserDataSyncing messages.
        /// </summary>
        private async void CollectUserDataRoutine(bool inBackground, ManualSyncType[] syncTypes)
        {
            Console.WriteLine($"In sync");

            if (sessionProvider.LoggedUser != null)
            {
                try
                {
                    RSRMessagingCenter.UserDataSyncing.NotifyObservableSubscribers(this, UserDataSyncingState.Syncing);

                    // Each data kind is pulled only if listed; a null or empty list pulls nothing
                    // but still releases the slot and reports Completed.
                    if (syncTypes?.Contains(ManualSyncType.ServiceClients)  == true)
                    {
                        var receivedServiceClients = await dataProvider.ServiceClientsRemoteService.Get(sessionProvider);
                        await dataProvider.MergeReceivedServiceClients(receivedServiceClients);
                    }

                    if (syncTypes?.Contains(ManualSyncType.Jobsites) == true)
                    {
                        var receivedJobsites = await dataProvider.JobsitesRemoteService.Get(sessionProvider);
                        dataProvider.JobsiteTable.MergeReceivedRecords(receivedJobsites);

                        var receivedJobsiteTypes = await dataProvider.JobsitesRemoteService.GetJobsiteTypes(sessionProvider);
                        dataProvider.JobsiteTypeTable.MergeReceivedRecords(receivedJobsiteTypes);
                    }

                    if (syncTypes?.Contains(ManualSyncType.Jobs) == true)
                    {
                        await dataProvider.JobTable.LoadLocalByRemote();
                    }

                    if (syncTypes?.Contains(ManualSyncType.Equipments) == true)
                    {
                        var receivedEquipments = await dataProvider.EquipmentRemoteService.Get(sessionProvider.LoggedUser.UserID);
                        dataProvider.MergeReceivedEquipment(receivedEquipments);
                    }
                }
                catch (NoNetworkConnectionException ex)
                {
                    Console.WriteLine(ex?.Message);
                    RSRMessagingCenter.UserDataSyncing.NotifyObservableSubscribers(this, UserDataSyncingState.RefreshNetworkError);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex?.Message);
                    RSRMessagingCenter.UserDataSyncing.NotifyObservableSubscribers(this, UserDataSyncingState.GeneralError);
                }
            }

            // Releases the slot, or hands it to a pending full sync.
            DecrementSyncRoutine(true);

            // For manuall refresh we send just when finnaly sync is done, not when set of routines is done
            RSRMessagingCenter.UserDataSyncing.NotifyObservableSubscribers(this, UserDataSyncingState.Completed);
        }

        #region IDisposable Support
        public void Dispose()
		{
			// Stops only the timer; sync tasks already running are not cancelled.
			Stop();
		}
		#endregion IDisposable Support

		private async Task SyncBaseData()
		{
			try
			{
                // Service clients, jobsites and jobsite types are merged in order; a failure skips
                // the remaining steps and is only logged.
                var receivedServiceClients = await dataProvider.ServiceClientsRemoteService.Get(sessionProvider);
                await dataProvider.MergeReceivedServiceClients(receivedServiceClients);

                var receivedJobsites = await dataProvider.JobsitesRemoteService.Get(sessionProvider);
				dataProvider.JobsiteTable.MergeReceivedRecords(receivedJobsites);

                var receivedJobsiteTypes = await dataProvider.JobsitesRemoteService.GetJobsiteTypes(sessionProvider);
                dataProvider.JobsiteTypeTable.MergeReceivedRecords(receivedJobsiteTypes);
			}
			catch (Exception ex)
			{
                Console.WriteLine(ex?.Message);
			}

			// The location lookup is made once per processor instance, whatever its outcome.
			if (!locationRequested)
			{
                locationRequested = true;
				// Posted to the UI thread, so it runs after SyncBaseData has returned.
				DispatcherHelper.PostOnUIThread(async () =>
				{
					try
					{
						var location = await Geolocation.GetLastKnownLocationAsync();
						if (Device.RuntimePlatform == Device.Android) {
                            RSRApp.Instance.HideKeyboard();
						}
						if (location == null)
						{
							return;
						}
						var countryPlacemark = await Geocoding.GetPlacemarksAsync(location.Latitude, location.Longitude);
						var countryCode = countryPlacemark?.FirstOrDefault()?.CountryCode ?? "";
						// The user's country is replaced only by a different code that is in the
						// available country list.
						if (countryCode != sessionProvider.LoggedUser.CountryCode && Countries.AvailableCountryCodes().Contains(countryCode))
						{
							sessionProvider.LoggedUser.CountryCode = countryCode;
						}					
					}
					catch (Exception ex)
					{
                        Console.WriteLine(ex?.Message);
					}
				});
			}
		}

		private async void SendPendingRequests()
		{
			// Anonymous-type keys compare by property values, so the lookup below with a new
			// anonymous object of the same property names finds the matching group.
			var uiSettingsByClient = dataProvider.UiSettingTable.GetAllLocal().GroupBy(p => new { p.ServiceClientID, p.ServiceClientContractorID }).ToDictionary(p => p.Key, p => p.ToList());

			var unsentRequests = dataProvider.WorkRequestSyncTable.GetAllInStatus(WorkRequestSyncStatus.Resend);
			foreach (var unsentRequest in unsentRequests)
			{
				try
				{
					// Requests whose client has no UI settings are skipped on this pass.
					if (!uiSettingsByClient.TryGetValue(new { ServiceClientID = unsentRequest.LocalServiceClientID, ServiceClientContractorID = unsentRequest.LocalServiceClientContractorID }, out var uiSettings))
						continue;
					await dataProvider.WorkRequestSyncTable.InsertOrUpdateItemRemote(unsentRequest, uiSettings);				
				}
				catch (Exception ex)
				{
                    Console.WriteLine(ex?.Message);
				}
			}
		}

		private void RemoveExpiredRecords()
		{
            dataProvider.WorkRequestSyncTable.RemoveExpiredRecords();
		}
    }
}
