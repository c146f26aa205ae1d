/*
 * Shows the call's key messages one line each, rebuilding the list from CallReport.CallKeyMessages
 * on every Refresh and hiding the section when the list comes out empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DynamicData;
using MelneDor.Common.Applications.Models;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.ViewModel.Call;

public class VMAgenticCallKeyMessagesSection : VMAgenticCallSection
{
    public ObservableCollection<string> CallKeyMessages { get; } = [];

    public VMAgenticCallKeyMessagesSection(string title, VMCallReport callReport, VMAgenticCall parentAgenticCall) : base(AgenticCallSectionType.CallKeyMessages, true, title, callReport, parentAgenticCall)
    {
        Refresh();
    }

    public override void Refresh()
    {
        base.Refresh();

        // Clearing first keeps repeated refreshes from doubling the entries.
        CallKeyMessages.Clear();

        var formattedKeyMessages = CallReport.CallKeyMessages.Select(FormatCallKeyMessage);
        CallKeyMessages.AddRange(formattedKeyMessages);

        // Records with a null KeyMessage still add an empty line, so the section stays visible
        // whenever any record exists.
        IsVisible = CallKeyMessages.Any();
    }

    /// <summary>
    /// Joins product and category, name and reaction text with ", ". Example: "PC", "N", "R" gives
    /// "PC, N, R". The presence test reads Reaction but the appended text is ReactionText.
    /// </summary>
    private static string FormatCallKeyMessage(CallKeyMessage callKeyMessage)
    {
        var parts = new List<string>();
        if (callKeyMessage.KeyMessage == null)
        {
            return string.Empty;
        }
        if (callKeyMessage.KeyMessage.HasProducts())
        {
            parts.Add(callKeyMessage.KeyMessage.ProductAndCategory);
        }
        if (!string.IsNullOrEmpty(callKeyMessage.KeyMessage.Name))
        {
            parts.Add(callKeyMessage.KeyMessage.Name);
        }
        if (!string.IsNullOrEmpty(callKeyMessage.Reaction))
        {
            parts.Add(callKeyMessage.ReactionText);
        }
        return string.Join(", ", parts);
    }

}
