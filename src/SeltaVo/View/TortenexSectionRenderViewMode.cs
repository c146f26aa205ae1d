/*
 * Lays out a section's fields on the parent's Grid in two phases. The render calls add labels,
 * controls and full-width controls to the grid's children and record them in two lists.
 * OrganizeFields then assigns rows and columns, so it must run after every render call for the
 * section. Full-width controls take the top rows, then visible fields fill one column pair top to
 * bottom before moving to the next. SetupGridColumns builds a two-column or five-column grid and
 * stores label and control widths on the parent, and Reset clears the grid and both lists before
 * the section is built again.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;

namespace SeltaVo.View
{
    internal class TortenexSectionRenderViewMode : TortenexSectionRenderBase
    {
        /// <summary>
        /// Applied to every label in RenderField; the zero left margin keeps each label flush with
        /// the start of its column.
        /// </summary>
        private readonly Thickness LABEL_MARGIN = new Thickness(0, 16, 16, 16);
        /// <summary>
        /// Star weights: 18 + 32 + 18 + 32 in the paired layout and 18 + 82 in the single-column
        /// layout both sum to 100, so SetupGridColumns can treat each weight as a percentage of the
        /// available width.
        /// </summary>
        private const int LABEL_COLUMN_WIDTH_IN_UNITTYPE_STAR = 18;
        private const int CONTROL_COLUMN_WIDTH_IN_UNITTYPE_STAR = 32;
        /// <summary>
        /// Only a minimum height: rows are Auto, so they still grow to fit taller content.
        /// </summary>
        private const double STANDARD_ROW_HEIGHT = 52;
        /// <summary>
        /// OrganizeFields gives each of these controls its own row above all fields, in render
        /// order, spanning every grid column.
        /// </summary>
        protected readonly List<FrameworkElement> _spanColumnControls = new();
        /// <summary>
        /// One entry per rendered field or spacer, in render order. A spacer is three nulls that
        /// still claims a cell. When an info glyph was added, the stored control is the wrapper
        /// grid.
        /// </summary>
        protected readonly List<(TortenexBasePageField pageField, FrameworkElement label, FrameworkElement control)> _fieldComponents = new();

        internal override void Reset()
        {
            // Clearing the grid and both lists together stops OrganizeFields from placing elements
            // left over from an earlier render.
            Parent.section.ColumnDefinitions.Clear();
            Parent.section.RowDefinitions.Clear();
            Parent.section.Children.Clear();
            _spanColumnControls.Clear();
            _fieldComponents.Clear();
        }

        internal override void SetupGridColumns(double sectionWidth)
        {
            Grid grid = Parent.section;

            grid.ColumnDefinitions.Clear();

            // Only a detail section with Columns equal to 1 gets the single label-and-control
            // pair; every other case, including a non-detail section, gets two pairs.
            var describeSection = Parent.DescribeSection.DescrSection as DescribeLayoutDetailSection;
            if (describeSection != null && describeSection.Columns == 1)
            {
                grid.ColumnDefinitions.Add(new() { Width = new GridLength(LABEL_COLUMN_WIDTH_IN_UNITTYPE_STAR, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new() { Width = new GridLength(82, GridUnitType.Star) });
                // Each label-control pair removes one Margin5 and two Margin15 before the split,
                // so the paired branch subtracts twice as much.
                double availableWidth = sectionWidth - TortenexSection.Margin5 - 2 * TortenexSection.Margin15;
                Parent.ControlWidth = availableWidth * 82 / 100;
                Parent.LabelWidth = availableWidth * LABEL_COLUMN_WIDTH_IN_UNITTYPE_STAR / 100;
            }
            else
            {
                grid.ColumnDefinitions.Add(new() { Width = new GridLength(LABEL_COLUMN_WIDTH_IN_UNITTYPE_STAR, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new() { Width = new GridLength(CONTROL_COLUMN_WIDTH_IN_UNITTYPE_STAR, GridUnitType.Star) });
                // A fixed 32-pixel gap at index 2 between the two pairs; it carries no star
                // weight, so it is not part of the 100 used for the percentages.
                grid.ColumnDefinitions.Add(new() { Width = new GridLength(CONTROL_COLUMN_WIDTH_IN_UNITTYPE_STAR, GridUnitType.Pixel) });
                grid.ColumnDefinitions.Add(new() { Width = new GridLength(LABEL_COLUMN_WIDTH_IN_UNITTYPE_STAR, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new() { Width = new GridLength(CONTROL_COLUMN_WIDTH_IN_UNITTYPE_STAR, GridUnitType.Star) });
                double availableWidth = sectionWidth - 2 * TortenexSection.Margin5 - 4 * TortenexSection.Margin15;
                Parent.ControlWidth = availableWidth * CONTROL_COLUMN_WIDTH_IN_UNITTYPE_STAR / 100;
                Parent.LabelWidth = availableWidth * LABEL_COLUMN_WIDTH_IN_UNITTYPE_STAR / 100;
            }
            // Both branches trim the per-column margin after the percentage split.
            Parent.LabelWidth -= TortenexSection.Margin5;
            Parent.ControlWidth -= TortenexSection.Margin15;
        }

        internal override void SetupRowDefinitions(int rows)
        {
            Parent.section.RowDefinitions.Clear();
            for (int i = 0; i < rows; i++)
            {
                Parent.section.RowDefinitions.Add(new() { Height = GridLength.Auto, MinHeight = STANDARD_ROW_HEIGHT});
            }
        }

        internal override void RenderSpanColumnControl(TortenexBasePageField pageField, FrameworkElement zvodControl)
        {
            Parent.section.Children.Add(zvodControl);
            if (pageField != null)
            {
                // The notification is skipped without a field. False marks a non-label element;
                // RenderField passes true for labels.
                Parent.NotifyAddFrameworkElementInRender?.Invoke(zvodControl, pageField.GetVMField(), false);
            }

            _spanColumnControls.Add(zvodControl);
        }

        internal override void RenderField(TortenexBasePageField pageField, FrameworkElement label, FrameworkElement control)
        {
            if (label != null)
            {
                label.Margin = LABEL_MARGIN;
                Parent.section.Children.Add(label);
                Parent.NotifyAddFrameworkElementInRender?.Invoke(label, pageField.GetVMField(), true);
            }
            if (control != null)
            {
                // Span-all-columns controls skip view-model registration, the info glyph and the
                // margin, and are added exactly as passed in.
                if (!pageField.GetDescribe().SpanAllColumns)
                {
                    Parent.VMFields.AddRange(pageField.GetVMFields());

                    // Pending DCR info is built only when CreateDCRInfo returns null.
                    var dcrInfo = pageField.CreateDCRInfo()
                        ?? pageField.CreatePendingDCRInfo();
                    string helpText = pageField.GetHelpText();
                    string dependentText = pageField.GetDependentText();
                    // && binds tighter than ||, so the glyph appears for a pending DCR, non-empty
                    // help text or non-empty dependent text.
                    bool showInfoGlyph = dcrInfo != null && dcrInfo.IsPending
                        || !string.IsNullOrEmpty(helpText)
                        || !string.IsNullOrEmpty(dependentText);

                    if (showInfoGlyph)
                    {
                        // The star column lets the control take the remaining width, and the Auto
                        // column sizes to the icons at its right. Reassigning control below makes
                        // this wrapper the element that gets the margin, placement and tuple
                        // entry.
                        var wrapGrid = new Grid
                        {
                            ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                                new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) },
                            },
                        };

                        var infoPanel = new StackPanel
                        {
                            Orientation = Orientation.Horizontal,
                            Spacing = 4,
                            VerticalAlignment = VerticalAlignment.Top
                        };

                        if (dcrInfo != null && dcrInfo.IsPending)
                        {
                            var pendingIcon = new TortenexInfoIcon
                            {
                                IconUri = dcrInfo.PendingIconUri,
                                InfoText = dcrInfo.PendingInfoText,
                                AutomationId = "DCRPending"
                            };
                            infoPanel.Children.Add(pendingIcon);
                        }

                        // A single help icon carries both the help text and the dependent text.
                        if (!string.IsNullOrEmpty(helpText) || !string.IsNullOrEmpty(dependentText))
                        {
                            var helpIcon = new TortenexInfoIcon
                            {
                                Glyph = "\uE9CE",
                                InfoText = helpText,
                                Info2Text = dependentText,
                                AutomationId = "Help"
                            };
                            infoPanel.Children.Add(helpIcon);
                        }

                        Grid.SetColumn(control, 0);
                        Grid.SetColumn(infoPanel, 1);
                        wrapGrid.Children.Add(control);
                        wrapGrid.Children.Add(infoPanel);

                        control = wrapGrid;
                    }
                    control.Margin = new Thickness(0, 16, 16, 16);
                }
                Parent.section.Children.Add(control);
                Parent.NotifyAddFrameworkElementInRender?.Invoke(control, pageField.GetVMField(), false);
            }
            else if (!pageField.SpanLabelAndControl)
            {
                // Reserve the control column with a read-only style control instead of leaving it empty.
                control = new TextBox { Style = Application.Current.Resources["TortenexReadonlyTextBoxViewModeStyle"] as Style };
                Parent.section.Children.Add(control);
                Parent.NotifyAddFrameworkElementInRender?.Invoke(control, pageField.GetVMField(), false);
            }
            // Recorded even when control is null, which happens when SpanLabelAndControl holds, so
            // the label still gets a cell.
            _fieldComponents.Add((pageField, label, control));
        }

        internal override void RenderSpacer()
        {
            // The null field counts as visible in OrganizeFields, so this takes up a cell and
            // places nothing.
            _fieldComponents.Add((null, null, null));
        }

        internal override void RenderHiddenFieldSpacer()
        {
            // Added straight to the grid and not recorded, so it claims no cell in OrganizeFields.
            Parent.section.Children.Add(new Border { Width = 0, Height = 0 });
        }

        internal override void OrganizeFields()
        {
            var describeSection = Parent.DescribeSection.DescrSection as DescribeLayoutDetailSection;
            // Two columns are used unless the section gives a positive count.
            int columns = 2;
            if (describeSection != null && describeSection.Columns > 0)
            {
                columns = describeSection.Columns;
            }
            // Each full-width control counts as a whole row of cells. For example, with 2 columns,
            // 1 span control and 5 visible fields: 5 + 1 * 2 = 7, and rows becomes 4 after
            // rounding up.
            int controlsCount = _fieldComponents.Count(fc =>
              fc.pageField?.GetVMField()?.IsHiddenByRule != true)
              + _spanColumnControls.Count * columns;
            int rows = controlsCount / columns;
            if (controlsCount % columns != 0)
            {
                rows++;
            }
            int i = 0;
            int j = 0;
            SetupRowDefinitions(rows);
            foreach (var zvodControl in _spanColumnControls)
            {
                Grid.SetRow(zvodControl, i);
                Grid.SetColumnSpan(zvodControl, Parent.section.ColumnDefinitions.Count);
                i++;
            }
            int spanRows = i;
            foreach ((var pageField, var label, var control) in _fieldComponents)
            {
                if (pageField?.GetVMField()?.IsHiddenByRule == true)
                {
                    continue;
                }

                // Column-major fill: after the last row, move to the next pair and restart below
                // the span rows. In the example, fields go to rows 1 to 3 of pair 0, then rows 1
                // and 2 of pair 1.
                if (i >= rows)
                {
                    j++;
                    i = spanRows;
                }
                if (label != null)
                {
                    int col = GetLabelColumnIndex(j);
                    Grid.SetRow(label, i);
                    Grid.SetColumn(label, col);
                    // The label covers its own column and the control column beside it.
                    if (pageField.SpanLabelAndControl)
                    {
                        Grid.SetColumnSpan(label, 2);
                    }
                    // Each placed label and control gets a separator line in the same cell.
                    DrawSeparatorLine(Parent.section, i, col);
                }

                if (control != null)
                {
                    int col = GetControlColumnIndex(j);
                    Grid.SetRow(control, i);
                    Grid.SetColumn(control, col);
                    DrawSeparatorLine(Parent.section, i, col);
                }
                i++;
            }
        }

        public void DrawSeparatorLine(Grid section, int row, int column, int? columnSpan = default)
        {
            var line = new Line
            {
                Style = Application.Current.Resources["SunriseSeparatorLineStyle"] as Style
            };
            Grid.SetRow(line, row);
            Grid.SetColumn(line, column);
            if (columnSpan.HasValue)
            {
                Grid.SetColumnSpan(line, columnSpan.Value);
            }
            section.Children.Add(line);
        }

        /* set label position locations */
        protected int GetLabelColumnIndex(int column)
        {
            // Pair 0 maps to column 0 and pair 1 maps to column 3, past control column 1 and gap
            // column 2; any other index yields 0.
            int realColumn = 0;
            if (column == 0)
            {
                realColumn = column;
            }
            else if (column == 1)
            {
                realColumn = (column * 2) + 1;
            }
            return realColumn;
        }

        /* set control position locations */
        protected int GetControlColumnIndex(int columnIndex)
        {
            // Controls sit just right of their labels, in column 1 or 4.
            return GetLabelColumnIndex(columnIndex) + 1;
        }
    }
}
