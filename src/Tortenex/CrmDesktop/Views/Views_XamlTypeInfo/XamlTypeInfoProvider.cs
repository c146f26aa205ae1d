/*
 * Builds the XAML type metadata that the WinUI markup loader can request, one entry per integer
 * type index. CreateXamlType reads the name and System.Type stored at that index in _typeNameTable
 * and _typeTable, then a switch decides how to describe the type. Framework, primitive and some
 * interface types become a bare XamlSystemBaseType. Every other type becomes a XamlUserType, which
 * is given its base entry, construction and initializer delegates, member names, enum values, a
 * content property, collection or dictionary adders and boxing details as each case requires. Base
 * entries are fetched by full name through GetXamlTypeByName while the derived entry is being
 * built, and an index with no case yields null.
 */
namespace Tortenex.CrmDesktop.Views.Views_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        /// <summary>
        /// Builds a new IXamlType on every call and keeps no reference to it, so two calls with the
        /// same index return two distinct objects; any sharing or caching has to happen in the
        /// caller. typeIndex selects both the table entries and the switch case, so it must be a
        /// valid position in _typeNameTable and _typeTable even when the switch has no case for it.
        /// </summary>
        private global::Microsoft.UI.Xaml.Markup.IXamlType CreateXamlType(int typeIndex)
        {
            // Starts as null and is set by at most one case; an index that no case lists leaves it
            // null, and that null is what the method returns.
            global::Microsoft.UI.Xaml.Markup.IXamlType returnValue = null;

            // Name and runtime type come from two parallel tables read at the same index, so those
            // tables and the case numbers below must stay in step. The case numbered 6, for
            // example, configures whatever sits at position 6 of each table; if either table were
            // reordered on its own, the wrapper built there would pair one type's name with
            // another type's System.Type.
            string typeName = _typeNameTable[typeIndex];
            global::System.Type type = _typeTable[typeIndex];

            // Two shapes are built. Framework, primitive and some interface types get a
            // XamlSystemBaseType that holds just the name and type. The others get a XamlUserType
            // that receives its base entry in the constructor and is then configured step by step,
            // and all of that happens before returnValue is assigned, so the caller receives a
            // fully configured entry.
            switch (typeIndex)
            {
            // The base is looked up by the closed generic name
            // ReactiveUserControl`1<...SlideListVM>, including the backtick arity and the full
            // argument name, so that exact string must resolve in the same provider. No Activator
            // is assigned, so this entry cannot create a SlideListViewBase; the concrete
            // SlideListView at case 61 names this type as its base and carries the activator.
            case 0: // Tortenex.CrmDesktop.Views.MediaLibrary.SlideListViewBase
                {
                    // GetXamlTypeByName runs here, before the new entry exists, so the base is
                    // resolved first and handed to the constructor; if that lookup gave null, the
                    // entry would be built with a null base, which is the form cases 19 and 23 use
                    // on purpose by passing null directly.
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("ReactiveUI.ReactiveUserControl`1<Tortenex.CrmDesktop.ViewModels.MediaLibrary.SlideListVM>"));
                    // Only a delegate over StaticInitializer_0_SlideListViewBase is stored, and
                    // creating it runs nothing, so no code of SlideListViewBase executes while
                    // this entry is built. The same holds for every Activator and
                    // StaticInitializer assignment in this method: they store method groups for
                    // later use.
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_0_SlideListViewBase);
                    // SetIsLocalType is called for many of the Tortenex types in this method but
                    // not for every one; cases 4, 64, 66 and 82, among others, do not call it.
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // The ReactiveUserControl`1 set-up here repeats at cases 98, 112, 124, 131 and 143,
            // each with its own numbered activator and initializer, since each index is its own
            // table position. BindingRoot and ViewModel are the only member names recorded for
            // each of them.
            case 1: // ReactiveUI.ReactiveUserControl`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_1_ReactiveUserControl;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_1_ReactiveUserControl);
                    userType.AddMemberName("BindingRoot");
                    userType.AddMemberName("ViewModel");
                    returnValue = userType;
                }
                break;
            // System.Object needs neither a base nor members, so it gets the plain wrapper. User
            // types that derive from object look their base up under the short name Object (see
            // case 5), which is the name carried by the case 11 comment rather than this one.
            case 2: // System.Object
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // Flagged as a return-type stub with no activator and no member names. Following the
            // base names below, its chain runs SlideListVM, ViewModelBase (case 4), ReactiveObject
            // (case 5), Object.
            case 3: // Tortenex.CrmDesktop.ViewModels.MediaLibrary.SlideListVM
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.ViewModels.Core.ViewModelBase"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_3_SlideListVM);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // Neither a stub nor activatable: ViewModelBase is the base that cases 3, 99, 113 and
            // 126 pass by name to GetXamlTypeByName, so renaming the type means changing all four
            // of those strings.
            case 4: // Tortenex.CrmDesktop.ViewModels.Core.ViewModelBase
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("ReactiveUI.ReactiveObject"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_4_ViewModelBase);
                    returnValue = userType;
                }
                break;
            // Of ReactiveObject, ViewModelBase and SlideListVM, only ReactiveObject is given an
            // Activator, so it is the one of the three that this provider can construct.
            case 5: // ReactiveUI.ReactiveObject
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_5_ReactiveObject;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_5_ReactiveObject);
                    returnValue = userType;
                }
                break;
            case 6: // System.Int32
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // Converter shape: base Object, an Activator, a static initializer and the local-type
            // flag, with no member names. ThumbnailConverter at case 8 has the same shape plus one
            // member, and the converters at cases 62, 63, 117, 118, 157, 158, 159, 163 and 179 to
            // 181 repeat it without members.
            case 7: // Tortenex.CrmDesktop.Views.MediaLibrary.SlidePreviewConverter
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_7_SlidePreviewConverter;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_7_SlidePreviewConverter);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 8: // Tortenex.CrmDesktop.Views.MediaLibrary.ThumbnailConverter
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_8_ThumbnailConverter;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_8_ThumbnailConverter);
                    // RenderHeight is the one member name recorded for ThumbnailConverter, so it
                    // is the sole member this entry can name.
                    userType.AddMemberName("RenderHeight");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 9: // System.Double
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // Eleven member names are recorded for ItemsView. The types of its Layout,
            // ItemTransitionProvider, ScrollView and SelectionMode members have their own entries
            // at cases 12, 16, 17 and 20, so values for those members can be described through
            // this provider as well.
            case 10: // Microsoft.UI.Xaml.Controls.ItemsView
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userType.Activator = Activate_10_ItemsView;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_10_ItemsView);
                    userType.AddMemberName("ItemsSource");
                    userType.AddMemberName("Layout");
                    userType.AddMemberName("ItemTemplate");
                    userType.AddMemberName("CurrentItemIndex");
                    userType.AddMemberName("IsItemInvokedEnabled");
                    userType.AddMemberName("ItemTransitionProvider");
                    userType.AddMemberName("ScrollView");
                    userType.AddMemberName("SelectedItem");
                    userType.AddMemberName("SelectedItems");
                    userType.AddMemberName("SelectionMode");
                    userType.AddMemberName("VerticalScrollController");
                    returnValue = userType;
                }
                break;
            // This is the entry whose case comment reads Object, the short name that cases 5, 7,
            // 8, 16 and other user types pass as their base; it still gets only the plain wrapper.
            case 11: // Object
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // Layout itself has no Activator. Concrete layouts below it do, such as
            // UniformGridLayout (case 25), which reaches Layout through VirtualizingLayout (case
            // 26), and LinedFlowLayout (case 173). IndexBasedLayoutOrientation is its only member
            // name, and that enum's names are registered at case 31.
            case 12: // Microsoft.UI.Xaml.Controls.Layout
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_12_Layout);
                    userType.AddMemberName("IndexBasedLayoutOrientation");
                    returnValue = userType;
                }
                break;
            // DependencyObject is the named base for Layout, Behavior, DataGridColumn,
            // ChangePropertyAction and several others here, yet it is itself only a plain wrapper.
            case 13: // Microsoft.UI.Xaml.DependencyObject
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            case 14: // System.Collections.IList
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            case 15: // Microsoft.UI.Xaml.DataTemplate
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // Configured as a stub with base Object and an initializer only; with no activator and
            // no members set, this entry describes the type without offering a way to build it.
            case 16: // Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_16_ItemCollectionTransitionProvider);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // Content is both the declared content property and a listed member, so child markup
            // written directly inside a ScrollView element is assigned to Content. The content
            // property is given fully qualified, type name plus member, as also at cases 24, 138
            // and 183. The entry is still marked a stub and has no Activator.
            case 17: // Microsoft.UI.Xaml.Controls.ScrollView
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_17_ScrollView);
                    userType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ScrollView.Content");
                    userType.AddMemberName("Content");
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            case 18: // System.Boolean
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // IReadOnlyList`1 is an interface and has no base class, so null is passed for the
            // base. A null base is also passed at cases 23, 41, 57, 75, 76, 139, 167 and 205.
            case 19: // System.Collections.Generic.IReadOnlyList`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_19_IReadOnlyList);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // Enum entries derive from System.Enum (case 21), which derives from System.ValueType
            // (case 22), which derives from Object. AddEnumValue pairs each name with a typed
            // value, here made by casting an integer: None is 0, Single 1, Multiple 2 and Extended
            // 3, so a SelectionMode of Multiple corresponds to value 2.
            case 20: // Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_20_ItemsViewSelectionMode);
                    userType.AddEnumValue("None", (global::Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode)0);
                    userType.AddEnumValue("Single", (global::Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode)1);
                    userType.AddEnumValue("Multiple", (global::Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode)2);
                    userType.AddEnumValue("Extended", (global::Microsoft.UI.Xaml.Controls.ItemsViewSelectionMode)3);
                    returnValue = userType;
                }
                break;
            // Unlike System.Int32 at case 6, which gets only the plain wrapper, System.Enum is
            // built as a user type with a base and an initializer. Every enum entry in this method
            // names System.Enum as its base, so each of their chains runs Enum, ValueType, Object.
            case 21: // System.Enum
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_21_Enum);
                    returnValue = userType;
                }
                break;
            case 22: // System.ValueType
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_22_ValueType);
                    returnValue = userType;
                }
                break;
            // Only a null base, an initializer and the stub flag are set for this interface entry;
            // no members are listed.
            case 23: // CommunityToolkit.WinUI.UI.IScrollController
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_23_IScrollController);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // Child is the content property, so an element nested inside ItemContainer markup is
            // assigned to Child; IsSelected is the other member name. Unlike ScrollView at case
            // 17, this entry has an Activator and is not marked a stub.
            case 24: // Microsoft.UI.Xaml.Controls.ItemContainer
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userType.Activator = Activate_24_ItemContainer;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_24_ItemContainer);
                    userType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemContainer.Child");
                    userType.AddMemberName("Child");
                    userType.AddMemberName("IsSelected");
                    returnValue = userType;
                }
                break;
            // The chain runs UniformGridLayout, VirtualizingLayout (case 26), Layout (case 12),
            // DependencyObject. Eight member names are recorded; ItemsStretch and
            // ItemsJustification use the enums whose names are registered at cases 27 and 29.
            case 25: // Microsoft.UI.Xaml.Controls.UniformGridLayout
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.VirtualizingLayout"));
                    userType.Activator = Activate_25_UniformGridLayout;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_25_UniformGridLayout);
                    userType.AddMemberName("ItemsStretch");
                    userType.AddMemberName("MinItemWidth");
                    userType.AddMemberName("MinColumnSpacing");
                    userType.AddMemberName("MinRowSpacing");
                    userType.AddMemberName("ItemsJustification");
                    userType.AddMemberName("MaximumRowsOrColumns");
                    userType.AddMemberName("MinItemHeight");
                    userType.AddMemberName("Orientation");
                    returnValue = userType;
                }
                break;
            // VirtualizingLayout gets an Activator even though Layout, its base, does not.
            case 26: // Microsoft.UI.Xaml.Controls.VirtualizingLayout
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Layout"));
                    userType.Activator = Activate_26_VirtualizingLayout;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_26_VirtualizingLayout);
                    returnValue = userType;
                }
                break;
            // None maps to 0, Fill to 1 and Uniform to 2.
            case 27: // Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_27_UniformGridLayoutItemsStretch);
                    userType.AddEnumValue("None", (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch)0);
                    userType.AddEnumValue("Fill", (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch)1);
                    userType.AddEnumValue("Uniform", (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch)2);
                    returnValue = userType;
                }
                break;
            // Microsoft.UI.Xaml.Style is handled the same way again at case 35; each index yields
            // its own wrapper object.
            case 28: // Microsoft.UI.Xaml.Style
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // Six names from Start (0) to SpaceEvenly (5); SpaceBetween, for example, is 4.
            // LinedFlowLayoutItemsJustification at case 175 registers the same names and numbers,
            // but each cast targets its own enum type, so one entry's values are not values of the
            // other enum.
            case 29: // Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_29_UniformGridLayoutItemsJustification);
                    userType.AddEnumValue("Start", (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification)0);
                    userType.AddEnumValue("Center", (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification)1);
                    userType.AddEnumValue("End", (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification)2);
                    userType.AddEnumValue("SpaceAround", (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification)3);
                    userType.AddEnumValue("SpaceBetween", (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification)4);
                    userType.AddEnumValue("SpaceEvenly", (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification)5);
                    returnValue = userType;
                }
                break;
            case 30: // System.Single
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // None is 0, TopToBottom 1 and LeftToRight 2; this is the enum behind Layout's single
            // member at case 12.
            case 31: // Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_31_IndexBasedLayoutOrientation);
                    userType.AddEnumValue("None", (global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation)0);
                    userType.AddEnumValue("TopToBottom", (global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation)1);
                    userType.AddEnumValue("LeftToRight", (global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation)2);
                    returnValue = userType;
                }
                break;
            // Six member names. TemplateSettings holds the ProgressRingTemplateSettings type
            // registered at case 33 as a DependencyObject-derived stub with no activator. This
            // platform ring is separate from the DSProgressRing control at case 85.
            case 32: // Microsoft.UI.Xaml.Controls.ProgressRing
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userType.Activator = Activate_32_ProgressRing;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_32_ProgressRing);
                    userType.AddMemberName("IsActive");
                    userType.AddMemberName("IsIndeterminate");
                    userType.AddMemberName("Maximum");
                    userType.AddMemberName("Minimum");
                    userType.AddMemberName("TemplateSettings");
                    userType.AddMemberName("Value");
                    returnValue = userType;
                }
                break;
            case 33: // Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_33_ProgressRingTemplateSettings);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // Forty-six member names, the longest member list in this method. The enum-typed
            // members have their value names registered nearby: GridLinesVisibility at case 37,
            // HeadersVisibility at 38, SelectionMode at 39, ClipboardCopyMode at 50 and
            // RowDetailsVisibilityMode at 53.
            case 34: // CommunityToolkit.WinUI.UI.Controls.DataGrid
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userType.Activator = Activate_34_DataGrid;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_34_DataGrid);
                    userType.AddMemberName("HorizontalScrollBarVisibility");
                    userType.AddMemberName("VerticalScrollBarVisibility");
                    userType.AddMemberName("AlternatingRowBackground");
                    userType.AddMemberName("AreRowDetailsFrozen");
                    userType.AddMemberName("AreRowGroupHeadersFrozen");
                    userType.AddMemberName("AutoGenerateColumns");
                    userType.AddMemberName("CanUserSortColumns");
                    userType.AddMemberName("CanUserReorderColumns");
                    userType.AddMemberName("CanUserResizeColumns");
                    userType.AddMemberName("ColumnHeaderHeight");
                    userType.AddMemberName("FrozenColumnCount");
                    userType.AddMemberName("GridLinesVisibility");
                    userType.AddMemberName("HeadersVisibility");
                    userType.AddMemberName("IsReadOnly");
                    userType.AddMemberName("SelectionMode");
                    userType.AddMemberName("ColumnHeaderStyle");
                    userType.AddMemberName("ItemsSource");
                    userType.AddMemberName("SelectedItem");
                    userType.AddMemberName("RowHeight");
                    // Columns holds the grid's column definitions; its collection type,
                    // ObservableCollection`1 over DataGridColumn at case 42, has an adder, so
                    // columns written in markup can be appended one at a time.
                    userType.AddMemberName("Columns");
                    userType.AddMemberName("AlternatingRowForeground");
                    userType.AddMemberName("CellStyle");
                    userType.AddMemberName("ClipboardCopyMode");
                    userType.AddMemberName("ColumnWidth");
                    userType.AddMemberName("DataFetchSize");
                    userType.AddMemberName("DragIndicatorStyle");
                    userType.AddMemberName("DropLocationIndicatorStyle");
                    userType.AddMemberName("HorizontalGridLinesBrush");
                    userType.AddMemberName("IsValid");
                    userType.AddMemberName("IncrementalLoadingThreshold");
                    userType.AddMemberName("IncrementalLoadingTrigger");
                    userType.AddMemberName("MaxColumnWidth");
                    userType.AddMemberName("MinColumnWidth");
                    userType.AddMemberName("RowBackground");
                    userType.AddMemberName("RowDetailsTemplate");
                    userType.AddMemberName("RowDetailsVisibilityMode");
                    userType.AddMemberName("RowForeground");
                    userType.AddMemberName("RowHeaderWidth");
                    userType.AddMemberName("RowHeaderStyle");
                    userType.AddMemberName("RowStyle");
                    userType.AddMemberName("SelectedIndex");
                    userType.AddMemberName("VerticalGridLinesBrush");
                    userType.AddMemberName("CurrentColumn");
                    userType.AddMemberName("RowGroupHeaderPropertyNameAlternative");
                    // RowGroupHeaderStyles holds a collection of Style, described by the
                    // ObservableCollection`1 entry at case 55.
                    userType.AddMemberName("RowGroupHeaderStyles");
                    userType.AddMemberName("SelectedItems");
                    returnValue = userType;
                }
                break;
            // Second index for Microsoft.UI.Xaml.Style, built exactly like case 28.
            case 35: // Microsoft.UI.Xaml.Style
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // ICommand appears at cases 36, 164 and 167. The first two get this plain wrapper,
            // while case 167 builds a user type with a null base and the stub flag.
            case 36: // System.Windows.Input.ICommand
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // None is 0, Horizontal 1, Vertical 2 and All 3.
            case 37: // CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_37_DataGridGridLinesVisibility);
                    userType.AddEnumValue("None", (global::CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility)0);
                    userType.AddEnumValue("Horizontal", (global::CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility)1);
                    userType.AddEnumValue("Vertical", (global::CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility)2);
                    userType.AddEnumValue("All", (global::CommunityToolkit.WinUI.UI.Controls.DataGridGridLinesVisibility)3);
                    returnValue = userType;
                }
                break;
            // None is 0, Column 1, Row 2 and All 3; the numbering matches GridLinesVisibility
            // above, but the cast enum type differs.
            case 38: // CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_38_DataGridHeadersVisibility);
                    userType.AddEnumValue("None", (global::CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility)0);
                    userType.AddEnumValue("Column", (global::CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility)1);
                    userType.AddEnumValue("Row", (global::CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility)2);
                    userType.AddEnumValue("All", (global::CommunityToolkit.WinUI.UI.Controls.DataGridHeadersVisibility)3);
                    returnValue = userType;
                }
                break;
            // Only two names, and Extended is 0 while Single is 1. In ItemsViewSelectionMode at
            // case 20 Single is 1 and Extended is 3, so the same text Extended gives 0 for a
            // DataGrid but 3 for an ItemsView.
            case 39: // CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_39_DataGridSelectionMode);
                    userType.AddEnumValue("Extended", (global::CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode)0);
                    userType.AddEnumValue("Single", (global::CommunityToolkit.WinUI.UI.Controls.DataGridSelectionMode)1);
                    returnValue = userType;
                }
                break;
            case 40: // Microsoft.UI.Xaml.Data.Binding
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // IEnumerable`1 is set up only as a stub with a null base and an initializer.
            case 41: // System.Collections.Generic.IEnumerable`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_41_IEnumerable);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // Its base is the closed Collection`1<DataGridColumn>, looked up by that exact name
            // while this entry is built. CollectionAdd is set, so items can be appended through
            // this entry, for example DataGridColumn elements written under the Columns member of
            // case 34; there is no Activator, so this entry does not create the collection itself.
            case 42: // System.Collections.ObjectModel.ObservableCollection`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<CommunityToolkit.WinUI.UI.Controls.DataGridColumn>"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_42_ObservableCollection);
                    userType.CollectionAdd = VectorAdd_42_ObservableCollection;
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // Unlike case 42, this Collection`1 entry has both an Activator and CollectionAdd,
            // with Object as its base.
            case 43: // System.Collections.ObjectModel.Collection`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_43_Collection;
                    userType.CollectionAdd = VectorAdd_43_Collection;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_43_Collection);
                    returnValue = userType;
                }
                break;
            // DataGridColumn has no Activator, so concrete columns such as DataGridTemplateColumn
            // at case 58, which names it as base, supply construction. Of its nineteen member
            // names, SortDirection uses the nullable entry at case 46 and Width the DataGridLength
            // entry at case 49.
            case 44: // CommunityToolkit.WinUI.UI.Controls.DataGridColumn
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_44_DataGridColumn);
                    userType.AddMemberName("ActualWidth");
                    userType.AddMemberName("CanUserReorder");
                    userType.AddMemberName("CanUserResize");
                    userType.AddMemberName("CanUserSort");
                    userType.AddMemberName("CellStyle");
                    userType.AddMemberName("ClipboardContentBinding");
                    userType.AddMemberName("DisplayIndex");
                    userType.AddMemberName("DragIndicatorStyle");
                    userType.AddMemberName("HeaderStyle");
                    userType.AddMemberName("Header");
                    userType.AddMemberName("IsAutoGenerated");
                    userType.AddMemberName("IsFrozen");
                    userType.AddMemberName("IsReadOnly");
                    userType.AddMemberName("MaxWidth");
                    userType.AddMemberName("MinWidth");
                    userType.AddMemberName("SortDirection");
                    userType.AddMemberName("Tag");
                    userType.AddMemberName("Visibility");
                    userType.AddMemberName("Width");
                    returnValue = userType;
                }
                break;
            case 45: // Microsoft.UI.Xaml.Visibility
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // Nullable entry whose boxed type is the DataGridSortDirection entry at case 47,
            // looked up by name while this entry is built. For example, the text Descending pairs
            // with value 1 at case 47, and that enum value is what this entry wraps for a nullable
            // SortDirection.
            case 46: // System.Nullable`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.SetBoxedType(GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection"));
                    // BoxType<DataGridSortDirection> is taken from this same userType instance, so
                    // the boxing delegate stays bound to the entry being built here rather than to
                    // any other nullable entry.
                    userType.BoxInstance = new BoxInstanceMethod(userType.BoxType<global::CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection>);
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_46_Nullable);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // Ascending is 0 and Descending 1; this is the enum that case 46 boxes.
            case 47: // CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_47_DataGridSortDirection);
                    userType.AddEnumValue("Ascending", (global::CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection)0);
                    userType.AddEnumValue("Descending", (global::CommunityToolkit.WinUI.UI.Controls.DataGridSortDirection)1);
                    returnValue = userType;
                }
                break;
            case 48: // System.Int16
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // DataGridLength has no enum names to pair, so text is turned into a value by
            // CreateFromStringMethod instead; it is also marked a stub with no Activator.
            case 49: // CommunityToolkit.WinUI.UI.Controls.DataGridLength
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_49_DataGridLength);
                    // The lambda hands the markup string straight to
                    // DataGridLength.ConvertFromString and returns its result; no checking or
                    // exception handling is added, so whatever that method does with text it
                    // cannot read is what the caller sees.
                    userType.CreateFromStringMethod = (string  x) => global::CommunityToolkit.WinUI.UI.Controls.DataGridLength.ConvertFromString(x);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // None is 0, ExcludeHeader 1 and IncludeHeader 2.
            case 50: // CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_50_DataGridClipboardCopyMode);
                    userType.AddEnumValue("None", (global::CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode)0);
                    userType.AddEnumValue("ExcludeHeader", (global::CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode)1);
                    userType.AddEnumValue("IncludeHeader", (global::CommunityToolkit.WinUI.UI.Controls.DataGridClipboardCopyMode)2);
                    returnValue = userType;
                }
                break;
            // Second index for DataTemplate, built exactly like case 15.
            case 51: // Microsoft.UI.Xaml.DataTemplate
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            case 52: // Microsoft.UI.Xaml.Media.Brush
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // VisibleWhenSelected is paired with 0, the default numeric value of the enum; Visible
            // is 1 and Collapsed 2.
            case 53: // CommunityToolkit.WinUI.UI.Controls.DataGridRowDetailsVisibilityMode
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_53_DataGridRowDetailsVisibilityMode);
                    userType.AddEnumValue("VisibleWhenSelected", (global::CommunityToolkit.WinUI.UI.Controls.DataGridRowDetailsVisibilityMode)0);
                    userType.AddEnumValue("Visible", (global::CommunityToolkit.WinUI.UI.Controls.DataGridRowDetailsVisibilityMode)1);
                    userType.AddEnumValue("Collapsed", (global::CommunityToolkit.WinUI.UI.Controls.DataGridRowDetailsVisibilityMode)2);
                    returnValue = userType;
                }
                break;
            case 54: // CommunityToolkit.WinUI.UI.Controls.DataGridRowGroupHeaderStyles
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // A second ObservableCollection`1 entry, based on
            // Collection`1<Microsoft.UI.Xaml.Style> (case 56) and given its own adder; it fits
            // style lists such as the DataGrid's RowGroupHeaderStyles member. Like case 42 it has
            // no Activator.
            case 55: // System.Collections.ObjectModel.ObservableCollection`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Collections.ObjectModel.Collection`1<Microsoft.UI.Xaml.Style>"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_55_ObservableCollection);
                    userType.CollectionAdd = VectorAdd_55_ObservableCollection;
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // Pairs with case 55 as case 43 pairs with case 42: the Collection`1 entry carries
            // both an Activator and an adder.
            case 56: // System.Collections.ObjectModel.Collection`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_56_Collection;
                    userType.CollectionAdd = VectorAdd_56_Collection;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_56_Collection);
                    returnValue = userType;
                }
                break;
            // This IList`1 index sets no CollectionAdd, while the IList`1 indices at cases 139 and
            // 205 do; the three share a case comment but are separate table positions with
            // separate configuration.
            case 57: // System.Collections.Generic.IList`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_57_IList);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // The concrete column: it has the Activator that DataGridColumn lacks and adds
            // CellTemplate and CellEditingTemplate to the members reached through its base.
            case 58: // CommunityToolkit.WinUI.UI.Controls.DataGridTemplateColumn
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("CommunityToolkit.WinUI.UI.Controls.DataGridColumn"));
                    userType.Activator = Activate_58_DataGridTemplateColumn;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_58_DataGridTemplateColumn);
                    userType.AddMemberName("CellTemplate");
                    userType.AddMemberName("CellEditingTemplate");
                    returnValue = userType;
                }
                break;
            // Derives from ContentControl, not Control; SeparatorBrush and SeparatorVisibility are
            // the only member names it records.
            case 59: // CommunityToolkit.WinUI.UI.Controls.DataGridColumnHeader
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    userType.Activator = Activate_59_DataGridColumnHeader;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_59_DataGridColumnHeader);
                    userType.AddMemberName("SeparatorBrush");
                    userType.AddMemberName("SeparatorVisibility");
                    returnValue = userType;
                }
                break;
            case 60: // Microsoft.UI.Xaml.Controls.DataTemplateSelector
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // Concrete view over SlideListViewBase (case 0). Of the pair, only this entry has an
            // Activator, so a SlideListView can be constructed through the provider; its chain
            // continues through ReactiveUserControl`1 and UserControl.
            case 61: // Tortenex.CrmDesktop.Views.MediaLibrary.SlideListView
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.Views.MediaLibrary.SlideListViewBase"));
                    userType.Activator = Activate_61_SlideListView;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_61_SlideListView);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // Same converter shape as case 7, and case 63 right after repeats it: base Object,
            // Activator, initializer and local-type flag with no members.
            case 62: // Tortenex.CrmDesktop.Views.MediaLibrary.UpdateTimeToImageConverter
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_62_UpdateTimeToImageConverter;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_62_UpdateTimeToImageConverter);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 63: // Tortenex.CrmDesktop.Views.MediaLibrary.UpdateTimeToBackColorConverter
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_63_UpdateTimeToBackColorConverter;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_63_UpdateTimeToBackColorConverter);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // Derives from Button and records no members. SetIsLocalType is called neither here
            // nor for RadioMenuFlyoutItem at case 66, though it is for BoldedTextBlock at case 73
            // and other app controls.
            case 64: // Tortenex.CrmDesktop.DisplayFunctions.Controls.DropDownButton
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button"));
                    userType.Activator = Activate_64_DropDownButton;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_64_DropDownButton);
                    returnValue = userType;
                }
                break;
            case 65: // Microsoft.UI.Xaml.Controls.MenuFlyout
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // Adds GroupName, IsChecked and AreCheckStatesEnabled to the MenuFlyoutItem base,
            // which is fetched under its platform name.
            case 66: // Tortenex.CrmDesktop.DisplayFunctions.Controls.RadioMenuFlyoutItem
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.MenuFlyoutItem"));
                    userType.Activator = Activate_66_RadioMenuFlyoutItem;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_66_RadioMenuFlyoutItem);
                    userType.AddMemberName("GroupName");
                    userType.AddMemberName("IsChecked");
                    userType.AddMemberName("AreCheckStatesEnabled");
                    returnValue = userType;
                }
                break;
            case 67: // System.String
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            case 68: // System.Int64
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // Derives from Page rather than UserControl; it records no members but has an
            // Activator.
            case 69: // Tortenex.CrmDesktop.Views.Controls.App.AppSettingsControl
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Page"));
                    userType.Activator = Activate_69_AppSettingsControl;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_69_AppSettingsControl);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // ResourceDictionary itself gets only the plain wrapper, yet XamlControlsResources at
            // case 71 uses it as its base.
            case 70: // Microsoft.UI.Xaml.ResourceDictionary
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // The one entry in this method that sets DictionaryAdd: as a ResourceDictionary
            // subclass it holds keyed items, so these are added through
            // MapAdd_71_XamlControlsResources rather than a collection adder. UseCompactResources
            // is its only member name.
            case 71: // Microsoft.UI.Xaml.Controls.XamlControlsResources
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.ResourceDictionary"));
                    userType.Activator = Activate_71_XamlControlsResources;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_71_XamlControlsResources);
                    userType.DictionaryAdd = MapAdd_71_XamlControlsResources;
                    userType.AddMemberName("UseCompactResources");
                    returnValue = userType;
                }
                break;
            case 72: // Microsoft.UI.Xaml.Input.Cursor
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // Five member names on a UserControl base with the local-type flag; IsSearchResult and
            // SearchText sit beside the text layout members TextWrapping and MaxLines.
            case 73: // Tortenex.CrmDesktop.DisplayFunctions.Controls.BoldedTextBlock
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_73_BoldedTextBlock;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_73_BoldedTextBlock);
                    userType.AddMemberName("TextWrapping");
                    userType.AddMemberName("MaxLines");
                    userType.AddMemberName("IsSearchResult");
                    userType.AddMemberName("SearchText");
                    userType.AddMemberName("BoldedTextGroups");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 74: // System.Collections.Specialized.INotifyCollectionChanged
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // This ObservableCollection`1 index passes a null base, unlike cases 42 and 55, and
            // has an adder but no Activator, so it can append to an existing collection but cannot
            // create one.
            case 75: // System.Collections.ObjectModel.ObservableCollection`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_75_IObservableCollection);
                    userType.CollectionAdd = VectorAdd_75_IObservableCollection;
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // An interface entry: null base and no Activator, since an interface cannot be
            // instantiated, yet it lists Text, FontWeight and ForegroundColor as member names and
            // carries the local-type flag.
            case 76: // Tortenex.CrmDesktop.DisplayFunctions.Interfaces.ITextRun
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_76_ITextRun);
                    userType.AddMemberName("Text");
                    userType.AddMemberName("FontWeight");
                    userType.AddMemberName("ForegroundColor");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // Values come from the enum's own members, not cast integers, so their numbers follow
            // the enum declaration; listing SemiBold first here says nothing about its numeric
            // value.
            case 77: // Tortenex.CrmDesktop.DisplayFunctions.Interfaces.TextRunFontWeight
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_77_TextRunFontWeight);
                    userType.AddEnumValue("SemiBold", global::Tortenex.CrmDesktop.Views.Interfaces.TextRunFontWeight.SemiBold);
                    userType.AddEnumValue("Normal", global::Tortenex.CrmDesktop.Views.Interfaces.TextRunFontWeight.Normal);
                    userType.AddEnumValue("Bold", global::Tortenex.CrmDesktop.Views.Interfaces.TextRunFontWeight.Bold);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // Only Black and Orange are registered; any other name has no pairing in this entry.
            case 78: // Tortenex.CrmDesktop.DisplayFunctions.Interfaces.TextRunColor
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_78_TextRunColor);
                    userType.AddEnumValue("Black", global::Tortenex.CrmDesktop.Views.Interfaces.TextRunColor.Black);
                    userType.AddEnumValue("Orange", global::Tortenex.CrmDesktop.Views.Interfaces.TextRunColor.Orange);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 79: // Tortenex.CrmDesktop.DisplayFunctions.Controls.CachedPngImage
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_79_CachedPngImage;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_79_CachedPngImage);
                    userType.AddMemberName("PngImageName");
                    userType.AddMemberName("PngImagePathOverride");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // This app enum gets no SetIsLocalType call, unlike TextRunColor at case 78; its three
            // names are paired with the enum's own members.
            case 80: // Tortenex.CrmDesktop.Common.Features.PngImageName
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_80_PngImageName);
                    userType.AddEnumValue("Blank", global::Tortenex.CrmDesktop.Common.Features.PngImageName.Blank);
                    userType.AddEnumValue("BusySpinner", global::Tortenex.CrmDesktop.Common.Features.PngImageName.BusySpinner);
                    userType.AddEnumValue("CheckGreenRound42", global::Tortenex.CrmDesktop.Common.Features.PngImageName.CheckGreenRound42);
                    returnValue = userType;
                }
                break;
            // DSIconType and SecondaryBrush are the member names; the first matches by name the
            // large enum registered at case 82.
            case 81: // Tortenex.CrmDesktop.DisplayFunctions.Controls.DSIcon
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_81_DSIcon;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_81_DSIcon);
                    userType.AddMemberName("DSIconType");
                    userType.AddMemberName("SecondaryBrush");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // Registers 101 names, one AddEnumValue call each. Values come from the enum's own
            // members, so an icon added to the enum gets no markup name in this entry until a
            // matching AddEnumValue call is written here.
            case 82: // Tortenex.CrmDesktop.Common.Features.DSIconType
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_82_DSIconType);
                    // _None keeps its leading underscore, so that exact name is the one paired
                    // with DSIconType._None.
                    userType.AddEnumValue("_None", global::Tortenex.CrmDesktop.Common.Features.DSIconType._None);
                    userType.AddEnumValue("AcknowledgementOfContent", global::Tortenex.CrmDesktop.Common.Features.DSIconType.AcknowledgementOfContent);
                    userType.AddEnumValue("Add", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Add);
                    userType.AddEnumValue("Approved", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Approved);
                    userType.AddEnumValue("ArrowLeft", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ArrowLeft);
                    userType.AddEnumValue("ArrowDown", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ArrowDown);
                    userType.AddEnumValue("Attach", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Attach);
                    userType.AddEnumValue("Avatar", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Avatar);
                    userType.AddEnumValue("BookmarkEmpty", global::Tortenex.CrmDesktop.Common.Features.DSIconType.BookmarkEmpty);
                    userType.AddEnumValue("BookmarkFilled", global::Tortenex.CrmDesktop.Common.Features.DSIconType.BookmarkFilled);
                    userType.AddEnumValue("Calendar", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Calendar);
                    userType.AddEnumValue("CalendarToday", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CalendarToday);
                    userType.AddEnumValue("CallChannelChatOrText", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CallChannelChatOrText);
                    userType.AddEnumValue("CallChannelInPerson", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CallChannelInPerson);
                    userType.AddEnumValue("CallChannelOther", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CallChannelOther);
                    userType.AddEnumValue("CallChannelVideo", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CallChannelVideo);
                    userType.AddEnumValue("CaseActivity", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CaseActivity);
                    userType.AddEnumValue("CallDetail", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CallDetail);
                    userType.AddEnumValue("CellPhone", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CellPhone);
                    userType.AddEnumValue("CheckmarkCircle", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CheckmarkCircle);
                    userType.AddEnumValue("Chevron", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Chevron);
                    userType.AddEnumValue("ChevronDown", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ChevronDown);
                    userType.AddEnumValue("ChevronRight", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ChevronRight);
                    userType.AddEnumValue("ChevronUp", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ChevronUp);
                    userType.AddEnumValue("ConsentCapture", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ConsentCapture);
                    userType.AddEnumValue("Copy", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Copy);
                    userType.AddEnumValue("CreateContract", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CreateContract);
                    userType.AddEnumValue("CreateInventoryMonitoring", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CreateInventoryMonitoring);
                    userType.AddEnumValue("CreateMedicalInquiry", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CreateMedicalInquiry);
                    userType.AddEnumValue("CreateMedicalInsight", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CreateMedicalInsight);
                    userType.AddEnumValue("CreateOrder", global::Tortenex.CrmDesktop.Common.Features.DSIconType.CreateOrder);
                    userType.AddEnumValue("Delete", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Delete);
                    userType.AddEnumValue("Dismiss", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Dismiss);
                    userType.AddEnumValue("Download", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Download);
                    userType.AddEnumValue("Draft", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Draft);
                    userType.AddEnumValue("Edit", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Edit);
                    userType.AddEnumValue("Email", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Email);
                    userType.AddEnumValue("EmailOptIn", global::Tortenex.CrmDesktop.Common.Features.DSIconType.EmailOptIn);
                    userType.AddEnumValue("EmptyList", global::Tortenex.CrmDesktop.Common.Features.DSIconType.EmptyList);
                    userType.AddEnumValue("Error", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Error);
                    userType.AddEnumValue("ErrorExclamation", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ErrorExclamation);
                    userType.AddEnumValue("Eye", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Eye);
                    userType.AddEnumValue("FavoriteOff", global::Tortenex.CrmDesktop.Common.Features.DSIconType.FavoriteOff);
                    userType.AddEnumValue("FavoriteOn", global::Tortenex.CrmDesktop.Common.Features.DSIconType.FavoriteOn);
                    userType.AddEnumValue("Favorite", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Favorite);
                    userType.AddEnumValue("Filter", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Filter);
                    userType.AddEnumValue("Gear", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Gear);
                    userType.AddEnumValue("InfoBadgeCircle", global::Tortenex.CrmDesktop.Common.Features.DSIconType.InfoBadgeCircle);
                    userType.AddEnumValue("InfoBadgeAttention", global::Tortenex.CrmDesktop.Common.Features.DSIconType.InfoBadgeAttention);
                    userType.AddEnumValue("InfoBadgeCaution", global::Tortenex.CrmDesktop.Common.Features.DSIconType.InfoBadgeCaution);
                    userType.AddEnumValue("InfoBadgeCritical", global::Tortenex.CrmDesktop.Common.Features.DSIconType.InfoBadgeCritical);
                    userType.AddEnumValue("InfoBadgeInformational", global::Tortenex.CrmDesktop.Common.Features.DSIconType.InfoBadgeInformational);
                    userType.AddEnumValue("InfoBadgeSuccess", global::Tortenex.CrmDesktop.Common.Features.DSIconType.InfoBadgeSuccess);
                    userType.AddEnumValue("Invitation", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Invitation);
                    userType.AddEnumValue("Label", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Label);
                    userType.AddEnumValue("LabelsManage", global::Tortenex.CrmDesktop.Common.Features.DSIconType.LabelsManage);
                    userType.AddEnumValue("Language", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Language);
                    userType.AddEnumValue("MediaLibraryBulletList", global::Tortenex.CrmDesktop.Common.Features.DSIconType.MediaLibraryBulletList);
                    userType.AddEnumValue("MediaLibraryTile", global::Tortenex.CrmDesktop.Common.Features.DSIconType.MediaLibraryTile);
                    userType.AddEnumValue("More", global::Tortenex.CrmDesktop.Common.Features.DSIconType.More);
                    userType.AddEnumValue("NavMedia", global::Tortenex.CrmDesktop.Common.Features.DSIconType.NavMedia);
                    userType.AddEnumValue("NavMyAccounts", global::Tortenex.CrmDesktop.Common.Features.DSIconType.NavMyAccounts);
                    userType.AddEnumValue("NavSettings", global::Tortenex.CrmDesktop.Common.Features.DSIconType.NavSettings);
                    userType.AddEnumValue("OpenExternal", global::Tortenex.CrmDesktop.Common.Features.DSIconType.OpenExternal);
                    userType.AddEnumValue("Presentation", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Presentation);
                    userType.AddEnumValue("PresentRemote", global::Tortenex.CrmDesktop.Common.Features.DSIconType.PresentRemote);
                    userType.AddEnumValue("Prohibited", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Prohibited);
                    userType.AddEnumValue("ProjectionScreen", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ProjectionScreen);
                    userType.AddEnumValue("Recent", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Recent);
                    userType.AddEnumValue("RecordCall", global::Tortenex.CrmDesktop.Common.Features.DSIconType.RecordCall);
                    userType.AddEnumValue("Redo", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Redo);
                    userType.AddEnumValue("RemoteMeeting", global::Tortenex.CrmDesktop.Common.Features.DSIconType.RemoteMeeting);
                    userType.AddEnumValue("ReOrderDots", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ReOrderDots);
                    userType.AddEnumValue("ReviewOrder", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ReviewOrder);
                    userType.AddEnumValue("SampleOptIn", global::Tortenex.CrmDesktop.Common.Features.DSIconType.SampleOptIn);
                    userType.AddEnumValue("SamplePending", global::Tortenex.CrmDesktop.Common.Features.DSIconType.SamplePending);
                    userType.AddEnumValue("SamplePill", global::Tortenex.CrmDesktop.Common.Features.DSIconType.SamplePill);
                    userType.AddEnumValue("Share", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Share);
                    userType.AddEnumValue("Search", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Search);
                    userType.AddEnumValue("SendEmail", global::Tortenex.CrmDesktop.Common.Features.DSIconType.SendEmail);
                    userType.AddEnumValue("Sign", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Sign);
                    userType.AddEnumValue("Sort", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Sort);
                    userType.AddEnumValue("StartMedia", global::Tortenex.CrmDesktop.Common.Features.DSIconType.StartMedia);
                    userType.AddEnumValue("SurveyTarget", global::Tortenex.CrmDesktop.Common.Features.DSIconType.SurveyTarget);
                    userType.AddEnumValue("Tag", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Tag);
                    userType.AddEnumValue("Undo", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Undo);
                    userType.AddEnumValue("TimelineNote", global::Tortenex.CrmDesktop.Common.Features.DSIconType.TimelineNote);
                    userType.AddEnumValue("TimelineOutboundAttempt", global::Tortenex.CrmDesktop.Common.Features.DSIconType.TimelineOutboundAttempt);
                    userType.AddEnumValue("TimelineWarning", global::Tortenex.CrmDesktop.Common.Features.DSIconType.TimelineWarning);
                    userType.AddEnumValue("Upgrade", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Upgrade);
                    userType.AddEnumValue("Upload", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Upload);
                    userType.AddEnumValue("User", global::Tortenex.CrmDesktop.Common.Features.DSIconType.User);
                    userType.AddEnumValue("ViewCall", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ViewCall);
                    userType.AddEnumValue("ViewGrid", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ViewGrid);
                    userType.AddEnumValue("ViewList", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ViewList);
                    userType.AddEnumValue("ViewAgentic", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ViewAgentic);
                    userType.AddEnumValue("ViewForm", global::Tortenex.CrmDesktop.Common.Features.DSIconType.ViewForm);
                    userType.AddEnumValue("WarningCircle", global::Tortenex.CrmDesktop.Common.Features.DSIconType.WarningCircle);
                    userType.AddEnumValue("WarningTriangle", global::Tortenex.CrmDesktop.Common.Features.DSIconType.WarningTriangle);
                    userType.AddEnumValue("Website", global::Tortenex.CrmDesktop.Common.Features.DSIconType.Website);
                    userType.AddEnumValue("RecordCallAssociated", global::Tortenex.CrmDesktop.Common.Features.DSIconType.RecordCallAssociated);
                    returnValue = userType;
                }
                break;
            // Derives from ToggleButton, fetched under its Primitives namespace name; DSIconType
            // and DSIconTypeChecked are its members, and the nullable DSIconType? entry follows at
            // case 84.
            case 83: // Tortenex.CrmDesktop.DisplayFunctions.Controls.DSIconToggleButton
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Primitives.ToggleButton"));
                    userType.Activator = Activate_83_DSIconToggleButton;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_83_DSIconToggleButton);
                    userType.AddMemberName("DSIconType");
                    userType.AddMemberName("DSIconTypeChecked");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // The nullable DSIconType? gets only the plain wrapper here, as do DSButtonType? (case
            // 92) and FontIconType? (case 94), while the nullables at cases 46 and 203 are user
            // types with a boxed type and a boxing delegate.
            case 84: // Tortenex.CrmDesktop.Common.Features.DSIconType?
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // A UserControl separate from the platform ProgressRing at case 32, listing BusyLabel,
            // IsShowingBusyLabel and IsActive.
            case 85: // Tortenex.CrmDesktop.DisplayFunctions.Controls.DSProgressRing
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_85_DSProgressRing;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_85_DSProgressRing);
                    userType.AddMemberName("BusyLabel");
                    userType.AddMemberName("IsShowingBusyLabel");
                    userType.AddMemberName("IsActive");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // Six member names; DSToggleButtonType and DSToggleButtonStyle match by name the enum
            // entries at cases 87 and 88.
            case 86: // Tortenex.CrmDesktop.DisplayFunctions.Controls.DSToggleButton
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Primitives.ToggleButton"));
                    userType.Activator = Activate_86_DSToggleButton;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_86_DSToggleButton);
                    userType.AddMemberName("DSToggleButtonType");
                    userType.AddMemberName("DSToggleButtonStyle");
                    userType.AddMemberName("DSIconType");
                    userType.AddMemberName("FontIconGlyph");
                    userType.AddMemberName("FontIconSize");
                    userType.AddMemberName("Text");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // Three layouts only; the IconAfter, IconAbove and IconBelow names of DSButtonType at
            // case 91 are not registered for this toggle enum.
            case 87: // Tortenex.CrmDesktop.Common.Features.DSToggleButtonType
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_87_DSToggleButtonType);
                    userType.AddEnumValue("TextOnly", global::Tortenex.CrmDesktop.Common.Features.DSToggleButtonType.TextOnly);
                    userType.AddEnumValue("IconOnly", global::Tortenex.CrmDesktop.Common.Features.DSToggleButtonType.IconOnly);
                    userType.AddEnumValue("IconBefore", global::Tortenex.CrmDesktop.Common.Features.DSToggleButtonType.IconBefore);
                    returnValue = userType;
                }
                break;
            // Shares Default and Custom with DSButtonStyle at case 90 but has ForegroundAccent
            // where that enum has Accent, Borderless, Flyout and PageField; each enum pairs only
            // the names listed in its own case.
            case 88: // Tortenex.CrmDesktop.Common.Features.DSToggleButtonStyle
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_88_DSToggleButtonStyle);
                    userType.AddEnumValue("Default", global::Tortenex.CrmDesktop.Common.Features.DSToggleButtonStyle.Default);
                    userType.AddEnumValue("Custom", global::Tortenex.CrmDesktop.Common.Features.DSToggleButtonStyle.Custom);
                    userType.AddEnumValue("ForegroundAccent", global::Tortenex.CrmDesktop.Common.Features.DSToggleButtonStyle.ForegroundAccent);
                    returnValue = userType;
                }
                break;
            // Seventeen member names, the most of any app control here apart from WindowBase.
            // Several match by name the enum entries that follow: DSButtonStyle (case 90),
            // DSButtonType (91), FontIconType (93) and DSButtonChevronType (96).
            case 89: // Tortenex.CrmDesktop.DisplayFunctions.Controls.DSButton
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button"));
                    userType.Activator = Activate_89_DSButton;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_89_DSButton);
                    userType.AddMemberName("TextBlockStyle");
                    userType.AddMemberName("DSIconStyle");
                    userType.AddMemberName("DSButtonStyle");
                    userType.AddMemberName("DSButtonType");
                    userType.AddMemberName("DSIconType");
                    userType.AddMemberName("LogoIconImageSource");
                    userType.AddMemberName("LogoIconStyle");
                    userType.AddMemberName("FontIconGlyph");
                    userType.AddMemberName("FontIconType");
                    userType.AddMemberName("FontIconFamily");
                    userType.AddMemberName("FontIconWeight");
                    userType.AddMemberName("FontIconSize");
                    userType.AddMemberName("DSButtonChevronType");
                    userType.AddMemberName("ShowChevron");
                    userType.AddMemberName("Text");
                    userType.AddMemberName("SecondaryContent");
                    userType.AddMemberName("BindableFlyoutIsOpen");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 90: // Tortenex.CrmDesktop.Common.Features.DSButtonStyle
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_90_DSButtonStyle);
                    userType.AddEnumValue("Default", global::Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Default);
                    userType.AddEnumValue("Custom", global::Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Custom);
                    userType.AddEnumValue("Accent", global::Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Accent);
                    userType.AddEnumValue("Borderless", global::Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Borderless);
                    userType.AddEnumValue("Flyout", global::Tortenex.CrmDesktop.Common.Features.DSButtonStyle.Flyout);
                    userType.AddEnumValue("PageField", global::Tortenex.CrmDesktop.Common.Features.DSButtonStyle.PageField);
                    returnValue = userType;
                }
                break;
            case 91: // Tortenex.CrmDesktop.Common.Features.DSButtonType
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_91_DSButtonType);
                    userType.AddEnumValue("TextOnly", global::Tortenex.CrmDesktop.Common.Features.DSButtonType.TextOnly);
                    userType.AddEnumValue("IconBefore", global::Tortenex.CrmDesktop.Common.Features.DSButtonType.IconBefore);
                    userType.AddEnumValue("IconAfter", global::Tortenex.CrmDesktop.Common.Features.DSButtonType.IconAfter);
                    userType.AddEnumValue("IconOnly", global::Tortenex.CrmDesktop.Common.Features.DSButtonType.IconOnly);
                    userType.AddEnumValue("IconAbove", global::Tortenex.CrmDesktop.Common.Features.DSButtonType.IconAbove);
                    userType.AddEnumValue("IconBelow", global::Tortenex.CrmDesktop.Common.Features.DSButtonType.IconBelow);
                    returnValue = userType;
                }
                break;
            case 92: // Tortenex.CrmDesktop.Common.Features.DSButtonType?
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // Eighteen names starting with None; Unknown is registered as a separate value from
            // None.
            case 93: // Tortenex.CrmDesktop.Common.Features.FontIconType
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_93_FontIconType);
                    userType.AddEnumValue("None", global::Tortenex.CrmDesktop.Common.Features.FontIconType.None);
                    userType.AddEnumValue("Add", global::Tortenex.CrmDesktop.Common.Features.FontIconType.Add);
                    userType.AddEnumValue("ChevronDown", global::Tortenex.CrmDesktop.Common.Features.FontIconType.ChevronDown);
                    userType.AddEnumValue("ChevronLeft", global::Tortenex.CrmDesktop.Common.Features.FontIconType.ChevronLeft);
                    userType.AddEnumValue("ChevronRight", global::Tortenex.CrmDesktop.Common.Features.FontIconType.ChevronRight);
                    userType.AddEnumValue("ChevronUp", global::Tortenex.CrmDesktop.Common.Features.FontIconType.ChevronUp);
                    userType.AddEnumValue("ClosePane", global::Tortenex.CrmDesktop.Common.Features.FontIconType.ClosePane);
                    userType.AddEnumValue("Completed", global::Tortenex.CrmDesktop.Common.Features.FontIconType.Completed);
                    userType.AddEnumValue("Delete", global::Tortenex.CrmDesktop.Common.Features.FontIconType.Delete);
                    userType.AddEnumValue("Error", global::Tortenex.CrmDesktop.Common.Features.FontIconType.Error);
                    userType.AddEnumValue("Info", global::Tortenex.CrmDesktop.Common.Features.FontIconType.Info);
                    userType.AddEnumValue("KnowledgeArticle", global::Tortenex.CrmDesktop.Common.Features.FontIconType.KnowledgeArticle);
                    userType.AddEnumValue("OpenPane", global::Tortenex.CrmDesktop.Common.Features.FontIconType.OpenPane);
                    userType.AddEnumValue("People", global::Tortenex.CrmDesktop.Common.Features.FontIconType.People);
                    userType.AddEnumValue("PrintAllPages", global::Tortenex.CrmDesktop.Common.Features.FontIconType.PrintAllPages);
                    userType.AddEnumValue("Unknown", global::Tortenex.CrmDesktop.Common.Features.FontIconType.Unknown);
                    userType.AddEnumValue("Up", global::Tortenex.CrmDesktop.Common.Features.FontIconType.Up);
                    userType.AddEnumValue("Warning", global::Tortenex.CrmDesktop.Common.Features.FontIconType.Warning);
                    returnValue = userType;
                }
                break;
            case 94: // Tortenex.CrmDesktop.Common.Features.FontIconType?
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // A struct entry with base ValueType and the stub flag but no CreateFromStringMethod,
            // unlike DataGridLength at case 49, so this entry offers no text conversion of its
            // own.
            case 95: // Windows.UI.Text.FontWeight
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_95_FontWeight);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // Up, Down, Left and Right; no None name is registered, unlike FontIconType at case
            // 93.
            case 96: // Tortenex.CrmDesktop.Common.Features.DSButtonChevronType
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_96_DSButtonChevronType);
                    userType.AddEnumValue("Up", global::Tortenex.CrmDesktop.Common.Features.DSButtonChevronType.Up);
                    userType.AddEnumValue("Down", global::Tortenex.CrmDesktop.Common.Features.DSButtonChevronType.Down);
                    userType.AddEnumValue("Left", global::Tortenex.CrmDesktop.Common.Features.DSButtonChevronType.Left);
                    userType.AddEnumValue("Right", global::Tortenex.CrmDesktop.Common.Features.DSButtonChevronType.Right);
                    returnValue = userType;
                }
                break;
            // Unlike SlideListViewBase at case 0 and AddLabelsControlBase at case 111, this base
            // view has its own Activator; the concrete GridHeader at case 110 derives from it.
            case 97: // Tortenex.CrmDesktop.Views.Controls.GridHeaderBase
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("ReactiveUI.ReactiveUserControl`1<Tortenex.CrmDesktop.ViewModels.Controls.GridHeaderVM>"));
                    userType.Activator = Activate_97_GridHeaderBase;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_97_GridHeaderBase);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 98: // ReactiveUI.ReactiveUserControl`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_98_ReactiveUserControl;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_98_ReactiveUserControl);
                    userType.AddMemberName("BindingRoot");
                    userType.AddMemberName("ViewModel");
                    returnValue = userType;
                }
                break;
            // Stub over ViewModelBase with no activator or members, like SlideListVM at case 3.
            case 99: // Tortenex.CrmDesktop.ViewModels.Controls.GridHeaderVM
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.ViewModels.Core.ViewModelBase"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_99_GridHeaderVM);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // No Activator is set; Behaviors is the single member name, and the collection type
            // behind it has an adder at case 101.
            case 100: // Microsoft.Xaml.Interactivity.Interaction
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_100_Interaction);
                    userType.AddMemberName("Behaviors");
                    returnValue = userType;
                }
                break;
            // Base DependencyObjectCollection with an adder and the stub flag, so behavior
            // elements nested under Interaction.Behaviors can be appended one by one; the
            // collection itself is not created by this entry.
            case 101: // Microsoft.Xaml.Interactivity.IBehaviorCollection
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObjectCollection"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_101_BehaviorCollection);
                    userType.CollectionAdd = VectorAdd_101_BehaviorCollection;
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            case 102: // System.Collections.IEnumerable
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // The chain runs DataTriggerBehavior, Trigger (case 104), Behavior (105),
            // DependencyObject. It repeats Trigger's content property Trigger.Actions, so actions
            // nested directly in the element go into Actions. ComparisonCondition takes its names
            // from case 107, where GreaterThan, for example, is 4.
            case 103: // Microsoft.Xaml.Interactivity.DataTriggerBehavior
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.Xaml.Interactivity.Trigger"));
                    userType.Activator = Activate_103_DataTriggerBehavior;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_103_DataTriggerBehavior);
                    userType.SetContentPropertyName("Microsoft.Xaml.Interactivity.Trigger.Actions");
                    userType.AddMemberName("Binding");
                    userType.AddMemberName("ComparisonCondition");
                    userType.AddMemberName("Value");
                    returnValue = userType;
                }
                break;
            // No Activator: Trigger is the base for DataTriggerBehavior and EventTriggerBehavior,
            // which have their own. Actions is both its member and its content property.
            case 104: // Microsoft.Xaml.Interactivity.Trigger
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.Xaml.Interactivity.Behavior"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_104_Trigger);
                    userType.SetContentPropertyName("Microsoft.Xaml.Interactivity.Trigger.Actions");
                    userType.AddMemberName("Actions");
                    returnValue = userType;
                }
                break;
            // AssociatedObject is the one member name, and Behavior has no Activator.
            case 105: // Microsoft.Xaml.Interactivity.Behavior
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_105_Behavior);
                    userType.AddMemberName("AssociatedObject");
                    returnValue = userType;
                }
                break;
            // Same shape as case 101, with DependencyObjectCollection as base, an adder and the
            // stub flag; action elements such as ChangePropertyAction (case 108) and
            // InvokeCommandAction (case 166) are appended through it into Trigger.Actions.
            case 106: // Microsoft.Xaml.Interactivity.IActionCollection
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObjectCollection"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_106_ActionCollection);
                    userType.CollectionAdd = VectorAdd_106_ActionCollection;
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // Values run from Equal at 0 to GreaterThanOrEqual at 5, so a ComparisonCondition of
            // LessThanOrEqual corresponds to 3.
            case 107: // Microsoft.Xaml.Interactivity.ComparisonConditionType
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_107_ComparisonConditionType);
                    userType.AddEnumValue("Equal", (global::Microsoft.Xaml.Interactivity.ComparisonConditionType)0);
                    userType.AddEnumValue("NotEqual", (global::Microsoft.Xaml.Interactivity.ComparisonConditionType)1);
                    userType.AddEnumValue("LessThan", (global::Microsoft.Xaml.Interactivity.ComparisonConditionType)2);
                    userType.AddEnumValue("LessThanOrEqual", (global::Microsoft.Xaml.Interactivity.ComparisonConditionType)3);
                    userType.AddEnumValue("GreaterThan", (global::Microsoft.Xaml.Interactivity.ComparisonConditionType)4);
                    userType.AddEnumValue("GreaterThanOrEqual", (global::Microsoft.Xaml.Interactivity.ComparisonConditionType)5);
                    returnValue = userType;
                }
                break;
            // Has an Activator and three members, PropertyName, Value and TargetObject;
            // System.Type gets its plain wrapper at case 109.
            case 108: // Microsoft.Xaml.Interactions.Core.ChangePropertyAction
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.Activator = Activate_108_ChangePropertyAction;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_108_ChangePropertyAction);
                    userType.AddMemberName("PropertyName");
                    userType.AddMemberName("Value");
                    userType.AddMemberName("TargetObject");
                    returnValue = userType;
                }
                break;
            case 109: // System.Type
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // Concrete view on GridHeaderBase (case 97); both levels have an Activator.
            case 110: // Tortenex.CrmDesktop.Views.Controls.GridHeader
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.Views.Controls.GridHeaderBase"));
                    userType.Activator = Activate_110_GridHeader;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_110_GridHeader);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // No Activator, as for SlideListViewBase at case 0; the concrete AddLabelsControl at
            // case 115 supplies one and names this type as its base.
            case 111: // Tortenex.CrmDesktop.Views.Controls.Labels.AddLabelsControlBase
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("ReactiveUI.ReactiveUserControl`1<Tortenex.CrmDesktop.ViewModels.Controls.Labels.AddLabelVM>"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_111_AddLabelsControlBase);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 112: // ReactiveUI.ReactiveUserControl`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_112_ReactiveUserControl;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_112_ReactiveUserControl);
                    userType.AddMemberName("BindingRoot");
                    userType.AddMemberName("ViewModel");
                    returnValue = userType;
                }
                break;
            case 113: // Tortenex.CrmDesktop.ViewModels.Controls.Labels.AddLabelVM
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.ViewModels.Core.ViewModelBase"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_113_AddLabelVM);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // Derives straight from DependencyObject rather than from the Behavior entry at case
            // 105, and lists its own IsChecked and AssociatedObject members.
            case 114: // Tortenex.CrmDesktop.Views.Controls.Labels.NullableCheckboxBehavior
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.Activator = Activate_114_NullableCheckboxBehavior;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_114_NullableCheckboxBehavior);
                    userType.AddMemberName("IsChecked");
                    userType.AddMemberName("AssociatedObject");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 115: // Tortenex.CrmDesktop.Views.Controls.Labels.AddLabelsControl
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.Views.Controls.Labels.AddLabelsControlBase"));
                    userType.Activator = Activate_115_AddLabelsControl;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_115_AddLabelsControl);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // Unlike AddLabelsControl at case 115, this label control derives directly from
            // UserControl with no ReactiveUI base in between.
            case 116: // Tortenex.CrmDesktop.Views.Controls.Labels.CreateLabelControl
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_116_CreateLabelControl;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_116_CreateLabelControl);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 117: // Tortenex.CrmDesktop.Views.Controls.Labels.Path2ImageConverter
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_117_Path2ImageConverter;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_117_Path2ImageConverter);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 118: // Tortenex.CrmDesktop.Views.Controls.Labels.InvertedBoolConverter
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_118_InvertedBoolConverter;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_118_InvertedBoolConverter);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 119: // System.Drawing.Image
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            case 120: // Tortenex.CrmDesktop.Views.Controls.Emails.MessageTemplatesControl
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_120_MessageTemplatesControl;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_120_MessageTemplatesControl);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 121: // Tortenex.CrmDesktop.Views.Controls.MultiSelectComboBox
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_121_MultiSelectComboBox;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_121_MultiSelectComboBox);
                    userType.AddMemberName("MultiSelectDSButton");
                    userType.AddMemberName("MultiSelectComboBoxSource");
                    userType.AddMemberName("SelectedItems");
                    userType.AddMemberName("Text");
                    userType.AddMemberName("DefaultText");
                    userType.AddMemberName("SelectedItemsText");
                    userType.AddMemberName("DisplayMemberPath");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // From this base down, the chain runs ViewBase`1<AccountSelectorModalVM> (case 123),
            // ReactiveUserControl`1<AccountSelectorModalVM> (case 124), UserControl. This base
            // view has an Activator while the ViewBase`1 entry below it has none; the same
            // layering recurs at cases 129, 134 and 141.
            case 122: // Tortenex.CrmDesktop.Views.Controls.Modals.AccountSelectorModalViewBase
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.Views.Controls.ViewBase`1<Tortenex.CrmDesktop.ViewModels.Controls.AccountSelectorModalVM>"));
                    userType.Activator = Activate_122_AccountSelectorModalViewBase;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_122_AccountSelectorModalViewBase);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // Each ViewBase`1 index here (cases 123, 130, 135 and 142) is local, has no Activator,
            // and takes as base ReactiveUserControl`1 closed over the same view model as the view
            // base that names it.
            case 123: // Tortenex.CrmDesktop.Views.Controls.ViewBase`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("ReactiveUI.ReactiveUserControl`1<Tortenex.CrmDesktop.ViewModels.Controls.AccountSelectorModalVM>"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_123_ViewBase);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 124: // ReactiveUI.ReactiveUserControl`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_124_ReactiveUserControl;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_124_ReactiveUserControl);
                    userType.AddMemberName("BindingRoot");
                    userType.AddMemberName("ViewModel");
                    returnValue = userType;
                }
                break;
            // Stub whose base is ModalVM (case 126), which in turn names ViewModelBase.
            case 125: // Tortenex.CrmDesktop.ViewModels.Controls.AccountSelectorModalVM
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.ViewModels.Core.ModalVM"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_125_AccountSelectorModalVM);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // Neither stub nor activatable; it is the shared base named by cases 125, 132, 137 and
            // 144, so renaming it means changing all four strings.
            case 126: // Tortenex.CrmDesktop.ViewModels.Core.ModalVM
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.ViewModels.Core.ViewModelBase"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_126_ModalVM);
                    returnValue = userType;
                }
                break;
            // A plain UserControl with an Activator and no members, outside the ViewBase`1
            // layering used by the modal views.
            case 127: // Tortenex.CrmDesktop.Views.Controls.Modals.AccountSelectorControl
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_127_AccountSelectorControl;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_127_AccountSelectorControl);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 128: // Tortenex.CrmDesktop.Views.Controls.Modals.AccountSelectorModal
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.Views.Controls.Modal.AccountSelectorModalViewBase"));
                    userType.Activator = Activate_128_AccountSelectorModal;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_128_AccountSelectorModal);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // Same layering as case 122, with ActivateMediaLibraryModalVM as the view model
            // argument.
            case 129: // Tortenex.CrmDesktop.Views.Controls.Modals.ActivateMediaLibraryModalViewBase
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.Views.Controls.ViewBase`1<Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary.ActivateMediaLibraryModalVM>"));
                    userType.Activator = Activate_129_ActivateMediaLibraryModalViewBase;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_129_ActivateMediaLibraryModalViewBase);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 130: // Tortenex.CrmDesktop.Views.Controls.ViewBase`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("ReactiveUI.ReactiveUserControl`1<Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary.ActivateMediaLibraryModalVM>"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_130_ViewBase);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 131: // ReactiveUI.ReactiveUserControl`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_131_ReactiveUserControl;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_131_ReactiveUserControl);
                    userType.AddMemberName("BindingRoot");
                    userType.AddMemberName("ViewModel");
                    returnValue = userType;
                }
                break;
            case 132: // Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary.ActivateMediaLibraryModalVM
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.ViewModels.Core.ModalVM"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_132_ActivateMediaLibraryModalVM);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            case 133: // Tortenex.CrmDesktop.Views.Controls.Modals.ActivateMediaLibraryModal
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.Views.Controls.Modal.ActivateMediaLibraryModalViewBase"));
                    userType.Activator = Activate_133_ActivateMediaLibraryModal;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_133_ActivateMediaLibraryModal);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // Same layering again with ClmObjectTypeSelectorVm; that view model name ends in Vm,
            // and the base strings at cases 134 and 135 spell it the same way.
            case 134: // Tortenex.CrmDesktop.Views.Controls.Modals.ClmObjectTypeSelectorViewBase
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.Views.Controls.ViewBase`1<Tortenex.CrmDesktop.ViewModels.Modals.ClmObjectTypeSelectorVm>"));
                    userType.Activator = Activate_134_ClmObjectTypeSelectorViewBase;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_134_ClmObjectTypeSelectorViewBase);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 135: // Tortenex.CrmDesktop.Views.Controls.ViewBase`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("ReactiveUI.ReactiveUserControl`1<Tortenex.CrmDesktop.ViewModels.Modals.ClmObjectTypeSelectorVm>"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_135_ViewBase);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 136: // ReactiveUI.ReactiveUserControl`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_136_ReactiveUserControl;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_136_ReactiveUserControl);
                    userType.AddMemberName("BindingRoot");
                    userType.AddMemberName("ViewModel");
                    returnValue = userType;
                }
                break;
            case 137: // Tortenex.CrmDesktop.ViewModels.Modals.ClmObjectTypeSelectorVm
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.ViewModels.Core.ModalVM"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_137_ClmObjectTypeSelectorVm);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // Items is the content property, so RadioButton children written directly inside the
            // element go into Items, with ItemsSource listed as the alternative. An IList`1 entry
            // with an adder follows at case 139.
            case 138: // Microsoft.UI.Xaml.Controls.RadioButtons
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    userType.Activator = Activate_138_RadioButtons;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_138_RadioButtons);
                    userType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.RadioButtons.Items");
                    userType.AddMemberName("Items");
                    userType.AddMemberName("ItemsSource");
                    userType.AddMemberName("SelectedItem");
                    userType.AddMemberName("ItemTemplate");
                    userType.AddMemberName("Header");
                    userType.AddMemberName("HeaderTemplate");
                    userType.AddMemberName("MaxColumns");
                    userType.AddMemberName("SelectedIndex");
                    returnValue = userType;
                }
                break;
            // This IList`1 index has an adder, unlike case 57, so items can be appended through
            // it; no Activator is set.
            case 139: // System.Collections.Generic.IList`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_139_IList);
                    userType.CollectionAdd = VectorAdd_139_IList;
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            case 140: // Tortenex.CrmDesktop.Views.Controls.Modals.ClmObjectTypeSelectorModal
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.Views.Controls.Modal.ClmObjectTypeSelectorViewBase"));
                    userType.Activator = Activate_140_ClmObjectTypeSelectorModal;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_140_ClmObjectTypeSelectorModal);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // Same layering as case 122, with SpinnerModalVM as the view model argument.
            case 141: // Tortenex.CrmDesktop.Views.Controls.Modals.SpinnerModalViewBase
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.Views.Controls.ViewBase`1<Tortenex.CrmDesktop.ViewModels.Modals.SpinnerModalVM>"));
                    userType.Activator = Activate_141_SpinnerModalViewBase;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_141_SpinnerModalViewBase);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 142: // Tortenex.CrmDesktop.Views.Controls.ViewBase`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("ReactiveUI.ReactiveUserControl`1<Tortenex.CrmDesktop.ViewModels.Modals.SpinnerModalVM>"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_142_ViewBase);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 143: // ReactiveUI.ReactiveUserControl`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_143_ReactiveUserControl;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_143_ReactiveUserControl);
                    userType.AddMemberName("BindingRoot");
                    userType.AddMemberName("ViewModel");
                    returnValue = userType;
                }
                break;
            case 144: // Tortenex.CrmDesktop.ViewModels.Modals.SpinnerModalVM
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.ViewModels.Core.ModalVM"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_144_SpinnerModalVM);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            case 145: // Tortenex.CrmDesktop.Views.Controls.Modals.SpinnerModal
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.Views.Controls.Modal.SpinnerModalViewBase"));
                    userType.Activator = Activate_145_SpinnerModal;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_145_SpinnerModal);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // QRCodeControl, SharePresentation (case 147) and SendPresentationControl (case 148)
            // share one shape: UserControl base, Activator, local-type flag and no members.
            case 146: // Tortenex.CrmDesktop.Views.Controls.QRCodeControl
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_146_QRCodeControl;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_146_QRCodeControl);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 147: // Tortenex.CrmDesktop.Views.Controls.SharePresentation
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_147_SharePresentation;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_147_SharePresentation);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 148: // Tortenex.CrmDesktop.Views.Controls.SendPresentationControl
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_148_SendPresentationControl;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_148_SendPresentationControl);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // Derives from ContentControl and records five members; Placement matches by name the
            // TailPlacement enum at case 150.
            case 149: // Tortenex.CrmDesktop.Views.Controls.TailContainer
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    userType.Activator = Activate_149_TailContainer;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_149_TailContainer);
                    userType.AddMemberName("Placement");
                    userType.AddMemberName("TailAnchorOffset");
                    userType.AddMemberName("Radius");
                    userType.AddMemberName("TailWidth");
                    userType.AddMemberName("TailHeight");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // Unknown is registered first; values come from the enum members, so the order here
            // implies no numbering.
            case 150: // Tortenex.CrmDesktop.Views.Controls.TailPlacement
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_150_TailPlacement);
                    userType.AddEnumValue("Unknown", global::Tortenex.CrmDesktop.Views.Controls.TailPlacement.Unknown);
                    userType.AddEnumValue("Top", global::Tortenex.CrmDesktop.Views.Controls.TailPlacement.Top);
                    userType.AddEnumValue("Bottom", global::Tortenex.CrmDesktop.Views.Controls.TailPlacement.Bottom);
                    userType.AddEnumValue("Left", global::Tortenex.CrmDesktop.Views.Controls.TailPlacement.Left);
                    userType.AddEnumValue("Right", global::Tortenex.CrmDesktop.Views.Controls.TailPlacement.Right);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // No Activator; Shadow is the single member name. The shadow objects themselves come
            // from entries such as AttachedCardShadow at case 154, which has an Activator.
            case 151: // CommunityToolkit.WinUI.Media.Effects
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_151_Effects);
                    userType.AddMemberName("Shadow");
                    returnValue = userType;
                }
                break;
            // Records Color, Opacity, BlurRadius and Offset and has no Activator;
            // AttachedCardShadow at case 154 derives from it.
            case 152: // CommunityToolkit.WinUI.AttachedShadowBase
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_152_AttachedShadowBase);
                    userType.AddMemberName("Color");
                    userType.AddMemberName("Opacity");
                    userType.AddMemberName("BlurRadius");
                    userType.AddMemberName("Offset");
                    returnValue = userType;
                }
                break;
            case 153: // System.Numerics.Vector3
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // Adds CornerRadius and InnerContentClipMode to the four members of case 152;
            // InnerContentClipMode takes its names from case 156.
            case 154: // CommunityToolkit.WinUI.AttachedCardShadow
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("CommunityToolkit.WinUI.AttachedShadowBase"));
                    userType.Activator = Activate_154_AttachedCardShadow;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_154_AttachedCardShadow);
                    userType.AddMemberName("CornerRadius");
                    userType.AddMemberName("InnerContentClipMode");
                    returnValue = userType;
                }
                break;
            // Windows.UI.Color is a struct stub over ValueType with no string conversion set in
            // this entry.
            case 155: // Windows.UI.Color
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_155_Color);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // None is 0, CompositionMaskBrush 1 and CompositionGeometricClip 2.
            case 156: // CommunityToolkit.WinUI.Media.InnerContentClipMode
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_156_InnerContentClipMode);
                    userType.AddEnumValue("None", (global::CommunityToolkit.WinUI.Media.InnerContentClipMode)0);
                    userType.AddEnumValue("CompositionMaskBrush", (global::CommunityToolkit.WinUI.Media.InnerContentClipMode)1);
                    userType.AddEnumValue("CompositionGeometricClip", (global::CommunityToolkit.WinUI.Media.InnerContentClipMode)2);
                    returnValue = userType;
                }
                break;
            case 157: // Tortenex.CrmDesktop.Views.Converters.BooleanToVisibilityConverter
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_157_BooleanToVisibilityConverter;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_157_BooleanToVisibilityConverter);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 158: // Tortenex.CrmDesktop.Views.Converters.InvertedBooleanToVisibilityConverter
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_158_InvertedBooleanToVisibilityConverter;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_158_InvertedBooleanToVisibilityConverter);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 159: // Tortenex.CrmDesktop.Views.Converters.QRCodeURL2ImageConverter
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_159_QRCodeURL2ImageConverter;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_159_QRCodeURL2ImageConverter);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // Six members in negative and positive pairs: commands, visibility flags and button
            // texts. A RelayCommand stub follows at case 161.
            case 160: // Tortenex.CrmDesktop.Views.Dialogs.Controls.DialogTwoButtonControl
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_160_DialogTwoButtonControl;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_160_DialogTwoButtonControl);
                    userType.AddMemberName("NegativeCmd");
                    userType.AddMemberName("PositiveCmd");
                    userType.AddMemberName("IsPositiveButtonVisible");
                    userType.AddMemberName("IsNegativeButtonVisible");
                    userType.AddMemberName("PositiveButtonText");
                    userType.AddMemberName("NegativeButtonText");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // RelayCommand is a stub over Object with no Activator, so this entry does not create
            // commands.
            case 161: // CommunityToolkit.Mvvm.Input.RelayCommand
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_161_RelayCommand);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // IsReactionButton is its only member name.
            case 162: // Tortenex.CrmDesktop.Views.Controls.RoundActionButton
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_162_RoundActionButton;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_162_RoundActionButton);
                    userType.AddMemberName("IsReactionButton");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 163: // Tortenex.CrmDesktop.Views.Converters.BoolToListViewMultiSelectConverter
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_163_BoolToListViewMultiSelectConverter;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_163_BoolToListViewMultiSelectConverter);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 164: // System.Windows.Input.ICommand
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // Also derives from Trigger and sets Trigger.Actions as content, like case 103.
            // EventName names the event to watch and SourceObject the object raising it; nested
            // actions such as InvokeCommandAction at case 166 go into Actions.
            case 165: // Microsoft.Xaml.Interactions.Core.EventTriggerBehavior
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.Xaml.Interactivity.Trigger"));
                    userType.Activator = Activate_165_EventTriggerBehavior;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_165_EventTriggerBehavior);
                    userType.SetContentPropertyName("Microsoft.Xaml.Interactivity.Trigger.Actions");
                    userType.AddMemberName("EventName");
                    userType.AddMemberName("SourceObject");
                    returnValue = userType;
                }
                break;
            // Five members: Command and CommandParameter, plus InputConverter,
            // InputConverterParameter and InputConverterLanguage for an optional converter applied
            // to the event argument.
            case 166: // Microsoft.Xaml.Interactions.Core.InvokeCommandAction
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.Activator = Activate_166_InvokeCommandAction;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_166_InvokeCommandAction);
                    userType.AddMemberName("Command");
                    userType.AddMemberName("CommandParameter");
                    userType.AddMemberName("InputConverter");
                    userType.AddMemberName("InputConverterParameter");
                    userType.AddMemberName("InputConverterLanguage");
                    returnValue = userType;
                }
                break;
            // The one ICommand index built as a user type, with a null base and the stub flag;
            // cases 36 and 164 hold the plain wrappers.
            case 167: // System.Windows.Input.ICommand
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_167_ICommand);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            case 168: // System.EventHandler
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // Derives from Panel with five members; StretchChild matches by name the enum at case
            // 172.
            case 169: // Microsoft.UI.Xaml.Controls.WrapPanel
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Panel"));
                    userType.Activator = Activate_169_WrapPanel;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_169_WrapPanel);
                    userType.AddMemberName("HorizontalSpacing");
                    userType.AddMemberName("VerticalSpacing");
                    userType.AddMemberName("Orientation");
                    userType.AddMemberName("Padding");
                    userType.AddMemberName("StretchChild");
                    returnValue = userType;
                }
                break;
            case 170: // Microsoft.UI.Xaml.Thickness
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // Nullable Thickness is a stub over ValueType without SetBoxedType or BoxInstance,
            // unlike the nullables at cases 46 and 203.
            case 171: // Microsoft.UI.Xaml.Thickness?
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_171_Thickness);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            case 172: // CommunityToolkit.WinUI.Controls.StretchChild
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_172_StretchChild);
                    userType.AddEnumValue("None", (global::CommunityToolkit.WinUI.Controls.StretchChild)0);
                    userType.AddEnumValue("Last", (global::CommunityToolkit.WinUI.Controls.StretchChild)1);
                    returnValue = userType;
                }
                break;
            // A second VirtualizingLayout subclass beside UniformGridLayout; eight members, with
            // ItemsStretch and ItemsJustification taking their names from cases 174 and 175.
            case 173: // Microsoft.UI.Xaml.Controls.LinedFlowLayout
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.VirtualizingLayout"));
                    userType.Activator = Activate_173_LinedFlowLayout;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_173_LinedFlowLayout);
                    userType.AddMemberName("ItemsStretch");
                    userType.AddMemberName("ActualLineHeight");
                    userType.AddMemberName("ItemsJustification");
                    userType.AddMemberName("LineHeight");
                    userType.AddMemberName("LineSpacing");
                    userType.AddMemberName("MinItemSpacing");
                    userType.AddMemberName("RequestedRangeLength");
                    userType.AddMemberName("RequestedRangeStartIndex");
                    returnValue = userType;
                }
                break;
            // Only None (0) and Fill (1); there is no Uniform value as
            // UniformGridLayoutItemsStretch has at case 27.
            case 174: // Microsoft.UI.Xaml.Controls.LinedFlowLayoutItemsStretch
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_174_LinedFlowLayoutItemsStretch);
                    userType.AddEnumValue("None", (global::Microsoft.UI.Xaml.Controls.LinedFlowLayoutItemsStretch)0);
                    userType.AddEnumValue("Fill", (global::Microsoft.UI.Xaml.Controls.LinedFlowLayoutItemsStretch)1);
                    returnValue = userType;
                }
                break;
            case 175: // Microsoft.UI.Xaml.Controls.LinedFlowLayoutItemsJustification
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_175_LinedFlowLayoutItemsJustification);
                    userType.AddEnumValue("Start", (global::Microsoft.UI.Xaml.Controls.LinedFlowLayoutItemsJustification)0);
                    userType.AddEnumValue("Center", (global::Microsoft.UI.Xaml.Controls.LinedFlowLayoutItemsJustification)1);
                    userType.AddEnumValue("End", (global::Microsoft.UI.Xaml.Controls.LinedFlowLayoutItemsJustification)2);
                    userType.AddEnumValue("SpaceAround", (global::Microsoft.UI.Xaml.Controls.LinedFlowLayoutItemsJustification)3);
                    userType.AddEnumValue("SpaceBetween", (global::Microsoft.UI.Xaml.Controls.LinedFlowLayoutItemsJustification)4);
                    userType.AddEnumValue("SpaceEvenly", (global::Microsoft.UI.Xaml.Controls.LinedFlowLayoutItemsJustification)5);
                    returnValue = userType;
                }
                break;
            // Same shape as CachedPngImage at case 79, with SvgImageName and SvgImagePathOverride
            // as its members.
            case 176: // Tortenex.CrmDesktop.DisplayFunctions.Controls.CachedSvgImage
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    userType.Activator = Activate_176_CachedSvgImage;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_176_CachedSvgImage);
                    userType.AddMemberName("SvgImageName");
                    userType.AddMemberName("SvgImagePathOverride");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // Four names, paired with the enum's own members.
            case 177: // Tortenex.CrmDesktop.Common.Features.SvgImageName
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_177_SvgImageName);
                    userType.AddEnumValue("Blank", global::Tortenex.CrmDesktop.Common.Features.SvgImageName.Blank);
                    userType.AddEnumValue("TrashCan", global::Tortenex.CrmDesktop.Common.Features.SvgImageName.TrashCan);
                    userType.AddEnumValue("Engage", global::Tortenex.CrmDesktop.Common.Features.SvgImageName.Engage);
                    userType.AddEnumValue("MicrosoftTeams", global::Tortenex.CrmDesktop.Common.Features.SvgImageName.MicrosoftTeams);
                    returnValue = userType;
                }
                break;
            // Like ThumbnailConverter at case 8, this converter lists a member, FalseValue, on top
            // of the usual converter shape.
            case 178: // Tortenex.CrmDesktop.DisplayFunctions.Converters.BoolToVisConverter
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_178_BoolToVisConverter;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_178_BoolToVisConverter);
                    userType.AddMemberName("FalseValue");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 179: // Tortenex.CrmDesktop.Views.Converters.PresentationStatusDisplayConverter
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_179_PresentationStatusDisplayConverter;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_179_PresentationStatusDisplayConverter);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 180: // Tortenex.CrmDesktop.Views.Converters.PresentationStatusToImageConverter
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_180_PresentationStatusToImageConverter;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_180_PresentationStatusToImageConverter);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 181: // Tortenex.CrmDesktop.Views.Converters.TileViewThumbBackgroundColorConverter
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.Activator = Activate_181_TileViewThumbBackgroundColorConverter;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_181_TileViewThumbBackgroundColorConverter);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 182: // Microsoft.UI.Xaml.Data.IValueConverter
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // Derives from Window, which has only the plain wrapper at case 184. Twenty-eight
            // member names cover sizing, position, state and ownership. No Activator is set on
            // WindowBase or on its subclasses at cases 197, 198, 200, 201 and 202, so none of
            // these windows is constructed through this provider.
            case 183: // Tortenex.CrmDesktop.Views.Windows.WindowBase
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_183_WindowBase);
                    // Markup nested inside a WindowBase-derived element is assigned to
                    // WindowBaseContent; cases 197, 198, 200, 201 and 202 pass this same
                    // WindowBase-qualified name rather than one built from their own type name.
                    userType.SetContentPropertyName("Tortenex.CrmDesktop.Views.Windows.WindowBase.WindowBaseContent");
                    userType.AddMemberName("WindowBaseContent");
                    userType.AddMemberName("Width");
                    userType.AddMemberName("Height");
                    userType.AddMemberName("WindowStyle");
                    userType.AddMemberName("ResizeMode");
                    userType.AddMemberName("Size");
                    userType.AddMemberName("Position");
                    userType.AddMemberName("WindowState");
                    userType.AddMemberName("DataContext");
                    userType.AddMemberName("AllowClickThrough");
                    userType.AddMemberName("Owner");
                    userType.AddMemberName("WindowHandle");
                    userType.AddMemberName("WindowId");
                    userType.AddMemberName("AppWindowEx");
                    userType.AddMemberName("IsFullScreen");
                    userType.AddMemberName("XamlRoot");
                    userType.AddMemberName("TopMost");
                    userType.AddMemberName("ShowInTaskBar");
                    userType.AddMemberName("IsVisible");
                    userType.AddMemberName("MinWidth");
                    userType.AddMemberName("MinHeight");
                    userType.AddMemberName("MaxWidth");
                    userType.AddMemberName("MaxHeight");
                    userType.AddMemberName("IsMinimizable");
                    userType.AddMemberName("IsMaximizable");
                    userType.AddMemberName("IsResizable");
                    userType.AddMemberName("IsAlwaysOnTop");
                    userType.AddMemberName("HasModalOpen");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 184: // Microsoft.UI.Xaml.Window
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            case 185: // Tortenex.CrmDesktop.Views.Windows.WindowStyle
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_185_WindowStyle);
                    userType.AddEnumValue("None", global::Tortenex.CrmDesktop.Views.Windows.WindowStyle.None);
                    userType.AddEnumValue("SingleBorderWindow", global::Tortenex.CrmDesktop.Views.Windows.WindowStyle.SingleBorderWindow);
                    userType.AddEnumValue("ThreeDBorderWindow", global::Tortenex.CrmDesktop.Views.Windows.WindowStyle.ThreeDBorderWindow);
                    userType.AddEnumValue("ToolWindow", global::Tortenex.CrmDesktop.Views.Windows.WindowStyle.ToolWindow);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 186: // Tortenex.CrmDesktop.Views.Windows.ResizeMode
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_186_ResizeMode);
                    userType.AddEnumValue("NoResize", global::Tortenex.CrmDesktop.Views.Windows.ResizeMode.NoResize);
                    userType.AddEnumValue("CanMinimize", global::Tortenex.CrmDesktop.Views.Windows.ResizeMode.CanMinimize);
                    userType.AddEnumValue("CanResize", global::Tortenex.CrmDesktop.Views.Windows.ResizeMode.CanResize);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // SizeInt32 and PointInt32 (case 188) are struct stubs over ValueType with an
            // initializer only.
            case 187: // Windows.Graphics.SizeInt32
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_187_SizeInt32);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            case 188: // Windows.Graphics.PointInt32
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_188_PointInt32);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // Five states including FullScreen and Compact; WindowBase also lists WindowState and
            // IsFullScreen as separate member names.
            case 189: // Tortenex.CrmDesktop.Views.Windows.WindowState
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.Enum"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_189_WindowState);
                    userType.AddEnumValue("Restored", global::Tortenex.CrmDesktop.Views.Windows.WindowState.Restored);
                    userType.AddEnumValue("Minimized", global::Tortenex.CrmDesktop.Views.Windows.WindowState.Minimized);
                    userType.AddEnumValue("Maximized", global::Tortenex.CrmDesktop.Views.Windows.WindowState.Maximized);
                    userType.AddEnumValue("FullScreen", global::Tortenex.CrmDesktop.Views.Windows.WindowState.FullScreen);
                    userType.AddEnumValue("Compact", global::Tortenex.CrmDesktop.Views.Windows.WindowState.Compact);
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // IntPtr is built as a stub user type over ValueType rather than with the plain
            // wrapper used for System.Int32 and System.Int64.
            case 190: // System.IntPtr
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_190_IntPtr);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            case 191: // Microsoft.UI.WindowId
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_191_WindowId);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            case 192: // Microsoft.UI.Windowing.AppWindow
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_192_AppWindow);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            case 193: // Microsoft.UI.Xaml.FrameworkElement
                returnValue = new XamlSystemBaseType(typeName, type);
                break;
            // Derives from FrameworkElement (case 193) rather than Control. Source holds a
            // System.Uri, registered as a stub at case 195, and CoreWebView2 uses the stub at case
            // 196.
            case 194: // Microsoft.UI.Xaml.Controls.WebView2
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                    userType.Activator = Activate_194_WebView2;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_194_WebView2);
                    userType.AddMemberName("Source");
                    userType.AddMemberName("CanGoBack");
                    userType.AddMemberName("CanGoForward");
                    userType.AddMemberName("CoreWebView2");
                    userType.AddMemberName("DefaultBackgroundColor");
                    returnValue = userType;
                }
                break;
            case 195: // System.Uri
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_195_Uri);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            case 196: // Microsoft.Web.WebView2.Core.CoreWebView2
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_196_CoreWebView2);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // AuthBrowserWindow adds no members of its own; only the base, initializer, content
            // property and local-type flag are set.
            case 197: // Tortenex.CrmDesktop.Views.Windows.Dialogs.AuthBrowserWindow
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.Views.Windows.WindowBase"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_197_AuthBrowserWindow);
                    userType.SetContentPropertyName("Tortenex.CrmDesktop.Views.Windows.WindowBase.WindowBaseContent");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // Adds LoadingIsComplete to the WindowBase members; like the other WindowBase
            // subclasses it repeats WindowBaseContent as content property and has no Activator.
            case 198: // Tortenex.CrmDesktop.Views.Windows.Dialogs.DialogWindow
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.Views.Windows.WindowBase"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_198_DialogWindow);
                    userType.SetContentPropertyName("Tortenex.CrmDesktop.Views.Windows.WindowBase.WindowBaseContent");
                    userType.AddMemberName("LoadingIsComplete");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 199: // System.Threading.Tasks.TaskCompletionSource
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Object"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_199_TaskCompletionSource);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            case 200: // Tortenex.CrmDesktop.Views.Windows.Dialogs.ShareLinkWindow
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.Views.Windows.WindowBase"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_200_ShareLinkWindow);
                    userType.SetContentPropertyName("Tortenex.CrmDesktop.Views.Windows.WindowBase.WindowBaseContent");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            case 201: // Tortenex.CrmDesktop.Views.Windows.Dialogs.SignInWindow
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.Views.Windows.WindowBase"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_201_SignInWindow);
                    userType.SetContentPropertyName("Tortenex.CrmDesktop.Views.Windows.WindowBase.WindowBaseContent");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // Adds FixedWidth and FixedHeight to the WindowBase members.
            case 202: // Tortenex.CrmDesktop.Views.Windows.Dialogs.TransparentWindow
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Tortenex.CrmDesktop.Views.Windows.WindowBase"));
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_202_TransparentWindow);
                    userType.SetContentPropertyName("Tortenex.CrmDesktop.Views.Windows.WindowBase.WindowBaseContent");
                    userType.AddMemberName("FixedWidth");
                    userType.AddMemberName("FixedHeight");
                    userType.SetIsLocalType();
                    returnValue = userType;
                }
                break;
            // Same boxing set-up as case 46 but for int: the boxed type is looked up as Int32 and
            // BoxInstance is bound to BoxType<int> on this entry. A value 5, for example, is read
            // as an Int32 first, and that int is what this nullable entry boxes.
            case 203: // System.Int32?
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("System.ValueType"));
                    userType.SetBoxedType(GetXamlTypeByName("Int32"));
                    userType.BoxInstance = new BoxInstanceMethod(userType.BoxType<int>);
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_203_Nullable);
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            // The one entry in this method that calls SetIsBindable. It has an Activator and seven
            // members; Children is a list of nodes, and an IList`1 entry with an adder follows at
            // case 205.
            case 204: // Microsoft.UI.Xaml.Controls.TreeViewNode
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    userType.Activator = Activate_204_TreeViewNode;
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_204_TreeViewNode);
                    userType.AddMemberName("Children");
                    userType.AddMemberName("Content");
                    userType.AddMemberName("Depth");
                    userType.AddMemberName("HasChildren");
                    userType.AddMemberName("HasUnrealizedChildren");
                    userType.AddMemberName("IsExpanded");
                    userType.AddMemberName("Parent");
                    userType.SetIsBindable();
                    returnValue = userType;
                }
                break;
            // This IList`1 index has an adder and no Activator, like case 139.
            case 205: // System.Collections.Generic.IList`1
                {
                    XamlUserType userType = new XamlUserType(this, typeName, type, null);
                    userType.StaticInitializer = new StaticInitializer(StaticInitializer_205_IList);
                    userType.CollectionAdd = VectorAdd_205_IList;
                    userType.SetIsReturnTypeStub();
                    returnValue = userType;
                }
                break;
            }
            // Null here means the index had no case; this method raises no exception of its own
            // for such an index, so callers must check for null.
            return returnValue;
        }
    }
}
