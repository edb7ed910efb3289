/*
 * A tab bar control that copies a bound list of tabs into its own collection, which feeds the item
 * layout, and tracks one active tab. A tapped item is first routed to an attached provider. The
 * view makes that tab active only if the provider marks the tap handled, turning the previous tab
 * inactive and the new one active.
 */
using RapidServiceRequest.Common;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RapidServiceRequest.Views.Controls
{
	public partial class TabsMenuView : RSRContentView
	{
		public static readonly BindableProperty ActiveProperty =
			BindableProperty.Create( "Active",
			                         typeof( UITab ),
			                         typeof( TabsMenuView ),
			                         null,
			                         BindingMode.OneWay,
			                         null,
			                         ActivePropertyChanged );

		private ITabsMenuProvider tabbedControlProvider;

		public UITab Active
		{
			get => (UITab) GetValue( ActiveProperty );
			set => SetValue( ActiveProperty, value );
		}

		/// <summary>
		/// Single collection bound as the layout's items source for the view's whole lifetime;
		/// DisplayedItems changes refill it in place rather than swapping the source.
		/// </summary>
		private readonly RangeEnabledObservableCollection<UITab> displayedMenuItems = new RangeEnabledObservableCollection<UITab>();

		public static readonly BindableProperty DisplayedItemsProperty =
			BindableProperty.Create( "DisplayedItems",
			                         typeof( System.Collections.Generic.IReadOnlyList<UITab> ),
			                         typeof( TabsMenuView ),
			                         null,
			                         BindingMode.OneWay,
			                         null,
			                         DisplayedItemsPropertyChanged );

		public System.Collections.Generic.IReadOnlyList<UITab> DisplayedItems
		{
			get => (System.Collections.Generic.IReadOnlyList<UITab>) GetValue( DisplayedItemsProperty );
			set => SetValue( DisplayedItemsProperty, value );
		}

		public TabsMenuView()
		{
			InitializeComponent();

			BindableLayout.SetItemsSource( ItemsCollection, displayedMenuItems );
		}

		public void Attach( ITabsMenuProvider tabbedControlProvider )
		{
			this.tabbedControlProvider = tabbedControlProvider;
		}

		/// <summary>
		/// Runs when Active gets a new value, including a binding update, so the tabs' own state
		/// follows the property even when no tap occurred.
		/// </summary>
		private static void ActivePropertyChanged( BindableObject bindable, object oldValue, object newValue )
		{
			( oldValue as UITab )?.MakeInactive();
			( newValue as UITab )?.MakeActive();
		}

		private static void DisplayedItemsPropertyChanged( BindableObject bindable, object oldValue, object newValue )
		{
			TabsMenuView tabMenu = (TabsMenuView) bindable;
			// The new value is cast to a tab list, so any other non-null type bound here throws.
			tabMenu.displayedMenuItems.Replace( (System.Collections.Generic.IReadOnlyList<UITab>) newValue );
		}

		public override void UpdateSafeAreaPaddingForIos( Thickness safeAreaInsets )
		{
			// Minus one clears any fixed height, so the view measures again with the new bottom
			// padding.
			HeightRequest = -1;
			// Side and bottom insets come from the device; the container keeps its own top
			// padding.
			MainContainer.Padding = new Thickness( safeAreaInsets.Left,
			                                       MainContainer.Padding.Top,
			                                       safeAreaInsets.Right,
			                                       safeAreaInsets.Bottom );
		}

		private void MenuItem_Tapped( object sender, System.EventArgs e )
		{
			// Taps from elements whose binding context is not a tab are ignored.
			if ( !( sender is Element senderElement ) || !( senderElement.BindingContext is UITab tab ) )
			{
				return;
			}

			TabMenuTapCommandArg args = new TabMenuTapCommandArg( tab );
			tabbedControlProvider?.RouteTabsMenuTapCommand( args );

			// If the provider leaves the tap unhandled, the active tab stays as it was.
			if ( !args.Handled )
			{
				return;
			}

			// Try to make the currently active tab inactive
			this.Active?.MakeInactive();

			// Assign the active tab to this value
			Active = tab;

			// Make the active tab active
			Active.MakeActive();
		}
	}
}
