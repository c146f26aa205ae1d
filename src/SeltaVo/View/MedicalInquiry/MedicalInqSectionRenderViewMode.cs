/*
 * Lays out the Medical Inquiry section in view mode. Each logical row is one grid row, holding
 * label and control side by side in the columns returned by GetLabelColumnIndex and
 * GetControlColumnIndex, with a separator line drawn for each placed cell. RenderField separates
 * the delivery detail fields from the main list, and OrganizeFields stacks them at the
 * delivery_method_field_control__v placeholder. It uses the same column-by-column fill and row
 * growth as the edit-mode layout, but with single grid rows.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.View.Metadata.MedicalInquiry;

namespace SeltaVo.View.MedicalInquiry
{
    internal class MedicalInqSectionRenderViewMode : TortenexSectionRenderViewMode
    {
        private readonly MedicalInqSection _medicalInqSection;
        /// <summary>
        /// Detail entries removed from _fieldComponents, kept in render order for stacking at the
        /// placeholder.
        /// </summary>
        private readonly List<(TortenexBasePageField PageField, FrameworkElement Label, FrameworkElement Control)> _deliveryMethodDetailCompnents = [];

        public MedicalInqSectionRenderViewMode(MedicalInqSection medicalInqSection)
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
                // Placeholder entry with no elements; it marks where the detail fields will be
                // stacked.
                _fieldComponents.Add((pageField, null, null));
                return;
            }

            base.RenderField(pageField, label, control);

            // remove the delivery detail field from the main list and place them in a seperate list to arrange on the following line
            if (_medicalInqSection.IsDeliveryMethodDetailField(pageField))
            {
                (TortenexBasePageField curPageField, FrameworkElement curLabel, FrameworkElement curControl) = _fieldComponents.LastOrDefault();

                // Moves the last _fieldComponents entry, taken as this field's entry, unless the
                // list was empty and LastOrDefault returned the all-null default.
                if (curPageField != null || curLabel != null || curControl != null)
                {
                    _deliveryMethodDetailCompnents.Add((curPageField, curLabel, curControl));
                    _fieldComponents.RemoveAt(_fieldComponents.Count - 1);
                }
            }
        }

        internal override void OrganizeFields()
        {
            // Layout columns default to two when the section does not supply a positive count.
            int columns = 2;

            if (Parent.DescribeSection.DescrSection is global::Metadata.SeltaVo.Metadata.VaultLayout.DescribeLayoutDetailSection layoutSection && layoutSection.Columns > 0)
            {
                columns = layoutSection.Columns;
            }
            // The row count is entries plus span controls times columns, divided by columns and
            // rounded up. For 4 entries, no span control and 3 columns, that gives 2 rows.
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
                // Each span control gets one grid row across all columns.
                Grid.SetRow(spanColumnControl, row);
                Grid.SetColumnSpan(spanColumnControl, Parent.section.ColumnDefinitions.Count);
                row++;
            }

            int startingRow = row;
            // Set Fields for current row
            foreach ((TortenexBasePageField pageField, FrameworkElement label, FrameworkElement control) in _fieldComponents)
            {
                // Entries with a null field take no slot. When a column reaches totalRows, the
                // next entry wraps to startingRow of the following column.
                if (pageField != null)
                {
                    // next row
                    if (row >= totalRows)
                    {
                        col++;
                        row = startingRow;
                    }

                    if (MedicalInqSection.IsDeliveryMethodFieldControl(pageField))
                    {
                        // Stacked detail fields extend the column: n fields advance row and
                        // totalRows by n-1 beyond the placeholder's own slot.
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
        /// Places each detail entry that has a page field one row below the previous one and
        /// returns how many were placed.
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
        /// Label and control share currentRow. A SpanLabelAndControl label spans two grid columns,
        /// and each placed element gets a separator line in its cell.
        /// </summary>
        private void OrganizeFieldComponent(TortenexBasePageField pageField, FrameworkElement label, FrameworkElement control, int currentRow, int currentColumn)
        {
            if (label != null)
            {
                int newColumn = GetLabelColumnIndex(currentColumn);
                Grid.SetRow(label, currentRow);
                Grid.SetColumn(label, newColumn);
                if (pageField.SpanLabelAndControl)
                {
                    Grid.SetColumnSpan(label, 2);
                }

                DrawSeparatorLine(Parent.section, currentRow, newColumn);

            }
            if (control != null)
            {
                int newColumn = GetControlColumnIndex(currentColumn);
                Grid.SetRow(control, currentRow);
                Grid.SetColumn(control, newColumn);
                DrawSeparatorLine(Parent.section, currentRow, newColumn);
            }
        }
    }
}
