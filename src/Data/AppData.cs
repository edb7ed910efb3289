/*
 * Keeps the signed-in user, the local database tables and the remote services for the app, and
 * moves server data into local tables. Init must run first: it creates the database and remote
 * service, builds every table with this object as their session provider, and then resets
 * interrupted blob downloads. Blob downloads mark rows as downloading under the connection lock,
 * fetch remotely, write the file in the response callback, and publish each state change on the
 * blob download channel. Equipment merges flatten the received class, category and size tree into
 * tables and clear the cached tree that GetEquipmentStructure rebuilds on demand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RapidServiceRequest.Common;
using RapidServiceRequest.Database;
using RapidServiceRequest.Dto;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Models;
using RapidServiceRequest.Services;
using RapidServiceRequest.ViewModels;
using RapidServiceRequest.ViewModels.WorkRequests;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Exception = System.Exception;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace RapidServiceRequest.Data
{
    public class AppData : ISessionProvider
    {
        /// <summary>
        /// Guards writes to LoggedUser in the login paths; the equipment cache has its own lock
        /// below.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// Starts one download only when the table accepts the switch to downloading; on a false
        /// return nothing is published and no request is sent. The subscriber notice always has
        /// isLast true because this is a batch of one.
        /// </summary>
        public void GetBlob(Blob blob)
        {
            // Locking the shared connection object serializes this state change with the other
            // table updates in this class that lock the same object.
            lock (Database.Connection)
            {
                var success = BlobTable.UpdateDownloadStateToDownloading(blob);
                if (!success)
                {
                    return;
                }
            }
            RSRMessagingCenter.BlobDownloadStateChanged.NotifyObservableSubscribers(this, new BlobDownloadInfo(blob, BlobDownloadState.Downloading, true));

            RemoteDataService.GetBlob(blob, (response) =>
            {
                ProcessBlobResponse(response);
            });
        }

        /// <summary>
        /// Same flow as GetBlob for a batch: only blobs whose state switch succeeded are published
        /// and requested. With three blobs where the second is refused, two remain and the notice
        /// at index 1 carries isLast true. An empty input publishes nothing but still passes the
        /// empty list to the remote service.
        /// </summary>
        public void GetBlobs(List<Blob> blobs)
        {
            var database = Database;
            var downloadingBlobs = new List<Blob>();
            lock (database.Connection)
            {
                foreach (var blob in blobs)
                {
                    var success = BlobTable.UpdateDownloadStateToDownloading(blob);
                    if (success)
                    {
                        downloadingBlobs.Add(blob);
                    }
                }
            }

            for (var index = 0; index < downloadingBlobs.Count; index++)
            {
                var blob = downloadingBlobs[index];
                RSRMessagingCenter.BlobDownloadStateChanged.NotifyObservableSubscribers(this, new BlobDownloadInfo(blob, BlobDownloadState.Downloading, index == downloadingBlobs.Count - 1));
            }

            RemoteDataService.GetBlobs(downloadingBlobs, (response) =>
            {
                ProcessBlobResponse(response);
            });
        }

        /// <summary>
        /// Runs in the remote callback for each blob. A request error resets the row and publishes
        /// NotDownloaded with the error flag. Otherwise the body is written to the blob's file, and
        /// the state becomes Downloaded only if the table update also succeeds. Any exception while
        /// writing or updating resets the row and publishes NotDownloaded without the error flag.
        /// </summary>
        private void ProcessBlobResponse(GetBlobResult result)
        {
            var blob = result.Blob;
            var database = Database;

            if (result.ProcessError)
            {
                lock (database.Connection)
                {
                    BlobTable.UpdateDownloadStateToNotDownloaded(blob);
                }

                RSRMessagingCenter.BlobDownloadStateChanged.NotifyObservableSubscribers(this, new BlobDownloadInfo(blob, BlobDownloadState.NotDownloaded, result.IsLast, result.ProcessError));
                return;
            }
            var newDownloadState = BlobDownloadState.NotDownloaded;
            try
            {
                var content = result.ResponseMessage.Content;
                // FileMode.Create overwrites an existing file of the same path, so a re-download
                // replaces partial content.
                using (var fileStream = File.Open(blob.FullFilePath, FileMode.Create))
                {
                    // Wait blocks the callback thread until the body is fully copied, so the file
                    // is complete before the row is marked downloaded.
                    content.CopyToAsync(fileStream).Wait();
                }

                lock (database.Connection)
                {
                    var success = BlobTable.UpdateDownloadStateToDownloaded(blob);
                    if (success)
                    {
                        newDownloadState = BlobDownloadState.Downloaded;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e?.Message);
                lock (database.Connection)
                {
                    BlobTable.UpdateDownloadStateToNotDownloaded(blob);
                }

                newDownloadState = BlobDownloadState.NotDownloaded;
            }

            // Passes the response's IsLast through, so subscribers can tell when the last blob of
            // a request has been handled.
            RSRMessagingCenter.BlobDownloadStateChanged.NotifyObservableSubscribers(this, new BlobDownloadInfo(blob, newDownloadState, result.IsLast));
        }

        public RSRDatabase Database { get; private set; }
        public RemoteDataService RemoteDataService { get; private set; }

        public User LoggedUser
        {
            get;
            private set;
        }

        /// <summary>
        /// Null when no user is signed in.
        /// </summary>
        public string AuthenticationToken => LoggedUser?.Authorization;

        public bool IsLoggedIn => LoggedUser != null;

        public AppData()
        {
        }

        /// <summary>
        /// Order matters: tables are built after the database and remote service exist, and
        /// RestoreRecordsState needs BlobTable from InitTables. Members used before Init see null
        /// tables and services.
        /// </summary>
        public void Init()
        {
            Database = new RSRDatabase();
            RemoteDataService = new RemoteDataService();
            InitTables();
            RestoreRecordsState();
        }

        /// <summary>
        /// Stores the received user through the table and, on success, makes it the current user.
        /// Device registration runs on a background task, so the method returns true without
        /// waiting for it. A null result from the table leaves LoggedUser unchanged and returns
        /// false.
        /// </summary>
        public bool UpdateLoggedUserWithReceived(UserDto user, string username)
        {
            var newLoggedUser = UserTable.ChangeLoggedUser(user, username);
            if (newLoggedUser == null)
            {
                return false;
            }
            lock (lockObject)
            {
                LoggedUser = newLoggedUser;
            }

            Task.Run(async () =>
            {
                await UserTable.RegisterDeviceAsync(newLoggedUser.UserID, ServiceContainer.Resolve<IDeviceInstallationService>().Token);
            });
            return true;
        }

        /// <summary>
        /// Restores a user persisted by an earlier session; when one is found it also lets the
        /// client table pick a primary client if needed.
        /// </summary>
        public bool LoadLoggedUser()
        {
            var loadedUser = UserTable.GetLoggedUser();
            if (loadedUser == null)
            {
                return false;
            }

            lock (lockObject)
            {
                LoggedUser = loadedUser;
            }
            ServiceClientTable.CheckAndSetPrimaryClientIfNeeded();
            return true;
        }

        /// <summary>
        /// LoggedUser is cleared only after the table removes the stored user; on failure it stays
        /// set.
        /// </summary>
        public bool Logout()
        {
            var success = UserTable.RemoveLoggedUser();
            if (success)
            {
                LoggedUser = null;
                return true;
            }

            return false;
        }

        public void RestoreRecordsState()
        {
            BlobTable.ResetStateForInterruptedDownloads();
        }

        /// <summary>
        /// Returns null when the service gives nothing, and an error DTO unchanged without touching
        /// the stored user. The bool from UpdateLoggedUserWithReceived is not checked, so a
        /// successful DTO is returned even if storing it failed.
        /// </summary>
        public async Task<UserDto> LoginAsync(string username, string password)
        {
            var user = await AuthenticationRemoteService.Login(username, password);
            if (user == null)
            {
                return null;
            }

            if(user.IsError)
            {
                return user;
            }

            UpdateLoggedUserWithReceived(user, username);
            return user;
        }

        /// <summary>
        /// Flattens the received class, category and size tree into one list per level, plus size
        /// blobs and client equipment links. Tables are merged from parent level down, then links,
        /// then blobs, and last the cached tree is dropped so the next GetEquipmentStructure reads
        /// the merged rows.
        /// </summary>
        public void MergeReceivedEquipment(List<EquipmentDto> receivedRecords)
        {
            var dataPath = "equipment";
            // Blob file paths built in the merge are relative to this equipment data folder, so it
            // is created up front.
            Settings.Instance.CheckAndCreateDataPathIfNeeded(dataPath);

            var receivedClasses = receivedRecords.Select(p => new EquipmentClass().CreateFromDto(p)).ToList();
            var receivedCategories = receivedClasses.SelectMany(p => p.Categories).ToList();
            var receivedSizes = receivedCategories.SelectMany(p => p.Sizes).ToList();

            var receivedSizeBlobDtos = receivedRecords
                .SelectMany(classDto => classDto.SubTypesOrDefault
                    .SelectMany(categoryDto => categoryDto.SubTypesOrDefault
                        .SelectMany(sizeDto => sizeDto.BlobsWithParentIdOrDefault)))
                .ToList();

            // Produces one link per client ID per size: a size with ClientIDs 5 and 7 yields the
            // pairs (5, size type ID) and (7, size type ID).
            var receivedServiceClientEquipment = receivedRecords
                .SelectMany(classDto => classDto.SubTypesOrDefault
                    .SelectMany(categoryDto => categoryDto.SubTypesOrDefault
                        .SelectMany(sizeDto => sizeDto.ClientIDs.Select(clientID => new ServiceClientEquipment
                        {
                            ClientID = clientID, EquipID = sizeDto.EquipmentTypeID
                        }))))
                .ToList();

            EquipmentClassTable.MergeConvertedRecords(receivedClasses);
            EquipmentCategoryTable.MergeConvertedRecords(receivedCategories);
            EquipmentSizeTable.MergeConvertedRecords(receivedSizes);
            ServiceClientEquipmentTable.MergeRecords(receivedServiceClientEquipment);
            MergeReceivedEquipmentSizeBlobs(receivedSizeBlobDtos, dataPath);

            lock (equipmentLockObject)
            {
                equipmentStructureCached = null;
            }
        }

        /// <summary>
        /// Reconciles local equipment size blobs with received ones by ProviderKey using the
        /// changeset's Delete, Update and New sets, then merges the size-to-blob link table. A null
        /// list returns before any change, the link table included.
        /// </summary>
        private void MergeReceivedEquipmentSizeBlobs(List<BlobDtoWithParentId> received, string dataPath)
        {
            if (received == null)
            {
                return;
            }

            var localBlobsByKey = BlobTable.GetAllForEquipmentSize().ToDictionary(p => p.ProviderKey);
            // ToDictionary throws if two received blobs share a ProviderKey, which aborts the
            // merge at this point.
            var receivedBlobsByKey = received.ToDictionary(p => p.Blob.ProviderKey);

            var localKeys = localBlobsByKey.Keys.ToHashSet();
            var receivedKeys = receivedBlobsByKey.Keys.ToHashSet();

            var changeset = Changesets<string>.Get(localKeys, receivedKeys);

            foreach (var idToDelete in changeset.Delete)
            {
                var local = localBlobsByKey[idToDelete];
                BlobTable.DeleteItemLocal(local);
            }

            foreach (var idToUpdate in changeset.Update)
            {
                var local = localBlobsByKey[idToUpdate];
                var remote = receivedBlobsByKey[idToUpdate];
                local.UpdateFromDto(remote.Blob, dataPath);
                BlobTable.UpdateItemLocal(local);
            }

            foreach (var idToInsert in changeset.New)
            {
                var blob = new Blob();
                var remote = receivedBlobsByKey[idToInsert];
                blob.CreateFromDto(remote.Blob, dataPath);
                BlobTable.InsertItemLocal(blob);
            }

            EquipmentSizeBlobTable.MergeReceivedRecords(received);
        }

        private readonly object equipmentLockObject = new object();
        /// <summary>
        /// Null means the tree must be rebuilt; MergeReceivedEquipment sets it back to null.
        /// </summary>
        private List<EquipmentClass> equipmentStructureCached;

        /// <summary>
        /// Returns the cached tree when present. Otherwise reads all three levels and links them by
        /// ParentID outside the lock, so two callers can build at once. The returned objects are
        /// the shared cached instances, so changes made by a caller are seen by later callers.
        /// </summary>
        public List<EquipmentClass> GetEquipmentStructure()
        {
            lock (equipmentLockObject)
            {
                if (equipmentStructureCached != null)
                {
                    return equipmentStructureCached;
                }
            }

            var localClasses = EquipmentClassTable.GetAllLocal();
            var localCategories = EquipmentCategoryTable.GetAllLocal();
            var localSizes = EquipmentSizeTable.GetAllLocal();

            var result = new List<EquipmentClass>();

            foreach (var eqClass in localClasses)
            {
                // Each class gets a fresh category list even when no category matches, so callers
                // never see a null list here; categories whose ParentID matches no class are left
                // out.
                result.Add(eqClass);
                eqClass.Categories = new List<EquipmentCategory>();

                // Each category rescans all categories per class and each size rescans all sizes
                // per category, so cost grows with classes times categories plus categories times
                // sizes.
                foreach (var eqCat in localCategories.Where(c => c.ParentID == eqClass.ID))
                {
                    eqClass.Categories.Add(eqCat);
                    eqCat.Sizes = new List<EquipmentSize>();

                    foreach (var eqSiz in localSizes.Where(c => c.ParentID == eqCat.ID))
                    {
                        // Copies the parent name onto each size so a size can show its category
                        // without a lookup.
                        eqSiz.CategoryName = eqCat.Name;
                        eqCat.Sizes.Add(eqSiz);

                        eqSiz.Blobs = BlobTable.GetForEquipmentSize(eqSiz.ID);
                    }
                }
            }

            lock (equipmentLockObject)
            {
                // Keeps the existing list when another caller filled the cache in the
                // meantime.
                equipmentStructureCached = equipmentStructureCached ?? result;
                return equipmentStructureCached;
            }
        }

        /// <summary>
        /// Each remote service below is created on first access and the same instance is returned
        /// afterwards.
        /// </summary>
        public AuthenticationService AuthenticationRemoteService
        {
            get { return _authenticationRemoteService ?? (_authenticationRemoteService = new AuthenticationService()); }
        }

        public ServiceClientsService ServiceClientsRemoteService
        {
            get { return _serviceClientsRemoteService ?? (_serviceClientsRemoteService = new ServiceClientsService()); }
        }

        public JobsitesService JobsitesRemoteService
        {
            get { return _jobsitesRemoteService ?? (_jobsitesRemoteService = new JobsitesService()); }
        }

        public EquipmentService EquipmentRemoteService
        {
            get { return _equipmentRemoteService ?? (_equipmentRemoteService = new EquipmentService()); }
        }

        public UiSettingsService UiSettingsRemoteService
        {
            get { return _uiSettingsRemoteService ?? (_uiSettingsRemoteService = new UiSettingsService()); }
        }

        public WorkRequestsService WorkRequestsRemoteService
        {
            get { return _workRequestsRemoteService ?? (_workRequestsRemoteService = new WorkRequestsService()); }
        }

        public JobStatusChangeService JobStatusChangeRemoteService
        {
            get { return _jobStatusChangeService ?? (_jobStatusChangeService = new JobStatusChangeService()); }
        }

        public JobsService JobsRemoteService
        {
            get { return _jobsRemoteService ?? (_jobsRemoteService = new JobsService()); }
        }
        private AuthenticationService _authenticationRemoteService;
        private ServiceClientsService _serviceClientsRemoteService;
        private JobsitesService _jobsitesRemoteService;
        private EquipmentService _equipmentRemoteService;
        private UiSettingsService _uiSettingsRemoteService;
        private WorkRequestsService _workRequestsRemoteService;
        private JobsService _jobsRemoteService;
        private JobStatusChangeService _jobStatusChangeService;

        /// <summary>
        /// Merges received clients, then fully replaces the local UI settings with those carried by
        /// the received clients, then reloads jobs and refreshes equipment for the signed-in user.
        /// LoggedUser must be set, since its UserID is read for the equipment request.
        /// </summary>
        public async Task MergeReceivedServiceClients(List<ServiceClientDto> receivedRecords)
        {
            ServiceClientTable.MergeReceivedRecords(receivedRecords);

            var uiSettingsDtos = receivedRecords
                .SelectMany(serviceClientDto => serviceClientDto.UISettingsWithServiceClientIdOrDefault)
                .ToList();
            // Deleting all before inserting means settings of clients absent from this list are
            // removed as well.
            UiSettingTable.DeleteAllLocal();
            UiSettingTable.InsertItemsLocal(uiSettingsDtos.Select(p => new UiSetting().CreateFromDto(p)), true);

            await JobTable.LoadLocalByRemote();

            var receivedEquipment = await EquipmentRemoteService.Get(LoggedUser.UserID);
            MergeReceivedEquipment(receivedEquipment);
        }

        /// <summary>
        /// Removes local records tied to the client's service client and contractor IDs, refetches
        /// equipment so links for the removed client are merged away, and clears status changes for
        /// this user and client. Needs a signed-in user.
        /// </summary>
        public async Task DeleteServiceClientAssociatedRecords(ServiceClient clientToDelete)
        {
            UiSettingTable.DeleteForServiceClientLocal(clientToDelete.ServiceClientID, clientToDelete.ContractorID);
            JobTable.DeleteForServiceClientLocal(clientToDelete.ServiceClientID, clientToDelete.ContractorID);
            WorkRequestSyncTable.DeleteForServiceClientLocal(clientToDelete.ServiceClientID, clientToDelete.ContractorID);
            var receivedEquipment = await EquipmentRemoteService.Get(LoggedUser.UserID);
            MergeReceivedEquipment(receivedEquipment);
            JobStatusChangeTable.DeleteForUserAndServiceClientLocal(LoggedUser.UserID, clientToDelete.ServiceClientID);
        }

        private void InitTables()
        {
            // Each table receives this object for both constructor arguments.
            UserTable = new UserTable(this, this);
            ServiceClientTable = new ServiceClientTable(this, this);
            JobsiteTable = new JobsiteTable(this, this);
            JobsiteTypeTable = new JobsiteTypeTable(this, this);
            EquipmentClassTable = new EquipmentClassTable(this, this);
            EquipmentCategoryTable = new EquipmentCategoryTable(this, this);
            EquipmentSizeTable = new EquipmentSizeTable(this, this);
            BlobTable = new BlobTable(this, this);
            EquipmentSizeBlobTable = new EquipmentSizeBlobTable(this, this);
            UiSettingTable = new UiSettingTable(this, this);
            WorkRequestSyncTable = new WorkRequestSyncTable(this, this);
            JobsiteTypeTable = new JobsiteTypeTable(this, this);
            JobTable = new JobTable(this, this);
            JobStatusChangeTable = new JobStatusChangeTable(this, this);
            ServiceClientEquipmentTable = new ServiceClientEquipmentTable(this, this);
        }

        public UserTable UserTable { get; set; }
        public ServiceClientTable ServiceClientTable { get; set; }
        public JobsiteTable JobsiteTable { get; set; }
        public JobsiteTypeTable JobsiteTypeTable { get; set; }
        public EquipmentClassTable EquipmentClassTable { get; set; }
        public EquipmentCategoryTable EquipmentCategoryTable { get; set; }
        public EquipmentSizeTable EquipmentSizeTable { get; set; }
        public BlobTable BlobTable { get; set; }
        public EquipmentSizeBlobTable EquipmentSizeBlobTable { get; set; }
        public UiSettingTable UiSettingTable { get; set; }
        public WorkRequestSyncTable WorkRequestSyncTable { get; set; }
        public JobTable JobTable { get; set; }
        public JobStatusChangeTable JobStatusChangeTable { get; set; }
        public ServiceClientEquipmentTable ServiceClientEquipmentTable { get; set; }

        /// <summary>
        /// Loads the client's settings, parses their parameters and defaults, and for settings with
        /// a value source that are not lazy, fetches their selection values now. No connection
        /// throws on the first such setting and aborts the whole call. A failed fetch is treated as
        /// no data.
        /// </summary>
        public async Task<List<UiSetting>> GetUiSettingsParsedWithSelectionValues(ServiceClient serviceClient, Jobsite jobsite, EquipmentSize equipment)
        {
            var uiSettings = UiSettingTable.GetForServiceClientLocal(serviceClient.ServiceClientID, serviceClient.ContractorID);
            foreach (var uiSetting in uiSettings)
            {
                uiSetting.ParseValidationParams();
                uiSetting.ParseDisplayParams();
                uiSetting.ParseDefaultValue(serviceClient, LoggedUser, jobsite, equipment);

                if (!uiSetting.ValueSourceURL.IsNullOrWhitespace() && !uiSetting.LazyLoadingSelection)
                {
                    if (!RemoteDataService.IsConnected)
                    {
                        throw new NoNetworkConnectionException();
                    }

                    List<UiSettingUniversalDataDto> receivedValues;
                    try
                    {
                        receivedValues = await UiSettingsRemoteService.GetDataList(this, uiSetting.ValueSourceURL, uiSetting.ValueSourceURLParams, serviceClient, LoggedUser, jobsite, equipment);
                    }
                    catch
                    {
                        receivedValues = null;
                    }

                    uiSetting.SelectionValues = uiSetting.SelectionValues ?? new List<UiSettingUniversalDataDto>();
                    // Manual-input values survive a reload. With A manual, B and C remote, and
                    // received D, the list becomes A, D; if the fetch failed it becomes A alone
                    // and the load time is not updated.
                    uiSetting.SelectionValues.RemoveAll(p => !p.IsFromManualInput);

                    if (receivedValues != null)
                    {
                        uiSetting.SelectionValues.AddRange(receivedValues);
                        uiSetting.LastSelectionValuesLoad = DateTime.Now;
                    }
                }
            }

            return uiSettings;
        }

        /// <summary>
        /// Fetches values for a lazily loaded setting on demand, also passing the current form
        /// fields. Throws when offline instead of returning an empty list.
        /// </summary>
        public async Task<List<UiSettingUniversalDataDto>> LazyLoadUiSetting(string url, string urlParams, ServiceClient serviceClient, Jobsite jobsite, EquipmentSize equipment, List<WorkRequestField> fields)
        {
            if (!RemoteDataService.IsConnected)
            {
                throw new NoNetworkConnectionException();
            }
            
            return await UiSettingsRemoteService.GetDataList(this, url, urlParams, serviceClient, LoggedUser, jobsite, equipment, fields);
        }
    }
}
