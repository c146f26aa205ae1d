/*
 * Builds the header text for an agentic call view: a name, a one-line summary of date or time,
 * status and channel, plus location and address. Refresh, run from the constructor, picks the name
 * through a fallback chain and, for child calls, blanks every other field. Field text comes from
 * passing the call report model and a "call2__v.field" path to the value-to-view converter, so the
 * text is formatted the way that converter formats it.
 */
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using DynamicData;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using SeltaVo.ViewModel.Call;
using SeltaVo.ViewModel;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.View.Converter;

namespace SeltaVo.ViewModel.Call;

public class VMAgenticCallHeaderSection : VMAgenticCallSection
{
    // Backing fields for observable properties
    private string _headerName = string.Empty;
    private string _callSummary = string.Empty;
    private string _location = string.Empty;
    private string _address = string.Empty;

    // Helpers for to access metadata
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    // Value to View converter
    private readonly VMValueToViewConverter _converter = new();

    public string HeaderName
    {
        get => _headerName;
        private set => SetProperty(ref _headerName, value);
    }

    public string CallSummary
    {
        get => _callSummary;
        private set => SetProperty(ref _callSummary, value);
    }

    public string Location
    {
        get => _location;
        private set => SetProperty(ref _location, value);
    }

    public string Address
    {
        get => _address;
        private set => SetProperty(ref _address, value);
    }

    public VMAgenticCallHeaderSection(string title, VMCallReport callReport, VMAgenticCall parentAgenticCall) : base(AgenticCallSectionType.CallHeader, false, title, callReport, parentAgenticCall)
    {
        // Fills the properties at construction; callers run Refresh again after the call data
        // changes.
        Refresh();
    }

    public override void Refresh()
    {
        base.Refresh();

        // Each fallback runs only if everything before it gave an empty name: entity display name,
        // account name, event name, then medical event name.
        HeaderName = CallReport.Entity.DisplayName;
        if (string.IsNullOrEmpty(HeaderName))
        {
            HeaderName = CallReport.Account?.FormattedName ?? string.Empty;
        }

        if (string.IsNullOrEmpty(HeaderName))
        {
            HeaderName = GetEventName("em_event__v", "em_event__vr", CallReport.Call.em_event__v);
        }

        if (string.IsNullOrEmpty(HeaderName))
        {
            HeaderName = GetEventName("medical_event__v", "medical_event__vr", CallReport.Call.medical_event__v);
        }

        // A child call shows only its name.
        if (!IsChildCall)
        {
            var dateTime = GetDateTimeText();
            var status = GetFieldText("call2_status__v");
            var channel = GetFieldText("call_channel__v");
            CallSummary = BuildCallSummary(dateTime, status, channel);
            Location = GetFieldText("location_text__v");
            Address = GetFieldText("address__v");
        }
        else
        {
            CallSummary = string.Empty;
            Location = string.Empty;
            Address = string.Empty;
        }
    }

    /// <summary>
    /// Looks first in the call's preloaded references under the relationship name, then fetches the
    /// record by id asking only for name__v; empty when neither finds it.
    /// </summary>
    private string GetEventName(string entityName, string relationshipName, string entityId)
    {
        if (CallReport.Call.References.TryGetValue(relationshipName, out var eventObject))
        {
            return eventObject.Name!;
        }

        eventObject = DataServiceUtils.GetObjectFromId(entityName, entityId, ["name__v"]);
        if (eventObject != null)
        {
            return eventObject.Name!;
        }

        return string.Empty;
    }

    /// <summary>
    /// Without an object type the layout cannot be checked, so the text is empty.
    /// </summary>
    private string GetDateTimeText()
    {
        var objectType = CallReport.Call?.object_type__v;

        if (string.IsNullOrEmpty(objectType))
        {
            return string.Empty;
        }

        // The date-time field wins when it is on the layout for this object type and has a value;
        // the date-only field is the fallback.
        if (_metadataProvider.IsFieldOnLayout("call2__v", objectType, "call_datetime__v") && CallReport.Call?.call_datetime__v != null)
        {
            return GetFieldText("call_datetime__v");
        }
        if (_metadataProvider.IsFieldOnLayout("call2__v", objectType, "call_date__v") && CallReport.Call?.call_date__v != null)
        {
            return GetFieldText("call_date__v");
        }

        return string.Empty;
    }

    private string GetFieldText(string fieldName)
    {
        var fieldNameFull = $"call2__v.{fieldName}";
        // The field path goes in as the converter parameter; a null or non-string result becomes
        // an empty string.
        return _converter.Convert(CallReport.Model, typeof(string), fieldNameFull, null!) as string ?? string.Empty;
    }

    /// <summary>
    /// Empty parts are dropped. Example: date "D", status "S", channel "C" gives "D (S) · C"; with
    /// no date, "(S) · C".
    /// </summary>
    private static string BuildCallSummary(string dateTime, string status, string channel)
    {
        var parts = new List<string>();
        if (!string.IsNullOrEmpty(dateTime))
        {
            parts.Add(dateTime);
        }
        if (!string.IsNullOrEmpty(status))
        {
            parts.Add($"({status})");
        }
        if (!string.IsNullOrEmpty(channel))
        {
            parts.Add($"· {channel}");
        }
        return string.Join(" ", parts);
    }
}
