/*
 * Builds the visual tree for one date-entry field in code and resolves its shared styles, colors
 * and converter as static resources. LoadDataTemplate creates the controls first, registers two of
 * them by name, then sets up and nests them. An icon sits in the left column; a bordered date
 * picker with an overlaid tooltip and a caption sits on the right, with an error label in a second
 * row. Nearly every visible value and both commands are bound by path to whatever binding context
 * the root grid receives. Each resource lookup goes through FindStaticResource, which combines the
 * given element chain with the class's parentValues.
 */
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace RapidServiceRequest.Views.WorkRequests
{
    public partial class WorkRequestWizardDetailsTabView : RSRScreenContentView
    {
        private sealed partial class DateFieldTemplate
        {
            /// <summary>
            /// Every call creates a new set of controls and a new name scope, so each instance of
            /// the template gets its own tree. The root Grid is returned typed as object.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var __rootgrid = new Grid();
                var IconLabel = new Label();
                var iconTapGestureRecognizer = new TapGestureRecognizer();
                var fieldGrid = new Grid();
                var Container = new Telerik.XamarinForms.Primitives.RadBorder();
                var radGridFieldDate = new Grid();
                var radStackLayoutFieldDate = new StackLayout();
                var radDatePicker = new Telerik.XamarinForms.Input.RadDatePicker();
                var selectorSettings = new Telerik.XamarinForms.Input.PickerPopupSelectorSettings();
                var tooltipGrid = new Grid();
                var tooltipTapGestureRecognizer = new TapGestureRecognizer();
                var tooltipLabel = new Label();
                var LabelPickerDate = new Label();
                var LabelPickerDateError = new Label();

                // The scope is attached to the root, so the names "IconLabel" and "Container"
                // resolve only inside this instance. The same scope is passed to every resource
                // lookup below. StyleId is only filled in when it is still null, so a value set
                // earlier is kept.
                var nameScope = new NameScope();
                NameScope.SetNameScope(__rootgrid, nameScope);
                ((INameScope)nameScope).RegisterName("IconLabel", IconLabel);
                if (IconLabel.StyleId == null)
                    IconLabel.StyleId = "IconLabel";
                ((INameScope)nameScope).RegisterName("Container", Container);
                if (Container.StyleId == null)
                    Container.StyleId = "Container";

                // Column 0 is a fixed 50 units wide for the icon, and column 1 takes the rest. Row
                // 0 holds the icon and the field, and row 1 holds the error label. The whole field
                // hides when the context's IsVisible is false.
                __rootgrid.SetValue(View.MarginProperty, new Thickness(0, 0, 16, 0));
                __rootgrid.SetValue(Grid.ColumnSpacingProperty, 0.0);
                __rootgrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsVisible"));
                __rootgrid.SetValue(Grid.RowSpacingProperty, 0.0);
                __rootgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
                __rootgrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                __rootgrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                __rootgrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                IconLabel.SetValue(Grid.ColumnProperty, 0);
                IconLabel.SetBinding(Label.PaddingProperty, new Binding("IconPadding"));
                IconLabel.SetBinding(Label.FontFamilyProperty, new Binding("IconFont"));
                IconLabel.SetBinding(Label.FontSizeProperty, new Binding("IconSize"));
                IconLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
                // Each lookup lists the element being set first and then its containers outward to
                // the root, matching where the element sits in the tree built here.
                IconLabel.Style = (Style)FindStaticResource("IconLabel", VisualElement.StyleProperty, nameScope, IconLabel, __rootgrid);
                IconLabel.SetBinding(Label.TextProperty, new Binding("Icon"));
                // TextColor is assigned locally, so it wins over any text color the IconLabel
                // style sets, whatever the order of the two assignments.
                IconLabel.TextColor = (Color)FindStaticResource("AppPrimaryColor", Label.TextColorProperty, nameScope, IconLabel, __rootgrid);
                IconLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                IconLabel.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
                iconTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("IconTappedCommand"));
                IconLabel.GestureRecognizers.Add(iconTapGestureRecognizer);
                __rootgrid.Children.Add(IconLabel);

                // No row is set, so fieldGrid stays in row 0. Its two children, Container and
                // LabelPickerDate, also get no row or column, so they share the same cell.
                fieldGrid.SetValue(Grid.ColumnProperty, 1);

                // The converter is resolved with the Binding's Converter property as its target.
                // It must exist before the Binding is built, because the Binding constructor takes
                // it, and it maps FieldState to the border color.
                var borderColorConverter = (IValueConverter)FindStaticResource("FieldStateToBorderColorConverter", typeof(BindingExtension).GetRuntimeProperty("Converter"), nameScope, Container, fieldGrid, __rootgrid);
                Container.SetBinding(Telerik.XamarinForms.Primitives.RadBorder.BorderColorProperty, new Binding("FieldState", converter: borderColorConverter));
                Container.Style = (Style)FindStaticResource("WizardBorder", VisualElement.StyleProperty, nameScope, Container, fieldGrid, __rootgrid);

                radStackLayoutFieldDate.Style = (Style)FindStaticResource("FieldDisplayContainer", VisualElement.StyleProperty, nameScope, radStackLayoutFieldDate, radGridFieldDate, Container, fieldGrid, __rootgrid);

                // The picker's Date is two-way to Value in practice only if the context exposes a
                // settable Value; it is disabled whenever IsActive is false.
                radDatePicker.SetBinding(Telerik.XamarinForms.Input.RadDatePicker.DateProperty, new Binding("Value"));
                radDatePicker.DisplayLabelStyle = (Style)FindStaticResource("DateTimeDisplayStyle", Telerik.XamarinForms.Input.RadPickerBase.DisplayLabelStyleProperty, nameScope, radDatePicker, radStackLayoutFieldDate, radGridFieldDate, Container, fieldGrid, __rootgrid);
                // The display format includes a four-digit year, while the spinner format below
                // uses only month and day.
                radDatePicker.SetValue(Telerik.XamarinForms.Input.RadPickerBase.DisplayStringFormatProperty, "MM/dd/yyyy");
                radDatePicker.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsActive"));
                radDatePicker.SetBinding(Telerik.XamarinForms.Input.RadPickerBase.PlaceholderProperty, new Binding("WatermarkText"));
                radDatePicker.PlaceholderLabelStyle = (Style)FindStaticResource("DateTimePlaceholderStyle", Telerik.XamarinForms.Input.RadPickerBase.PlaceholderLabelStyleProperty, nameScope, radDatePicker, radStackLayoutFieldDate, radGridFieldDate, Container, fieldGrid, __rootgrid);
                radDatePicker.SetValue(Telerik.XamarinForms.Input.RadMultiSpinnerPickerBase.SpinnerFormatProperty, "MM/dd");
                // The popup header and the placeholder both show WatermarkText, so the field's
                // prompt also titles the selector.
                selectorSettings.SetBinding(Telerik.XamarinForms.Input.PickerPopupSelectorSettings.HeaderLabelTextProperty, new Binding("WatermarkText"));
                radDatePicker.SetValue(Telerik.XamarinForms.Input.RadPickerBase.SelectorSettingsProperty, selectorSettings);
                radStackLayoutFieldDate.Children.Add(radDatePicker);
                radGridFieldDate.Children.Add(radStackLayoutFieldDate);

                // tooltipGrid is added to radGridFieldDate after the picker's stack layout and
                // gets no row or column, so it covers the picker while IsTooltipOpen is true.
                // Tapping it runs TooltipTappedCommand.
                tooltipGrid.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(8, 0, 8, 0));
                tooltipGrid.BackgroundColor = (Color)FindStaticResource("AppPrimaryColor", VisualElement.BackgroundColorProperty, nameScope, tooltipGrid, radGridFieldDate, Container, fieldGrid, __rootgrid);
                tooltipGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsTooltipOpen"));
                tooltipTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("TooltipTappedCommand"));
                tooltipGrid.GestureRecognizers.Add(tooltipTapGestureRecognizer);

                tooltipLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
                tooltipLabel.SetValue(Label.LineBreakModeProperty, LineBreakMode.WordWrap);
                tooltipLabel.SetBinding(Label.TextProperty, new Binding("TooltipText"));
                // The fixed white text sits on the AppPrimaryColor background set above.
                tooltipLabel.SetValue(Label.TextColorProperty, Color.White);
                tooltipLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                tooltipGrid.Children.Add(tooltipLabel);
                radGridFieldDate.Children.Add(tooltipGrid);

                // The inner grid, holding the picker and the tooltip, becomes the bordered
                // container's single content.
                Container.SetValue(ContentView.ContentProperty, radGridFieldDate);
                fieldGrid.Children.Add(Container);

                // The caption is added after Container in the same cell, so it draws on top of the
                // border. It shows only while DisplayLabel is true.
                LabelPickerDate.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplayLabel"));
                LabelPickerDate.Style = (Style)FindStaticResource("FieldLabelStyle", VisualElement.StyleProperty, nameScope, LabelPickerDate, fieldGrid, __rootgrid);
                LabelPickerDate.SetBinding(Label.TextProperty, new Binding("WatermarkText"));
                fieldGrid.Children.Add(LabelPickerDate);
                __rootgrid.Children.Add(fieldGrid);

                // The error goes in column 1 of row 1, so it lines up under the field rather than
                // under the icon. It shows only while DisplayError is true.
                LabelPickerDateError.SetValue(Grid.RowProperty, 1);
                LabelPickerDateError.SetValue(Grid.ColumnProperty, 1);
                LabelPickerDateError.SetBinding(VisualElement.IsVisibleProperty, new Binding("DisplayError"));
                LabelPickerDateError.Style = (Style)FindStaticResource("ErrorMessageStyle", VisualElement.StyleProperty, nameScope, LabelPickerDateError, __rootgrid);
                LabelPickerDateError.SetBinding(Label.TextProperty, new Binding("ErrorMessage"));
                __rootgrid.Children.Add(LabelPickerDateError);

                return __rootgrid;
            }

            /// <summary>
            /// Callers cast the result directly, so a resource of the wrong type throws
            /// InvalidCastException at the call site. This method adds no handling when a key is
            /// not found.
            /// </summary>
            private object FindStaticResource(string key, object targetProperty, INameScope nameScope, params object[] nodes)
            {
                // Builds the parent chain as nodes followed by parentValues. For example, 3 nodes
                // and 2 parentValues give 5 entries, with the nodes at indexes 0 to 2 and the
                // parentValues at 3 and 4.
                var parents = new object[nodes.Length + parentValues.Length];
                Array.Copy(nodes, 0, parents, 0, nodes.Length);
                Array.Copy(parentValues, 0, parents, nodes.Length, parentValues.Length);

                var valueTargetProvider = new SimpleValueTargetProvider(parents, targetProperty, nameScope);
                var serviceProvider = new XamlServiceProvider();
                // The same provider is registered under both interfaces, so the extension sees one
                // consistent target, parent chain and name scope.
                serviceProvider.Add(typeof(IProvideValueTarget), valueTargetProvider);
                serviceProvider.Add(typeof(IReferenceProvider), valueTargetProvider);

                return ((IMarkupExtension)new StaticResourceExtension { Key = key }).ProvideValue(serviceProvider);
            }
        }
    }
}
