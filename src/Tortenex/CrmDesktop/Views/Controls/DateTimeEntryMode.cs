namespace Tortenex.CrmDesktop.Views.Controls;

/// <summary>
/// What part of a date and time an entry or display shows (see DateTimeToStringConverter). The callers name the
/// same three modes in more than one way; the second group gives those names the value of the mode they mean.
/// </summary>
public enum DateTimeEntryMode
{
    DateOnly,
    TimeOnly,
    DateAndTime,

    Date = DateOnly,
    Day = DateOnly,
    Time = TimeOnly,
    DateTime = DateAndTime,
    Minute = DateAndTime
}
