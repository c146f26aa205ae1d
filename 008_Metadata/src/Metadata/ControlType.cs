namespace Metadata;

/// <summary>
/// Undefined is first, so it is the default value (0).
/// </summary>
public enum ControlType
{
    Undefined,
    YesNoCheckBox,
    Checkbox,
    Editbox,
    Numericbox,
    Combobox,
    LinkLabel,
    HyperLink,
    LongText,
    Calendar,
    Datetime,
    Time,
    Multipicklist,
    Email,
    Compound,
    DisplayNone,
    CaseCalculator,
    EmptySpace,
    SControl,
    VisualforcePage,
    Separator,
    Control,
    Spacer,
    RichText
}
