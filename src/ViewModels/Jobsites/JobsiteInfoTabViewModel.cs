/*
 * Exposes display values for a jobsite info tab: the formatted address, whether coordinates are
 * set, and the type name.
 */
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Models;

namespace RapidServiceRequest.ViewModels.Jobsites
{
    public class JobsiteInfoTabViewModel: BaseViewModel
    {
        private Jobsite jobsite;

        public Jobsite Jobsite {
            get => jobsite;
            set
            {
                // The derived values are computed from the record, so views are told about them
                // each time it is replaced.
                SetProperty(ref jobsite, value);
                OnPropertyChanged(nameof(Address));
                OnPropertyChanged(nameof(IsLocationSet));
                OnPropertyChanged(nameof(JobsiteTypeName));
                OnPropertyChanged(nameof(Jobsite.Location));
            }
            
        }

        public string Address => Jobsite?.Location + ", " + Jobsite?.City +
                                 (Jobsite?.State.IsNullOrWhitespace() == true ? "" : ", " + Jobsite?.State) +
                                 (Jobsite?.PostalCode.IsNullOrWhitespace() == true ? "" : " " + Jobsite?.PostalCode);

        public bool IsLocationSet =>
            Jobsite is not null &&
            (Jobsite.Latitude != decimal.Zero || Jobsite.Longitude != decimal.Zero);

        public string JobsiteTypeName =>
            appData.JobsiteTypeTable.FindLocal(Jobsite?.JobsiteType ?? 0)?.TypeName ?? "Unspecified";

        public JobsiteInfoTabViewModel(Data.AppData appData) : base(appData)
        {
        }
    }
}
