/*
 * Builds a menu of five fixed tab items and binds them as the items source of ItemsCollection.
 * Every item carries the same tapCommand plus its own UICommandType, and the command forwards the
 * UICommandType it receives to SendCommand with this view as the sender. SetActiveTab highlights
 * one item by matching its numeric id against a MenuItemType value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RapidServiceRequest.Common;
using RapidServiceRequest.Resx;
using RapidServiceRequest.Views.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuView : RSRContentView
    {
        private MenuItem active;
        private readonly List<MenuItem> all;
        protected ICommand tapCommand;

        public MenuView()
        {
            this.InitializeComponent();

            // One command instance is shared by every item, and its parameter is passed on
            // unchanged to SendCommand.
            this.tapCommand = new Command<UICommandType>(argUICommandType => SendCommand(this, argUICommandType));
            all = new List<MenuItem>
            {
                new MenuItem(MenuItemType.Home, "home", IconFontType.Material, AppResources.Home, tapCommand, UICommandType.ShowHome),
                new MenuItem(MenuItemType.Requests, "playlist_add_check", IconFontType.Material, AppResources.Requests, tapCommand, UICommandType.ShowRequests),
                new MenuItem(MenuItemType.Equipment, "rv_hookup", IconFontType.Material, AppResources.Equipment, tapCommand, UICommandType.ShowEquipment),
                new MenuItem(MenuItemType.Jobsites, "landscape", IconFontType.Material, AppResources.Sites, tapCommand, UICommandType.ShowJobsites),
                new MenuItem(MenuItemType.ServiceClients, "\uf2b5", IconFontType.AwesomeSolid, AppResources.Clients, tapCommand, UICommandType.ShowServiceClientsList)
            };

            BindableLayout.SetItemsSource(this.ItemsCollection, all);
        }

        public void SetActiveTab(MenuItemType type)
        {
            // Every other item is made inactive first, so at most one item stays active across
            // repeated calls.
            all.Where(p => p.ItemId != (int)type).ForEach(p => p.MakeInactive());

            // Ids are the enum cast to int, as in the base constructor call. If no item matches,
            // active becomes null and no item is highlighted.
            active = all.FirstOrDefault(p => p.ItemId == (int)type);
            active?.MakeActive();
        }

		public override void UpdateSafeAreaPaddingForIos(Thickness safeAreaInsets)
		{
            // A value of -1 clears any fixed height, so the view can size to its content plus the
            // new padding.
            HeightRequest = -1;
			// The existing top padding is kept, and only the left, right and bottom padding follow
			// the safe-area insets.
			MainContainer.Padding = new Thickness(safeAreaInsets.Left, MainContainer.Padding.Top, safeAreaInsets.Right, safeAreaInsets.Bottom);
		}

        /// <summary>
        /// A tab entry that also stores the command and the command type that a tap should send.
        /// </summary>
        private class MenuItem : UITab
        {
            public MenuItem(MenuItemType itemId, string icon, IconFontType iconType, string label, ICommand tapCommand, UICommandType uiCommandType) :
                base((int)itemId, icon, iconType, label)
            {
                this.UICommandType = uiCommandType;
                this.TapCommand = tapCommand;
            }

            public ICommand TapCommand { get; private set; }


            public UICommandType UICommandType { get; private set; }
        }
    }
}
