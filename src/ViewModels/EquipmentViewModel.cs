/*
 * Builds the equipment screen's category list from the first equipment structure held by AppData.
 * Each category with at least one size gets its own EquipmentCategoryViewModel. Each category's
 * expanded state is kept in Preferences under its ID: LoadEquipment reads it back when building
 * the list, and the IsExpanded setter writes every later change. Refresh passes a manual equipment
 * sync to the app's synchronization processor, and the caller supplies the tap, new-request and
 * link commands.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using RapidServiceRequest.Common;
using RapidServiceRequest.Data;
using RapidServiceRequest.Models;
using RapidServiceRequest.Resx;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RapidServiceRequest.ViewModels
{
    public class EquipmentViewModel : BaseViewModel
    {
        /// <summary>
        /// Replaced as a whole by LoadEquipment. ShowNoEquipmentMessage is computed from its count,
        /// so each replacement must be followed by a change notice for that property.
        /// </summary>
        public RangeEnabledObservableCollection<EquipmentCategoryViewModel> EquipmentCategoryCollection { get; private set; } = new RangeEnabledObservableCollection<EquipmentCategoryViewModel>();
        public ICommand ShowPdfCommand { get; }

        public ICommand LongPressCommand { get; }

        private bool isRefreshing;
        public ICommand RefreshCommand { get; }
        public bool IsRefreshing {
            get => isRefreshing;
            set => SetProperty(ref isRefreshing, value);
        }

        public  ICommand ItemTapCommand { get; }

        public ICommand NewRequestTapCommand { get; }

        public ICommand LinkTapCommand { get; }

        public bool ShowNoEquipmentMessage => EquipmentCategoryCollection.Count <= 0;

        public EquipmentViewModel(AppData appData, ICommand itemTapCommand, ICommand newRequestTapCommand, ICommand linkTapCommand): base(appData)
        {
            LongPressCommand = new Command((cat) =>
            {
                ExpandCollapseAll((EquipmentCategoryViewModel)cat);
            });
            ItemTapCommand = itemTapCommand;
            NewRequestTapCommand = newRequestTapCommand;
            LinkTapCommand = linkTapCommand;
            RefreshCommand = new Command(async () => await RefreshRemote());
        }

        public async Task LoadEquipment()
        {
            // IsBusy is shared through the base class, so a load started while another busy
            // operation runs is dropped, not queued.
            if (IsBusy) return;
            IsBusy = true;

            try
            {
                var equipment = appData.GetEquipmentStructure().FirstOrDefault();
                // A missing structure gives an empty list, so ShowNoEquipmentMessage becomes true.
                // Categories whose SizeCount is 0 are left out.
                var categories = (equipment?.Categories.Where(c => c.SizeCount > 0) ?? new EquipmentCategory[0]).ToList();

                // Category must be set before IsExpanded in the initializer, because the
                // IsExpanded setter reads Category.ID to store the state. A stored false matches
                // the field's default, so the setter returns early and writes nothing.
                var catViewModels = categories.Select(p => new EquipmentCategoryViewModel
                {
                    Category = p,
                    Sizes = new RangeEnabledObservableCollection<EquipmentSize>(p.Sizes),
                    IsExpanded = GetExpandedState(p.ID)
                }).ToList();

                EquipmentCategoryCollection.Replace(catViewModels);
                OnPropertyChanged(nameof(ShowNoEquipmentMessage));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex?.Message);
                await DisplayError();
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task RefreshRemote()
        {
            // No IsRefreshing guard: the pull sets IsRefreshing (two-way) before it runs this command.
            if (IsBusy) return;

            try
            {
                IsRefreshing = true;
                // Runs inside the try, so an exception from the sync request ends in the generic
                // error dialog instead of escaping the command.
                RSRApp.Instance.SynchronizationProcessor.TrySyncUserData(false, ManualSyncType.Equipments);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex?.Message);
                await DisplayError();
            }
        }

        /// <summary>
        /// The long-pressed category's current state is the pivot: if it is expanded, every
        /// category collapses; otherwise every one expands. Categories already in the target state
        /// are skipped by the setter's equality check, and each one that changes stores its new
        /// state.
        /// </summary>
        public void ExpandCollapseAll(EquipmentCategoryViewModel cat)
        {
            var state = cat.IsExpanded;
            EquipmentCategoryCollection.ForEach(s => s.IsExpanded = !state);
        }

        /// <summary>
        /// The key is built from the category ID, so ID 7 uses equip_expand_7. A category that was
        /// never stored reads as collapsed.
        /// </summary>
        public static bool GetExpandedState(int id) => Preferences.Get($"equip_expand_{id}", false);
        public static void SetExpandedState(int id, bool state) => Preferences.Set($"equip_expand_{id}", state);
    }

    public class EquipmentCategoryViewModel : INotifyPropertyChanged
    {
        private bool isExpanded;
        public bool IsExpanded
        {
            get => isExpanded;
            set
            {
                // Returning early on an unchanged value avoids a Preferences write and a redundant
                // change notice.
                if (isExpanded == value) return;
                isExpanded = value;
                EquipmentViewModel.SetExpandedState(Category.ID, value);
                OnPropertyChanged();
            }
        }
        public ICommand LongPressCommand { get; }
        public ICommand TapPressCommand { get; }
        public EquipmentCategory Category { get; set; }
        public RangeEnabledObservableCollection<EquipmentSize> Sizes { get; set; } = new RangeEnabledObservableCollection<EquipmentSize>();

        public EquipmentCategoryViewModel()
        {
            // Toggles the category passed as the command parameter, which need not be this
            // instance. The cast throws if the parameter is not an EquipmentCategoryViewModel.
            TapPressCommand = new Command((cat) =>
            {
                ((EquipmentCategoryViewModel)cat).IsExpanded = !((EquipmentCategoryViewModel)cat).IsExpanded;
            });
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }

    public class EquipmentSizeViewModel : INotifyPropertyChanged
    {
        public EquipmentSize Size { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
