/*
 * Builds a read-only list of aligned objects in code. A header row holds one column button per
 * metadata field, above a list view whose item template is written as XAML text from the same
 * fields and parsed at runtime. Columns are 220 wide in both the header and the template, so
 * header buttons line up with row cells. DataContext must be set, directly or through
 * InitDataContext, before buildRelatedListUI. That method copies the context's objects into an
 * observable collection once and shows a no-records panel when there are none. Header clicks
 * update the sort state and arrows, and the list height is capped after the list loads.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Media;
using System.Collections.Generic;
using System.Xml.Linq;
using SeltaVo.Model.Align;
using SeltaVo.View.Controls;
using SeltaVo.Sync.Align;
using SeltaVo.ViewModel;
using Microsoft.UI.Xaml.Markup;
using System.Linq;
using System;
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml.Controls.Primitives;
using Windows.UI.Popups;

namespace SeltaVo.View.Align
{
    class AlignedConnectedList
    {
        /// <summary>
        /// Outer vertical panel returned to callers. It holds the header border, then the optional
        /// no-records panel, then the list view.
        /// </summary>
        protected StackPanel _rlControl = new StackPanel();
        protected TortenexListView _rl;
        /// <summary>
        /// Header buttons in column order, kept so that a click can clear the arrow on every other
        /// column.
        /// </summary>
        protected List<Button> _buttons = new List<Button>();
        protected FrameworkElement _noRecordsCtrl;
        protected RelatedlistSortCmdParam CurrentSortColumn;
        /// <summary>
        /// Namespaces used to write the item template; x and local are declared on the generated
        /// DataTemplate root.
        /// </summary>
        protected XNamespace xmlns = "http://schemas.microsoft.com/winfx/2006/xaml/presentation",x= "http://schemas.microsoft.com/winfx/2006/xaml",local= "using:SeltaVo.View.Converter",vm= "using:SeltaVo.ViewModel";
        /// <summary>
        /// Items bound to the list view. The collection is filled from DataContext only while it is
        /// empty, so later BindItemsSource calls keep its current contents.
        /// </summary>
        protected ObservableCollection<AlignConnectedObject> _sourceColl = new ObservableCollection<AlignConnectedObject>();
        private ReturnDataState _dataContext;

        internal TortenexListView View
        {
            get { return _rl; }
        }
        internal ObservableCollection<AlignConnectedObject> SourceColl {
            get { return _sourceColl;}
        }

        internal ReturnDataState DataContext
        {
            get { return _dataContext; }
            set { _dataContext = value; }
        }


        internal virtual void InitDataContext(ReturnDataState dataContext)
        {
            DataContext = dataContext;
        }
        
        /// <summary>
        /// Returns null when there is no context, metadata or field list; otherwise it rebuilds the
        /// whole panel. The header and the template both read DataContext.meta.fields, so their
        /// column counts match. MaxHeight starts at the window height plus 300 and is tightened by
        /// CheckRLSize after load.
        /// </summary>
        internal virtual FrameworkElement buildRelatedListUI()
        {
            if (DataContext == null || DataContext.meta == null || DataContext.meta.fields == null)
                return null;
            _rlControl = new StackPanel();

            _rl = new TortenexListView();
            _rl.IsSwipeEnabled = false;
            _rl.Margin = new Thickness(0, 2, 0, 0);
            _rl.ItemContainerStyle = Application.Current.Resources["TortenexListViewItemContainer3"] as Style;
            _rl.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            _rl.MaxHeight = App.Window.Bounds.Height + 300;
            _rl.BorderBrush = Application.Current.Resources["RelatedListBorderColor"] as SolidColorBrush;
            _rl.BorderThickness = new Thickness(0, 0, 0, 1);
            _rl.SelectionMode = Microsoft.UI.Xaml.Controls.ListViewSelectionMode.None;
            // Loaded is raised after layout, when the parent heights that CheckRLSize reads are
            // available.
            _rl.Loaded += rl_fullLoaded; 
            _rl.ItemTemplate = BuildDataTemplate();
            _rlControl.Background = Application.Current.Resources["ColorC"] as SolidColorBrush;
            // The header is added before the list so that it sits above it in the stack panel.
            SetupHeader();

            BindItemsSource();

            // The no-records panel goes between the header and the list. buildNoRecordsText also
            // collapses the list view, so only the header and the panel show.
            if (DataContext == null || DataContext.AlignedObjects == null || DataContext.AlignedObjects.Count == 0)
            {
                _noRecordsCtrl = buildNoRecordsText();
                _rlControl.Children.Add(_noRecordsCtrl);
            }
            _rlControl.Children.Add(_rl);

            return _rlControl;
        }
        protected void rl_fullLoaded(object sender, RoutedEventArgs e)
        {
            CheckRLSize();
        }

        /// <summary>
        /// Caps the list height so the outer stack panel fits inside its container. It acts only
        /// when the stack panel is within 30 of its parent's height or taller. The overflow gap,
        /// the summed heights of the siblings (the header and any no-records panel) and a 30 margin
        /// are subtracted, and the result is rounded down to a multiple of 51 with a floor of 153.
        /// </summary>
        private void CheckRLSize()
        {
            TortenexListView rl = _rl;
            if (rl == null) return;
            FrameworkElement stackPanel = rl.Parent as FrameworkElement;
            if (stackPanel == null) return;
            FrameworkElement blockPanel = stackPanel.Parent as FrameworkElement;
            if (blockPanel == null) return;

            if (stackPanel.ActualHeight + 30 > blockPanel.ActualHeight)
            {
                double gap = stackPanel.ActualHeight - blockPanel.ActualHeight;
                double height = 0;
                var panel = stackPanel as Panel;
                if (panel == null) return;
                foreach (UIElement item in panel.Children)
                {
                    if (item == rl)
                        continue;
                    FrameworkElement frameworkElement = item as FrameworkElement;
                    height += frameworkElement.ActualHeight;
                }
                // Example: with a stack of 700, a parent of 600 and siblings of 60, the gap is
                // 100, and floor((700-100-60-30)/51)*51 = floor(510/51)*51 = 510.
                double width = Math.Floor((stackPanel.ActualHeight - gap - height - 30) / 51) * 51;
                if (width < 153)
                    width = 153;
                rl.MaxHeight = width;
            }
        }
        /// <summary>
        /// Collapses _rl, so the list view must already exist when this is called. The result is a
        /// white area 512 high, with the no-results control offset 171 from its top.
        /// </summary>
        internal FrameworkElement buildNoRecordsText()
        {
            _rl.Visibility = Visibility.Collapsed;
            var mainBorder = new Border
            {
                BorderThickness = new Thickness(0, 1, 0, 0),
                BorderBrush = Application.Current.Resources["LineGrey"] as SolidColorBrush,
                Height = 512,
                Background = new SolidColorBrush(Microsoft.UI.Colors.White),
            };
            var noSearchResultControl = new NoSearchResultControl() { Margin = new Thickness(0, 171, 0, 0) };
            mainBorder.Child = noSearchResultControl;
            return mainBorder;
        }

        /// <summary>
        /// Adds one header button per field, each in a fixed 220-wide column of a single
        /// auto-height row. The first Run of a button holds the sort arrow and the second holds the
        /// label. The arrow goes on the field that matches the sort column by name, and also by
        /// label when the sort column carries one, so two columns on the same field stay distinct.
        /// </summary>
        public virtual void SetupHeader()
        {
            Border border = new Border();
            border.Background = Application.Current.Resources["ColumnHeaderFill"] as SolidColorBrush;
            border.BorderThickness = new Thickness(0, 1, 0, 1);
            border.BorderBrush = Application.Current.Resources["ColumnHeaderAccent"] as SolidColorBrush;
            Grid mainGrid = new Grid();
            mainGrid.DataContext = _dataContext;

            mainGrid.RowDefinitions.Clear();

            RowDefinition r = new RowDefinition();
            r.Height = GridLength.Auto;
            mainGrid.RowDefinitions.Add(r);
            int columnNumberIndex = 0;
            _buttons.Clear();

            // GetSortColumn reads fields[0], so the field list must be non-empty here.
            CurrentSortColumn = GetSortColumn();

            foreach (AlignField field in DataContext.meta.fields)
            {
                ColumnDefinition column = new ColumnDefinition();
                column.Width = new GridLength(220);
                mainGrid.ColumnDefinitions.Add(column);
                Button button = new Button();
                _buttons.Add(button);

                TextBlock tb = new TextBlock();
                tb.Inlines.Add(new Run()
                {
                    Foreground = Application.Current.Resources["ScrollIndicator"] as SolidColorBrush,
                });
                tb.Inlines.Add(new Run()
                {
                    Text = field.label
                });

                tb.TextWrapping = TextWrapping.Wrap;

                if (CurrentSortColumn.SortFieldName == field.name && (string.IsNullOrEmpty(CurrentSortColumn.ColumnHeaderlabel) || CurrentSortColumn.ColumnHeaderlabel == field.label))
                {
                    if (CurrentSortColumn.Ascending)
                        ((Run)tb.Inlines[0]).Text = "▲ ";
                    else
                        ((Run)tb.Inlines[0]).Text = "▼ ";
                }

                button.Content = tb;

                button.Style = Application.Current.Resources["TortenexColumnHeaderButtonStyle"] as Style;
                button.HorizontalAlignment = HorizontalAlignment.Stretch;
                // Headers of Number fields are right-aligned.
                button.HorizontalContentAlignment = (field.type== AlignFieldType.Number) ? HorizontalAlignment.Right:HorizontalAlignment.Left;
                button.Click += columnHeader_Click;
                button.Name = field.name;
                // This parameter carries the field's name and label to columnHeader_Click.
                button.CommandParameter = new RelatedlistSortCmdParam(field.name,field.label);
                button.FontFamily = new FontFamily("Calibri");
                button.FontSize = (double)Application.Current.Resources["ThirteenPT"];

                mainGrid.Children.Add(button);
                Grid.SetRow(button, 0);
                Grid.SetColumn(button, columnNumberIndex);
                columnNumberIndex++;
            }

            border.Child = mainGrid;
            _rlControl.Children.Add(border);
        }

        /// <summary>
        /// Clicking the current sort column, matched by field name only, flips its direction.
        /// Clicking any other column copies that column's values into the same CurrentSortColumn
        /// instance and sorts ascending. The clicked button then shows ▲ or ▼, and every other
        /// button's arrow is cleared. Only the sort state and the header arrows change; the item
        /// collection is left as it is.
        /// </summary>
        protected void columnHeader_Click(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            var param = bt.CommandParameter as RelatedlistSortCmdParam;
            if (CurrentSortColumn != null)
            {
                if (param != null)
                {
                    if (CurrentSortColumn.SortFieldName == param.SortFieldName)
                        CurrentSortColumn.Ascending = !CurrentSortColumn.Ascending;
                    else
                    {
                        CurrentSortColumn.Ascending = true;
                        CurrentSortColumn.RefFieldName = param.RefFieldName;
                        CurrentSortColumn.SortFieldName = param.SortFieldName;
                        CurrentSortColumn.ColumnHeaderlabel = param.ColumnHeaderlabel;
                    }
                }
                foreach (Button button in _buttons)
                {
                    if (button.Equals((Button)sender))
                    {
                        if (CurrentSortColumn.Ascending)
                            ((Run)((TextBlock)button.Content).Inlines[0]).Text = "▲ ";
                        else
                            ((Run)((TextBlock)button.Content).Inlines[0]).Text = "▼ ";
                    }
                    else
                    {
                        ((Run)((TextBlock)button.Content).Inlines[0]).Text = "";
                    }
                }
            }
        }

        /// <summary>
        /// Default sort is the first field, ascending; subclasses can override it.
        /// </summary>
        internal virtual RelatedlistSortCmdParam GetSortColumn()
        {
            var field = DataContext.meta.fields[0];
            return new RelatedlistSortCmdParam(field.name,field.label) { Ascending = true };
        }

        /// <summary>
        /// Builds the item template as an XElement tree, serializes it, and parses it with
        /// XamlReader. Each row is 50 high, and each field adds a 220-wide column plus its cell
        /// element at the matching Grid.Column index.
        /// </summary>
        protected virtual DataTemplate BuildDataTemplate()
        {
            //xaml有命名空间,每一级元素需要加命名空间.element的atrribute不需要命名空间.
            var dataTemplates = new XElement(xmlns + "DataTemplate",
                new XAttribute(XNamespace.Xmlns + "x", x),
                    new XAttribute(XNamespace.Xmlns + "local", local),
                  new XElement(xmlns + "Grid",
                  new XAttribute("VerticalAlignment", "Center"),
                      new XElement(xmlns + "Grid.RowDefinitions",
                                new XElement(xmlns + "RowDefinition", new XAttribute("Height", "50"))),
                      new XElement(xmlns + "Grid.ColumnDefinitions")));

            // The template's root grid is its only Grid element.
            XElement grid = dataTemplates.Descendants(xmlns + "Grid").First();
            XElement allColumns = grid.Element(xmlns + "Grid.ColumnDefinitions");
            int gridCount = 0;
            foreach (AlignField field in DataContext.meta.fields)
            {
                XElement columnDefinition = null;
                columnDefinition = new XElement(xmlns + "ColumnDefinition", new XAttribute("Width", "220"));
                allColumns.Add(columnDefinition);
                XElement textblock = CreateElement(field, gridCount);
                // The column index advances even when no element comes back, so later cells stay
                // under their own header columns.
                gridCount++;
                if (textblock != null)
                    grid.Add(textblock);
            }
            return XamlReader.Load(dataTemplates.ToString()) as DataTemplate;
        }

        /// <summary>
        /// Boolean fields become disabled check boxes, and every other type becomes a text block.
        /// </summary>
        internal virtual XElement CreateElement(AlignField field, int count)
        {

            XElement result = null;
            if (field.type==AlignFieldType.Boolean)
            {
                result = CreateCheckboxElement(field, count);
            }
            else
            {
                result = CreateTextBlockElement(field, count);
            }

            return result;
        }

        protected virtual XElement CreateCheckboxElement(AlignField field, int gridCount)
        {
            // The one-way binding and IsEnabled false make the check box display-only.
            return new XElement(xmlns + "CheckBox",
                                new XAttribute("HorizontalAlignment", "Left"),
                                new XAttribute("VerticalAlignment", "Center"),
                                new XAttribute("Style", "{StaticResource TortenexCheckBox}"),
                                new XAttribute("Grid.Column", gridCount),
                                new XAttribute("IsEnabled", false),
                                new XAttribute("Margin", "16,0,0,0"),
                                new XAttribute("IsChecked", "{Binding Path="+ field.BindProperty + " ,Mode=OneWay}"));
        }

        /// <summary>
        /// The text passes through the ValueToViewOnAlignList resource converter, with the field
        /// type name as the parameter. Number fields are right-aligned with a 16 margin on both
        /// sides.
        /// </summary>
        protected virtual XElement CreateTextBlockElement(AlignField field, int gridCount)
        {
            return new XElement(xmlns + "TextBlock",
            new XAttribute("Text",
            "{Binding Mode=OneWay,Path = "+field.BindProperty+" ,Converter = {StaticResource ValueToViewOnAlignList} ,ConverterParameter ="+ field.type.ToString()+"}"),
            new XAttribute("Grid.Column", gridCount),
            new XAttribute("Style", "{StaticResource SunriseRelatedListItemTextStyle}"),
            new XAttribute("HorizontalAlignment", field.IsNumberFieldType? "Right":"Left"),
            new XAttribute("Margin", field.IsNumberFieldType ? "16,0,16,0" : "16,0,0,0"));
        }

        /// <summary>
        /// The context's objects are copied only on the first call that has a context and an empty
        /// collection; later calls rebind the same collection. _rl must already exist.
        /// </summary>
        internal virtual void BindItemsSource()
        {
            // A null AlignedObjects list with a non-null context is treated as empty.
            if (_dataContext != null && _sourceColl.Count==0)
            {
                List<AlignConnectedObject> tempColl = DataContext.AlignedObjects;
                _sourceColl.Clear();
                if (tempColl != null)
                {
                    foreach (var item in tempColl)
                    {
                        _sourceColl.Add(item);
                    }
                }
            }
            _rl.ItemsSource = _sourceColl;
        }
    }
}
