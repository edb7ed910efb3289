/*
 * A Grid that lays its visible children side by side in equal-width columns and hides itself when
 * none are visible. Adding or removing a child, or a child's IsVisible change, rebuilds the
 * columns through UpdateByChildren. A non-null ForceIsVisible overrides this and sets the row's
 * visibility directly.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace RapidServiceRequest.Views.Controls
{
    public class AutoHideRow : Grid
    {
        public AutoHideRow()
        {
            this.ChildAdded += ChildAddedEventHandler;
            this.ChildRemoved += ChildRemovedEventHandler;
        }

        public static readonly BindableProperty ForceIsVisibleProperty = BindableProperty.Create(propertyName: "ForceIsVisible", returnType: typeof(bool?), declaringType: typeof(AutoHideRow), defaultValue: null, 
            defaultBindingMode: BindingMode.OneWay, validateValue: null, propertyChanged: ForceIsVisiblePropertyChanged, propertyChanging: null, coerceValue: null, defaultValueCreator: null);
        
        public bool? ForceIsVisible
        {
            get => (bool?)GetValue(ForceIsVisibleProperty);
            set => SetValue(ForceIsVisibleProperty, value);
        }

        /// <summary>
        /// Only a bool is applied at once; setting null leaves IsVisible unchanged until the next
        /// child event recomputes it.
        /// </summary>
        private static void ForceIsVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            AutoHideRow ctrl = (AutoHideRow) bindable;
            if (newValue is bool val)
            {
                ctrl.IsVisible = val;
            }
        }

        private void ChildAddedEventHandler(object sender, ElementEventArgs args)
        {
            // This subscription lets a child's later visibility change rebuild the columns; the
            // remove handler drops it so detached children stop triggering layout.
            args.Element.PropertyChanged += ChildProperyChanged;
            UpdateByChildren();
        }

        private void ChildRemovedEventHandler(object sender, ElementEventArgs args)
        {
            args.Element.PropertyChanged -= ChildProperyChanged;
            UpdateByChildren();
        }

        private void ChildProperyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "IsVisible")
            {
                UpdateByChildren();
            }
        }

        private void UpdateByChildren()
        {
            if (ForceIsVisible != null)
            {
                this.IsVisible = (bool) ForceIsVisible;
                return;
            }

            // Keeps visible children in their Children order; three children with the middle one
            // hidden give the first and third.
            var children = Children
                .Select((control, index) => new {control, index})
                .Where(p => p.control.IsVisible)
                .OrderBy(p => p.index)
                .ToList();

            // One star column per visible child gives equal widths; those two land in columns 0
            // and 1, while hidden children keep their old column.
            var columns = new ColumnDefinitionCollection();
            Enumerable.Range(0, children.Count).ForEach(p => columns.Add(
                new ColumnDefinition {Width = GridLength.Star}));
            this.ColumnDefinitions = columns;
            for (var i = 0; i < children.Count; i++)
            {
                SetColumn(children[i].control, i);
            }
            IsVisible = children.Count > 0;
        }
    }
}
