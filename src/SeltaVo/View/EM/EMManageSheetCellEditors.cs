using System.Xml.Linq;

using global::Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.View.EM;

/// <summary>
/// Static helpers that emit editor cells as XAML element trees. Every binding indexes
/// Cells[cellIndex] on the row's data context, so cellIndex must match the row view model's cell
/// order.
/// </summary>
public static class EMManageSheetCellEditors
{
    private static readonly XNamespace presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
    private static readonly XNamespace xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
    private static readonly XNamespace controls = "using:SeltaVo.View.Controls";
    private static readonly XNamespace conv = "using:SeltaVo.View.Converter";
    private static readonly XNamespace multiSelect = "using:SeltaVo.View.Controls.MultiSelectComboBox";

    // Cell padding shared by the editors and the read-only text.
    private const string CellMargin = "13,0,11,0";

    // The primary column's controls start at the cell edge; the right margin
    // still matches every other column.
    private const string PrimaryCellMargin = "0,0,11,0";

    // Inset between the layout cell and the row-status background panel.
    private const string RowErrorInset = "0,2,0,2";

    /// Builds the editor control for a field's type.
    private static XElement CreateEditorControl(Field field, int cellIndex)
    {
        if (field == null)
            return null;

        switch (field.Type)
        {
            case FieldType.Number: return CreateNumericEditor(field, cellIndex);
            case FieldType.Boolean: return CreateBooleanEditor(field, cellIndex);
            case FieldType.Picklist:
                return field.Multivalue ? CreateMultiPicklistEditor(cellIndex) : CreatePicklistEditor(cellIndex);
            default:
                // Time-only fields take the time entry mode whatever their underlying type, so
                // this check runs before the Date and DateTime cases.
                if (field.IsTimeOnly) return CreateDateEditor(field, cellIndex, "TimeOnly");
                switch (field.Type)
                {
                    case FieldType.Date: return CreateDateEditor(field, cellIndex, "DateOnly");
                    case FieldType.DateTime: return CreateDateEditor(field, cellIndex, "DateAndTime");
                    case FieldType.String: return CreateTextEditor(cellIndex);
                    // Unknown field types get no editor, and CreateEditorCell then returns null
                    // for the whole cell.
                    default: return null;
                }
        }
    }
    /// <summary>
    /// Builds a full editor cell — the type-appropriate editor plus its
    /// dirty-cell highlight and row-error background.
    /// </summary>
    public static XElement CreateEditorCell(Field field, int cellIndex, bool isPrimaryColumn)
    {
        var editor = CreateEditorControl(field, cellIndex);
        // A null editor (null field or unsupported type) yields no cell rather than an empty
        // wrapper.
        return editor == null ? null : BuildEditorCell(editor, cellIndex, isPrimaryColumn);
    }
    private static XElement CreateTextEditor(int cellIndex)
    {
        return new XElement(controls + "TortenexTextBox",
            ValueBinding(cellIndex, "Text"),
            CommonAttributes(cellIndex));
    }
    private static XElement CreateNumericEditor(Field field, int cellIndex)
    {
        var editor = new XElement(controls + "NumericControl",
            ValueBinding(cellIndex, "Value", "ObjectToDecimalConverter"),
            CommonAttributes(cellIndex));

        // Currency takes precedence when a field is flagged both currency and percent.
        if (field.IsCurrency)
            editor.Add(new XAttribute("NumericControlTextFormatting", "Currency"));
        else if (field.IsPercent)
            editor.Add(new XAttribute("NumericControlTextFormatting", "Percent"));

        return editor;
    }
    private static XElement CreateDateEditor(Field field, int cellIndex, string entryMode)
    {
        return new XElement(controls + "TortenexDateTimePicker",
            ValueBinding(cellIndex, "Date"),
            CommonAttributes(cellIndex),
            new XAttribute("DateTimeEntryMode", entryMode),
            new XAttribute("AllowClear", field.Nillable)); // clearable when nillable
    }
    private static XElement CreatePicklistEditor(int cellIndex)
    {
        return new XElement(presentation + "ComboBox",
            new XAttribute("BorderBrush", "{ThemeResource ControlElevationBorderBrush}"), // Default ones are shadowed with a background for some reason.
            new XAttribute("DisplayMemberPath", "Label"),
            new XAttribute("SelectedValuePath", "Value"),
            new XAttribute("ItemsSource", $"{{Binding Cells[{cellIndex}].PicklistItems}}"),
            new XAttribute("SelectedValue", $"{{Binding Cells[{cellIndex}].PicklistValue, Mode=TwoWay}}"),
            CommonAttributes(cellIndex));
    }
    private static XElement CreateMultiPicklistEditor(int cellIndex)
    {
        return new XElement(multiSelect + "MultiSelectComboBox",
            new XAttribute("DisplayMemberPath", "Label"),
            new XAttribute("MultiSelectComboBoxSource", $"{{Binding Cells[{cellIndex}].PicklistItems}}"),
            new XAttribute("SelectedItems", $"{{Binding Cells[{cellIndex}].SelectedPicklistItems, Mode=TwoWay}}"),
            CommonAttributes(cellIndex));
    }
    private static XElement CreateBooleanEditor(Field field, int cellIndex)
    {
        // A standard checkbox, or a yes/no control.
        return field.CheckBox
            ? new XElement(presentation + "CheckBox",
                ValueBinding(cellIndex, "IsChecked"),
                CommonAttributes(cellIndex))
            : new XElement(controls + "YesNoCheckBox",
                ValueBinding(cellIndex, "IsChecked"),
                CommonAttributes(cellIndex));
    }
    private static XAttribute ValueBinding(int cellIndex, string property, string converter = null)
    {
        // Escaped braces: "{{" emits a literal "{", so cell 3 with converter X gives {Binding
        // Cells[3].Value, Mode=TwoWay, Converter={StaticResource X}}.
        return converter == null
            ? new XAttribute(property, $"{{Binding Cells[{cellIndex}].Value, Mode=TwoWay}}")
            : new XAttribute(property, $"{{Binding Cells[{cellIndex}].Value, Mode=TwoWay, Converter={{StaticResource {converter}}}}}");
    }
    /// <summary>
    /// The returned array is flattened into the element's attributes by the XElement constructor.
    /// Visibility is the inverse of the read-only text's, so exactly one of editor and text shows.
    /// </summary>
    private static object[] CommonAttributes(int cellIndex)
    {
        return new object[]
        {
            new XAttribute("HorizontalAlignment", "Stretch"),
            new XAttribute("VerticalAlignment", "Center"),
            new XAttribute("Margin", CellMargin),
            (new XAttribute("Visibility", $"{{Binding Cells[{cellIndex}].IsReadOnly, Converter={{StaticResource InvertedBooleanToVisibilityConverter}}}}")),
        };
    }

    /// The row error highlight, set as the enclosing Grid's background.
    private static XElement[] CreateRowErrorBackground() => new[]
    {
        new XElement(presentation + "Grid.Resources",
            new XElement(conv + "BooleanToBrushConverter",
                new XAttribute(xaml + "Key", "RowErrorBackground"),
                new XAttribute("TrueValue", "{ThemeResource SystemFillColorCriticalBackgroundBrush}"),
                new XAttribute("FalseValue", "Transparent"))),
        new XElement(presentation + "Grid.Background",
            new XElement(presentation + "Binding",
                new XAttribute("Path", "HasError"),
                new XAttribute("Converter", "{StaticResource RowErrorBackground}"))),
    };

    /// A full-cell dirty-edit background for the cell at cellIndex. Decorative
    /// only; the cell's own control stays touchable.
    private static XElement CreateDirtyCellBackground(int cellIndex)
    {
        // Declared before the editor in BuildEditorCell, so it renders underneath and does not
        // cover the control.
        return new XElement(presentation + "Border",
            new XAttribute("HorizontalAlignment", "Stretch"),
            new XAttribute("VerticalAlignment", "Stretch"),
            new XElement(presentation + "Border.Resources",
                new XElement(conv + "BooleanToBrushConverter",
                    new XAttribute(xaml + "Key", "DirtyCellBackground"),
                    new XAttribute("TrueValue", "{ThemeResource SystemFillColorCautionBackgroundBrush}"),
                    new XAttribute("FalseValue", "Transparent"))),
            new XElement(presentation + "Border.Background",
                new XElement(presentation + "Binding",
                    new XAttribute("Path", $"Cells[{cellIndex}].IsDirty"),
                    new XAttribute("Converter", "{StaticResource DirtyCellBackground}"))));
    }

    /// <summary>
    /// Wraps an editor control in a cell Grid with the shared dirty-cell
    /// (cell-level) and row-error (row-level) highlights. Read-only cells swap
    /// the editor for a plain text rendering.
    ///
    /// The row-error highlight is inset (Margin="0,2,0,2") so it reads as a box
    /// around each cell rather than a stripe spanning the whole row height. The
    /// primary column has no row-error highlight.
    /// </summary>
    private static XElement BuildEditorCell(XElement editor, int cellIndex, bool isPrimaryColumn)
    {
        // Plain text shown instead of the editor when the cell is read-only.
        var readerText = new XElement(presentation + "TextBlock",
            new XAttribute("Text", $"{{Binding [{cellIndex}]}}"),
            new XAttribute("VerticalAlignment", "Center"),
            new XAttribute("FontSize", "14"),
            new XAttribute("TextTrimming", "CharacterEllipsis"),
            new XAttribute("Margin", CellMargin),
            new XAttribute("Visibility", $"{{Binding Cells[{cellIndex}].IsReadOnly, Converter={{StaticResource BooleanToVisibilityConverter}}}}"));

        // The primary column replaces the shared margin with PrimaryCellMargin on both editor and
        // text, and omits the inset and row-error background.
        if (isPrimaryColumn)
        {
            // SetAttributeValue overwrites the Margin already added by CommonAttributes instead of
            // adding a duplicate attribute, which XElement would reject.
            editor.SetAttributeValue("Margin", PrimaryCellMargin);
            readerText.SetAttributeValue("Margin", PrimaryCellMargin);
            return new XElement(presentation + "Grid",
                CreateDirtyCellBackground(cellIndex),
                editor,
                readerText);
        }

        // The row-error resources and background are property elements of this Grid, so they must
        // come before its child content.
        return new XElement(presentation + "Grid",
            new XAttribute("Margin", RowErrorInset),
            CreateRowErrorBackground(),
            CreateDirtyCellBackground(cellIndex),
            editor,
            readerText);
    }
}
