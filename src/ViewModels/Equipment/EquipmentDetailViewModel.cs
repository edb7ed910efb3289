/*
 * Shows one equipment size with its attached blobs and the service clients linked to it. Setting
 * Equipment rebuilds both bound collections: Blobs from the size's own list and Clients from the
 * local ServiceClientEquipmentTable. The last item in each is marked with IsLast, and change
 * notifications are then raised for the view. BlobViewModel and EquipmentClientViewModel are the
 * row items, and taps on a service client go to the command supplied by the creator.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Models;
using Xamarin.Forms;

namespace RapidServiceRequest.ViewModels.Equipment
{
    public class EquipmentDetailViewModel : BaseViewModel
    {
        private EquipmentSize equipment;

        public EquipmentDetailViewModel(AppData appData, ICommand serviceClientTappedCommand) : base(appData)
        {
            ServiceClientTappedCommand = serviceClientTappedCommand;
        }

        public ICommand RequestJobsite { get; }

        public RangeEnabledObservableCollection<BlobViewModel> Blobs { get; set; } = new RangeEnabledObservableCollection<BlobViewModel>();

        public RangeEnabledObservableCollection<EquipmentClientViewModel> Clients { get; set; } = new RangeEnabledObservableCollection<EquipmentClientViewModel>();

        public RapidServiceRequest.Models.EquipmentSize Equipment
        {
            get
            {
                return equipment;
            }

            set
            {
                // The setter dereferences the new value at once, so assigning null throws. The
                // collections are rebuilt on every assignment, even when the same instance is
                // assigned again.
                SetProperty(ref equipment, value);

                Blobs.Clear();
                for (int i = 0; i < equipment.Blobs.Count; i++)
                {
                    var blob = equipment.Blobs[i];
                    // With three blobs, indices 0, 1 and 2 give IsLast true only for index 2.
                    Blobs.Add(new BlobViewModel { Blob = blob, IsLast = (i == equipment.Blobs.Count - 1) });
                }

                // IsLast below is measured against the count of service clients.
                var serviceClients = appData.ServiceClientEquipmentTable.GetForEquipmentSize(equipment.ID);
                // Select is deferred, so these view models are built only when the sequence is
                // enumerated; index is the position within serviceClients.
                var equipmentClientViewModels = serviceClients.Select((serviceClient, index) =>
                {
                    var viewModel = new EquipmentClientViewModel
                    {
                        ClientID = serviceClient.ID,
                        ClientName = serviceClient.ServiceClientName,
                        ContractorID = serviceClient.ContractorID,
                        ContractorName = serviceClient.ContractorName,
                        IsLast = (index == serviceClients.Count - 1)
                    };

                    return viewModel;
                });

                Clients.Clear();
                Clients.Replace(equipmentClientViewModels);

                // Raised after both collections are rebuilt. HasBlobs is computed and has no
                // setter, so its change must be announced here.
                OnPropertyChanged(nameof(Equipment));
                OnPropertyChanged(nameof(Blobs));
                OnPropertyChanged(nameof(HasBlobs));
                OnPropertyChanged(nameof(Clients));
            }
        }

        public ICommand ServiceClientTappedCommand { get; }

        public bool HasBlobs { get { return Blobs.Count > 0; } }
    }

    public class BlobViewModel : INotifyPropertyChanged
    {
        private bool isDownloading;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsDownloading
        {
            get
            {
                return isDownloading;
            }

            set
            {
                // An early return means PropertyChanged fires only when the value actually
                // changes.
                if (value == isDownloading)
                    return;

                isDownloading = value;
                OnPropertyChanged(nameof(IsDownloading));
            }
        }

        public bool IsLast { get; set; }

        public Blob Blob { get; set; }

        public string Title
        {
            get
            {
                // Falls back from Title to the name without extension, then to a fixed label. For
                // example, a blank Title with Name "manual.pdf" shows "manual". Blob must be set
                // before Title is read.
                return
                    !StringExtensions.IsNullOrWhitespace(Blob.Title) ? Blob.Title :
                    !StringExtensions.IsNullOrWhitespace(Blob.Name) ? Path.GetFileNameWithoutExtension(Blob.Name) :
                    "(unnamed)";
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Copying the handler to a local means a subscriber removed between the null check and
            // the call cannot cause a null dereference.
            var handler = PropertyChanged;
            if (handler == null)
                return;

            handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class EquipmentClientViewModel
    {
        public int ClientID { get; set; }

        public string ClientName { get; set; }

        public int ContractorID { get; set; }

        public string ContractorName { get; set; }

        public bool IsLast { get; set; }

        public string ClientAndContractor
        {
            get
            {
                // A null name concatenates as empty text, so ClientName "Client A" with a null
                // ContractorName gives "Client A ()".
                return ClientName + " (" + ContractorName + ")";
            }
        }
    }
}
