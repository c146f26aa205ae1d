/*
 * Edit-mode layout of a section's page fields inside the parent section's Grid.
 * TortenexSection.RenderSection drives it in a fixed order: Reset, SetupGridColumns, one Render
 * call per visible page field, then OrganizeFields. The Render methods add elements to the grid's
 * Children and record them in _spanColumnControls and _fieldComponents. OrganizeFields then reads
 * those lists to work out the row count and assign each element its Grid row and column. Because
 * the lists persist between calls, Reset must come first, or a re-render would place stale
 * entries.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel;

namespace SeltaVo.View
{
    /// <summary>
    /// Renders the section and its page fields
    /// </summary>
    public abstract class TortenexSectionRenderBase
    {
        /// <summary>
        /// Must be set before any other member runs, since every method reads Parent.section and
        /// Parent.DescribeSection.
        /// </summary>
        internal TortenexSection Parent { get; set; }

        internal abstract void Reset();

        internal abstract void SetupGridColumns(double sectionWidth);

        internal abstract void SetupRowDefinitions(int rows);

        /// <summary>
        /// Used to render a full width control ie. ... a full width Section Header
        /// </summary>
        /// <param name="pageField">For references when VMFields gets processed</param>
        /// <param name="zvodControl"></param>
        internal abstract void RenderSpanColumnControl(TortenexBasePageField pageField, FrameworkElement zvodControl);

        /// <summary>
        /// Renders a vmField.
        /// </summary>
        /// <param name="pageField">Used to for reference when VMFields gets processed</param>
        /// <param name="label"></param>
        /// <param name="control"></param>
        internal abstract void RenderField(TortenexBasePageField pageField, FrameworkElement label, FrameworkElement control);

        /// <summary>
        /// Used to render spacers fields.
        /// </summary>
        internal abstract void RenderSpacer();

        /// <summary>
        /// Used to hide spacer fields.
        /// </summary>
        internal abstract void RenderHiddenFieldSpacer();

        /// <summary>
        /// Puts the fields in position.
        /// </summary>
        internal abstract void OrganizeFields();
    }

    internal class TortenexSectionRenderEditMode : TortenexSectionRenderBase
    {
        internal override void Reset()
        {
            // Clearing the grid and both lists together keeps the recorded lists in step with what
            // is actually in Children when RenderSection runs again.
            Parent.section.ColumnDefinitions.Clear();
            Parent.section.RowDefinitions.Clear();
            Parent.section.Children.Clear();
            _spanColumnControls.Clear();
            _fieldComponents.Clear();
        }
        internal override void SetupGridColumns(double sectionWidth)
        {
            var section = Parent.section;
            section.ColumnDefinitions.Clear();
            // A layout detail section with exactly one column gets a single star column, and label
            // and control each get the full section width.
            if (Parent.DescribeSection.DescrSection is global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutDetailSection && (Parent.DescribeSection.DescrSection as global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutDetailSection).Columns == 1)
            {
                section.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Star) });
                Parent.ControlWidth = sectionWidth;
                Parent.LabelWidth = sectionWidth;
            }
            else
            {
                // label column
                section.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // separator column
                section.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(SEPARATOR_COLUMN_WIDTH) });

                // control column
                section.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                // Each field stack gets 47.5% of the width; for example, a sectionWidth of 800
                // gives ControlWidth and LabelWidth of 380 each.
                Parent.ControlWidth = (sectionWidth * 47.5) / 100;
                Parent.LabelWidth = (sectionWidth * 47.5) / 100; ;
            }
        }

        /// <summary>
        /// Each logical row becomes two grid rows: a fixed 28-pixel label row and an auto-sized
        /// control row at least 48 pixels high. Logical row r therefore occupies grid rows 2r and
        /// 2r+1.
        /// </summary>
        internal override void SetupRowDefinitions(int rows)
        {
            Parent.section.RowDefinitions.Clear();

            for (int i = 0; i < rows; i++)
            {
                // label row
                Parent.section.RowDefinitions.Add(new RowDefinition { Height = new GridLength(LABEL_STANDARD_ROW_HEIGHT) });

                // control row
                Parent.section.RowDefinitions.Add(new RowDefinition { MinHeight = CONTROL_STANDARD_ROW_HEIGHT, Height = GridLength.Auto });
            }
        }

        internal override void RenderSpanColumnControl(TortenexBasePageField pageField, FrameworkElement zvodControl)
        {
            // The control is placed and positioned later in OrganizeFields, where it spans both
            // grid rows of its logical row and all columns.
            Parent.section.Children.Add(zvodControl);

            if (pageField is not null)
                Parent.NotifyAddFrameworkElementInRender?.Invoke(zvodControl, pageField.GetVMField(), false);

            _spanColumnControls.Add(zvodControl);
        }

        internal override void RenderField(TortenexBasePageField pageField, FrameworkElement label, FrameworkElement control)
        {
            if (label is not null)
            {
                // Labels pass true as the notification flag, while controls and span controls pass
                // false.
                if (label is TortenexLabel vl)
                    vl.IsEditMode = true;

                label.MaxWidth = double.PositiveInfinity;
                label.Margin = LabelMargin_EditMode;
                Parent.section.Children.Add(label);
                Parent.NotifyAddFrameworkElementInRender?.Invoke(label, pageField.GetVMField(), true);
            }

            if (control is not null)
            {
                // VM fields are collected only when the field produced a real control, so
                // label-only fields and placeholder text boxes add nothing to Parent.VMFields.
                Parent.VMFields.AddRange(pageField.GetVMFields());
                control.Margin = ControlMargin_EditMode;
                control.VerticalAlignment = VerticalAlignment.Top;
                control.HorizontalAlignment = HorizontalAlignment.Stretch;
                Parent.section.Children.Add(control);
                Parent.NotifyAddFrameworkElementInRender?.Invoke(control, pageField.GetVMField(), false);
            }
            else if (!pageField.SpanLabelAndControl)
            {
                // When there is no control and the label does not span both rows, a styled
                // placeholder TextBox fills the control cell so the row keeps its shape.
                control = new TextBox
                {
                    Style = Application.Current.Resources["TortenexValueTextBoxStyle"] as Style,
                    Margin = ControlMargin_EditMode,
                    VerticalAlignment = VerticalAlignment.Top,
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };

                Parent.section.Children.Add(control);
                Parent.NotifyAddFrameworkElementInRender?.Invoke(control, pageField.GetVMField(), false);
            }

            // The entry is recorded even for fields hidden by rule; OrganizeFields both counts and
            // skips these by checking IsHiddenByRule.
            _fieldComponents.Add((pageField, label, control));
        }

        internal override void RenderSpacer()
        {
            // A null entry takes one layout slot in OrganizeFields, because entries with no page
            // field are always counted, but it places nothing.
            _fieldComponents.Add((null, null, null));
        }

        internal override void RenderHiddenFieldSpacer()
        {
            // In the display screen, the spacers are added only if columns < MAX_COLUMNS and they are not added in the row before the controlling field
            // Here we don't when to add the spacer because we don't know the current column we are processing, lack of information
            // Because of this, we added an empty spacer to know when it was the row of the hidde field

            Parent.section.Children.Add(new Border { Width = 0, Height = 0 });
        }

        internal override void OrganizeFields()
        {
            // Two columns is the fallback; a layout detail section with a positive Columns value
            // overrides it.
            int sectionColumns = 2; // default number of columns

            // Specific record layout info
            if (Parent.DescribeSection.DescrSection is global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutDetailSection && (Parent.DescribeSection.DescrSection as global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutDetailSection).Columns > 0)
            {
                sectionColumns = (Parent.DescribeSection.DescrSection as global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutDetailSection).Columns;
            }

            // Each visible field or spacer counts as one slot, and each span control counts as a
            // full row of sectionColumns slots. With 2 columns, 5 visible fields and 1 span
            // control, the total is 5 + 2 = 7.
            int totalSectionElements = _fieldComponents.Count(fc => fc.Item1 is null || fc.Item1.GetVMField()?.IsHiddenByRule != true) + (_spanColumnControls.Count * sectionColumns);

            // Ceiling division: 7 slots over 2 columns gives 3 rows plus 1 for the remainder, so 4
            // rows.
            int rows = totalSectionElements / sectionColumns;
            if (totalSectionElements % sectionColumns != 0) rows++;

            int rowIndex = 0;
            int colIndex = 0;

            SetupRowDefinitions(rows);

            //Span Column Controls
            foreach (var fe in _spanColumnControls)
            {
                // Span controls are stacked from the top, one logical row each, before any
                // ordinary field.
                Grid.SetRow(fe, rowIndex * 2);
                Grid.SetRowSpan(fe, 2);
                Grid.SetColumnSpan(fe, Parent.section.ColumnDefinitions.Count);
                rowIndex++;
            }

            // Ordinary fields fill column by column, going down before moving across, and each new
            // column restarts just below the span controls. In the example, fields 1 to 3 take
            // rows 1 to 3 of column 0, then rowIndex reaches 4 and fields 4 and 5 take rows 1 and
            // 2 of column 1.
            int spanRowIndex = rowIndex;

            //Any label and control
            foreach ((TortenexBasePageField pageField, FrameworkElement label, FrameworkElement control) in _fieldComponents)
            {
                // Skipping exactly the entries excluded from the count keeps rows consistent with
                // the number of slots actually placed.
                if (pageField?.GetVMField()?.IsHiddenByRule == true)
                    continue;

                if (rowIndex >= rows)
                {
                    colIndex++;
                    rowIndex = spanRowIndex;
                }
                if (label is not null)
                {
                    // Columns 0, 2, 4 and so on hold field stacks, so column 1 sits between the
                    // first two as the fixed-width gap.
                    Grid.SetRow(label, rowIndex * 2);
                    Grid.SetColumn(label, colIndex * 2);
                    if (pageField.SpanLabelAndControl)
                        Grid.SetRowSpan(label, 2);
                }
                if (control is not null)
                {
                    Grid.SetRow(control, rowIndex * 2 + 1);
                    Grid.SetColumn(control, colIndex * 2);
                }
                rowIndex++;
            }
        }

        /// <summary>
        /// Both lists hold entries in render order since the last Reset, and that order decides
        /// each element's position.
        /// </summary>
        protected readonly List<FrameworkElement> _spanColumnControls = new List<FrameworkElement>();
        protected readonly List<(TortenexBasePageField pageField, FrameworkElement label, FrameworkElement control)> _fieldComponents
            = new List<(TortenexBasePageField pageField, FrameworkElement label, FrameworkElement control)>();

        /// <summary>
        /// Pixel width of the fixed gap column that SetupGridColumns inserts between the two star
        /// columns.
        /// </summary>
        private const int SEPARATOR_COLUMN_WIDTH = 24;
        private const double LABEL_STANDARD_ROW_HEIGHT = 28d;
        private const double CONTROL_STANDARD_ROW_HEIGHT = 48d;

        private static Thickness ControlMargin_EditMode = new Thickness(0, 0, 0, 12);
        private static Thickness LabelMargin_EditMode = new Thickness(0, 0, 0, 8);
    }
}
