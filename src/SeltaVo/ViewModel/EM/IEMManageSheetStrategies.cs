/*
 * Two strategy contracts tailor a manage sheet. The filter strategy holds filter groups and a
 * toggle, builds a predicate over records and raises FilterChanged. The object strategy loads
 * rows, resolves names, create navigation and row actions, deletes and saves records, and reports
 * changes through RecordsChanged.
 */
using System;
using System.Collections.Generic;
using SeltaVo.Model;
using SeltaVo.Model.EM;
using SeltaVo.View.Controls.EM;

namespace SeltaVo.ViewModel.EM;

public interface IEMManageSheetFilterStrategy
{
    EMRecordFilterGroup[] Groups { get; }

    IEMRecordFilter ToggleFilter { get; }

    bool IsFilterApplied { get; }

    /// <summary>
    /// Returns a Predicate&lt;SObject&gt; that tests each record against the current filters.
    /// </summary>
    Predicate<SObject> GetPredicate();

    void UpdateRecords(IReadOnlyList<SObject> records);

    void Reset();

    event EventHandler FilterChanged;
}

public interface IEMManageSheetObjectStrategy
{
    bool ShowImages { get; }

    bool UseAvatarStyleImage { get; }

    double RowHeight { get; }

    void LoadData(VMEMManageSheet.Row[] rows);

    void ApplyIcons(VMEMManageSheet.Row[] rows);

    string ResolveRecordName(SObject model);

    (Type TargetType, object Parameter)? ResolveCreateNavigation(MEMEvent emEvent);

    object PrepareCreate(MEMEvent emEvent, string objectName, string eventFieldName);

    /// <summary>
    /// Nullable bool, so a strategy can return null to mean true, false or no value at all.
    /// </summary>
    bool? CanCreateOverride();

    (bool IsEditable, bool IsDeleteable)? ResolveRowActions(SObject model);

    object PrepareEditContext(SObject model);

    bool HandlesOpen(SObject model);

    void DeleteRecord(SObject model);

    /// <summary>
    /// Takes a batch of save requests together with the sheet's column field names, and returns a
    /// list of results.
    /// </summary>
    IReadOnlyList<EMManageSheetSaveResult> SaveObjects(IReadOnlyList<EMManageSheetSaveRequest> requests, IReadOnlySet<string> columnFieldNames);

    /// <summary>
    /// RecordsChanged is a settable Action property rather than an event, so the sheet assigns its
    /// handler directly.
    /// </summary>
    Action RecordsChanged { get; set; }

    void CustomizeColumn(VMEMManageSheet.Column column);

    EMRowFlyoutAction[] GetAdditionalRowActions();
}
