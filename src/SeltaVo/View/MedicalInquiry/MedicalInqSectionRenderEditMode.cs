/*
 * Lays out the Medical Inquiry section in edit mode. Each logical row uses two grid rows, with the
 * label above the control, and logical column col maps to grid column col*2. RenderField keeps the
 * delivery_method_field_control__v entry as a placeholder with no elements and moves delivery
 * detail fields into a separate list. OrganizeFields then fills columns top to bottom and, on
 * reaching the placeholder, stacks the detail fields in consecutive rows of that column, growing
 * the row count to fit. Reset clears the separate list together with the base state.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.View.Metadata.MedicalInquiry;

namespace SeltaVo.View.MedicalInquiry
{
    internal class MedicalInqSectionRenderEditMode : TortenexSectionRenderEditMode
    {
        private readonly MedicalInqSection _medicalInqSection;
        /// <summary>
        /// Detail field entries pulled out of _fieldComponents, kept in render order for stacking
        /// at the placeholder.
        /// </summary>
        private readonly List<(TortenexBasePageField PageField, FrameworkElement Label, FrameworkElement Control)> _deliveryMethodDetailCompnents = [];

        public MedicalInqSectionRenderEditMode(MedicalInqSection medicalInqSection)
        {
            Parent = medicalInqSection;
            _medicalInqSection = medicalInqSection;
        }

        internal override void Reset()
        {
            _deliveryMethodDetailCompnents.Clear();
            base.Reset();
        }

        internal override void RenderField(TortenexBasePageField pageField, FrameworkElement label, FrameworkElement control)
        {
            // render the delivery method field control for organizing purposes
            if (MedicalInqSection.IsDeliveryMethodFieldControl(pageField))
            {
                // The placeholder keeps its slot in the column flow; it has no label or control of
                // its own.
                _fieldComponents.Add((pageField, null, null));
                return;
            }

            base.RenderField(pageField, label, control);

            // remove the delivery detail field from the main list and place them in a seperate list to arrange on the following line
            if (_medicalInqSection.IsDeliveryMethodDetailField(pageField))
            {
                (TortenexBasePageField curPageField, FrameworkElement curLabel, FrameworkElement curControl) = _fieldComponents.LastOrDefault();

                // The last entry of _fieldComponents is taken as this field's entry and moved to
                // the detail list. The all-null default that LastOrDefault returns for an empty
                // list is left alone.
                if (curPageField != null || curLabel != null || curControl != null)
                {
                    _deliveryMethodDetailCompnents.Add((curPageField, curLabel, curControl));
                    _fieldComponents.RemoveAt(_fieldComponents.Count - 1);
                }
            }
        }

        internal override void OrganizeFields()
        {
            // Two columns unless the layout section supplies a positive count.
            int columns = 2;

            if (Parent.DescribeSection.DescrSection is global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutDetailSection layoutSection && layoutSection.Columns > 0)
            {
                columns = layoutSection.Columns;
            }
            // Each span control claims a whole row, so it counts as columns slots, and rows are
            // the total rounded up over columns. Example: 5 entries, 1 span control and 2 columns
            // give 7 slots and 4 rows.
            int totalFieldCount = _fieldComponents.Count + _spanColumnControls.Count * columns;
            int totalRows = totalFieldCount / columns;
            if (totalFieldCount % columns != 0)
            {
                totalRows++;
            }

            int row = 0;
            int col = 0;

            // Set Span Column fields to current row
            foreach (FrameworkElement spanColumnControl in _spanColumnControls)
            {
                // Span controls stack from the top; each covers both grid rows of its logical row
                // and every column.
                Grid.SetRow(spanColumnControl, row * 2);
                Grid.SetRowSpan(spanColumnControl, 2);
                Grid.SetColumnSpan(spanColumnControl, Parent.section.ColumnDefinitions.Count);
                row++;
            }

            int startingRow = row;

            // Set Fields for current row
            foreach ((TortenexBasePageField pageField, FrameworkElement label, FrameworkElement control) in _fieldComponents)
            {
                // Entries with a null field take no slot. Others fill a column from startingRow
                // down to totalRows, then wrap to the top of the next column.
                if(pageField != null)
                {
                    // next row
                    if (row >= totalRows)
                    {
                        col++;
                        row = startingRow;
                    }

                    if (MedicalInqSection.IsDeliveryMethodFieldControl(pageField))
                    {
                        // The placeholder already holds one slot, so n stacked detail fields push
                        // row and totalRows down by n-1. Example: 3 fields at row 1 occupy rows 1
                        // to 3, and the next entry lands in row 4.
                        int numerRendered = OrganizeDeliveryMethodDetailFields(row, col);
                        if (numerRendered > 1)
                        {
                            row += numerRendered - 1;
                            totalRows += numerRendered - 1;
                        }
                    }
                    else 
                    {
                        OrganizeFieldComponent(pageField, label, control, row, col);
                    }
                    row++;
                }
            }

            // Assign Rows for each current row
            SetupRowDefinitions(totalRows);
        }

        /// <summary>
        /// Places each detail entry that has a page field in successive rows from currentRow, in
        /// the same column, and returns how many it placed. With none, the placeholder row stays
        /// empty.
        /// </summary>
        private int OrganizeDeliveryMethodDetailFields(int currentRow, int currentColumn)
        {
            int numFieldsRendered = 0;

            foreach ((TortenexBasePageField pageField, FrameworkElement label, FrameworkElement control) in _deliveryMethodDetailCompnents)
            {
                if (pageField != null)
                {
                    OrganizeFieldComponent(pageField, label, control, currentRow + numFieldsRendered, currentColumn);
                    numFieldsRendered++;
                }
            }

            return numFieldsRendered;
        }

        /// <summary>
        /// The label goes in grid row currentRow*2 and the control in currentRow*2+1, both in
        /// column currentColumn*2; a SpanLabelAndControl label covers both rows.
        /// </summary>
        private void OrganizeFieldComponent(TortenexBasePageField pageField, FrameworkElement label, FrameworkElement control, int currentRow, int currentColumn)
        {
            if (label != null)
            {
                Grid.SetRow(label, currentRow * 2);
                Grid.SetColumn(label, currentColumn * 2);
                if (pageField.SpanLabelAndControl)
                {
                    Grid.SetRowSpan(label, 2);
                }
            }

            if (control != null)
            {
                Grid.SetRow(control, currentRow * 2 + 1);
                Grid.SetColumn(control, currentColumn * 2);
            }
        }
    }
}
