/*
 * Builds the view tree for one labelled field row in code and returns its root. The root Grid has
 * a fixed 50-unit icon column and a star-width content column. Row 0 holds a tappable icon and a
 * bordered card. The card shows a preview value, an optional tooltip overlay and a watermark
 * label. Row 1 holds an error label. Every binding gives only a Path, so each resolves against the
 * inherited BindingContext of the item. Each static resource is resolved through
 * CreateServiceProvider, which hands the extension the target property, the shared name scope and
 * the chain of enclosing objects, innermost first.
 */
using System.Linq;
using System.Reflection;
using Telerik.XamarinForms.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Xaml.Internals;

namespace RapidServiceRequest.Views.WorkRequests
{
    public partial class WorkRequestWizardDetailsTabView : Views.RSRScreenContentView
    {
        private sealed partial class LabelFieldTemplate
        {
            /// <summary>
            /// Each call creates new instances of every element and a new name scope, so two items
            /// using this template share no views. The result is typed as object, and the caller
            /// receives rootGrid.
            /// </summary>
            internal object LoadDataTemplate()
            {
                Grid rootGrid;
                Label iconLabel;
                Grid contentGrid;
                RadBorder containerBorder;
                Grid cardGrid;
                StackLayout previewStack;
                // These two are created before the rest because they are registered by name in the
                // scope first; the other elements are created later, next to where they are filled
                // in.
                rootGrid = new Grid();
                iconLabel = new Label();
                containerBorder = new RadBorder();
                {
                    // The scope is attached to rootGrid, so "IconLabel" and "Container" resolve
                    // only inside this one instance. A second item built by another call gets its
                    // own scope, so the repeated names do not clash.
                    INameScope nameScope = new NameScope();
                    NameScope.SetNameScope((BindableObject) rootGrid, nameScope);
                    nameScope.RegisterName("IconLabel", (object) iconLabel);
                    // StyleId is filled with the registered name only when it is still null, so a
                    // value already present is kept.
                    if (((Element) iconLabel).StyleId == null)
                        ((Element) iconLabel).StyleId = "IconLabel";
                    nameScope.RegisterName("Container", (object) containerBorder);
                    if (((Element) containerBorder).StyleId == null)
                        ((Element) containerBorder).StyleId = "Container";
                    // The 16-unit right margin and zero spacing mean the 50-unit icon column sits
                    // directly against the content column, with the gap only on the outer right
                    // edge.
                    rootGrid.Margin = new Thickness(0.0, 0.0, 16.0, 0.0);
                    rootGrid.ColumnSpacing = 0.0;
                    {
                        // Binding IsVisible on the root hides the whole row, including its error
                        // label, when the context reports it is not visible.
                        BindingExtension bindingExtension = new BindingExtension()
                        {
                            Path = "IsVisible"
                        };
                        var binding = ((IMarkupExtension<BindingBase>) bindingExtension).ProvideValue((System.IServiceProvider) null);
                        ((BindableObject) rootGrid).SetBinding(VisualElement.IsVisibleProperty, binding);
                    }
                    rootGrid.RowSpacing = 0.0;
                    {
                        // Column 0 is a fixed width of 50, large enough for the icon label centred
                        // inside it.
                        ColumnDefinition columnDefinition = new ColumnDefinition();
                        ((BindableObject) columnDefinition).SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("50"));
                        ((DefinitionCollection<ColumnDefinition>) ((BindableObject) rootGrid).GetValue(Grid.ColumnDefinitionsProperty)).Add(columnDefinition);
                    }
                    {
                        // Column 1 is star-sized and takes all remaining width; with a 300-wide
                        // row it gets 250.
                        ColumnDefinition columnDefinition = new ColumnDefinition();
                        ((BindableObject) columnDefinition).SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                        ((DefinitionCollection<ColumnDefinition>) ((BindableObject) rootGrid).GetValue(Grid.ColumnDefinitionsProperty)).Add(columnDefinition);
                    }
                    {
                        // Row 0 is sized to its content and holds the icon and the bordered card.
                        RowDefinition rowDefinition = new RowDefinition();
                        ((BindableObject) rowDefinition).SetValue(RowDefinition.HeightProperty, new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                        ((DefinitionCollection<RowDefinition>) ((BindableObject) rootGrid).GetValue(Grid.RowDefinitionsProperty)).Add(rowDefinition);
                    }
                    {
                        // Row 1 is also sized to its content and holds the error label. When that
                        // label is hidden, this row takes no visible height.
                        RowDefinition rowDefinition = new RowDefinition();
                        ((BindableObject) rowDefinition).SetValue(RowDefinition.HeightProperty, new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                        ((DefinitionCollection<RowDefinition>) ((BindableObject) rootGrid).GetValue(Grid.RowDefinitionsProperty)).Add(rowDefinition);
                    }
                    {
                        ((BindableObject) iconLabel).SetValue(Grid.ColumnProperty, (object) 0);
                        {
                            // The icon's padding, font family and font size all come from the
                            // context, so each item can size and place its own glyph.
                            BindingExtension bindingExtension = new BindingExtension()
                            {
                                Path = "IconPadding"
                            };
                            var binding = ((IMarkupExtension<BindingBase>) bindingExtension).ProvideValue((System.IServiceProvider) null);
                            ((BindableObject) iconLabel).SetBinding(global::Xamarin.Forms.Label.PaddingProperty, binding);
                        }
                        {
                            BindingExtension bindingExtension = new BindingExtension()
                            {
                                Path = "IconFont"
                            };
                            var binding = ((IMarkupExtension<BindingBase>) bindingExtension).ProvideValue((System.IServiceProvider) null);
                            ((BindableObject) iconLabel).SetBinding(global::Xamarin.Forms.Label.FontFamilyProperty, binding);
                        }
                        {
                            BindingExtension bindingExtension = new BindingExtension()
                            {
                                Path = "IconSize"
                            };
                            var binding = ((IMarkupExtension<BindingBase>) bindingExtension).ProvideValue((System.IServiceProvider) null);
                            ((BindableObject) iconLabel).SetBinding(global::Xamarin.Forms.Label.FontSizeProperty, binding);
                        }
                        ((BindableObject) iconLabel).SetValue(View.HorizontalOptionsProperty, (object) LayoutOptions.Center);
                        ((NavigableElement) iconLabel).Style = (Style) new StaticResourceExtension()
                        {
                            // The "IconLabel" style is looked up with parents [iconLabel,
                            // rootGrid], so the search walks outward from the label through the
                            // listed objects.
                            Key = "IconLabel"
                        }.ProvideValue(CreateServiceProvider(VisualElement.StyleProperty, nameScope, iconLabel, rootGrid));
                        {
                            BindingExtension bindingExtension = new BindingExtension()
                            {
                                Path = "Icon"
                            };
                            // The icon's text comes from the Icon property, which is shown in the
                            // font bound from IconFont.
                            var binding = ((IMarkupExtension<BindingBase>) bindingExtension).ProvideValue((System.IServiceProvider) null);
                            ((BindableObject) iconLabel).SetBinding(global::Xamarin.Forms.Label.TextProperty, binding);
                        }
                        // The value stored under "AppPrimaryColor" is cast to Color here, so that
                        // resource must hold a Color.
                        iconLabel.TextColor = (Color) new StaticResourceExtension()
                        {
                            Key = "AppPrimaryColor"
                        }.ProvideValue(CreateServiceProvider(global::Xamarin.Forms.Label.TextColorProperty, nameScope, iconLabel, rootGrid));
                        ((BindableObject) iconLabel).SetValue(View.VerticalOptionsProperty, (object) LayoutOptions.Center);
                        ((BindableObject) iconLabel).SetValue(global::Xamarin.Forms.Label.VerticalTextAlignmentProperty, (object) TextAlignment.Center);
                        // A tap anywhere on the icon label runs whatever command the context
                        // exposes as IconTappedCommand.
                        TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                        {
                            BindingExtension bindingExtension = new BindingExtension()
                            {
                                Path = "IconTappedCommand"
                            };
                            var binding = ((IMarkupExtension<BindingBase>) bindingExtension).ProvideValue((System.IServiceProvider) null);
                            ((BindableObject) tapGestureRecognizer).SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandProperty, binding);
                        }
                        ((View) iconLabel).GestureRecognizers.Add((global::Xamarin.Forms.IGestureRecognizer) tapGestureRecognizer);
                        rootGrid.Children.Add((View) iconLabel);
                    }
                    // contentGrid has no row or column definitions. The border and the watermark
                    // label added to it share its single cell and overlap, and the later-added
                    // watermark is drawn on top.
                    contentGrid = new Grid();
                    ((BindableObject) contentGrid).SetValue(Grid.ColumnProperty, (object) 1);
                    // cardGrid is likewise a single cell that stacks the preview and the tooltip
                    // on top of each other.
                    cardGrid = new Grid();
                    previewStack = new StackLayout();
                    {
                        {
                            // The converter is assigned before ProvideValue is called, so the
                            // finished binding maps FieldState through it to the border colour.
                            BindingExtension bindingExtension = new BindingExtension();
                            bindingExtension.Converter = (IValueConverter) new StaticResourceExtension()
                            {
                                // For this lookup the target is the Converter property of
                                // BindingExtension, found by reflection, and the extension itself
                                // is the innermost parent.
                                Key = "FieldStateToBorderColorConverter"
                            }.ProvideValue(CreateServiceProvider(typeof (BindingExtension).GetRuntimeProperty("Converter"), nameScope, bindingExtension, containerBorder, contentGrid, rootGrid));
                            bindingExtension.Path = "FieldState";
                            var binding = ((IMarkupExtension<BindingBase>) bindingExtension).ProvideValue((System.IServiceProvider) null);
                            ((BindableObject) containerBorder).SetBinding(RadBorder.BorderColorProperty, binding);
                        }
                        ((NavigableElement) containerBorder).Style = (Style) new StaticResourceExtension()
                        {
                            // "WizardBorder" is resolved with containerBorder as the innermost
                            // parent, before the border has been placed in contentGrid. The lookup
                            // follows the listed parents, not the live tree.
                            Key = "WizardBorder"
                        }.ProvideValue(CreateServiceProvider(VisualElement.StyleProperty, nameScope, containerBorder, contentGrid, rootGrid));
                        previewStack.Style = (Style) new StaticResourceExtension()
                        {
                            // The parent chain names cardGrid and containerBorder even though
                            // previewStack is not yet a child of either. This lets the lookup see
                            // any resources those objects carry.
                            Key = "FieldDisplayContainer"
                        }.ProvideValue(CreateServiceProvider(VisualElement.StyleProperty, nameScope, previewStack, cardGrid, containerBorder, contentGrid, rootGrid));
                        Label previewLabel = new Label();
                        {
                            // The "MediumFontText" resource is cast to double, so it must hold a
                            // number.
                            previewLabel.FontSize = (double) new StaticResourceExtension()
                            {
                                Key = "MediumFontText"
                            }.ProvideValue(CreateServiceProvider(global::Xamarin.Forms.Label.FontSizeProperty, nameScope, previewLabel, previewStack, cardGrid, containerBorder, contentGrid, rootGrid));
                            {
                                // Binding IsEnabled lets the context mark the preview as inactive
                                // without hiding it.
                                BindingExtension bindingExtension = new BindingExtension()
                                {
                                    Path = "IsPreviewEnabled"
                                };
                                var binding = ((IMarkupExtension<BindingBase>) bindingExtension).ProvideValue((System.IServiceProvider) null);
                                ((BindableObject) previewLabel).SetBinding(global::Xamarin.Forms.VisualElement.IsEnabledProperty, binding);
                            }
                            ((NavigableElement) previewLabel).Style = (Style) new StaticResourceExtension()
                            {
                                Key = "EntryStyledLabelBaseStyle"
                            }.ProvideValue(CreateServiceProvider(VisualElement.StyleProperty, nameScope, previewLabel, previewStack, cardGrid, containerBorder, contentGrid, rootGrid));
                            {
                                // EditValuePreview supplies the text shown in the card as the
                                // field's current value.
                                BindingExtension bindingExtension = new BindingExtension()
                                {
                                    Path = "EditValuePreview"
                                };
                                var binding = ((IMarkupExtension<BindingBase>) bindingExtension).ProvideValue((System.IServiceProvider) null);
                                ((BindableObject) previewLabel).SetBinding(global::Xamarin.Forms.Label.TextProperty, binding);
                            }
                            previewLabel.TextColor = (Color) new StaticResourceExtension()
                            {
                                Key = "TextColor"
                            }.ProvideValue(CreateServiceProvider(global::Xamarin.Forms.Label.TextColorProperty, nameScope, previewLabel, previewStack, cardGrid, containerBorder, contentGrid, rootGrid));
                            // The label is added only after all its properties and bindings are
                            // set.
                            previewStack.Children.Add((View) previewLabel);
                        }
                        // The preview is added first, so the tooltip added next lies over it in
                        // the same cell.
                        cardGrid.Children.Add((View) previewStack);
                        {
                            Grid tooltipGrid = new Grid();
                            ((BindableObject) tooltipGrid).SetValue(Xamarin.Forms.Layout.PaddingProperty, (object) new Thickness(8.0, 0.0, 8.0, 0.0));
                            tooltipGrid.BackgroundColor = (Color) new StaticResourceExtension()
                            {
                                Key = "AppPrimaryColor"
                            }.ProvideValue(CreateServiceProvider(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, nameScope, tooltipGrid, cardGrid, containerBorder, contentGrid, rootGrid));
                            {
                                // The tooltip is shown only while IsTooltipOpen is true, and it
                                // otherwise leaves the preview uncovered.
                                BindingExtension bindingExtension = new BindingExtension()
                                {
                                    Path = "IsTooltipOpen"
                                };
                                var binding = ((IMarkupExtension<BindingBase>) bindingExtension).ProvideValue((System.IServiceProvider) null);
                                ((BindableObject) tooltipGrid).SetBinding(VisualElement.IsVisibleProperty, binding);
                            }
                            // Tapping the tooltip area runs TooltipTappedCommand, which lets the
                            // context close or act on the tooltip.
                            TapGestureRecognizer tooltipTapGestureRecognizer = new TapGestureRecognizer();
                            {
                                BindingExtension bindingExtension = new BindingExtension()
                                {
                                    Path = "TooltipTappedCommand"
                                };
                                var binding = ((IMarkupExtension<BindingBase>) bindingExtension).ProvideValue((System.IServiceProvider) null);
                                ((BindableObject) tooltipTapGestureRecognizer).SetBinding(global::Xamarin.Forms.TapGestureRecognizer.CommandProperty, binding);
                            }
                            ((View) tooltipGrid).GestureRecognizers.Add((global::Xamarin.Forms.IGestureRecognizer) tooltipTapGestureRecognizer);
                            // The tooltip label starts at the left and wraps by word, so long
                            // tooltip text grows the card's height instead of being cut off.
                            Label tooltipLabel = new Label();
                            ((BindableObject) tooltipLabel).SetValue(View.HorizontalOptionsProperty, (object) LayoutOptions.Start);
                            ((BindableObject) tooltipLabel).SetValue(global::Xamarin.Forms.Label.LineBreakModeProperty, (object) LineBreakMode.WordWrap);
                            {
                                BindingExtension bindingExtension = new BindingExtension()
                                {
                                    Path = "TooltipText"
                                };
                                var binding = ((IMarkupExtension<BindingBase>) bindingExtension).ProvideValue((System.IServiceProvider) null);
                                ((BindableObject) tooltipLabel).SetBinding(global::Xamarin.Forms.Label.TextProperty, binding);
                            }
                            ((BindableObject) tooltipLabel).SetValue(global::Xamarin.Forms.Label.TextColorProperty, (object) Color.White);
                            ((BindableObject) tooltipLabel).SetValue(View.VerticalOptionsProperty, (object) LayoutOptions.Center);
                            tooltipGrid.Children.Add((View) tooltipLabel);
                            // Because it is added after previewStack, the open tooltip covers the
                            // preview while it is visible.
                            cardGrid.Children.Add((View) tooltipGrid);
                        }
                        ((BindableObject) containerBorder).SetValue(ContentView.ContentProperty, (object) cardGrid);
                        contentGrid.Children.Add((View) containerBorder);
                        // The watermark label sits in the same cell as the border. Its visibility
                        // is bound to DisplayLabel, and its text to WatermarkText.
                        Label watermarkLabel = new Label();
                        {
                            {
                                BindingExtension bindingExtension = new BindingExtension()
                                {
                                    Path = "DisplayLabel"
                                };
                                var binding = ((IMarkupExtension<BindingBase>) bindingExtension).ProvideValue((System.IServiceProvider) null);
                                ((BindableObject) watermarkLabel).SetBinding(VisualElement.IsVisibleProperty, binding);
                            }
                            ((NavigableElement) watermarkLabel).Style = (Style) new StaticResourceExtension()
                            {
                                // "FieldLabelStyle" is resolved with parents [watermarkLabel,
                                // contentGrid, rootGrid], the path the label will have in the
                                // tree.
                                Key = "FieldLabelStyle"
                            }.ProvideValue(CreateServiceProvider(VisualElement.StyleProperty, nameScope, watermarkLabel, contentGrid, rootGrid));
                            {
                                BindingExtension bindingExtension = new BindingExtension()
                                {
                                    Path = "WatermarkText"
                                };
                                var binding = ((IMarkupExtension<BindingBase>) bindingExtension).ProvideValue((System.IServiceProvider) null);
                                ((BindableObject) watermarkLabel).SetBinding(global::Xamarin.Forms.Label.TextProperty, binding);
                            }
                            contentGrid.Children.Add((View) watermarkLabel);
                        }
                        // contentGrid has no row set, so it stays in row 0, and the column 1 set
                        // earlier places it beside the icon.
                        rootGrid.Children.Add((View) contentGrid);
                        // The error label goes in row 1, column 1, under the card and aligned with
                        // it rather than with the icon. Its visibility follows DisplayError, and
                        // its text follows ErrorMessage.
                        Label errorLabel = new Label();
                        {
                            ((BindableObject) errorLabel).SetValue(Grid.RowProperty, (object) 1);
                            ((BindableObject) errorLabel).SetValue(Grid.ColumnProperty, (object) 1);
                            {
                                BindingExtension bindingExtension = new BindingExtension()
                                {
                                    Path = "DisplayError"
                                };
                                var binding = ((IMarkupExtension<BindingBase>) bindingExtension).ProvideValue((System.IServiceProvider) null);
                                ((BindableObject) errorLabel).SetBinding(VisualElement.IsVisibleProperty, binding);
                            }
                            ((NavigableElement) errorLabel).Style = (Style) new StaticResourceExtension()
                            {
                                // The error style is looked up with only [errorLabel, rootGrid] as
                                // parents, because the label sits directly in the root grid.
                                Key = "ErrorMessageStyle"
                            }.ProvideValue(CreateServiceProvider(VisualElement.StyleProperty, nameScope, errorLabel, rootGrid));
                            {
                                BindingExtension bindingExtension = new BindingExtension()
                                {
                                    Path = "ErrorMessage"
                                };
                                var binding = ((IMarkupExtension<BindingBase>) bindingExtension).ProvideValue((System.IServiceProvider) null);
                                ((BindableObject) errorLabel).SetBinding(global::Xamarin.Forms.Label.TextProperty, binding);
                            }
                            rootGrid.Children.Add((View) errorLabel);
                        }
                    }
                }
                // The root grid is returned with all of its children attached.
                return (object) rootGrid;
            }

            /// <summary>
            /// Packs what a StaticResourceExtension needs into a service provider: the property
            /// being set, the scope that resolves names, and the chain of enclosing objects.
            /// Callers list parents innermost first, and parentValues is appended after them, so a
            /// lookup that gets past rootGrid continues into those objects. For the preview label's
            /// font size, the array becomes [previewLabel, previewStack, cardGrid, containerBorder,
            /// contentGrid, rootGrid, then parentValues]. targetProperty is a BindableProperty
            /// everywhere except the converter lookup, which passes a PropertyInfo.
            /// </summary>
            private XamlServiceProvider CreateServiceProvider(object targetProperty, INameScope nameScope, params object[] parents)
            {
                // One SimpleValueTargetProvider carries the parent array, the target property and
                // the name scope together.
                SimpleValueTargetProvider valueTargetProvider = new SimpleValueTargetProvider(parents.Concat<object>(parentValues).ToArray<object>(), targetProperty, nameScope);
                XamlServiceProvider serviceProvider = new XamlServiceProvider();
                // The same object is registered under both service types. Target queries and name
                // or reference queries are therefore answered from one parent chain and one scope.
                serviceProvider.Add(typeof (IProvideValueTarget), (object) valueTargetProvider);
                serviceProvider.Add(typeof (IReferenceProvider), (object) valueTargetProvider);
                return serviceProvider;
            }
        }
    }
}
