/*
 * Builds a territory-assignment list view with two parts: a header row of buttons, and a row
 * DataTemplate that is generated as XAML text. Both parts share one column layout: a 40-wide
 * action column, a 140-wide challenge column, then one 220-wide column for each metadata field
 * except "process". SetupHeader binds each field header button to the view model's
 * AssignmentColumnButtonClickedCommand, passes the button itself as the parameter and stores the
 * sort details in its Tag. SetVM has to run before SetupHeader and BindItemsSource, because both
 * read _vm at the time they are called.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Xml.Linq;
using Microsoft.UI.Xaml.Markup;
using SeltaVo.Sync.Align;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Controls.Primitives;
using DynamicData;
using SeltaVo.ViewModel.Align;
using SeltaVo.ViewModel;
using Microsoft.UI.Input;
using Tortenex.CrmDesktop.Common.Logging;

namespace SeltaVo.View.Align
{
    /// <summary>
    /// An aligned connected list whose leading columns hold an action glyph and a challenge button,
    /// followed by the metadata field columns.
    /// </summary>
    class TerritoryAssignmentConnectedList : AlignedConnectedList
    {
        /// <summary>
        /// Holds null until SetVM is called; SetupHeader and BindItemsSource read it.
        /// </summary>
        VMTerritoryDetail _vm;
        /// <summary>
        /// Read only while SetupHeader runs, so it has to be set before the header is built.
        /// </summary>
        public string ChallengeLabel {get; set;}
        public void SetVM(VMTerritoryDetail vm)
		{
            _vm = vm;
		}
        /// <summary>
        /// Any change to a column width or to the "process" filter here has to be made in
        /// BuildDataTemplate too, or header cells and row cells stop lining up.
        /// </summary>
        public override void SetupHeader()
        {
            Border border = new Border();
            border.Background = Application.Current.Resources["ColumnHeaderFill"] as SolidColorBrush;
            border.BorderThickness = new Thickness(0, 1, 0, 1);
            border.BorderBrush = Application.Current.Resources["ColumnHeaderAccent"] as SolidColorBrush;

            Grid g = new Grid();
            g.RowDefinitions.Clear();
            RowDefinition newRow = new RowDefinition();
            newRow.Height = GridLength.Auto;
            g.RowDefinitions.Add(newRow);

            int colNum = 0;
            // Cleared so that rebuilding the header does not pile up old buttons; only the field
            // buttons are added, never the two fixed leading ones.
            _buttons.Clear();

            ColumnDefinition iconColDef = new ColumnDefinition();
            iconColDef.Width = new GridLength(40);
            g.ColumnDefinitions.Add(iconColDef);
            // The action column header gets the same style as the others but no content and no
            // command.
            Button actionFieldButton = new Button();
            actionFieldButton.Style = Application.Current.Resources["TortenexColumnHeaderButtonStyle1"] as Style;
            actionFieldButton.HorizontalAlignment = HorizontalAlignment.Stretch;
            actionFieldButton.HorizontalContentAlignment = HorizontalAlignment.Center;
            actionFieldButton.VerticalAlignment = VerticalAlignment.Stretch;
            actionFieldButton.VerticalContentAlignment = VerticalAlignment.Center;
            g.Children.Add(actionFieldButton);
            Grid.SetRow(actionFieldButton, 0);
            Grid.SetColumn(actionFieldButton, colNum);
            colNum++;

            ColumnDefinition chgColDef = new ColumnDefinition();
            chgColDef.Width = new GridLength(140);
            g.ColumnDefinitions.Add(chgColDef);
            Button chgFieldButton = new Button();
            chgFieldButton.Style = Application.Current.Resources["TortenexColumnHeaderButtonStyle1"] as Style;
            chgFieldButton.HorizontalAlignment = HorizontalAlignment.Stretch;
            chgFieldButton.HorizontalContentAlignment = HorizontalAlignment.Left;
            chgFieldButton.VerticalAlignment = VerticalAlignment.Stretch;
            chgFieldButton.VerticalContentAlignment = VerticalAlignment.Center;

            var tb = new TextBlock();
            // The first Run starts empty and holds the sort arrow; the code below fills it only
            // for the column that matches the current sort.
            tb.Inlines.Add(new Run() { Foreground = Application.Current.Resources["ScrollIndicator"] as SolidColorBrush });
            tb.Inlines.Add(new Run()
            {
                Text = ChallengeLabel
            });
            tb.TextWrapping = TextWrapping.WrapWholeWords;
            chgFieldButton.Content = tb;

            g.Children.Add(chgFieldButton);
            Grid.SetRow(chgFieldButton, 0);
            Grid.SetColumn(chgFieldButton, colNum);
            colNum++;

            // Recomputed on every header build, so the arrow always shows the default from
            // GetSortColumn: the first visible field, ascending.
            CurrentSortColumn = GetSortColumn();
            foreach (AlignField f in DataContext.meta.fields)
            {
                // "process" is skipped here as well as in GetSortColumn and BuildDataTemplate,
                // which keeps column indices the same across all three.
                if (f.name == "process")
                {
                    continue;
                }
                ColumnDefinition newColDef = new ColumnDefinition();
                newColDef.Width = new GridLength(220);
                g.ColumnDefinitions.Add(newColDef);
                Button b = new Button();
                _buttons.Add(b);
                var tb2 = new TextBlock();
                tb2.Inlines.Add(new Run() { Foreground = Application.Current.Resources["ScrollIndicator"] as SolidColorBrush });
                tb2.Inlines.Add(new Run()
                {
                    Text = f.label
                });
                tb2.TextWrapping = TextWrapping.WrapWholeWords;
                // The arrow appears when the field name matches and the sort label is empty or
                // equal to this field's label. For fields [process, region, amount], the default
                // is (region, its label, ascending), so region's header shows "▲ ".
                if (CurrentSortColumn.SortFieldName == f.name)
                {
                    if (_vm != null)
                    {
                        // Gives the view model a reference to the button of the currently sorted
                        // column.
                        _vm.CurrentAssignmentSortButton = b;
                    }
                    if (string.IsNullOrEmpty(CurrentSortColumn.ColumnHeaderlabel) || CurrentSortColumn.ColumnHeaderlabel == f.label)
                    {
                        if (CurrentSortColumn.Ascending)
                        {
                            ((Run)tb2.Inlines[0]).Text = "▲ ";
                        }
                        else
                        {
                            ((Run)tb2.Inlines[0]).Text = "▼ ";
                        }

                    }
                }

                b.Content = tb2;
                b.Style = Application.Current.Resources["TortenexColumnHeaderButtonStyle"] as Style;
                b.HorizontalAlignment = HorizontalAlignment.Stretch;
                // Number fields are right-aligned in the header; every other type is left-aligned.
                b.HorizontalContentAlignment = f.type == AlignFieldType.Number ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                b.Name = f.name;
                b.FontFamily = new FontFamily("Calibri");
                b.FontSize = (double)Application.Current.Resources["ThirteenPT"];

                // The command is resolved on _vm at the moment this binding is made; if SetVM has
                // not run, the source is null.
                Binding newButtonBinding = new Binding();
                newButtonBinding.Source = _vm;
                newButtonBinding.Path = new PropertyPath("AssignmentColumnButtonClickedCommand");
                b.SetBinding(Button.CommandProperty, newButtonBinding);
                // A binding with a Source and no Path yields the source object itself, so the
                // command parameter is the clicked button.
                Binding newButtonParamBinding = new Binding();
                newButtonParamBinding.Source = b;
                b.SetBinding(Button.CommandParameterProperty, newButtonParamBinding);
                // The Tag gives the command handler the field name and the header TextBlock, whose
                // first Run holds the arrow text. Ascending is always true here.
                b.Tag = new TerritoryFeedbackConnectedListSortCmdParam(true, f.name, tb2);

                g.Children.Add(b);
                Grid.SetRow(b, 0);
                Grid.SetColumn(b, colNum);
                colNum++;
            }
            border.Child = g;
            // Adds the finished header to _rlControl's children.
            _rlControl.Children.Add(border);
        }
        /// <summary>
        /// Returns a parameter with empty name and label when metadata is missing, when the field
        /// list is empty, or when "process" is the only field. Otherwise it returns the first
        /// non-process field, ascending.
        /// </summary>
        internal override RelatedlistSortCmdParam GetSortColumn()
        {
            if (DataContext == null || DataContext.meta == null || DataContext.meta.fields == null || DataContext.meta.fields.Count < 1)
            {
                return new RelatedlistSortCmdParam("","");
            }
            var visibleFields = DataContext.meta.fields.Where(x => x.name != "process").ToList();
            if (visibleFields.Count < 1)
            {
                return new RelatedlistSortCmdParam("","");
            }
            AlignField firstField = visibleFields[0];
            RelatedlistSortCmdParam retVal =  new RelatedlistSortCmdParam(firstField.name, firstField.label);
            retVal.Ascending = true;
            return retVal;
        }

        /// <summary>
        /// Generates the column 0 cell: a glyph TextBlock whose text and colour bind to the row
        /// item's ActionGlyph and ActionForeground.
        /// </summary>
        private XElement CreateActionFieldTextElement()
        {
            return new XElement(xmlns + "TextBlock",
                      new XAttribute("Text", "{Binding ActionGlyph}"),
                      new XAttribute("FontFamily", "Segoe UI Symbol"),
                      new XAttribute("FontSize", "{StaticResource ThirteenPT}"),
                      new XAttribute("Foreground", "{Binding ActionForeground}"),
                      new XAttribute("Grid.Column", 0),
                      new XAttribute("HorizontalAlignment", "Center"),
                      new XAttribute("VerticalAlignment", "Center"),
                      new XAttribute("Margin", "15,0,0,0"));
        }
        /// <summary>
        /// Generates the column 1 cell. Its command and glyph are resolved through
        /// ElementName=grid, meaning the DataContext of an element named grid. The command
        /// parameter is the row item, and only the glyph colour comes from the row.
        /// </summary>
        private XElement CreateChallengeFieldElement()
        {
            return new XElement(xmlns + "Button",
                    new XAttribute("Background", "Transparent"),
                    new XAttribute("Grid.Column", 1),
                    new XAttribute("HorizontalAlignment", "Left"),
                    new XAttribute("HorizontalContentAlignment", "Left"),
                    new XAttribute("VerticalAlignment", "Center"),
                    new XAttribute("VerticalContentAlignment", "Center"),
                    new XAttribute("Command", "{Binding ElementName=grid, Path=DataContext.OpenChallengePopupCommand}"),
                    new XAttribute("CommandParameter", "{Binding}"),
                    new XAttribute("Margin", "25,0,0,0"),
                    new XElement(xmlns + "Button.Content", 
                        new XElement(xmlns + "TextBlock",
                        new XAttribute("Text", "{Binding ElementName=grid, Path=DataContext.ChallengeGlyph}"),
                        new XAttribute("FontFamily", "Segoe UI Symbol"),
                        new XAttribute("FontSize", "{StaticResource ThirteenPT}"),
                        new XAttribute("Foreground", "{Binding ChallengedForeground}"))));
        }

        /// <summary>
        /// Builds the row template as an XElement tree, serializes it, and parses it with
        /// XamlReader. Returns null when DataContext, meta or fields is missing.
        /// </summary>
        protected override DataTemplate BuildDataTemplate()
        {
            if (DataContext == null || DataContext.meta == null || DataContext.meta.fields == null)
            {
                return null;
            }
            XElement rowTemplate = new XElement(xmlns + "DataTemplate",
                    new XAttribute(XNamespace.Xmlns + "x", "http://schemas.microsoft.com/winfx/2006/xaml"),
                    new XAttribute(XNamespace.Xmlns + "local", local),
                    new XElement(xmlns + "Grid",
                    new XAttribute("VerticalAlignment", "Center"),
                    new XElement(xmlns + "Grid.RowDefinitions",
                        new XElement(xmlns + "RowDefinition", new XAttribute("Height", "50"))),
                    new XElement(xmlns + "Grid.ColumnDefinitions")));
            // r is the row Grid built above; each column width is appended to its
            // ColumnDefinitions element cds, and each cell is added to r.
            var r = rowTemplate.Descendants(xmlns + "Grid").First();
            var cds = r.Element(xmlns + "Grid.ColumnDefinitions");
            int colNum = 0;
            var actionFieldColDef = new XElement(xmlns + "ColumnDefinition",
                new XAttribute("Width", "40"));
            cds.Add(actionFieldColDef);
            var actionFieldElement = CreateActionFieldTextElement();
            // Both fixed-cell factories always return an element, so these null checks never skip
            // a cell in the code shown.
            if (actionFieldElement != null)
            {
                r.Add(actionFieldElement);
            }
            colNum++;

            var challengeFieldColDef = new XElement(xmlns + "ColumnDefinition",
                new XAttribute("Width", "140"));
            cds.Add(challengeFieldColDef);
            XElement challengeField = CreateChallengeFieldElement();
            if (challengeField != null)
            {
                r.Add(challengeField);
            }
            colNum++;
            foreach (AlignField f in DataContext.meta.fields)
            {
                if (f.name == "process")
                {
                    continue;
                }
                var colDef = new XElement(xmlns + "ColumnDefinition",
                    new XAttribute("Width", "220"));
                cds.Add(colDef);
                // colNum advances even when CreateElement returns null. This keeps later fields in
                // the same column indices as their header buttons, which are counted the same way.
                XElement e = CreateElement(f, colNum);
                colNum++;
                if (e != null)
                {
                    r.Add(e);
                }
            }
            // The "as" cast returns null when the parsed root is not a DataTemplate; invalid XAML
            // makes XamlReader.Load throw instead.
            return XamlReader.Load(rowTemplate.ToString()) as DataTemplate;
        }
        /// <summary>
        /// Leaves the existing ItemsSource unchanged when there is no view model or it has no
        /// Assignments.
        /// </summary>
        internal override void BindItemsSource()
        {
            if (_vm != null && _vm.Assignments != null)
            {
                _rl.ItemsSource = _vm.Assignments;
            }
        }

        public TerritoryAssignmentConnectedList()
        {
        }
    }

    /// <summary>
    /// A plain holder for sort state, stored in each field header button's Tag by SetupHeader.
    /// </summary>
    class TerritoryFeedbackConnectedListSortCmdParam
    {
        public TerritoryFeedbackConnectedListSortCmdParam(bool ascending, string fieldName, TextBlock colHeader)
        {
            Ascending = ascending;
            FieldName = fieldName;
            ColHeader = colHeader;
        }
        public bool Ascending { get; set; }
        public string FieldName { get; set; }

        public TextBlock ColHeader { get; set; }
    }
}
