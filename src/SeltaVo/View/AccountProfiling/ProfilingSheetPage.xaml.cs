/*
 * Builds and drives an editable grid for one profiling template, opened as a modal page. On
 * navigation it creates a VMProfilingSheet and a fixed account-name column, then adds one
 * templated column for each attribute that passes the field-level check; each cell template is
 * assembled as a XAML string bound to the row's Fields[attributeId] entry. Grid events decide
 * which cells may enter edit mode and commit an edit when a ProfilingCellControl reports it is
 * done. The Save, Submit, info and cancel handlers commit the grid, persist through
 * RepoAccountProfiling, trigger an auto-send and navigate back when no cell errors remain. The
 * sorting and filter handlers keep the header view models in step with the sheet's SortInfo and
 * filters, so they rely on OnNavigatedTo having set VMProfilingSheet first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.ViewModel.AccountProfiling;
using SeltaVo.Model.AccountProfiling;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Views.Features;
using CommunityToolkit.Mvvm.ComponentModel;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.Service;
using SeltaVo.Repository;
using SeltaVo.Sync;
using SeltaVo.Settings;
using SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata;
using Metadata.SeltaVo.Metadata.VaultObject;
using System.Collections;
using CommunityToolkit.WinUI.UI.Controls;
using SeltaVo.Localization;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.Common.Models.Core;
using SeltaVo.Model;
using DynamicData;
using Tortenex.CrmDesktop.Common.Models.Visuals;
using MelneDor.Common.Applications.Interfaces;
using System.ComponentModel;
using static CommonServiceLocator.ServiceLocator;
using SeltaVo.ViewModel;

namespace SeltaVo.View.AccountProfiling
{
    public sealed partial class ProfilingSheetPage : Page, IModalPage
    {
        /// <summary>
        /// Limit on active picklist values for a product-metrics picklist column. With 11 active
        /// values the column shows a warning template instead of an editor; with 10 it stays
        /// editable.
        /// </summary>
        private const int MaxMetricsEntries = 10;

        private readonly IMetadataProvider _metadataProvider;
        private readonly RepoAccountProfiling _repoAccountProfiling;
        /// <summary>
        /// Template taken from the navigation parameter; Save reads its attributes, and the info
        /// pane receives it.
        /// </summary>
        private VMProfilingTemplate _vmProfilingTemplate;
        /// <summary>
        /// Replaced on every successful navigation and stays null when the parameter is not a
        /// usable template; the save, submit and info handlers check its Model before acting.
        /// </summary>
        public VMProfilingSheet VMProfilingSheet { get; private set; }

        public ProfilingSheetPage()
        {
            // Both services come from the service locator before InitializeComponent, so they are
            // available when the page's XAML is built.
            _metadataProvider = Current.GetInstance<IMetadataProvider>();
            _repoAccountProfiling = Current.GetInstance<RepoAccountProfiling>();
            this.InitializeComponent();
        }

        // IModalPage
        public bool IsModalMode(object parameter = null)
        {
            // The page reports itself as modal for every parameter.
            return true;
        }

        public string GetTitle(object parameter)
        {
            // The title is the template name, or null when the parameter is not a
            // VMProfilingTemplate.
            var vmProfilingTemplate = parameter as VMProfilingTemplate;
            return vmProfilingTemplate?.Name;
        }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            // The source and columns are reset first, so navigating here again does not add new
            // columns after the ones built last time.
            ProfilingDataGrid.ItemsSource = null;
            ProfilingDataGrid.Columns.Clear();

            _vmProfilingTemplate = e.Parameter as VMProfilingTemplate;
            // Without a profiling template, the method returns and the grid stays empty with no
            // view model.
            if (_vmProfilingTemplate?.ProfilingTemplate == null) { return; }

            // Tells the view-model builder whether this user already has a sheet for the template
            // (Existing) or whether a new one is being created (New).
            eObjectState state = _vmProfilingTemplate.HasProfilingSheetForThisUser ? eObjectState.Existing : eObjectState.New;

            var sheet = _vmProfilingTemplate.GetOrCreateProfilingSheet();

            // The builder receives the sheet under "Model" and the template under
            // "VMProfilingTemplate".
            Dictionary<string, object> dicParams = new Dictionary<string, object>()
            {
                { "Model", sheet },
                { "VMProfilingTemplate", _vmProfilingTemplate }
            };

            VMProfilingSheet = Current.GetInstance<IViewModelBuilder>().CreateInstance<VMProfilingSheet>(state, sheet.id, null, dicParams);

            // The account name field's label becomes the header of the first column; a missing
            // definition leaves the title null.
            var accountField = _metadataProvider.GetFieldDefn("account__v", "name__v");
            // If the resource is missing, style stays null and `style as Style` gives every header
            // a null style.
            Resources.TryGetValue("ProfilingColumnStyle", out var style);

            var Columns = new List<DataGridTemplateColumn>();
            // The name column has only a display template and no editing template, and it starts
            // sorted ascending.
            Columns.Add(new DataGridTemplateColumn
            {
                CellTemplate = (DataTemplate)Resources["ProfilingNameCellTemplate"],
                Header = new VMProfilingColumn { Title = accountField?.Label, Color = "grey__v", IsAscending = true },
                HeaderStyle = style as Style,
                CanUserReorder = false,
                CanUserSort = true,
                CanUserResize = true,
                MinWidth = 260,
                SortDirection = DataGridSortDirection.Ascending
            });

            // Only attributes that pass the repository's field-level accessibility check become
            // columns.
            foreach (var attribute in _vmProfilingTemplate.ProfilingTemplate.Attributes.Where(attr => _repoAccountProfiling.IsAccessibleBasedOnFls(_vmProfilingTemplate?.ProfilingTemplate, attr)))
            {
                // Returns null for an attribute whose field definition is missing, unless it is a
                // dynamic attribute; such attributes get no column.
                var column = GenerateProfilingColumn(attribute);

                if (column != null)
                {
                    var gridColumn = new DataGridTemplateColumn
                    {
                        CellEditingTemplate = CreateCellEditingTemplate(attribute, column),
                        CellTemplate = CreateCellTemplate(attribute, column),
                        Header = column,
                        HeaderStyle = style as Style,
                        CanUserReorder = false,
                        CanUserSort = true,
                        CanUserResize = true,
                        MinWidth = 260,
                        Width = DataGridLength.Auto,
                    };
                    if (gridColumn != null)
                    {
                        Columns.Add(gridColumn);
                    }
                }
            }

            // When at least one attribute column exists, the last one takes the remaining width as
            // a star column, while the name column keeps its own width.
            if (Columns.Count > 1)
            {
                Columns[Columns.Count - 1].Width = new DataGridLength(1, DataGridLengthUnitType.Star);
            }
            // DataContext is set before the binding is created, so the ProfilingRows path resolves
            // against the new sheet view model.
            DataContext = VMProfilingSheet;
            ProfilingDataGrid.Columns.AddRange(Columns);
            // The handler removes itself on its first call, so the scrollbar check runs once per
            // navigation.
            ProfilingDataGrid.LayoutUpdated += OnLayoutUpdated;
            ProfilingDataGrid.SetBinding(
                DataGrid.ItemsSourceProperty,
                new Microsoft.UI.Xaml.Data.Binding { Path = new Microsoft.UI.Xaml.PropertyPath(nameof(VMProfilingSheet.ProfilingRows)) });
            // Moving to a cell starts editing at once, so one click opens the editor. Boolean
            // columns are skipped because their checkbox is editable directly in the display
            // template.
            ProfilingDataGrid.CurrentCellChanged += (_, _) =>
            {
                if (ProfilingDataGrid.CurrentColumn?.Header is VMProfilingColumn { Mode: ProfilingCellMode.Boolean })
                {
                    return;
                }
                ProfilingDataGrid.BeginEdit();
            };

            // Cancels editing for boolean columns. It also cancels for address__v columns on rows
            // without an address and for tsf__v columns on rows without a tsf record.
            ProfilingDataGrid.BeginningEdit += (_, p) =>
            {
                if (p.Column?.Header is VMProfilingColumn { Mode: ProfilingCellMode.Boolean })
                {
                    p.Cancel = true;
                    return;
                }

                if (p.Column?.Header is VMProfilingColumn column
                    && p.Row?.DataContext is VMProfilingRow row
                    && ((column.Attribute?.Object is "address__v" && !row.HasAddress)
                        || (column.Attribute?.Object is "tsf__v" && !row.HasTsf)))
                {
                    p.Cancel = true;
                }
            };

            // The handler is removed before it is added, so an editing element that is reused for
            // another cell is not subscribed twice.
            ProfilingDataGrid.PreparingCellForEdit += (_, e) =>
            {
                if (e.EditingElement is ProfilingCellControl cellControl)
                {
                    cellControl.EditingCompleted -= OnCellEditingCompleted;
                    cellControl.EditingCompleted += OnCellEditingCompleted;
                }
            };
        }

        /// <summary>
        /// After the first layout, if the horizontal scrollbar is visible, a star-sized last column
        /// is switched to Auto so it sizes to its content.
        /// </summary>
        private void OnLayoutUpdated(object s, object e)
        {
            ProfilingDataGrid.LayoutUpdated -= OnLayoutUpdated;
            var scrollBar = ProfilingDataGrid.GetDescendantsOfType<ScrollBar>().FirstOrDefault(sb => sb.Orientation == Microsoft.UI.Xaml.Controls.Orientation.Horizontal);
            if (scrollBar?.Visibility == Visibility.Visible && ProfilingDataGrid.Columns.Count > 1)
            {
                if (ProfilingDataGrid.Columns[^1].Width.IsStar)
                {
                    ProfilingDataGrid.Columns[^1].Width = DataGridLength.Auto;
                }
            }
        }

        private void OnCellEditingCompleted(object sender, EventArgs e)
        {
            // The commit is queued on the dispatcher, so it runs after the control's
            // EditingCompleted handling has finished, not during it.
            DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Normal, () =>
            {
                ProfilingDataGrid.CommitEdit();
            });
        }

        /// <summary>
        /// Builds the header view model for one attribute. If a dynamic attribute has no field
        /// definition, the defaults stay in place: editable, 18 digits, empty label and scale 0.
        /// </summary>
        private VMProfilingColumn GenerateProfilingColumn(MProfilingAttribute attribute)
        {
            FieldType? fieldType = null;
            string label = string.Empty;
            bool isEditable = true;
            int maxDigits = 18;
            var vaultObjectField = _metadataProvider.GetFieldDefn(attribute.Object, attribute.field__v);
            // Returns null when a non-dynamic attribute has no field definition, and the caller
            // then adds no column.
            if (vaultObjectField == null && attribute.Object != "dynamic_attribute__v")
            {
                return null;
            }

            fieldType = vaultObjectField?.Type;
            maxDigits = vaultObjectField?.Precision ?? maxDigits;
            label = vaultObjectField?.Label ?? string.Empty;
            isEditable = vaultObjectField?.Editable ?? true;

            var columnTitle = label;
            // A dynamic attribute is a string unless its configuration's record type is found in
            // DynamicAttributeFieldTypeLookup. Its title is the configured label, or the raw field
            // name if there is no configuration.
            if (attribute.Object == "dynamic_attribute__v")
            {
                var dynamicAttributeConfigurations = Current.GetInstance<RepoAccountProfiling>().DynamicAttributeConfigurations;
                fieldType = FieldType.String;
                var dynamicAttributeConfiguration = dynamicAttributeConfigurations.FirstOrDefault(config => config.attribute_name__v == attribute.field__v);
                if (dynamicAttributeConfiguration?.RecordTypeDeveloperName != null
                    && RepoAccountProfiling.DynamicAttributeFieldTypeLookup.TryGetValue(dynamicAttributeConfiguration.RecordTypeDeveloperName, out var mappedType))
                {
                    fieldType = mappedType;
                }
                columnTitle = dynamicAttributeConfiguration?.attribute_label__v ?? attribute.field__v;
            }
            else if (attribute.Object == "product_metrics__v")
            {
                var product = DataServiceUtils.GetObjectFromId("product__v", attribute.product__v) as MProduct;
                var detailGroupText = string.Empty;
                if (attribute.detail_group__v.IsSomething())
                {
                    var detailGroup = RepoProducts.GetProduct(attribute.detail_group__v);
                    if (detailGroup != null)
                    {
                        detailGroupText = $" ({detailGroup.name__v})";
                    }
                }

                columnTitle = $"{product?.name__v ?? string.Empty}{detailGroupText} - {label}";
            }

            // A column is read-only when the attribute says so or when the field definition is not
            // editable.
            bool isReadOnly = attribute.IsReadOnly || !isEditable;
            // Only a product-metrics picklist with more than MaxMetricsEntries active values
            // counts as too many; a missing definition counts as zero.
            bool hasTooManyMetricsEntries = fieldType == FieldType.Picklist
                && attribute.Object == "product_metrics__v"
                && (vaultObjectField?.ActivePicklistValues.Count() ?? 0) > MaxMetricsEntries;

            // Too many values also forces ReadOnly mode, so such columns never get an editing
            // mode.
            return new VMProfilingColumn
            {
                Title = columnTitle,
                Color = attribute.color__v,
                IsReadOnly = isReadOnly,
                IsPicklist = fieldType == FieldType.Picklist,
                HasTooManyMetricsEntries = hasTooManyMetricsEntries,
                FieldType = fieldType,
                MaxDigits = maxDigits,
                Scale = vaultObjectField?.Scale ?? 0,
                IsCurrency = vaultObjectField?.IsCurrency ?? false,
                Attribute = attribute,
                Mode = ComputeCellMode(fieldType, isReadOnly || hasTooManyMetricsEntries)
            };
        }

        /// <summary>
        /// ReadOnly always wins. Otherwise a null or String type gives Text, Boolean gives Boolean,
        /// Picklist gives Picklist, Currency or Number gives Popup, and any other type gives
        /// ReadOnly.
        /// </summary>
        private static ProfilingCellMode ComputeCellMode(FieldType? fieldType, bool isReadOnly)
        {
            if (isReadOnly) return ProfilingCellMode.ReadOnly;
            return fieldType switch
            {
                null or FieldType.String => ProfilingCellMode.Text,
                FieldType.Boolean => ProfilingCellMode.Boolean,
                FieldType.Picklist => ProfilingCellMode.Picklist,
                FieldType.Currency or FieldType.Number => ProfilingCellMode.Popup,
                _ => ProfilingCellMode.ReadOnly,
            };
        }

        private static DataTemplate GenerateTooManyMetricsError(string title)
        {
            // The catalog message takes the column title as its argument. The same warning
            // template serves as both the display and the editing template of such a column.
            var message = System.Security.SecurityElement.Escape(MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_RATINGS_TOO_MANY_VALUES, MessageCatalogConstants.MSG_CAT_RATINGS, title));
            // The message is escaped before it is placed into a XAML attribute, so a quote or
            // angle bracket in the localized text or in the title does not break parsing.
            return (DataTemplate)Microsoft.UI.Xaml.Markup.XamlReader.Load($@"
                <DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
                              xmlns:designSystem='using:Tortenex.CrmDesktop.Views.Controls.DesignSystem'>
                    <StackPanel Orientation='Horizontal' VerticalAlignment='Center' Padding='12,2,5,2'>
                        <designSystem:DSIcon DSIconType='WarningTriangle' Width='20' Height='20' Margin='0,0,6,0' VerticalAlignment='Center'
                                            Foreground='{{ThemeResource SystemFillColorCautionBrush}}' />
                        <TextBlock Text='{message}'
                                   VerticalAlignment='Center'
                                   Style='{{ThemeResource BodyTextBlockStyle}}' />
                    </StackPanel>
                </DataTemplate>");
        }

        /// <summary>
        /// Editing template: a ProfilingCellControl bound two-way to the row's current value and
        /// one-way to its original value, label and error flag, unless the column has too many
        /// values.
        /// </summary>
        private DataTemplate CreateCellEditingTemplate(MProfilingAttribute attribute, VMProfilingColumn column)
        {
            if (column.HasTooManyMetricsEntries)
            {
                return GenerateTooManyMetricsError(column.Title);
            }

            // Each cell's DataContext is its row, so these paths index the row's Fields by
            // attribute id.
            var valueRef = $"Fields[{attribute.id}].CurrentValue";
            var labelRef = $"Fields[{attribute.id}].CurrentLabel";
            var originalValueRef = $"Fields[{attribute.id}].OriginalValue";
            // A null field type becomes the default FieldType value in the generated XAML.
            var fieldType = column.FieldType.GetValueOrDefault();
            // The PicklistEntries binding is emitted only in Picklist mode; in other modes the
            // attribute is left out.
            var picklistEntriesBinding = column.Mode == ProfilingCellMode.Picklist
                ? $"PicklistEntries='{{Binding Fields[{attribute.id}].PicklistEntries}}'"
                : string.Empty;
            const string AccountProfilingXmlns = "using:SeltaVo.View.AccountProfiling";

            var HasErrorRef = $"Fields[{attribute.id}].HasError";

            var isProductMetrics = attribute.Object == "product_metrics__v";

            // Column-level values such as MaxDigits, Mode, Scale and IsCurrency are written into
            // the XAML as fixed text when the template is built, while per-row values come through
            // bindings.
            return (DataTemplate)Microsoft.UI.Xaml.Markup.XamlReader.Load($@"
                <DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
                              xmlns:ap='{AccountProfilingXmlns}'>
                    <ap:ProfilingCellControl Value='{{Binding {valueRef}, Mode=TwoWay}}'
                                            OriginalValue='{{Binding {originalValueRef}}}'
                                            DisplayValue='{{Binding {labelRef}}}'
                                            FieldType='{fieldType}'
                                            MaxDigits='{column.MaxDigits}'
                                            Mode='{column.Mode}'
                                            HasError='{{Binding {HasErrorRef}}}'
                                            {picklistEntriesBinding}
                                            IsProductMetrics='{isProductMetrics}'
                                            Scale = '{column.Scale}'
                                            IsCurrency='{column.IsCurrency}'
                                            Padding='5,2,5,2' VerticalAlignment='Center'/>
                </DataTemplate>");
        }

        /// <summary>
        /// Display template. Boolean columns get a checkbox, picklist columns get a colour dot,
        /// label, placeholder and chevron, and the rest get a label and placeholder, all laid over
        /// an error background.
        /// </summary>
        private DataTemplate CreateCellTemplate(MProfilingAttribute attribute, VMProfilingColumn column)
        {
            string valueRef = $"Fields[{attribute.id}].CurrentValue";
            string labelRef = $"Fields[{attribute.id}].CurrentLabel";
            string changedRef = $"Fields[{attribute.id}].HasChanged";
            string errorRef = $"Fields[{attribute.id}].HasError";
            bool isPicklist = column.Mode == ProfilingCellMode.Picklist;
            bool isBoolean = column.Mode == ProfilingCellMode.Boolean;

            // Cell text weight follows the field's HasChanged flag through
            // BooleanToFontWeightConverter.
            var fontWeightBinding = string.IsNullOrEmpty(changedRef)
                ? string.Empty
                : $"FontWeight='{{Binding {changedRef}, Converter={{StaticResource BooleanToFontWeightConverter}}}}'";

            // Columns with too many values show the same warning template as their editing
            // template, so the bound content below is not built for them.
            if (column.HasTooManyMetricsEntries)
            {
                return GenerateTooManyMetricsError(column.Title);
            }

            string contentXaml;
            // The checkbox is bound two-way in the display template itself, which is why the grid
            // never enters edit mode for boolean columns.
            if (isBoolean)
            {
                contentXaml = $@"
                    <CheckBox IsChecked='{{Binding {valueRef}, Mode=TwoWay}}'
                              MinWidth='0'
                              Padding='5,2,5,2'
                              Style='{{StaticResource TortenexCheckBox}}'
                              HorizontalAlignment='Center'
                              VerticalAlignment='Center' />";
            }
            else if (isPicklist)
            {
                var displayRef = labelRef;
                // The colour dot is shown only for product-metrics attributes.
                var dotVisibility = attribute.Object == "product_metrics__v" ? "Visible" : "Collapsed";
                var fieldDefinition = _metadataProvider.GetFieldDefn(attribute.Object, attribute.field__v);
                // The converter parameter is the number of active picklist values plus one. For
                // example, 4 active values give 5.
                var totalColorCount = (fieldDefinition?.ActivePicklistValues.Count() ?? 0) + 1;

                // The escaped column title is drawn in the disabled brush over the label; its
                // visibility is driven by the label through InvertedEmptyToVisibilityConverter.
                contentXaml = $@"
                    <Grid Padding='12,2,8,2'>
                        <Grid.ColumnDefinitions>
                            <ColumnDefinition Width='Auto' />
                            <ColumnDefinition Width='*' />
                            <ColumnDefinition Width='Auto' />
                        </Grid.ColumnDefinitions>
                        <Ellipse Grid.Column='0' Width='16' Height='16'
                                 Fill='{{Binding Fields[{attribute.id}].SelectedPicklistIndex, Converter={{StaticResource MetricsIndexToBrushConverter}}, ConverterParameter={totalColorCount}, FallbackValue=Black}}'
                                 Margin='0,0,8,0' VerticalAlignment='Center' Visibility='{dotVisibility}' />
                        <TextBlock Grid.Column='1' Text='{{Binding {displayRef}}}'
                                   VerticalAlignment='Center' TextTrimming='CharacterEllipsis' {fontWeightBinding} />
                        <TextBlock Grid.Column='1' Text='{System.Security.SecurityElement.Escape(column.Title)}'
                                   VerticalAlignment='Center' TextTrimming='CharacterEllipsis' Foreground='{{ThemeResource TextFillColorDisabledBrush}}'
                                   Visibility='{{Binding {displayRef}, Converter={{StaticResource InvertedEmptyToVisibilityConverter}}}}'/>

                        <FontIcon Grid.Column='2' Glyph='&#xE70D;' FontFamily='Segoe Fluent Icons'
                                  FontSize='10' Margin='8,0,8,0' VerticalAlignment='Center' />
                    </Grid>";
            }
            else
            {
                // Text, Popup and ReadOnly cells share this layout: the current label, plus the
                // escaped column title in the disabled brush whose visibility depends on that
                // label.
                var displayRef = labelRef;
                contentXaml = $@"
                    <Grid>
                        <TextBlock Text='{{Binding {displayRef}}}'
                                   Padding='12,2,5,2' VerticalAlignment='Center' {fontWeightBinding}
                                   />
                        <TextBlock Text='{System.Security.SecurityElement.Escape(column.Title)}'
                                   Padding='5,2,5,2' VerticalAlignment='Center'
                                   Foreground='{{ThemeResource TextFillColorDisabledBrush}}'
                                   Visibility='{{Binding {displayRef}, Converter={{StaticResource InvertedEmptyToVisibilityConverter}}}}'
                                   />
                    </Grid>";
            }

            const string UtilsXmlns = "using:Tortenex.CrmDesktop.Views.Utils";
            const string DesignSystemXmlns = "using:Tortenex.CrmDesktop.Views.Controls.DesignSystem";

            // The critical-colour background layer sits behind the content and is visible only
            // while the field's HasError is true.
            return (DataTemplate)Microsoft.UI.Xaml.Markup.XamlReader.Load($@"
                <DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
                              xmlns:util='{UtilsXmlns}'
                              xmlns:designSystem='{DesignSystemXmlns}' >
                    <Grid>
                        <Grid Background='{{ThemeResource SystemFillColorCriticalBackgroundBrush}}'
                              Visibility='{{Binding {errorRef}, Converter={{StaticResource BooleanToVisibilityConverter}}}}' />
                        {contentXaml}
                    </Grid>
                </DataTemplate>");
        }

        /// <summary>
        /// Writes the sheet only when some cells changed. It navigates back only when no cell
        /// reported an error, so the user stays on the page to see the flagged cells.
        /// </summary>
        private void OnSaveClicked(object sender, RoutedEventArgs e)
        {
            if (VMProfilingSheet?.Model is not MProfilingSheet profilingSheet) return;

            var saveResult = Save();

            if (saveResult.CellsChanged > 0 && profilingSheet != null)
            {
                _repoAccountProfiling.SaveProfilingSheet(profilingSheet, saveResult.CellsChanged);
                RealTimeSyncUtils.TriggerAutoSend();
            }

            if (saveResult.CellErrors == 0)
            {
                Current.GetInstance<INavigationService>().GoBack();
            }
        }

        /// <summary>
        /// Asks for a comment, prefilled with the sheet's current comment, and only a primary
        /// result goes on to save and submit.
        /// </summary>
        private async void OnSubmitClicked(object sender, RoutedEventArgs e)
        {
            if (VMProfilingSheet?.Model is not MProfilingSheet profilingSheet) return;
            // prompt user to leave a comment if applicable, then save.
            var commentBox = new TextBox
            {
                Header = _metadataProvider.GetFieldDefn("profiling_sheet__v", "comment__v")?.Label,
                Text = profilingSheet.comment__v ?? string.Empty,
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                MinHeight = 72,
                MinWidth = 320,
            };

            var userPromptInfo = new UserPromptInfo
            (
                CoreMessageManager.LeaveCommentMessage,
                string.Empty,
                CommonMessageManager.CancelMessage,
                CommonMessageManager.SubmitMessage
            )
            {
                CustomContent = commentBox
            };

            var dialogResult = await Current.GetInstance<IDialogService>().ShowDialogAsync(userPromptInfo, XamlRoot);

            if (dialogResult == ContentDialogResult.Primary)
            {
                var saveResult = Save();
                bool didUpdateProfilingSheet = false;
                // The status is set to submitted and the comment is applied only when no cell
                // errors remain. With errors, changed cells are still saved, but the sheet is not
                // submitted and the page stays open.
                if (saveResult.CellErrors == 0)
                {
                    profilingSheet.profiling_sheet_status__v = "submitted__v";
                    // The status change forces a save even when no cells or comment changed.
                    didUpdateProfilingSheet = true;
                    // The comment is assigned only when the text differs from the stored value.
                    if (profilingSheet.comment__v != commentBox.Text)
                    {
                        profilingSheet.comment__v = commentBox.Text;
                    }
                }

                if (didUpdateProfilingSheet || saveResult.CellsChanged > 0)
                {
                    _repoAccountProfiling.SaveProfilingSheet(profilingSheet, saveResult.CellsChanged);
                    RealTimeSyncUtils.TriggerAutoSend();
                }

                if (saveResult.CellErrors == 0)
                {
                    Current.GetInstance<INavigationService>().GoBack();
                }
            }
        }

        private async void OnInfoButtonClicked(object sender, RoutedEventArgs e)
        {
            // Shows the template details and an editable comment; a primary result with a changed
            // comment saves the sheet with a changed-cell count of zero.
            if (VMProfilingSheet?.Model is not MProfilingSheet profilingSheet) return;

            var infoPane = new ProfilingInfoPane
            {
                Comment = profilingSheet.comment__v,
                Template = _vmProfilingTemplate
            };

            var dialogInfo = new UserPromptInfo(
                string.Empty,
                string.Empty,
                CommonMessageManager.CancelMessage,
                CommonMessageManager.SaveMessage)
            {
                CustomContent = infoPane
            };

            var dialogResult = await Current.GetInstance<IDialogService>().ShowDialogAsync(dialogInfo, XamlRoot);
            if (dialogResult == ContentDialogResult.Primary && profilingSheet.comment__v != infoPane.Comment)
            {
                profilingSheet.comment__v = infoPane.Comment;
                _repoAccountProfiling.SaveProfilingSheet(profilingSheet, 0);
                RealTimeSyncUtils.TriggerAutoSend();
            }
        }

        /// <summary>
        /// Commits any open editor first, so a value still being typed reaches its row before
        /// ChangedRows is read.
        /// </summary>
        private ProfilingSaveResult Save()
        {
            ProfilingDataGrid.CommitEdit();

            if (VMProfilingSheet?.Model is not MProfilingSheet profilingSheet)
            {
                return new ProfilingSaveResult(0, 0);
            }

            // All template attributes are passed, including ones hidden by the field-level check.
            // The result is (0, 0) when there is no model, no attributes or no changed rows.
            var attributes = _vmProfilingTemplate?.ProfilingTemplate?.Attributes
                ?? Array.Empty<MProfilingAttribute>();
            var changedRows = VMProfilingSheet?.ChangedRows
                ?? Array.Empty<VMProfilingRow>();

            if (attributes.Any() && changedRows.Any())
            {
                return _repoAccountProfiling.SaveChanges(profilingSheet, changedRows, attributes);
            }

            return new ProfilingSaveResult(0, 0);
        }

        /// <summary>
        /// Asks for confirmation. A primary result navigates back without writing the changed rows;
        /// any other result keeps the page open.
        /// </summary>
        private async void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            var dialogInfo = new UserPromptInfo
            (
                CoreMessageManager.CancelWithoutSavingMessage,
                CoreMessageManager.ChangesLostMessage,
                VaultCrmCommonMessageManager.GoBackMessage,
                VaultCrmCommonMessageManager.ContinueMessage
            );

            var dialogResult = await Current.GetInstance<IDialogService>().ShowDialogAsync(dialogInfo, XamlRoot);

            if (dialogResult == ContentDialogResult.Primary)
            {
                Current.GetInstance<INavigationService>().GoBack();
            }
        }

        private void DataGrid_Sorting(object sender, DataGridColumnEventArgs e)
        {
            // Toggles the direction. An unsorted or descending column becomes ascending and an
            // ascending column becomes descending, so clicking a new column always sorts ascending
            // first.
            var isAscending = e.Column.SortDirection is null || e.Column.SortDirection == DataGridSortDirection.Descending;
            // Reset sorting on other columns
            foreach (var column in ProfilingDataGrid.Columns)
            {
                if (column != e.Column)
                {
                    if (column.Header is VMProfilingColumn vmColumn)
                    {
                        vmColumn.IsAscending = false;
                        vmColumn.IsDescending = false;
                    }
                    column.SortDirection = null;
                }
            }

            e.Column.SortDirection = isAscending ? DataGridSortDirection.Ascending : DataGridSortDirection.Descending;
            // The name column's header has no Attribute, so sorting it sets a SortInfo with a null
            // attribute.
            if (e.Column.Header is VMProfilingColumn vmcolumn)
            {
                vmcolumn.IsDescending = !isAscending;
                vmcolumn.IsAscending = isAscending;
                VMProfilingSheet.SortInfo = new SortInfo(vmcolumn.Attribute, isAscending);
            }

        }

        /// <summary>
        /// Clears each column's filter indicator, then removes every filter kept by the sheet view
        /// model.
        /// </summary>
        private void OnClearFiltersClicked(object sender, RoutedEventArgs e)
        {
            foreach (var column in ProfilingDataGrid.Columns)
            {
                if (column.Header is VMProfilingColumn vmColumn && vmColumn.IsFilterOn)
                {
                    vmColumn.IsFilterOn = false;
                }
            }
            VMProfilingSheet.ClearAllFilters();
        }

        /// <summary>
        /// Opens a flyout of checkboxes built from the column's picklist entries. An entry starts
        /// checked when the current filter holds an entry with the same Value.
        /// </summary>
        private void OnFilterButtonClicked(object sender, RoutedEventArgs e)
        {
            var filterButton = sender as FrameworkElement;
            var column = filterButton?.DataContext as VMProfilingColumn;
            if (column == null) { return; }

            var attribute = column.Attribute;
            var picklistEntries = VMProfilingSheet.GetPicklistEntries(attribute);

            Flyout flyout = new Flyout
            {
                FlyoutPresenterStyle = Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Style,
                Placement = FlyoutPlacementMode.Bottom,
                ShouldConstrainToRootBounds = false,
                AreOpenCloseAnimationsEnabled = false,
            };

            var selectedPicklistEntries = VMProfilingSheet.GetFilter(attribute.id);

            ProfilingFilterPane pane = new ProfilingFilterPane
            {
                PicklistEntries = picklistEntries.Select(vmEntry => new VMProfilingPicklistEntry(vmEntry.Entry, vmEntry.Index, picklistEntries.Count())
                {
                    // Set the selected state for the entry
                    IsChecked = selectedPicklistEntries.Any(selectedEntry => selectedEntry.Value == vmEntry.Entry.Value),
                }).ToList(),
            };

            // we need these subscriptions to persist, even after the page unloads. See detach below.
            EventHandler entryIsCheckedChangedHandler = (a, args) =>
            {
                // Every change rebuilds the whole selected set and replaces the attribute's
                // filter; the header shows the filter as on while any entry is checked.
                column.IsFilterOn = pane.PicklistEntries.Any(d => d.IsChecked);
                VMProfilingSheet.SetFilter(attribute.id, pane.PicklistEntries.Where(f => f.IsChecked).Select(vmEntry => vmEntry.Entry).ToHashSet());
            };

            foreach (var entry in pane.PicklistEntries)
            {
                entry.IsCheckedChanged += entryIsCheckedChangedHandler;
            }

            flyout.Content = pane;
            // The flyout is anchored to the filter button that was clicked.
            flyout.ShowAt(sender as FrameworkElement);

            // On closing, the handler is detached from every entry, so later checkbox changes no
            // longer reach SetFilter.
            flyout.Closing += (FlyoutBase g, FlyoutBaseClosingEventArgs args) =>
            {
                foreach (var entry in pane.PicklistEntries)
                {
                    entry.IsCheckedChanged -= entryIsCheckedChangedHandler;
                }
            };
        }
    }
}
