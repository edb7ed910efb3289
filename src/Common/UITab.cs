/*
 * Bindable model of one tab in a tabs menu: id, icon, icon font type, label, visibility and a top
 * indicator whose color marks the active tab. Each setter ignores an equal value and raises
 * PropertyChanged only on a real change. Changing IconType also raises changes for the font
 * family, size and padding derived from it. New tabs start visible and inactive, and MakeActive
 * and MakeInactive keep the same 3-unit top indicator, swapping only its color.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using RapidServiceRequest.Extensions;
using RapidServiceRequest.Views.Controls;
using Xamarin.Forms;

namespace RapidServiceRequest.Common
{
    public class UITab : INotifyPropertyChanged
    {
        /// <summary>
        /// Set only in the constructor.
        /// </summary>
        public int ItemId { get; private set; }

        private Thickness tabIndicatorThickness; 

        private Color tabIndicatorColor;

        private IconFontType iconType;
        public IconFontType IconType
        {
            get => iconType;

            set
            {
                if (iconType == value)
                {
                    return;
                }

                iconType = value;
                OnPropertyChanged();
                // These three are computed from IconType and have no setters, so their bindings
                // refresh only through these notices.
                OnPropertyChanged(nameof(IconFontFamily));
                OnPropertyChanged(nameof(IconFontSize));
                OnPropertyChanged(nameof(IconPadding));
            }
        }

        private string icon;
        public string Icon
        {
            get => icon;
            set
            {
                if (icon == value)
                {
                    return;
                }

                icon = value;
                OnPropertyChanged();
            }
        }

        private string label;

        public string Label
        {
            get => label;

            set
            {
                if (label == value)
                {
                    return;
                }

                label = value;
                OnPropertyChanged();
            }
        }

        public Thickness TabIndicatorThickness
        {
            get => tabIndicatorThickness;

            set
            {
                if (tabIndicatorThickness == value)
                {
                    return;
                }

                tabIndicatorThickness = value;
                OnPropertyChanged();
            }
        }

        public Color TabIndicatorColor
        {
            get => tabIndicatorColor;

            set
            {
                if (tabIndicatorColor == value)
                {
                    return;
                }

                tabIndicatorColor = value;
                OnPropertyChanged();
            }
        }

        private bool isTabVisible;
        public bool IsTabVisible
        {
            get => isTabVisible;
            set
            {
                if(isTabVisible == value)
                {
                    return;
                }

                isTabVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Computed on each read from IconType.
        /// </summary>
        public string IconFontFamily => IconType.ToFontFamily();

        public double IconFontSize => IconType.ToFontSize();

        public Thickness IconPadding => IconType.ToPadding();

        public UITab(int itemId, string icon, IconFontType iconType, string label)
        {
            ItemId = itemId;
            // Assigned through the setters; no handler can be attached yet, so these change events
            // reach no one.
            Icon = icon;
            IconType = iconType;
            Label = label;
            IsTabVisible = true;

            // Sets the initial indicator, so RSRApp.Instance must exist whenever a tab is built.
            MakeInactive();
        }

        public void MakeActive()
        {
            // Same thickness as MakeInactive, so the thickness setter ignores the repeat and only
            // the color changes.
            TabIndicatorThickness = new Thickness(0, 3, 0, 0);
            // Needs a Color stored under the TabActive key in the app resources.
            TabIndicatorColor = (Color)RSRApp.Instance.Resources["TabActive"];
        }

        public void MakeInactive()
        {
            TabIndicatorThickness = new Thickness(0, 3, 0, 0);
            // The inactive color comes from the app's primary color.
            TabIndicatorColor = RSRApp.Instance.GetAppPrimaryColor();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
