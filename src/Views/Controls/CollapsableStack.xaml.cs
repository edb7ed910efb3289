/*
 * Renders the items of a bound collection through ItemTemplate into CollectionContainer, showing
 * only the leading items allowed by DisplayedItemsCount until the show-all button expands it to
 * the whole collection. Changing ItemsSource, ItemTemplate or DisplayedItemsCount triggers
 * UpdateView, which builds child views on a background thread after a delay and then swaps them in
 * on the UI thread. Change notifications from the collection are instead patched in place by
 * ItemsSource_CollectionChanged. The isBusy flag is shared by UpdateView, Reset and both tap
 * handlers so that a rebuild already in progress is not overlapped.
 */
using RapidServiceRequest.Common;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Resx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RapidServiceRequest.Views.Controls
{
    public partial class CollapsableStack : ContentView
    {
        /// <summary>
        /// When true, IsInVisibleBounds admits every index, so the whole collection is shown;
        /// ShowAllButton_Tapped toggles it and Reset clears it.
        /// </summary>
        private bool isExpanded = false;
        /// <summary>
        /// Set while UpdateView rebuilds; it is cleared in the UI-thread finally block or when an
        /// earlier step throws, and while it is set UpdateView, Reset and both tap handlers return
        /// without acting.
        /// </summary>
        private bool isBusy = false;


        public delegate void ClearAllEventHandler(object sender);

        public event ClearAllEventHandler OnClearAll;

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(
            propertyName: "ItemTemplate",
            returnType: typeof(DataTemplate),
            declaringType: typeof(CollapsableStack),
            defaultValue: default(DataTemplate),
            propertyChanged: ItemTemplatePropertyChanged
        );

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
          propertyName: "ItemsSource",
          returnType: typeof(ICollection),
          declaringType: typeof(CollapsableStack),
          defaultValue: default(ICollection),
          propertyChanged: ItemsSourcePropertyChanged
        );

        public static readonly BindableProperty DisplayedItemsCountProperty = BindableProperty.Create(
            propertyName: "DisplayedItemsCount",
            returnType: typeof(int),
            declaringType: typeof(CollapsableStack),
            defaultValue: null,
            propertyChanged: DisplayedItemsCountPropertyChanged
        );

        public static readonly BindableProperty ClearAllCommandProperty = BindableProperty.Create(
           propertyName: "ClearAllCommand",
           returnType: typeof(ICommand),
           declaringType: typeof(CollapsableStack),
           defaultValue: default(ICommand)
       );

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public ICollection ItemsSource
        {
            get => (ICollection)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public int DisplayedItemsCount
        {
            get => (int)GetValue(DisplayedItemsCountProperty);
            set => SetValue(DisplayedItemsCountProperty, value);
        }

        public ICommand ClearAllCommand
        {
            get => (ICommand)GetValue(ClearAllCommandProperty);
            set => SetValue(ClearAllCommandProperty, value);
        }

        private static void ItemTemplatePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (CollapsableStack)bindable;
            control.UpdateView();
        }

        private static void ItemsSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (CollapsableStack)bindable;
            // The subscription is moved before the rebuild so that later notifications come only
            // from the new collection.
            control.ItemsSourceChanged(oldValue, newValue);
            control.UpdateView();
        }

        private static void DisplayedItemsCountPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (CollapsableStack)bindable;
            control.UpdateView();
        }

        public CollapsableStack()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Collapses back to the limited view and rebuilds it; a call made during a rebuild is
        /// ignored and leaves isExpanded unchanged.
        /// </summary>
        public void Reset()
        {
            if (this.isBusy)
                return;
            this.isExpanded = false;
            UpdateView();
        }

        /// <summary>
        /// Collections that do not implement INotifyCollectionChanged are never subscribed, so they
        /// only refresh when a property change runs UpdateView.
        /// </summary>
        private void ItemsSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollectionChanged)
                oldCollectionChanged.CollectionChanged -= ItemsSource_CollectionChanged;
            if (newValue is INotifyCollectionChanged newCollectionChanged)
                newCollectionChanged.CollectionChanged += ItemsSource_CollectionChanged;
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Edits are applied to the existing children on the UI thread after a delay of 200,
            // instead of rebuilding the whole list.
            DispatcherHelper.PostOnUIThreadAfter(() =>
             {
                 var needsInvalidation = false;
                 e.Apply(
                     insert: (item, index, _) =>
                    {
                        // While collapsed, inserts at or past the visible limit do not change the
                        // view; while expanded, every index passes.
                        if (!this.IsInVisibleBounds(index))
                            return;

                         // Keeps the collapsed view at the limit, for example with
                         // DisplayedItemsCount 3 and three children, an insert at index 1 gives 3
                         // + 1 > 3, so the last child is dropped and the new one goes in at index
                         // 1.
                         if (!this.isExpanded && this.CollectionContainer.Children.Count + 1 > this.DisplayedItemsCount)
                             this.CollectionContainer.Children.RemoveAt(this.CollectionContainer.Children.Count - 1);
                         this.CollectionContainer.Children.Insert(index, this.CreateChild(item));
                         this.IsVisible = true;
                         needsInvalidation = true;
                    },
                     removeAt: (item, index) =>
                     {
                         // While collapsed, removing an item that has no child shown leaves the
                         // view untouched.
                         if (!this.isExpanded && index >= this.CollectionContainer.Children.Count)
                            return;

                         this.CollectionContainer.Children.RemoveAt(index);
                         // After the removal the child count is the index of the freed slot at the
                         // end; for example, three children and a removal at index 0 gives
                         // lastIndex 2, and the item now at position 2 of the already-changed
                         // source fills it if it is within the limit.
                         var lastIndex = this.CollectionContainer.Children.Count;
                         if (!this.isExpanded && this.IsInVisibleBounds(lastIndex))
                         {
                             object lastItemInList = ItemsSource.ElementAt(lastIndex);
                             if (lastItemInList != null)
                                 this.CollectionContainer.Children.Insert(lastIndex, this.CreateChild(lastItemInList));
                         }
                         needsInvalidation = true;
                     },
                     reset: () =>
                     {
                         // A reset reruns the full rebuild, which refreshes the buttons itself, so
                         // the invalidation below is skipped.
                         this.UpdateView();
                         needsInvalidation = false;
                     });

                 if (needsInvalidation)
                 {
                     this.CollectionContainer.Invalidate();
                     this.UpdateActionButtons();
                 }
             }, 200);

        }

        private void UpdateView()
        {
            if (this.isBusy)
                return;

            // A null or empty source hides the whole control and returns before isBusy is set.
            if (this.ItemsSource == null || this.ItemsSource.Count == 0)
            {
                this.IsVisible = false;
                return;
            }
            this.IsVisible = true;

            this.isBusy = true;
            // While expanded, the show-all button turns into a spinning icon until the rebuild
            // finishes; if this setup throws, the busy flag is cleared and the rebuild is
            // abandoned.
            if (this.isExpanded)
            {
                try
                {
                    this.ShowAllButton.HorizontalOptions = LayoutOptions.Center;
                    this.ShowAllButton.FontFamily = "MaterialIcons";
                    this.ShowAllButton.Text = "cached";
                    this.ShowAllButton.FontSize = (double)(RSRApp.Instance.Resources["ControlIconSizeMaterial"]);

                    // The repeat callback always returns true, so the rotation loops until
                    // AbortAnimation("rotate") runs in the UI step below.
                    new Animation(v => ShowAllButton.Rotation = v, 0, 360).Commit(this, "rotate", 16, 1000, Easing.Linear, (v, c) => ShowAllButton.Rotation = 0, () => true);
                }
                catch
                {
                    this.isBusy = false;
                    return;
                }
            }

            // Enumeration stops at the first index outside the visible bounds, so a collapsed
            // build creates at most DisplayedItemsCount children.
            DispatcherHelper.PostOnBackgroundThreadAfter(200, () =>
             {
                 var childrenToAdd = new List<View>();
                 try
                 {
                     int childIndex = 0;
                     foreach (var item in this.ItemsSource)
                     {
                         if (!IsInVisibleBounds(childIndex))
                             break;
                         childIndex++;

                         View child = this.CreateChild(item);
                         childrenToAdd.Add(child);
                     }
                 }
                 catch
                 {
                     // If enumeration fails, the current children stay as they are and only the
                     // busy flag is reset.
                     this.isBusy = false;
                     return;
                 }

                 DispatcherHelper.PostOnUIThread(this, () =>
                 {
                     try
                     {
                         // All children are swapped at once, so the list never shows a mix of old
                         // and new views.
                         this.CollectionContainer.Children.Clear();
                         foreach (var child in childrenToAdd)
                             this.CollectionContainer.Children.Add(child);

                         this.CollectionContainer.Invalidate();
                         this.UpdateActionButtons();

                         // Restores the button from its spinning icon to the text label once the
                         // expanded list is attached.
                         if (isExpanded)
                         {
                             this.AbortAnimation("rotate");
                             ShowAllButton.HorizontalOptions = LayoutOptions.Fill;
                             this.ShowAllButton.FontFamily = "OpenSansRegular";
                             this.ShowAllButton.Text = AppResources.ShowAll;
                             this.ShowAllButton.FontSize = (double)(RSRApp.Instance.Resources["MediumFontText"]);
                         }
                     }
                     finally
                     {
                         // The finally block clears the busy flag even if attaching the children
                         // throws.
                         this.isBusy = false;
                     }
                 });
             });
        }

        private View CreateChild(object item)
        {
            // ItemTemplate must be set and must produce a View; the item becomes that view's
            // binding context.
            var child = (View)this.ItemTemplate.CreateContent();
            child.BindingContext = item;
            return child;
        }

        private void UpdateActionButtons()
        {
            // With 5 items and DisplayedItemsCount 3, a collapsed view shows only the show-all
            // button and an expanded view shows only the clear-all button; with 3 or fewer items
            // both are hidden.
            this.ShowAllButton.IsVisible = this.ItemsSource.Count > this.DisplayedItemsCount ? !this.isExpanded : false;
            this.ClearAllButton.IsVisible = this.isExpanded && this.ItemsSource.Count > this.DisplayedItemsCount;
        }

        private void ShowAllButton_Tapped(object sender, EventArgs e)
        {
            if (this.isBusy)
                return;

            // The rebuild that follows applies the new mode, and the busy check above blocks a
            // second toggle until it is done.
            this.isExpanded = !this.isExpanded;
            this.UpdateView();
        }
   

        private void ClearAllButton_Tapped(object sender, EventArgs e)
        {
            if (this.isBusy)
                return;

            // Listeners are notified first and then the command runs with a null parameter; the
            // control itself removes no items.
            this.OnClearAll?.Invoke(this);
            this.ClearAllCommand?.Execute(null);
        }

        /// <summary>
        /// Collapsed, an index is visible only if it is below both DisplayedItemsCount and the
        /// number of items in the source.
        /// </summary>
        private bool IsInVisibleBounds(int index)
        {
            if (this.isExpanded)
                return true;

            return index < this.DisplayedItemsCount && index < this.ItemsSource.Count;

        }
    }
}
