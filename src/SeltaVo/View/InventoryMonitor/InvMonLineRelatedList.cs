/*
 * Builds the inventory monitoring line list as a two-part grid: a pinned left part holding the
 * action column and the first visible field, and a scrolling right part holding every other
 * visible field. Headers are built as live controls in SetupHeader, while row and section
 * templates are built as XElement trees, turned into strings and parsed with XamlReader.Load.
 * buildFullRelatedList fixes the order: create the list, lay out the header (which also sums the
 * pinned and scrolling widths), pick the row templates, then bind the items. When an assortment is
 * selected, each part gets a template selector that switches between section rows and line rows,
 * and the header gains a collapse/expand-all button. Clicking a header updates the shared
 * CurrentSortColumn, resets the arrows on all header controls and re-sorts through the VMInvMon
 * view model.
 */
namespace SeltaVo.View.InventoryMonitor {
  using System;
  using System.Xml.Linq;
  using Microsoft.UI.Xaml;
  using Microsoft.UI.Xaml.Controls;
  using Microsoft.UI.Xaml.Controls.Primitives;
  using Microsoft.UI.Xaml.Data;
  using Microsoft.UI.Xaml.Markup;
  using Microsoft.UI.Xaml.Media;
  using SeltaVo.View.OrderManagement;
  using SeltaVo.ViewModel;
  using SeltaVo.ViewModel.InventoryMonitor;

  /// <summary>
  /// Overrides the base related-list hooks so that header cells and row cells use the same field
  /// order and the same GetColumnWidth values, which is what keeps the two parts lined up.
  /// </summary>
  internal class InvMonLineRelatedList : TortenexRelatedListEdit {
    /// <summary>
    /// Resolved from the service locator when the list is created. CreateActionElement uses it to
    /// decide whether the delete button gets a command.
    /// </summary>
    private readonly Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider _metadataProvider =
      CommonServiceLocator.ServiceLocator.Current.GetInstance<Tortenex.CrmDesktop.Common.Interfaces.Core.IMetadataProvider>();
    /// <summary>
    /// Starting width of the product column. The constructor may raise it, and GetColumnWidth
    /// returns it for product__v in both header and rows.
    /// </summary>
    private int _columnProdWidth = 220;
    // add namespace for some classes we will reference in the DataTemplate
    protected XNamespace conv = "using:SeltaVo.View.Converter";
    protected XNamespace ord = "using:SeltaVo.View.OrderManagement";

    /// <summary>
    /// Width of the pinned part: the action column plus the first visible field. SetupHeader resets
    /// and rebuilds it, and SectionHeaderTemplate reads it, so it is only meaningful after
    /// SetupHeader has run.
    /// </summary>
    private double _firstColumnWidth;
    /// <summary>
    /// Sum of the widths of the scrolling header columns, rebuilt by SetupHeader and exposed
    /// through RestColumnsWidth.
    /// </summary>
    private double _restColumnWidth;
    /// <summary>
    /// Header controls made by the latest SetupHeader call. columnHeader_Click walks this list to
    /// show the sort arrow on one header and clear it on the rest.
    /// </summary>
    System.Collections.Generic.List<SeltaVo.View.Controls.TortenexSunriseHeader> buttons =
      new System.Collections.Generic.List<SeltaVo.View.Controls.TortenexSunriseHeader>();

    /// <summary>
    /// Measures a 49-character digit string in the app's title font and keeps that width for the
    /// product column if it is wider than 220. For example, a measured width of 250.7 sets
    /// _columnProdWidth to 250, since the cast to int truncates. A narrower result leaves 220 in
    /// place.
    /// </summary>
    public InvMonLineRelatedList() {

      // Measure how long is the longest line
      string s = "1234567890123456789012345678901234567890123456789";

      // Create a text format to tell how big is the text.
      // Font size 14 is because that's the "Title" in the app. font family Segoe UI.
      Microsoft.Graphics.Canvas.Text.CanvasTextFormat textFormat = new Microsoft.Graphics.Canvas.Text.CanvasTextFormat() {
        FontSize = 14, FontFamily = "Segoe UI"
      };
      // measure text
      Windows.Foundation.Size size = SeltaVo.View.Utility.ViewUtils.MeasureTextSize(s, textFormat, 9999, 9999);
      if (size.Width > _columnProdWidth) {
        _columnProdWidth = (int)size.Width;
      }
    }

    /// <summary>
    /// Creates the ViewInvMonLine view for this list. It also hands that view's mainListView to the
    /// parent page, so ParentPage is expected to be a VInvMonPage here.
    /// </summary>
    public override FrameworkElement buildRelatedListUI() {
      ViewInvMonLine vil = new ViewInvMonLine(this);

      // Special case. We need mainlist view in the old page to be able to disable clicking items.
      (ParentPage as VInvMonPage).mainListView = vil.FindName("mainListView") as ListView;

      // Stores the view in Control before returning it. Cleanup later clears that same control's
      // DataContext.
      return (Control = vil);
    }
    /// <summary>
    /// Returns without doing anything while the data context or its base context is missing.
    /// Otherwise it asks the view model to rebuild its display items. ItemsSource is assigned only
    /// while it is still null, so later calls, such as those from Sort, only rebuild the items on
    /// the view model.
    /// </summary>
    internal override void BindItemsSource() {
      if (DataContext == null ||
          DataContext.BaseDataContext == null) {
        return;
      }

      VMInvMon vm = DataContext.BaseDataContext as VMInvMon;
      vm.RebuildDisplayItems();
      if (View.ItemsSource == null) {
        View.ItemsSource = vm.DisplayLines;
      }
    }

    /// <summary>
    /// Order matters in this method. The list must exist before SetupHeader and
    /// buildRelatedListForView assign its header content and templates. SetupHeader must also come
    /// before buildRelatedListForView, because SectionHeaderTemplate reads the _firstColumnWidth
    /// that SetupHeader computes.
    /// </summary>
    internal override FrameworkElement buildFullRelatedList(bool isFullListView = true) {
      _isFullListView = isFullListView;
      _rlControl = new StackPanel(); // this needs to be inside the builder

      // With no data context, the caller gets an empty panel, and no header, templates or items
      // are built.
      if (DataContext == null) {
        return _rlControl;
      }
      VMInvMon vm = DataContext.BaseDataContext as VMInvMon;

      // The list is added to this panel, so it inherits this DataContext. That is how the
      // RLSelectedLine binding below resolves against VMInvMon.
      _rlControl.DataContext = vm;
      _rl = new OrderTortenexListView() {
        SelectionMode = ListViewSelectionMode.Single,
        ItemContainerStyle = Application.Current.Resources["SunriseOrderListItemNoBorderContainer"] as Style,
        IsSwipeEnabled = false,
        // need to remove dots between lines
        NoLines = true,
      };
      _rl.Style = Application.Current.Resources["SunriseOrderRelatedListView"] as Style;

      // The two-way binding keeps the list's selected item and the view model's RLSelectedLine in
      // step in both directions.
      Binding selectedItemBinding = new Binding() { Path = new PropertyPath("RLSelectedLine"), Mode = BindingMode.TwoWay };
      _rl.SetBinding(Selector.SelectedItemProperty, selectedItemBinding);
      _rl.MaxHeight = 500; // Needed otherwise we lose smoothness on the contents when scrolling the list

      // Sets up the action column first. The header and line templates read
      // GetActionColumnDefinition and ActionColWidth.
      InitActionColumnWidth();

      SetupHeader();

      buildRelatedListForView();

      _rlControl.Children.Add(_rl); // _rl (OrderTortenexListView) is a ListView
      // Items are bound only after the header and templates are in place and the list sits inside
      // the panel.
      BindItemsSource();
      InitEditPage();

      return _rlControl;
    }

    /// <summary>
    /// The product__v column always uses the measured product width. Every other field falls back
    /// to the base width rule. SetupHeader and both line templates call this with the same field,
    /// so header cells and row cells get matching widths.
    /// </summary>
    protected override int GetColumnWidth(SeltaVo.View.Metadata.DescribeFieldConfig field, int columnIndex) {
      if (field.GetFieldName() == "product__v") {
        return _columnProdWidth;
      }
      return base.GetColumnWidth(field, columnIndex);
    }

    /// <summary>
    /// Builds the markup for the action cell. The delete button always exists and is shown while
    /// the line's ShowDelete is true, but it gets its command only when deleting
    /// inventory_monitoring_line__v is allowed. Unless the view model is in DeleteLinesOnly mode, a
    /// second grid in the same cell holds the clone button. That grid is collapsed while ShowDelete
    /// is true, so delete and clone share the spot and swap places. The clone button itself is also
    /// collapsed once the line's Cloned is true.
    /// </summary>
    internal override XElement CreateActionElement() {
      VMInvMon vm = DataContext.BaseDataContext as VMInvMon;
      XElement deleteBtn = new XElement(xmlns + "Button",
           new XAttribute("Style", "{StaticResource LineDeleteButtonStyle}"),
           new XAttribute("Visibility", "{Binding ShowDelete, Converter={StaticResource BooleanToVisibilityConverter}}")
      );
      if (_metadataProvider.CanDelete("inventory_monitoring_line__v")) {
        deleteBtn.Add(
          new XAttribute("Command", "{Binding CommandDelete}")
        );
      }

      if (!vm.DeleteLinesOnly) {
        XElement cloneBtn = new XElement(xmlns + "Button",
          new XAttribute("Visibility", "{Binding Cloned, Converter={StaticResource BooleanToCollapsedConverter}}"),
          new XAttribute("Style", "{StaticResource AddButtonGreen}")
        );

        cloneBtn.Add(
          new XAttribute("Command", "{Binding Commandclone__v}")
        );

        XElement normalGrid = new XElement(xmlns + "Grid",
                                           new XAttribute("Visibility", "{Binding ShowDelete, Converter={StaticResource BooleanToCollapsedConverter}}"),
                                           cloneBtn);

        return new XElement(xmlns + "Grid",
                  new XAttribute("HorizontalAlignment", "Right"),
                  deleteBtn, normalGrid);
      }

      // DeleteLinesOnly path: the action cell holds only the delete button.
      return new XElement(xmlns + "Grid",
                new XAttribute("HorizontalAlignment", "Right"),
                deleteBtn);
    }

    /// <summary>
    /// Runs the base cleanup first, then detaches the view created in buildRelatedListForUI from
    /// its data.
    /// </summary>
    internal override void Cleanup() {
      base.Cleanup();
      if (Control != null) {
        Control.DataContext = null;
      }
    }

    /// <summary>
    /// Picks the row templates for both parts of the list. With a real assortment selected, each
    /// part gets a selector that switches between a section row and a line row. The scrolling part
    /// uses SectionTemplate and LineItemTemplate, and the pinned part uses SectionHeaderTemplate
    /// and LineItemFirstColumnTemplate. With no assortment, or AssortmentNone, both parts get plain
    /// line templates.
    /// </summary>
    internal override void buildRelatedListForView() {
      if (DataContext == null) {
        return;
      }

      VMInvMon vm = DataContext.BaseDataContext as VMInvMon;
      if (vm.SelectedAssortment != null &&
        vm.SelectedAssortment != IMAssortment.AssortmentNone) {
        // An ItemsControl ignores ItemTemplateSelector while ItemTemplate is set. Clearing it lets
        // the selector below take effect.
        _rl.ItemTemplate = null;

        // Lines
        AssortmentIMLineSelector selector = new AssortmentIMLineSelector();
        XElement elem = LineItemTemplate();
        selector.OrderLineTemplate = XamlReader.Load(elem.ToString()) as DataTemplate;

        // Section
        XElement sectionElem = SectionTemplate();
        selector.SectionTemplate = XamlReader.Load(sectionElem.ToString()) as DataTemplate;

        _rl.ItemTemplateSelector = selector;

        // Lines with assortment have 2 columns. Lines without Assortment only have 1
        _rl.LeftColumnTemplate = null;

        // Lines
        AssortmentIMLineSelector selector2 = new AssortmentIMLineSelector();
        XElement elem2 = LineItemFirstColumnTemplate();
        selector2.OrderLineTemplate = XamlReader.Load(elem2.ToString()) as DataTemplate;

        // Section
        XElement sectionElem2 = SectionHeaderTemplate();
        selector2.SectionTemplate = XamlReader.Load(sectionElem2.ToString()) as DataTemplate;

        _rl.LeftColumnTemplateSelector = selector2;
      } else {
        _rl.ItemTemplate = BuildDataTemplate();
        _rl.LeftColumnTemplate = BuildFirstColumnDataTemplate();
      }
    }

    /// <summary>
    /// Stores the sort choice on the view model, then rebinds. BindItemsSource rebuilds the display
    /// items, which is what applies the new order.
    /// </summary>
    internal override void Sort(RelatedlistSortCmdParam param) {
      (DataContext.BaseDataContext as VMInvMon).RelatedlistSortCmdParam = param;
      BindItemsSource();
    }

    public override double FirstColumnWidth {
      get { return _firstColumnWidth; }
    }

    public override double RestColumnsWidth {
      get { return _restColumnWidth; }
    }

    /// <summary>
    /// Builds the two header rows. g2 is the pinned part: the optional action column, then the
    /// first visible field. g1 holds every later visible field, numbered from column 0. Along the
    /// way it sums the pinned and scrolling widths. For example, an action column 50 wide and a
    /// product column 220 wide give _firstColumnWidth 270, and three more fields of 100 each give
    /// _restColumnWidth 300.
    /// </summary>
    public override void SetupHeader() {
      Border firstBorder = getHeaderBorder();
      Border otherBorder = getHeaderBorder();
      // The pinned-part border gets its own right and top edges, set apart from the scrolling
      // header's border.
      otherBorder.BorderThickness = new Thickness(0, 1, 1, 0);

      Grid g1 = new Grid();
      g1.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

      Grid g2 = new Grid();
      g2.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

      // Both widths are reset here, so calling SetupHeader again does not add onto totals from an
      // earlier layout.
      _firstColumnWidth = 0;
      _restColumnWidth = 0;

      int currentIndex;
      // A null definition means there is no action column, so the pinned part starts directly with
      // the first field.
      ColumnDefinition colDef = GetActionColumnDefinition();
      if (colDef != null) {
        // The action column's width counts toward the pinned width that the section templates
        // later use.
        _firstColumnWidth = ActionColWidth.Value.Value;
        g2.ColumnDefinitions.Add(colDef);
        var vmInv = DataContext.BaseDataContext as VMInvMon;

        // Only show the expand/collapse button if this is our assortment page
        if (vmInv.SelectedAssortment != null &&
            vmInv.SelectedAssortment != IMAssortment.AssortmentNone) {

          Button btn = new Button() {
            Padding = new Thickness(0),
            Width = colDef.Width!.Value,
            HorizontalAlignment = HorizontalAlignment.Center,
            DataContext = vmInv,
            HorizontalContentAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 0, 4, 0),
            BorderThickness = new Thickness(0),
            Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.Transparent),
            // Disable highlights when hovering
            Style = Application.Current.Resources["NoVisualStateButton"] as Style
          };

          // The button's DataContext is the VMInvMon itself, so these paths reach the assortment
          // view model through its VMAssortment property.
          Binding BtnCommandBinding = new Binding() { Path = new PropertyPath("VMAssortment.ToggleCollapseAllCommand") };
          btn.SetBinding(ButtonBase.CommandProperty, BtnCommandBinding);

          Binding VisibilityBinding = new Binding() {
            Path = new PropertyPath("VMAssortment.ShowCollapseAll"),
            Converter = new SeltaVo.View.Converter.BooleanToVisibilityConverter()
          };
          btn.SetBinding(UIElement.VisibilityProperty, VisibilityBinding);

          // Icons are drawn on a 36 by 36 canvas, and the Viewbox scales them down to fit 24 by
          // 24.
          var viewBox = new Microsoft.UI.Xaml.Controls.Viewbox {
            Width = 24,
            Height = 24
          };
          Canvas canvasContainer = new Canvas() { Width = 36, Height = 36 };


          viewBox.Child = canvasContainer;
          btn.Content = viewBox;

          // Two icon canvases sit on top of each other inside the container. This one is visible
          // while VMAssortment.IsCollapsed is true. The one below uses the opposite converter, so
          // exactly one of the two icons shows at a time.
          Canvas collapsedCanvas = new Canvas() { Width = 36, Height = 36 };

          Binding collapsedVisibilityBinding = new Binding() {
            Path = new PropertyPath("VMAssortment.IsCollapsed"),
            Converter = new SeltaVo.View.Converter.BooleanToVisibilityConverter()
          };

          collapsedCanvas.SetBinding(UIElement.VisibilityProperty, collapsedVisibilityBinding);

          canvasContainer.Children.Add(collapsedCanvas);

          var darkBrush = Application.Current.Resources["TortenexBrandBlue"] as Brush;

          Microsoft.UI.Xaml.Shapes.Path chevronUp = new Microsoft.UI.Xaml.Shapes.Path {
            Stretch = Microsoft.UI.Xaml.Media.Stretch.Fill,
            Width = 17,
            Height = 9,
            StrokeLineJoin = Microsoft.UI.Xaml.Media.PenLineJoin.Round,
            Stroke = darkBrush,
            Fill = darkBrush
          };
          // The shape geometry is given as a path-markup string supplied through a binding source,
          // and the binding converts it into the Path's Data.
          Binding binding = new Binding() { Source = "F1 M 18.5,7L 10.5,15L 26.5,15L 18.5,7 Z " };
          chevronUp.SetBinding(Microsoft.UI.Xaml.Shapes.Path.DataProperty, binding);

          Microsoft.UI.Xaml.Shapes.Path chevronDown = new Microsoft.UI.Xaml.Shapes.Path {
            Stretch = Microsoft.UI.Xaml.Media.Stretch.Fill,
            Width = 17,
            Height = 9,
            StrokeLineJoin = Microsoft.UI.Xaml.Media.PenLineJoin.Round,
            Stroke = darkBrush,
            Fill = darkBrush
          };
          binding = new Binding() { Source = "F1 M 18.5,29L 26.5,21L 10.5,21L 18.5,29 Z " };
          chevronDown.SetBinding(Microsoft.UI.Xaml.Shapes.Path.DataProperty, binding);

          collapsedCanvas.Children.Add(chevronUp);
          collapsedCanvas.Children.Add(chevronDown);

          // Both shapes are 17 by 9 and sit at the same left offset, with one placed higher than
          // the other. The expanded canvas below uses the same positions, so switching states does
          // not shift the icon.
          Canvas.SetTop(chevronUp, 6.5);
          Canvas.SetLeft(chevronUp, 10);
          Canvas.SetTop(chevronDown, 20.5);
          Canvas.SetLeft(chevronDown, 10);

          Canvas expandedCanvas = new Canvas() { Width = 36, Height = 36 };

          Binding expandedVisibilityBinding = new Binding() {
            Path = new PropertyPath("VMAssortment.IsCollapsed"),
            Converter = new SeltaVo.View.Converter.BooleanToCollapsedConverter()
          };

          expandedCanvas.SetBinding(UIElement.VisibilityProperty, expandedVisibilityBinding);

          canvasContainer.Children.Add(expandedCanvas);

          Microsoft.UI.Xaml.Shapes.Path chevronHorizontal = new Microsoft.UI.Xaml.Shapes.Path {
            Stretch = Microsoft.UI.Xaml.Media.Stretch.Fill,
            Width = 17,
            Height = 9,
            StrokeLineJoin = Microsoft.UI.Xaml.Media.PenLineJoin.Round,
            Stroke = darkBrush,
            Fill = darkBrush
          };
          binding = new Binding() { Source = "F1 M 18.5,15L 26.5,7L 10.5,7L 18.5,15 Z " };
          chevronHorizontal.SetBinding(Microsoft.UI.Xaml.Shapes.Path.DataProperty, binding);

          Microsoft.UI.Xaml.Shapes.Path chevronReverse = new Microsoft.UI.Xaml.Shapes.Path {
            Stretch = Microsoft.UI.Xaml.Media.Stretch.Fill,
            Width = 17,
            Height = 9,
            StrokeLineJoin = Microsoft.UI.Xaml.Media.PenLineJoin.Round,
            Stroke = darkBrush,
            Fill = darkBrush
          };
          binding = new Binding() { Source = "F1 M 18.5,21L 10.5,29L 26.5,29L 18.5,21 Z " };
          chevronReverse.SetBinding(Microsoft.UI.Xaml.Shapes.Path.DataProperty, binding);

          expandedCanvas.Children.Add(chevronHorizontal);
          expandedCanvas.Children.Add(chevronReverse);

          Canvas.SetTop(chevronHorizontal, 6.5);
          Canvas.SetLeft(chevronHorizontal, 10);
          Canvas.SetTop(chevronReverse, 20.5);
          Canvas.SetLeft(chevronReverse, 10);
          // The toggle goes into column 0 of g2, which is the action column just added.
          Grid.SetColumn(btn, 0);
          g2.Children.Add(btn);
        }
      }

      // The first field goes at the next free pinned column: 1 if an action column exists,
      // otherwise 0.
      currentIndex = g2.ColumnDefinitions.Count;

      // Clears the header controls from any earlier call, so sort arrows are only ever set on the
      // headers currently shown.
      buttons.Clear();

      // set default sorting
      CurrentSortColumn = GetDefaultSortColumn();

      // create column header
      bool firstColumn = true;
      // Hidden fields are skipped. The first field that remains becomes the pinned column, and
      // every later one goes into the scrolling row. This has to match the order
      // LineItemFirstColumnTemplate and LineItemTemplate use for their cells.
      foreach (SeltaVo.View.Metadata.DescribeFieldConfig field in DescribeControl.PageFields) {
        if (ToHide(field)) {
          continue;
        }

        ColumnDefinition columnDef = new ColumnDefinition();
        // Uses currentIndex as the column index, the same index the line templates pass for that
        // field.
        columnDef.Width = new GridLength(GetColumnWidth(field, currentIndex));
        if (firstColumn) {
          g2.ColumnDefinitions.Add(columnDef);
          _firstColumnWidth += columnDef.Width.Value;
        } else {
          g1.ColumnDefinitions.Add(columnDef);
          _restColumnWidth += columnDef.Width.Value;
        }

        SeltaVo.View.Controls.TortenexSunriseHeader headerButton =
          new SeltaVo.View.Controls.TortenexSunriseHeader {
            Wrap = false
          };
        // Every header shares one click handler. The handler finds which header was clicked
        // through the button's Parent.
        headerButton.HeaderClick += columnHeader_Click;

        buttons.Add(headerButton);

        // Special case for left column
        if (field.GetFieldName() == "product__v") {
          // The product header takes its text from the view model's LinesLabel, bound live, rather
          // than from the field's fixed label.
          Binding bindProd = new Binding {
            Path = new PropertyPath("LinesLabel")
          };
          headerButton.SetBinding(SeltaVo.View.Controls.TortenexSunriseHeader.HeaderProperty, bindProd);
          VMInvMon vmInv = DataContext.BaseDataContext as VMInvMon;
          headerButton.DataContext = vmInv;
        } else {  // Other columns only show the column label
          headerButton.Header = field.GetColumnHeaderLabel();
        }

        global::Metadata.SeltaVo.Metadata.VaultObject.Field defn = field.DefnField;
        // Number fields get right-aligned headers. All other field types are aligned left.
        headerButton.HeaderHorizontalContentAlignment = defn.IsNumberFieldType ? HorizontalAlignment.Right : HorizontalAlignment.Left;
        headerButton.HeaderName = field.DefnField.Name;
        // For a reference field that has an outbound relationship name, the sort parameter also
        // carries that name. Otherwise only the field, object and control names are passed.
        if (!string.IsNullOrEmpty(defn.ReferenceTo) && defn.RelationshipOutboundName != null) {
          headerButton.HeaderCommandParameter = new RelatedlistSortCmdParam(defn.Name, DescribeControl.ObjectName, DescribeControl.Name, defn.RelationshipOutboundName);
        } else {
          headerButton.HeaderCommandParameter = new RelatedlistSortCmdParam(defn.Name, DescribeControl.ObjectName, DescribeControl.Name);
        }

        // After the first field, currentIndex restarts at 0 because the later fields are numbered
        // within g1, not g2.
        if (firstColumn) {
          g2.Children.Add(headerButton);
          Grid.SetRow(headerButton, 0);
          Grid.SetColumn(headerButton, currentIndex);
          firstColumn = false;
          currentIndex = 0;
        } else {
          g1.Children.Add(headerButton);
          Grid.SetRow(headerButton, 0);
          Grid.SetColumn(headerButton, currentIndex);
          ++currentIndex;
        }
      }
      // The names are crossed: firstBorder carries g1 (the scrolling columns) and goes to
      // TopContent, while otherBorder carries g2 (the pinned side) and goes to TopLeftContent.
      firstBorder.Child = g1;
      otherBorder.Child = g2;
      _rl.TopContent = firstBorder;
      _rl.TopLeftContent = otherBorder;
    }

    /// <summary>
    /// The sender is the inner Button of a TortenexSunriseHeader, so the header is found through its
    /// Parent. Clicks from any other source are ignored.
    /// </summary>
    void columnHeader_Click(object? sender, RoutedEventArgs e) {
      // A clicked header's arrows and sort direction both come from the shared CurrentSortColumn,
      // which is changed in place rather than replaced.
      var btn = sender as Button;
      SeltaVo.View.Controls.TortenexSunriseHeader? header =
        btn!.Parent as SeltaVo.View.Controls.TortenexSunriseHeader;
      if (header == null) {
        return;
      }
      RelatedlistSortCmdParam? param = header.HeaderCommandParameter as RelatedlistSortCmdParam;
      // Clicking the column that is already sorted flips its direction. Right after SetupHeader,
      // the default sort name is empty, so the first click on any header takes the other branch
      // and sorts ascending.
      if (CurrentSortColumn!.SortFieldName == param!.SortFieldName) {
        // same column, we will reverse sorting direction
        CurrentSortColumn.Ascending = !CurrentSortColumn.Ascending;
      } else {
        //different column, we will use ascending direction for default
        CurrentSortColumn.Ascending = true;
        // Copies the clicked header's reference name, field name and label into the shared sort
        // object before it is passed to Sort.
        CurrentSortColumn.RefFieldName = param.RefFieldName;
        CurrentSortColumn.SortFieldName = param.SortFieldName;
        CurrentSortColumn.ColumnHeaderlabel = param.ColumnHeaderlabel;
      }

      // process GUI
      foreach (SeltaVo.View.Controls.TortenexSunriseHeader headerButton in buttons) {
        // Only the clicked header shows an arrow, pointing the way of the new direction. Every
        // other header in the list has both arrows cleared.
        if (headerButton == header) {
          // we press current column, so toggle sort arrows...
          if (CurrentSortColumn.Ascending) {
            headerButton.ShowSortUp = true;
            headerButton.ShowSortDown = false;
          } else {
            headerButton.ShowSortUp = false;
            headerButton.ShowSortDown = true;
          }
        } else {
          // not current, so make no sort arrows
          headerButton.ShowSortUp = false;
          headerButton.ShowSortDown = false;
        }
      }

      // resort data
      Sort(CurrentSortColumn);
    }

    /// <summary>
    /// Keeps the base default but blanks its field name. That means no header's field name matches
    /// it, as columnHeader_Click relies on, and no header starts out marked as sorted.
    /// </summary>
    protected override RelatedlistSortCmdParam GetDefaultSortColumn() {
      // default sorting on product name
      RelatedlistSortCmdParam param = base.GetDefaultSortColumn();
      // A null default from the base is returned unchanged.
      if (param != null) {
        param.SortFieldName = String.Empty;
      }
      return param!;
    }

    /// <summary>
    /// Parses a 220-wide cell whose TextBlock shows LabelText right-aligned in the column-header
    /// text style. The x, local and vm prefixes are declared on the root so the parsed markup can
    /// resolve them.
    /// </summary>
    private DataTemplate getOrderHeaderDataTemplate() {
      XElement textblock = new XElement(xmlns + "Grid",
                                        new XAttribute("Width", 220)
        );

      XElement textblock2 = new XElement(xmlns + "TextBlock",
                                         new XAttribute("Text", "{Binding Path=LabelText}"),
                                         new XAttribute("Style", "{StaticResource SunriseTableColumnHeaderTextNoWrapStyle}"),
                                         new XAttribute("HorizontalAlignment", "Right"),
                                         new XAttribute("TextAlignment", "Right"),
                                         new XAttribute("VerticalAlignment", "Center"));

      textblock.Add(textblock2);

      XElement template = new XElement(xmlns + "DataTemplate",
                          new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                          new XAttribute(XNamespace.Xmlns + "local", local),
                          new XAttribute(XNamespace.Xmlns + "vm", vm),
                          textblock);

      return XamlReader.Load(template.ToString()) as DataTemplate;
    }

    /// <summary>
    /// Plain line template for the scrolling part, used when no assortment is selected.
    /// </summary>
    protected override DataTemplate BuildDataTemplate() {
      XElement template = LineItemTemplate();
      return XamlReader.Load(template.ToString()) as DataTemplate;
    }

    /// <summary>
    /// Plain pinned-part template, used when no assortment is selected.
    /// </summary>
    protected override DataTemplate BuildFirstColumnDataTemplate() {
      XElement template = LineItemFirstColumnTemplate();
      return XamlReader.Load(template.ToString()) as DataTemplate;
    }

    /// <summary>
    /// Section row for the pinned part. Its width is _firstColumnWidth, cut down to an int, so it
    /// spans the action column plus the first field. The row is hidden through CountToVisibility
    /// when the section has no lines. Its toggle button is bound two-way to the section's IsOpen,
    /// which shows the down arrow while open and the right arrow while closed, next to the section
    /// name trimmed with an ellipsis.
    /// </summary>
    private XElement SectionHeaderTemplate() {
      XElement template = new XElement(xmlns + "DataTemplate",
        new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
        new XAttribute(XNamespace.Xmlns + "local", local),
        new XAttribute(XNamespace.Xmlns + "vm", vm),
        new XAttribute(XNamespace.Xmlns + "conv", conv),
        new XAttribute(XNamespace.Xmlns + "ord", ord),
        new XElement(xmlns + "Border",
          new XAttribute("Background", "{ThemeResource SystemControlBackgroundAltHighBrush}"),
          new XAttribute("BorderThickness", "0,0,1,1"),
          new XAttribute("BorderBrush", "{ThemeResource DividerStrokeColorDefaultBrush}"),
          new XAttribute("Visibility", "{Binding Lines.Count, Converter={StaticResource CountToVisibility}, Mode=OneWay}"),
          new XElement(xmlns + "Grid",
            new XAttribute("Width", (int)_firstColumnWidth),
            new XElement(xmlns + "Grid.RowDefinitions",
              new XElement(xmlns + "RowDefinition",
                 new XAttribute("Height", "38")
                )
            ),
            new XElement(xmlns + "ToggleButton",
              new XAttribute("Style", "{StaticResource ExpanderStyle1}"),
              new XAttribute("Background", "{StaticResource Grey}"),
              new XAttribute("Padding", "20 0 0 0"),
              new XAttribute("Grid.Row", "0"),
              new XAttribute("BorderThickness", "0"),
              new XAttribute("HorizontalAlignment", "Stretch"),
              new XAttribute("VerticalAlignment", "Stretch"),
              new XAttribute("HorizontalContentAlignment", "Stretch"),
              new XAttribute("IsThreeState", "False"),
              new XAttribute("IsChecked", "{Binding IsOpen, Mode=TwoWay}"),
              new XElement(xmlns + "ToggleButton.Content",
                new XElement(xmlns + "Grid",
                  new XAttribute("HorizontalAlignment", "Stretch"),
                  new XElement(xmlns + "Grid.ColumnDefinitions",
                    new XElement(xmlns + "ColumnDefinition", new XAttribute("Width", "30")),
                    new XElement(xmlns + "ColumnDefinition", new XAttribute("Width", "*"))
                  ),
                  new XElement(xmlns + "TextBlock",
                    new XAttribute("Style", "{StaticResource DownArrow}"),
                    new XAttribute("Visibility", "{Binding IsOpen, Converter={StaticResource BooleanToVisibilityConverter}}"),
                    new XAttribute("Margin", "0,1,0,0")),
                  new XElement(xmlns + "TextBlock",
                    new XAttribute("Style", "{StaticResource RightArrow}"),
                    new XAttribute("Visibility", "{Binding IsOpen, Converter={StaticResource BooleanToCollapsedConverter}}")),
                  new XElement(xmlns + "TextBlock",
                    new XAttribute("Text", "{Binding Name}"),
                    new XAttribute("Grid.Column", "1"),
                    new XAttribute("TextTrimming", "CharacterEllipsis"),
                    new XAttribute("FontFamily", "Segoe UI"),
                    new XAttribute("FontSize", "{StaticResource Sunrise14}"),
                    new XAttribute("Foreground", "Black")
                  )
                )
              )
            )
          )
        )
      );

      return template;
    }
    /// <summary>
    /// Section row for the scrolling part: a grey band holding a single-space text. It uses the
    /// same 38-high row as SectionHeaderTemplate, so the two parts of a section row line up. It
    /// hides on the same Lines.Count rule.
    /// </summary>
    private XElement SectionTemplate() {
      XElement template = new XElement(xmlns + "DataTemplate",
        new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
        new XAttribute(XNamespace.Xmlns + "local", local),
        new XAttribute(XNamespace.Xmlns + "vm", vm),
        new XAttribute(XNamespace.Xmlns + "conv", conv),
        new XAttribute(XNamespace.Xmlns + "ord", ord),
        new XElement(xmlns + "Border",
          new XAttribute("Background", "{StaticResource Grey}"),
          new XAttribute("BorderBrush", "{ThemeResource DividerStrokeColorDefaultBrush}"),
          new XAttribute("BorderThickness", "0 0 0 1"),
          new XAttribute("Visibility", "{Binding Lines.Count, Converter={StaticResource CountToVisibility}, Mode=OneWay}"),
          new XElement(xmlns + "Grid",
            new XElement(xmlns + "Grid.RowDefinitions",
              new XElement(xmlns + "RowDefinition",
                 new XAttribute("Height", "38")
                )
            ),
          new XElement(xmlns + "Grid",
              new XAttribute("Background", "{StaticResource Grey}"),
              new XElement(xmlns + "TextBlock",
                new XAttribute("Text", " "),
                new XAttribute("Grid.Column", "1"),
                new XAttribute("FontFamily", "Segoe UI"),
                new XAttribute("FontSize", "{StaticResource Sunrise14}"),
                new XAttribute("Foreground", "Black")
              )
            )
          )
        )
      );

      return template;
    }

    /// <summary>
    /// Row height shared by both line templates. The product StackPanel's MaxHeight of 71 matches
    /// it.
    /// </summary>
    public override string DefaultRowHeight => "71";

    /// <summary>
    /// Builds the pinned cell of a line: an optional action cell, then the first visible field
    /// only. The whole cell is shown only while the line's section is open. Its background is set
    /// by contract colour and by selection state.
    /// </summary>
    private XElement LineItemFirstColumnTemplate() {
      // These capture inner elements while the nested tree is built, so columns and children can
      // be added to them afterwards.
      XElement border1 = null;
      XElement colDefs = null;

      var template = new XElement(xmlns + "DataTemplate",
        new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
        new XAttribute(XNamespace.Xmlns + "local", local),
        new XAttribute(XNamespace.Xmlns + "vm", vm),
        new XAttribute(XNamespace.Xmlns + "conv", conv),
        new XElement(xmlns + "Border",
          new XAttribute("BorderBrush", "{ThemeResource  DividerStrokeColorDefaultBrush}"),
          new XAttribute("BorderThickness", "0 0 1 1"),
          new XElement(xmlns + "Border",
            new XAttribute("Background", "{Binding ShowContractColor, Converter={StaticResource SunriseContractLineBackConverter}, FallbackValue=\"Transparent\"}"),
            new XElement(xmlns + "Border",
              new XAttribute("Visibility", "{Binding IsSectionOpen, Converter={StaticResource BooleanToVisibilityConverter}, Mode=OneWay}"),
              border1 = new XElement(xmlns + "Grid",
                new XAttribute("Background", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditBackBrushConverter}, FallbackValue=\"Transparent\"}"),
                new XAttribute("VerticalAlignment", "Center"),
                new XElement(xmlns + "Grid.RowDefinitions",
                  new XElement(xmlns + "RowDefinition",
                    new XAttribute("Height", DefaultRowHeight)
                  )
                ),
                colDefs = new XElement(xmlns + "Grid.ColumnDefinitions")
              )
            )
          )
        )
      );

      // You can select the order lines by clicking anywhere on it so let's throw
      // a button behind every column
      XElement select = new XElement(xmlns + "Button",
        new XAttribute("Command", "{Binding RLItemSelectedCommand}"),
        new XAttribute("Grid.Column", "0"),
        new XAttribute("Style", "{StaticResource SunriseTransparentButton}")
      );

      // Added before any column content, so this full-width select button sits underneath
      // everything else in the grid. Later children are drawn above it.
      border1.Add(select);
      // Counts columns used so far. The action column takes index 0 when present, and the first
      // field follows it.
      int currentCol = 0;
      if (ActionColWidth != null) {
        ++currentCol;
        XElement actionCol = new XElement(xmlns + "ColumnDefinition",
          new XAttribute("Width", ActionColWidth.Value)
        );
        colDefs.Add(actionCol);

        // The action cell goes into column 0 of the same grid, using the markup from
        // CreateActionElement.
        border1.Add(CreateActionElement());
      }
      // Read from the message catalog, falling back to the given default when the catalog has no
      // entry.
      string Label_NotAvailable = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
        SeltaVo.Settings.MessageCatalogConstants.MSG_TABLET_NOT_AVAILABLE, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_TABLET, "Not Available");
      // Only the first field that is not hidden is rendered here, because the loop ends with a
      // break. The remaining fields belong to LineItemTemplate.
      foreach (SeltaVo.View.Metadata.DescribeFieldConfig field in DescribeControl.PageFields) {
        if (ToHide(field)) {
          continue;
        }
        // Same field and index as the header's pinned column, so the header and line widths agree.
        XElement colDef = new XElement(xmlns + "ColumnDefinition",
            new XAttribute("Width", GetColumnWidth(field, currentCol).ToString()));
        colDefs.Add(colDef);

        // Special case for column 0 (Product column)
        if (field.GetFieldName() == "product__v") {
          // Shows the product name on up to two lines while it is non-empty, or the italic
          // not-available label while it is empty. The identifier shows below when present. If the
          // Product.Name binding fails, the fallbacks hide the name and show the label.
          XElement stk = new XElement(xmlns + "StackPanel",
            new XAttribute("Grid.Column", 0),
            new XAttribute("Orientation", "Vertical"),
            new XAttribute("VerticalAlignment", "Center"),
            new XAttribute("MaxHeight", 71),
            new XElement(xmlns + "TextBlock",              // Product name
              new XAttribute("HorizontalAlignment", "Left"),
              new XAttribute("Foreground", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditForegroundBrushConverter}, FallbackValue=\"Black\"}"),
              new XAttribute("TextTrimming", "CharacterEllipsis"),
              new XAttribute("MaxLines", "2"),
              new XAttribute("Margin", "15, 0"),
              new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
              new XAttribute("Visibility", "{Binding Product.Name, Converter={StaticResource StringToVisibility}, FallbackValue=Collapsed}"),
              new XAttribute("Text", "{Binding Product.Name}")
            ),
            new XElement(xmlns + "TextBlock",
              new XAttribute("Text", Label_NotAvailable),
              new XAttribute("Style", "{StaticResource SunriseRelatedListItemTextStyle}"),
              new XAttribute("IsHitTestVisible", false),
              new XAttribute("Visibility", "{Binding Product.Name, Converter={StaticResource EmptyToVisibility}, FallbackValue=Visible}"),
              new XAttribute("FontStyle", "Italic")
            ),
            new XElement(xmlns + "TextBlock",
              new XAttribute("HorizontalAlignment", "Left"),
              new XAttribute("Foreground", "{Binding IsRLSelected, Converter={StaticResource SunriseSubRLEditForegroundBrushConverter}, FallbackValue=\"Black\"}"),
              new XAttribute("TextTrimming", "CharacterEllipsis"),
              new XAttribute("Margin", "15, 0"),
              new XAttribute("Style", "{StaticResource SubRelatedListEditFieldValueBlock}"),
              new XAttribute("Visibility", "{Binding Product.product_identifier__v, Converter={StaticResource StringToVisibility}}"),
              new XAttribute("Text", "{Binding Product.product_identifier__v}")
            )
          );

          // The product cell has a stretching column for the text and an auto-sized column for the
          // marker image.
          XElement grd = new XElement(xmlns + "Grid",
            new XAttribute("Grid.Column", currentCol++),
            new XAttribute("Background", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditBackBrushConverter}, FallbackValue=\"Transparent\"}"),
            new XElement(xmlns + "Grid.ColumnDefinitions",
              new XElement(xmlns + "ColumnDefinition",
                new XAttribute("Width", "*")),
              new XElement(xmlns + "ColumnDefinition",
                new XAttribute("Width", "Auto"))
              )
          );
          grd.Add(stk);

          // The marker image is visible only while InvMonLine.UserDataEntry is false, and it
          // ignores hit testing so clicks pass through it.
          XElement grd2 = new XElement(xmlns + "Grid",
            new XAttribute("Grid.Column", 1),
            new XAttribute("Visibility", "{Binding InvMonLine.UserDataEntry, Converter={StaticResource BooleanToCollapsedConverter}}"));
          XElement img2 = new XElement(xmlns + "Image",
            new XAttribute("Style", "{StaticResource IMNoProductDataEntered}"),
            new XAttribute("IsHitTestVisible", false)
          );
          grd2.Add(img2);
          grd.Add(grd2);

          // Added last in the product cell, so it lies on top of the text and the marker and
          // catches clicks anywhere in the cell to select the line.
          XElement button = new XElement(xmlns + "Button",
            new XAttribute("Command", "{Binding RLItemSelectedCommand}"),
            new XAttribute("Grid.Column", "0"),
            new XAttribute("Grid.ColumnSpan", "3"),
            new XAttribute("Style", "{StaticResource SunriseTransparentButton}")
          );
          grd.Add(button);

          border1.Add(grd);
        }
        // Other columns
        else {
          // When the first visible field is not the product, the base element builder renders it
          // in the next column.
          XElement elem = CreateElement(field, currentCol++);
          border1.Add(elem);
        }
        break;
      }

      // Now that we are at the end, update the number of columns of
      // that first button we had created.
      select.Add(new XAttribute("Grid.ColumnSpan", currentCol));

      // At the end, currentCol is the number of columns used. For example, an action column plus
      // the product gives 2, so the select button spans both.
      return template;
    }

    /// <summary>
    /// Builds the scrolling cells of a line, skipping the first visible field because the pinned
    /// template already shows it. Columns are numbered from 0, matching g1 in SetupHeader, and each
    /// one takes the width GetColumnWidth gives for that field.
    /// </summary>
    private XElement LineItemTemplate() {
      XElement border1 = null;
      XElement colDefs = null;

      var template = new XElement(xmlns + "DataTemplate",
        new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
        new XAttribute(XNamespace.Xmlns + "local", local),
        new XAttribute(XNamespace.Xmlns + "vm", vm),
        new XAttribute(XNamespace.Xmlns + "conv", conv),
        new XElement(xmlns + "Border",
          new XAttribute("Visibility", "{Binding IsSectionOpen, Converter={StaticResource BooleanToVisibilityConverter}, Mode=OneWay}"),
          new XAttribute("Background", "{Binding ShowContractColor, Converter={StaticResource SunriseContractLineBackConverter}, FallbackValue=\"Transparent\"}"),
          border1 = new XElement(xmlns + "Grid",
            new XAttribute("VerticalAlignment", "Center"),
            new XAttribute("Background", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditBackBrushConverter}, FallbackValue=\"Transparent\"}"),
            new XElement(xmlns + "Grid.RowDefinitions",
              new XElement(xmlns + "RowDefinition",
                 new XAttribute("Height", DefaultRowHeight)
                )
            ),
            colDefs = new XElement(xmlns + "Grid.ColumnDefinitions"))));

      // Starts at 0 because the scrolling grid holds no action column. The first field this loop
      // keeps lands in column 0, just as in the header's g1.
      int currentCol = 0;
      bool first = true;
      string Label_NotAvailable = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(
        SeltaVo.Settings.MessageCatalogConstants.MSG_TABLET_NOT_AVAILABLE, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_TABLET, "Not Available");
      foreach (SeltaVo.View.Metadata.DescribeFieldConfig field in DescribeControl.PageFields) {
        if (ToHide(field)) {
          continue;
        }

        // Drops the first visible field, the one SetupHeader placed in the pinned part, so each
        // later cell lines up with its header.
        if (first) {
          first = false;
          continue;
        }

        // Each kept field adds one column definition, so the column count matches the number of
        // scrolling headers.
        XElement colDef = new XElement(xmlns + "ColumnDefinition",
            new XAttribute("Width", GetColumnWidth(field, currentCol).ToString()));
        colDefs.Add(colDef);

        // Special case for column 0 (Product column)
        if (field.GetFieldName() == "product__v") {
          // Used only when the product is not the first visible field. Its name and not-available
          // rows work as in the pinned template.
          XElement stk = new XElement(xmlns + "StackPanel",
            new XAttribute("Grid.Column", 0),
            new XAttribute("Orientation", "Vertical"),
            new XAttribute("VerticalAlignment", "Center"),
            new XAttribute("MaxHeight", 71),
            new XElement(xmlns + "TextBlock",              // Product name
              new XAttribute("HorizontalAlignment", "Left"),
              new XAttribute("Foreground", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditForegroundBrushConverter}, FallbackValue=\"Black\"}"),
              new XAttribute("TextTrimming", "CharacterEllipsis"),
              new XAttribute("MaxLines", "2"),
              new XAttribute("Margin", "15, 0"),
              new XAttribute("Style", "{StaticResource RelatedListEditFieldValueBlock}"),
              new XAttribute("Visibility", "{Binding Product.Name, Converter={StaticResource StringToVisibility}, FallbackValue=Collapsed}"),
              new XAttribute("Text", "{Binding Product.Name}")
            ),
            new XElement(xmlns + "TextBlock",
              new XAttribute("Text", Label_NotAvailable),
              new XAttribute("Style", "{StaticResource SunriseRelatedListItemTextStyle}"),
              new XAttribute("IsHitTestVisible", false),
              new XAttribute("Visibility", "{Binding Product.Name, Converter={StaticResource EmptyToVisibility}, FallbackValue=Visible}"),
              new XAttribute("FontStyle", "Italic")
            ),
            new XElement(xmlns + "TextBlock",
              new XAttribute("HorizontalAlignment", "Left"),
              new XAttribute("Foreground", "{Binding IsRLSelected, Converter={StaticResource SunriseSubRLEditForegroundBrushConverter}, FallbackValue=\"Black\"}"),
              new XAttribute("TextTrimming", "CharacterEllipsis"),
              new XAttribute("Margin", "15, 0"),
              new XAttribute("Style", "{StaticResource SubRelatedListEditFieldValueBlock}"),
              new XAttribute("Visibility", "{Binding Product.Product.product_identifier__v, Converter={StaticResource StringToVisibility}}"),
              new XAttribute("Text", "{Binding product_identifier__v}")
            )
          );

          XElement grd = new XElement(xmlns + "Grid",
            new XAttribute("Grid.Column", currentCol++),
            new XAttribute("Background", "{Binding IsRLSelected, Converter={StaticResource SunriseRLEditBackBrushConverter}, FallbackValue=\"Transparent\"}")
          );
          grd.Add(stk);

          // You can select the order lines by clicking anywhere on it so let's throw
          // a button behind every column
          XElement button = new XElement(xmlns + "Button",
            new XAttribute("Command", "{Binding RLItemSelectedCommand}"),
            new XAttribute("Grid.Column", "0"),
            new XAttribute("Grid.ColumnSpan", "3"),
            new XAttribute("Style", "{StaticResource SunriseTransparentButton}")
          );
          // Placed after the text so it is drawn above it. A click anywhere over the product cell
          // runs RLItemSelectedCommand.
          grd.Add(button);

          border1.Add(grd);
        }
        // Other columns
        else {
          // Any other field goes through the base element builder at the next column index. The
          // index is then bumped for the field after it.
          XElement elem = CreateElement(field, currentCol++);
          border1.Add(elem);
        }
      }

      // Returned as an XElement so callers can parse it directly or hand it to an
      // AssortmentIMLineSelector.
      return template;
    }
  }
}
