/*
 * Backs a form that creates or edits a Jobsite record. SetEditRecord installs the record, fills in
 * a default country, snapshots it and starts the header with a disabled save action. While the
 * form is open, each property change on the record re-raises the matching validity flags,
 * refreshes the save button and marks the form as changed. State and country are shown to the view
 * as names but stored on the record as abbreviations, converted through the Resx lookup lists.
 * SaveJobsite inserts a record whose ID is not positive and updates any other record; it asks for
 * confirmation first when a verified site's address differs from the snapshot.
 */
using System.Linq;
using System.Threading.Tasks;
using RapidServiceRequest.Common;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Models;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Services;
using RapidServiceRequest.Views;
using RapidServiceRequest.ViewModels.Dialogs;
using Xamarin.Forms;

namespace RapidServiceRequest.ViewModels.Jobsites
{
    public class AddEditJobsiteViewModel: BaseEditViewModel
	{
        /// <summary>
        /// A copy of the record as it was loaded, which IsAddressModified compares the edits with.
        /// </summary>
        private Jobsite originalJobsite;

        public AddEditJobsiteViewModel(IHeaderAction headerActionProvider, Data.AppData appData) :
            base(headerActionProvider, appData)
        {
        }

        private Jobsite jobsite;
        public Jobsite Jobsite
        {
            get { return jobsite; }
            // Detaches the handler from the outgoing record before the swap, so edits to a record
            // no longer shown cannot mark this form as changed or revalidate it.
            private set
            {
                if (jobsite != null)
                {
                    jobsite.PropertyChanged -= OnJobsitePropertyChanged;
                }

                SetProperty(ref jobsite, value);

                if (jobsite != null)
                {
                    jobsite.PropertyChanged += OnJobsitePropertyChanged;
                }

                // These three names are computed from the record rather than stored, so views
                // bound to them must be told whenever the record is replaced.
                OnPropertyChanged(nameof(CountryName));
                OnPropertyChanged(nameof(StateName));
                OnPropertyChanged(nameof(JobsiteTypeName));
            }
        }

        public string StateName
        {
            get => GetStateNameFromAbbr(Jobsite?.State);

            set
            {
                if (Jobsite is null)
                {
                    return;
                }

                // A name that is not in the current country's list comes back unchanged, so
                // free-typed text is stored on the record as entered.
                string stateAbbr = GetStateAbbrFromName(value);
                if (Jobsite.State != stateAbbr)
                {
                    Jobsite.State = GetStateAbbrFromName(value);
                }
            }
        }

        public string CountryName
        {
            get => GetCountryNameFromAbbr(Jobsite?.Country);

            set
            {
                if (Jobsite is null)
                {
                    return;
                }

                // Changing the country clears the state, because the state list and the name
                // conversions depend on Country. Setting StateName to "" stores "" as typed. That
                // setter raises nothing itself, so the change is announced explicitly.
                string countryAbbr = GetCountryAbbrFromName(value);
                if (Jobsite.Country != countryAbbr)
                {
                    Jobsite.Country = countryAbbr;
                    StateName = "";
                    OnPropertyChanged(nameof(StateName));
                }
            }
        }

        public Resx.State State
        {
            get
            {
                string stateAbbr = Jobsite?.State ?? "";
                // SingleOrDefault gives null when the abbreviation, including an empty one, is not
                // in the list. It throws if the list holds the same abbreviation twice.
                return Resx.States.Source(Country).SingleOrDefault(s => s.StateAbbr == stateAbbr);
            }
        }

        public Resx.Country Country
        {
            get
            {
                string countryAbbr = Jobsite?.Country ?? "";
                // An empty or unknown abbreviation resolves to the United States entry, so the
                // state lookups and conversions that use Country always have a list to search.
                return Resx.Countries.Source.SingleOrDefault(c => c.CountryAbbr == countryAbbr) ?? Resx.Countries.UnitedStates;
            }
        }

        public string JobsiteTypeName
        {
            // Shows "" when there is no record or the type ID is not found locally. Type ID 0
            // stands in when there is no record.
            get => appData.JobsiteTypeTable.FindLocal(Jobsite?.JobsiteType ?? 0)?.TypeName ?? "";
            set
            {

                if (Jobsite is null)
                {
                    return;
                }

                // A name that matches no local type stores 0, which IsTypeValid then reports as
                // invalid unless 0 is a real local ID.
                Jobsite.JobsiteType = (LookupTypeName(value)?.ID) ?? 0;
            }
        }

        /// <summary>
        /// Reads and writes the record without a null check, so Jobsite must be set first.
        /// IsTypeValid only reaches this getter after its own null check.
        /// </summary>
        public JobsiteType Type
        {
            get => appData.JobsiteTypeTable.FindLocal(Jobsite.JobsiteType);
            set { Jobsite.JobsiteType = value.ID; }
        }

        /// <summary>
        /// Must run before the form is used, because IsAddressModified relies on the snapshot taken
        /// here. The country default is applied before the record is installed, when no change
        /// handler is attached yet. As a result, the default neither counts as an edit nor differs
        /// from the snapshot. With validateOnInit, the validity flags are raised at once, so errors
        /// show before the first edit.
        /// </summary>
        public void SetEditRecord(Jobsite record, bool validateOnInit = false)
        {
            if (record.Country.IsNullOrWhitespace())
            {
                record.Country = appData.LoggedUser.CountryCode;
            }

            Jobsite = record;

            if (validateOnInit)
            {
                OnPropertyChanged(nameof(IsNameValid));
                OnPropertyChanged(nameof(IsLocationValid));
                OnPropertyChanged(nameof(IsCityValid));
                OnPropertyChanged(nameof(IsFormValid));
                UpdateHeaderActionButtonState(IsFormValid);
            }

            SetHeaderFlags(new[] { UIHeaderFlags.BackClose, UIHeaderFlags.ActionSave, UIHeaderFlags.ActionDisabled });

            // The snapshot is taken after the country default and before HasChanges is reset, so a
            // freshly loaded record compares as unmodified.
            originalJobsite = jobsite.Clone();
            HasChanges = false;
        }

        /// <summary>
        /// Each check passes when there is no record, so an empty form reports as valid.
        /// </summary>
        public bool IsFormValid => IsNameValid && IsLocationValid && IsCityValid && IsTypeValid;

        public bool IsNameValid => Jobsite is null || !Jobsite.JobsiteName.IsNullOrWhitespace();

        public bool IsLocationValid => Jobsite is null || !Jobsite.Location.IsNullOrWhitespace();

        public bool IsCityValid => Jobsite is null || !Jobsite.City.IsNullOrWhitespace();
        
        public bool IsTypeValid => Jobsite is null || Type is not null;

        /// <summary>
        /// Only name, location and city have their own flag raised. Every other change, including
        /// those made by the state, country and type setters above, still revalidates the whole
        /// form, updates the save button and sets HasChanges.
        /// </summary>
        private void OnJobsitePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(Jobsite.JobsiteName))
            {
                OnPropertyChanged(nameof(IsNameValid));
            }
            else if (args.PropertyName == nameof(Jobsite.Location))
            {
                OnPropertyChanged(nameof(IsLocationValid));
            }
            else if (args.PropertyName == nameof(Jobsite.City))
            {
                OnPropertyChanged(nameof(IsCityValid));
            }

            OnPropertyChanged(nameof(IsFormValid));
            UpdateHeaderActionButtonState(IsFormValid);

            HasChanges = true;
        }

        /// <summary>
        /// Reads originalJobsite, so it is only usable after SetEditRecord. Type, state and country
        /// are compared by converting the displayed names back to an ID or abbreviation. The type
        /// comparison assumes the displayed type name resolves to a local type.
        /// </summary>
        public bool IsAddressModified
        {
            get
            {
                return Jobsite.JobsiteName != originalJobsite.JobsiteName ||
                    Jobsite.Location != originalJobsite.Location ||
                    Jobsite.JobsiteDescription != originalJobsite.JobsiteDescription ||
                    LookupTypeName(JobsiteTypeName).ID != originalJobsite.JobsiteType ||
                    Jobsite.City != originalJobsite.City ||
                    GetStateAbbrFromName(StateName) != originalJobsite.State ||
                    GetCountryAbbrFromName(CountryName) != originalJobsite.Country ||
                    Jobsite.PostalCode != originalJobsite.PostalCode ||
                    Jobsite.ParcelNumber != originalJobsite.ParcelNumber ||
                    Jobsite.XStreet != originalJobsite.XStreet ||
                    Jobsite.BldgLot != originalJobsite.BldgLot ||
                    Jobsite.IsPowerlinePresent != originalJobsite.IsPowerlinePresent;
            }
        }

        public Command SaveJobsiteCommand { get; set; }
        public Command DeleteJobsiteCommand { get; set; }

        /// <summary>
        /// An ID above zero means the record is already stored. Zero or a negative ID goes to
        /// insert. Both paths return the record on success, and null when busy, invalid, declined
        /// or failed.
        /// </summary>
        public async Task<Jobsite> SaveJobsite()
        {
            if (Jobsite.ID > 0)
            {
                return await UpdateJobsite();
            }
            else
            {
                return await AddJobsite();
            }
        }

        private async Task<Jobsite> AddJobsite()
        {
            // The IsBusy guard drops a second save while one is running.
            if (IsBusy)
            {
                return null;
            }

            IsBusy = true;

            // Validity is rechecked after claiming the busy flag, so the flag must be released on
            // this early return.
            if (!IsFormValid)
            {
                IsBusy = false;
                return null;
            }

            var loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.Adding);
            try
            {
                await appData.JobsiteTable.InsertLocalAndRemote(Jobsite);
            }
            catch (NoNetworkConnectionException)
            {
                await DisplayError(AppResources.NoNetworkErrorMessage, AppResources.Error);
                // Returning from a catch still runs the finally block, so the loading dialog is
                // hidden and IsBusy cleared on every outcome.
                return null;
            }
            catch (System.Exception e)
            {
                await DisplayError(e.Message);
                return null;
            }
            finally
            {
                loadingDialog.Hide();
                IsBusy = false;
            }

            return Jobsite;
        }

        private async Task<Jobsite> UpdateJobsite()
        {
            if (IsBusy)
            {
                return null;
            }

            IsBusy = true;

            if (!IsFormValid)
            {
                IsBusy = false;
                return null;
            }

            // Defaults to Yes, so an unverified site or unchanged address skips the dialog and
            // passes true to UpdateLocalAndRemote.
            YesNoCancelDialogViewModel.YesNoCancel dialogResult = YesNoCancelDialogViewModel.YesNoCancel.Yes;

            if (Jobsite.IsVerified && IsAddressModified)
            {
                dialogResult = await RSRApp.Instance.DialogService.ShowYesNoCancelDialogAsync(appData,
                    AppResources.JobsiteAddressChange_Title, AppResources.JobsiteAddressChange_Message);
            }

            // Only No abandons the save. Cancel still saves, passing false as the second argument.
            if (dialogResult == YesNoCancelDialogViewModel.YesNoCancel.No)
            {
                IsBusy = false;
                return null;
            }

            var loadingDialog = await RSRApp.Instance.DialogService.ShowLoadingDialog(AppResources.Updating);

            try
            {
                await appData.JobsiteTable.UpdateLocalAndRemote(Jobsite,
                    dialogResult == YesNoCancelDialogViewModel.YesNoCancel.Yes);
            }
            catch (NoNetworkConnectionException)
            {
                await DisplayError(AppResources.NoNetworkErrorMessage, AppResources.Error);
                return null;
            }
            catch (System.Exception e)
            {
                await DisplayError(e.Message);
                return null;
            }
            finally
            {
                loadingDialog.Hide();
                IsBusy = false;
            }

            return Jobsite;
        }

        /// <summary>
        /// All four conversions return their input when no entry matches. For example,
        /// GetStateAbbrFromName("") gives "" unless an entry's name is "". The state conversions
        /// use whichever country Country resolves to at call time.
        /// </summary>
        private string GetStateAbbrFromName(string stateName) =>
            Resx.States.Source(Country).SingleOrDefault(s => s.StateName == stateName)?.StateAbbr ?? stateName;

        private string GetStateNameFromAbbr(string stateAbbr) =>
            Resx.States.Source(Country).SingleOrDefault(s => s.StateAbbr == stateAbbr)?.StateName ?? stateAbbr;

        private string GetCountryAbbrFromName(string countryName) =>
            Resx.Countries.Source.SingleOrDefault(c => c.CountryName == countryName)?.CountryAbbr ?? countryName;

        /// <summary>
        /// Unlike Country, an unmatched abbreviation first falls back to the logged-in user's
        /// country code and only then to the United States name. For example, an unknown code shows
        /// the user's country if that code is in the list.
        /// </summary>
        private string GetCountryNameFromAbbr(string countryAbbr)
        {
            var country = Resx.Countries.Source.SingleOrDefault(c => c.CountryAbbr == countryAbbr);

            if (country is null && !appData.LoggedUser.CountryCode.IsNullOrWhitespace())
            {
                country = Resx.Countries.Source.SingleOrDefault(c => c.CountryAbbr == appData.LoggedUser.CountryCode);
            }

            var countryName = country?.CountryName;
            
            if (countryName.IsNullOrWhitespace())
            {
                countryName = Resx.Countries.UnitedStates.CountryName;
            }

            return countryName;
        }

        /// <summary>
        /// Matches by display name and takes the first match, returning null when none matches.
        /// </summary>
        private JobsiteType LookupTypeName(string typeName) =>
            appData.JobsiteTypeTable.GetAllLocal().FirstOrDefault(s => s.TypeName == typeName);
	}
}
