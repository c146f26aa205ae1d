/*
 * Enums for event filter kinds, timeline sort order, status indicator levels and event action sync
 * outcomes, plus IEventsTimelineObject, a timeline entry that can be filtered by its flags and ids
 * and searched by text.
 */
using System.Collections.Generic;

namespace SeltaVo.ViewModel.EM;

public enum EMFilterType
{
    Date,
    Status,
    ObjectType,
    Speaker,
    Account,
    Product
}

public enum EMTimelineSortType
{
    Upcoming,
    Past
}

public enum EMStatusIndicator
{
    Neutral,
    Success,
    Caution,
    Critical
}

public enum EventActionSyncResult
{
    Cancelled,
    HasErrors,
    Success
}

public interface IEventsTimelineObject
{
    bool isPast { get; }
    bool userIsAttending { get; }
    public bool userIsHost { get; }
    public bool userIsOwner { get; }
    public string objectTypeId { get; }
    public string accountId { get; }
    /// <summary>
    /// Speakers are held as a set of ids, so each speaker id appears at most once.
    /// </summary>
    public HashSet<string> speakerIds { get; }
    SeltaVo.Model.EM.IEMEventObjectResponding emEvent { get; }
    string statusValue { get; }
    string formattedStartDate { get; }
    string formattedEndDate { get; }
    public string productId { get; }
    void addAccountName(string accountName);
    /// <summary>
    /// addAccountName and addSpeaker attach names to the entry; a speaker's picklist label arrives
    /// as a position and label pair.
    /// </summary>
    void addSpeaker(string speakerId, string speakerName, (int position, string label) picklistLabel);
    bool search(string text);
    string RowId { get; }
}
