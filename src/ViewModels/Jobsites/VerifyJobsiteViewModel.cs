/*
 * Runs a dialog that verifies a job site's coordinates, using either the site's stored or geocoded
 * position or the device's last known position. The dialog starts on a choose-location step and
 * moves to a confirm step or a cannot-verify step; three bool properties expose the step and are
 * raised together with the location strings. Without all three IDs the site counts as the user's
 * own, and its coordinates are written with Verified status. With them, the job location is
 * verified through the job table and the local job site and job rows are updated. The bool result
 * goes out through SetDialogResult, with false as the default.
 */
namespace RapidServiceRequest.ViewModels.Jobsites
{
    #region Using Directives

    using RapidServiceRequest.Data;
    using RapidServiceRequest.Dto;
    using RapidServiceRequest.Extensions;
    using RapidServiceRequest.Models;
    using RapidServiceRequest.Resx;
    using RapidServiceRequest.Services;
    using RapidServiceRequest.ViewModels.Dialogs;
    using RapidServiceRequest.Views.Controls;
    using System;
    using System.Threading.Tasks;
    using Xamarin.Essentials;
    using Xamarin.Forms;

    #endregion

    public class VerifyJobsiteViewModel : BaseDialogViewModel<bool>
    {
        #region Private Properties

        /// <summary>
        /// Result reported when the dialog closes without SetDialogResult being called.
        /// </summary>
        protected override bool DefaultResult => false;

        /// <summary>
        /// Device's last known position. It is null when unavailable or when the lookup threw.
        /// </summary>
        private Location deviceLocation;
        /// <summary>
        /// Position offered as the job site's location. Initialize or geocoding fills it, and
        /// VerifyCommand reads it.
        /// </summary>
        private Location _jobsiteLocation;
        private Jobsite jobsite;

        private VerificationStep _currentStep;
        /// <summary>
        /// True unless the client, contact person and local job site IDs were all supplied.
        /// </summary>
        private bool _isUserSite;
        private int _clientID;
        private int _contactPersonID;
        private int _localJobsiteID;

        private enum VerificationStep
        {
            ChooseLocation, 
            ConfirmVerify,
            CannotVerify
        }

        #endregion
        #region Properties

        public Command VerifyCommand { get; set; }

        public Command JobsiteLocationCommand { get; set; }

        public Command DeviceLocationCommand { get; set; }

        public string DeviceLocation
        {
            get
            {
                if (deviceLocation != null)
                {
                    // Both location strings show four decimals, for example (51.5074, -0.1278).
                    return String.Format("({0:F4}, {1:F4})", deviceLocation.Latitude, deviceLocation.Longitude);
                }
                else
                {
                    return AppResources.LocationNotAvailable;
                }
            }
        }

        public string JobsiteLocation
        {
            get
            {
                if (_jobsiteLocation != null)
                {
                    return String.Format("({0:F4}, {1:F4})", _jobsiteLocation.Latitude, _jobsiteLocation.Longitude);
                }
                else
                {
                    return AppResources.LocationNotAvailable;
                }
            }
        }

        public string Address
        {
            get
            {
                // Location on the first line, then the city, with ", " plus the state added only
                // when the state is not blank.
                var address = jobsite.Location + Environment.NewLine +
                        jobsite.City + (jobsite.State.IsNullOrWhitespace() ? "" : ", " + jobsite.State);
                return address;
            }
        }

        public bool IsChooseLocationStep => _currentStep == VerificationStep.ChooseLocation;
        public bool IsConfirmVerifyStep => _currentStep == VerificationStep.ConfirmVerify;
        public bool IsCannotVerifyStep => _currentStep == VerificationStep.CannotVerify;

        public string ErrorMessage { get; set; }

        #endregion

        #region Constructors

        public VerifyJobsiteViewModel(AppData appData, Jobsite jobsite, int? clientID = null, int? contactPersonID = null, int? localJobsiteID = null)
            : base(appData)
        {
            this.jobsite = jobsite;

            // This command verifies with the job site coordinates, converted from double to
            // decimal.
            this.VerifyCommand = new Command(async () => await VerifyJobsite((decimal)_jobsiteLocation.Latitude, (decimal)_jobsiteLocation.Longitude));
            this.JobsiteLocationCommand = new Command(() => UseJobsiteLocationCoords());
            this.DeviceLocationCommand = new Command(() => UseDeviceLocationCoords());

            Title = AppResources.JobsiteVerify_Title;

            _currentStep = VerificationStep.ChooseLocation;
            // If any one of the three IDs is missing, the site is treated as a user site, and the
            // three ID fields keep their default of 0.
            _isUserSite = (!clientID.HasValue || !contactPersonID.HasValue || !localJobsiteID.HasValue);
            if (!_isUserSite)
            {
                _clientID = (int)clientID;
                _contactPersonID = (int)contactPersonID;
                _localJobsiteID = (int)localJobsiteID;
            }

            // Initialize is async void, so the constructor returns before the lookups finish. Its
            // change notices later refresh the bindings.
            Initialize();
        }

        private async void Initialize()
        {
            try
            {
                // A failed lookup is swallowed and leaves deviceLocation null.
                // UseDeviceLocationCoords tries again later.
                this.deviceLocation = await Geolocation.GetLastKnownLocationAsync();
            }
            catch (Exception)
            { }

            if (_isUserSite)
            {
                // A user site at 0,0 on both axes gets no job site location, so
                // UseJobsiteLocationCoords will geocode its address.
                if (jobsite.Latitude != 0 || jobsite.Longitude != 0)
                {
                    _jobsiteLocation = jobsite.LatLong;
                }
            }
            else
            {
                // Try and get the verified jobsite if it exists first
                Jobsite verifiedJobsite = appData.JobsiteTable.FindLocal(_localJobsiteID);
                // A verified local copy of the job site takes priority over the coordinates passed
                // in. Either way, this branch sets _jobsiteLocation.
                if (verifiedJobsite?.IsVerified == true)
                {
                    _jobsiteLocation = verifiedJobsite.LatLong;
                }
                else
                {
                    // Use the jobsite coords that were passed in
                    _jobsiteLocation = jobsite.LatLong;
                }
            }

            // The step and both location strings are raised together, since the view reads them
            // once the lookups end.
            OnPropertyChanged(nameof(IsChooseLocationStep));
            OnPropertyChanged(nameof(IsConfirmVerifyStep));
            OnPropertyChanged(nameof(IsCannotVerifyStep));
            OnPropertyChanged(nameof(DeviceLocation));
            OnPropertyChanged(nameof(JobsiteLocation));
        }

        #endregion

        #region Methods

        private async Task VerifyJobsite(decimal latitude, decimal longitude)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            // Shown before the try and hidden in finally.
            LoadingDialogView loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.Updating);

            var isSuccess = false;

            try
            {
                if (_isUserSite)
                {
                    // For a user site the stored coordinates are updated with Verified status,
                    // then copied onto the in-memory jobsite so Address and later reads match.
                    isSuccess = await appData.JobsiteTable.UpdateCoordsAsync(jobsite, latitude, longitude, (int)VerifyStatus.Verified);
                    jobsite.Latitude = latitude;
                    jobsite.Longitude = longitude;
                }
                else
                {
                    // The coordinates are set on the jobsite first because VerifyJobLocation is
                    // given that object.
                    jobsite.Latitude = latitude;
                    jobsite.Longitude = longitude;
                    BaseDto result = await appData.JobTable.VerifyJobLocation(_clientID, _contactPersonID, jobsite);

                    // The remote call reports failure through IsError rather than by throwing.
                    isSuccess = !result.IsError;
                    if (isSuccess)
                    { 
                        // If there is a local jobsite that is not yet verified, update it to the new location
                        var localJobsite = appData.JobsiteTable.FindLocal(_localJobsiteID);
                        if (localJobsite != null && !(localJobsite.IsVerified))
                        {
                            try
                            {
                                // The local update's result replaces isSuccess, so a false here
                                // makes the dialog result false even though the remote
                                // verification succeeded. An exception here is ignored and leaves
                                // isSuccess true.
                                isSuccess = await appData.JobsiteTable.UpdateCoordsAsync(localJobsite, latitude, longitude, (int)VerifyStatus.Verified);
                            }
                            catch (Exception)
                            { }
                        }
                        // Local job rows for this client and job site take the verified
                        // coordinates.
                        appData.JobTable.UpdateLocalJobLocationToVerified(_clientID, jobsite.JobsiteID, latitude, longitude);
                    }
                }

                // Reached only when nothing threw. On a caught error the dialog result is not set
                // here.
                SetDialogResult(isSuccess);
            }
            catch (NoNetworkConnectionException)
            {
                await DisplayError(AppResources.NoNetworkErrorMessage, AppResources.Error);
            }
            catch (Exception ex)
            {
                await DisplayError(ex.Message);
            }
            finally
            {
                loadingDialog.Hide();
                IsBusy = false;
            }
        }

        private async void UseJobsiteLocationCoords()
        {
            // Missing or 0,0 coordinates trigger geocoding of the address. Otherwise the known
            // position goes straight to the confirm step.
            if (_jobsiteLocation == null || (_jobsiteLocation.Latitude == 0 && _jobsiteLocation.Longitude == 0))
            {
                var result = await appData.JobsiteTable.GetLocationCoordinatesAsync(jobsite.Location, jobsite.City, jobsite.State, jobsite.PostalCode);
                if (!result.IsError)
                {
                    // The geocoded decimals are converted to double for Location, then the dialog
                    // moves to the confirm step.
                    _jobsiteLocation = new Location { Latitude = (double)result.Latitude, Longitude = (double)result.Longitude };
                    _currentStep = VerificationStep.ConfirmVerify;
                    OnPropertyChanged(nameof(IsChooseLocationStep));
                    OnPropertyChanged(nameof(IsConfirmVerifyStep));
                    OnPropertyChanged(nameof(JobsiteLocation));
                }
                else
                {
                    // Geocoding failed, so the dialog moves to the cannot-verify step with its
                    // message.
                    ErrorMessage = AppResources.CannotVerifyJobsiteLocation;
                    _currentStep = VerificationStep.CannotVerify;
                    OnPropertyChanged(nameof(IsChooseLocationStep));
                    OnPropertyChanged(nameof(IsCannotVerifyStep));
                    OnPropertyChanged(nameof(ErrorMessage));
                }
            }
            else
            {
                _currentStep = VerificationStep.ConfirmVerify;
                OnPropertyChanged(nameof(IsChooseLocationStep));
                OnPropertyChanged(nameof(IsConfirmVerifyStep));
            }
        }

        private async void UseDeviceLocationCoords()
        {
            // Retries the lookup in case it failed or had no result when the dialog opened.
            if (deviceLocation == null)
            {
                try
                {
                    this.deviceLocation = await Geolocation.GetLastKnownLocationAsync();
                }
                catch (Exception)
                { }
            }

            // Still no position after the retry, so the dialog moves to the cannot-verify step.
            if (deviceLocation == null)
            {
                ErrorMessage = AppResources.CannotVerifyDeviceLocation;
                _currentStep = VerificationStep.CannotVerify;
                OnPropertyChanged(nameof(IsChooseLocationStep));
                OnPropertyChanged(nameof(IsCannotVerifyStep));
                OnPropertyChanged(nameof(ErrorMessage));
            }
            else
            {
                // The device position goes straight to verification with no confirm step.
                await VerifyJobsite((decimal)deviceLocation.Latitude, (decimal)deviceLocation.Longitude);
            }
        }

        #endregion
    }
}
