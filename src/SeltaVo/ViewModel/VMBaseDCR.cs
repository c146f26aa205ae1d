/*
 * Turns edits on a record view model into data change request objects instead of, or alongside,
 * direct saves. CreateDCRObjects compares each changed VMField with its value before the change
 * and builds one request line per real difference. It wraps those lines in a parent request of
 * type new__v or edit__v, held in DCRTobeSaved. DoSave then writes the record (when it is not new
 * and the object is editable) and the request with its lines inside one locked transaction on a
 * pooled connection; it commits only when every step succeeds and rolls back otherwise. For new
 * records, AddDefaultParameters first turns the remaining Parameters into extra lines, and
 * DCROnlyFields are taken out of DataSvc.SelectFields during the direct save and added back after
 * it.
 */
using Metadata;
using SQLite;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SeltaVo.Database;
using SeltaVo.Messaging;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.View.Linked;
using SeltaVo.Model.Network;
using SeltaVo.ViewModel.Network;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using SeltaVo.Model.CLM;
using SeltaVo.ViewModel.CLM;
using Windows.UI;
using SeltaVo.View;
using SeltaVo.Service.Alert;
using SeltaVo.Localization;
using SeltaVo.Model.FieldValueRestriction;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.ViewModel.FieldValueRestriction;
using SeltaVo.ViewModel.Interfaces;
using Metadata.SeltaVo.Metadata.VaultObject;
using CommonServiceLocator;
using SeltaVo.Metadata.VaultPicklist;
using SeltaVo.ViewModel.Network;

namespace SeltaVo.ViewModel
{
    public abstract class VMBaseDCR : VMBase, IVMBaseDCR
    {
        /// <summary>
        /// Null until CreateDCRObjects decides a request is needed; while it is null, DoSave falls
        /// back to the base save after its early checks.
        /// </summary>
        internal MDataChangeRequest DCRTobeSaved { get; set; }
        /// <summary>
        /// Fallback field definitions keyed by object and then field API name, used by
        /// AddDefaultParameters when metadata returns no definition; e.g. a territory__v parameter
        /// on account__v still yields a line labelled Territory.
        /// </summary>
        private Dictionary<string, Dictionary<string, Field>> _dcrFieldOverride = new()
        {
            {
                "account__v",
                new()
                {
                    {
                        "territory__v",
                        new()
                        {
                            Name = "territory__v",
                            Label = "Territory"
                        }
                    }
                }
            }
        };

        protected VMBaseDCR() : base() {}

        /// <summary>
        /// Reset and recomputed by RunOfflineValidationRules; true once any DCR-typed field differs
        /// from the stored copy of the record.
        /// </summary>
        public bool DCRFieldsValueChanged { get; set; }
        
        public VMDCRNotes DCRSubmitNotes { get; set; }
        /// <summary>
        /// Cleared at the start of each DoSave and returned by ShouldGoBack; set for read-only
        /// record types and for new records.
        /// </summary>
        internal bool DCRGoBack { get; set; }


        /// <summary>
        /// VMFields keys whose lines are shown in notes during edit; they are removed from the
        /// select set while the record is saved directly.
        /// </summary>
        internal HashSet<string> DCROnlyFields { get; } = new HashSet<string>();
        /// <summary>
        /// Returns an empty list when there is no pending request or it has no
        /// data_change_request_lines__vr child; children that are not MDataChangeRequestLine are
        /// skipped.
        /// </summary>
        public List<MDataChangeRequestLine> GetToBeSavedDataChangeRequestLines()
        {
            var toBeSaved = new List<MDataChangeRequestLine>();
            if (DCRTobeSaved != null && DCRTobeSaved.Children.ContainsKey("data_change_request_lines__vr"))
            {
                var allDCRLines = DCRTobeSaved.Children["data_change_request_lines__vr"];
                if (allDCRLines != null)
                {
                    foreach (SObject obj in allDCRLines)
                    {
                        if (obj is MDataChangeRequestLine)
                        {
                            toBeSaved.Add(obj as MDataChangeRequestLine);
                        }
                    }
                }
            }
            return toBeSaved;
        }

        /// <summary>
        /// Returns true without writing anything for read-only record types or during clone
        /// validation; after those checks, photo attachments are saved before any record write.
        /// </summary>
        public override bool DoSave(bool allowAutoSend = true)
        {
            var result = true;
            
            DCRGoBack = false;
            if (RecordTypeManageMode == RTManageMode.ReadOnly)
            {
                // NOT editable, just EXIT!
                DCRGoBack = true;
                return true;
            }
            
            if (InCloneValidation) { return true; }
            
            SavePhotoAttachmentsIfNeeded();
            
            if (DCRTobeSaved == null)
                return base.DoSave(allowAutoSend);
            
            // The lock covers the whole transaction, so the record save and the request save share
            // one connection and commit or roll back together.
            SQLiteConnectionWithLock conn = DbFunc.NewPooledConn;
            using (conn.Lock())
            {
                try
                {
                    conn.BeginTransaction();

                    if (Model.IsNew_vod)
                    {
                        // New records turn their remaining parameters into request lines instead
                        // of being written directly; result stays true until the request save
                        // below.
                        AddDefaultParameters();

                        DCRGoBack = true;
                        // result will be set after t_data_change_request and t_data_change_request_line are saved.
                    }
                    else
                    {
                        // Existing records are written directly only when the object describe
                        // reports them editable; otherwise result stays true and only the request
                        // is saved.
                        if (MetadataProvider.GetDescribeObjectResult(Model.SObjName, null)?.Editable ?? false)
                        {
                            // Just remove DCR-only fields
                            foreach (var field in DCROnlyFields)
                                DataSvc.SelectFields.Remove(field);

                            RemoveSpecialDCROnlyFields();
                            result = DataSvc.Save(Model, RelatedChildrenToSave(), conn);

                            foreach (var field in DCROnlyFields)
                                DataSvc.SelectFields.Add(field);
                        }
                    }

                    // Reached for new records and for existing ones whose direct save succeeded or
                    // was skipped.
                    if (result) // t_account & t_account$xxx are saved.
                    {
                        // The request is saved together with its data_change_request_lines__vr
                        // child, so lines built by CreateDCRObjects or AddDefaultParameters go
                        // into the same transaction.
                        result = DataServiceFactory.GetDCRInstance().Save(DCRTobeSaved, new HashSet<string>() { "data_change_request_lines__vr" }, conn);
                    }

                }
                catch (Exception exception)
                {
                    result = false;
                }
                finally
                {
                    // Auto-send runs only after a successful commit, and only when the caller
                    // allows it.
                    if (result)
                    {
                        conn.Commit();

                        if (allowAutoSend)
                        {
                            AutoSendSave();
                        }
                    }
                    else
                    {
                        conn.Rollback();
                    }
                }
            } // connLock
            
            return result;
        }
        
        internal virtual void InitDCR(MDataChangeRequest dcr)
        {
        }


        /// <summary>
        /// Sets RecordTypeManageMode first, then returns early with no request when the record type
        /// is SpecialAccess or ReadOnly, or when the record is new and the user may create it
        /// directly in EditMode.
        /// </summary>
        internal void CreateDCRObjects()
        {
            RecordTypeManageMode = GetRTManagedMode();

            if (Model.IsNew_vod)
            {
                if (MetadataProvider.CanCreate(Model.SObjName) && RecordTypeManageMode == RTManageMode.EditMode)
                {
                    // no dcr on new if can create
                    return;
                }
                if (RecordTypeManageMode == RTManageMode.SpecialAccess ||
                    RecordTypeManageMode == RTManageMode.ReadOnly)
                {
                    // don't allow to create dcr if RT is managed
                    return;
                }
            }
            else if (RecordTypeManageMode == RTManageMode.SpecialAccess ||
                     RecordTypeManageMode == RTManageMode.ReadOnly)
            {
                // don't allow to create dcr if RT is managed
                return;
            }

            // isOdd alternates only across lines shown in notes, so three such lines get true,
            // false, true.
            bool isOdd = true;
            var dcrLinesToBeSave = new List<SObject>();
            foreach (var id in VMFields)
            {
                var dcrLine = GetDCRLine(id.Value);
                if (dcrLine != null)
                {
                    if (VMState == eObjectState.Edit)
                    {
                        var dcrFieldType = id.Value.DCRFieldTypeDefn;
                        // A line is shown in notes only for a Network or Both field type with a
                        // non-empty id; those fields also join DCROnlyFields.
                        dcrLine.IncludeInNotes = (dcrFieldType.DCRFieldType == DCRFieldType.Network ||
                                                  dcrFieldType.DCRFieldType == DCRFieldType.Both) &&
                                                 dcrFieldType.id != string.Empty;
                        if (dcrLine.IncludeInNotes)
                        {
                            dcrLine.HasPending = HasPendingDRC(id.Value.DescribeControl.DescribeField.DefnField.Name);
                            dcrLine.IsOdd = isOdd;
                            isOdd = !isOdd;
                            DCROnlyFields.Add(id.Key);
                        }
                    }
                    dcrLine.SetNewId();
                    dcrLinesToBeSave.Add(dcrLine);
                }
            }

            // A new record always gets a request, even with no lines, because its parameters
            // become lines on save.
            if (dcrLinesToBeSave.Count > 0 || Model.IsNew_vod)
            {
                DCRTobeSaved = new MDataChangeRequest
                {
                    type__v = Model.IsNew_vod ? "new__v" : "edit__v",
                };
                DCRTobeSaved.SetNewId();

                InitDCR(DCRTobeSaved);

                // The lines are attached after InitDCR, so an override of InitDCR sees the request
                // without them.
                DCRTobeSaved.Children["data_change_request_lines__vr"] = dcrLinesToBeSave;
                // Notes are prepared for new records, or when at least one line is shown in notes;
                // AddParametersForNonDCRsFieldsBeforeSave depends on this.
                if (Model.IsNew_vod || DCROnlyFields.Count > 0)
                {
                    DCRSubmitNotes = ServiceLocator.Current.GetInstance<VMDCRNotes>();  
                    DCRSubmitNotes.Initialize(this);
                }
            }
        }

        public virtual bool HasPendingDRC(string field)
        {
            return false;
        }

        /// <summary>
        /// Called from DoSave for new records. Each non-null parameter that has no existing line
        /// becomes a line with an empty old value; the field definition is looked up in metadata
        /// first and then in _dcrFieldOverride.
        /// </summary>
        protected override void AddDefaultParameters()
        {
            base.AddDefaultParameters();
            
            var dcrLines = DCRTobeSaved.Children["data_change_request_lines__vr"]; 
            using (var enumerator = Parameters.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var item = enumerator.Current;
                    if (item.Value != null && dcrLines.FirstOrDefault(x => (x as MDataChangeRequestLine).field_api_name__v == item.Key) == null)
                    {
                        // A reference field passes when its target object can be created or its
                        // string value is at most 18 characters long; a field without ReferenceTo
                        // always passes.
                        Field field = MetadataProvider.GetFieldDefn(Model.SObjName, item.Key);
                        Dictionary<string, Field> objectOverrides;
                        if (field != null || _dcrFieldOverride.TryGetValue(Model.SObjName, out objectOverrides) 
                                          && objectOverrides.TryGetValue(item.Key, out field))
                        {
                            // 1. target obj could write (if this field is reference field)
                            if (String.IsNullOrEmpty(field.ReferenceTo) || (item.Value as string).Length <= 18 || MetadataProvider.CanCreate(field.ReferenceTo))
                            {
                                // 2. if field is "license_expiration_date__v" and is default value, ignore them.
                                if ("address__v" == Model.SObjName && "license_expiration_date__v" == field.Name)
                                {
                                    // For address__v, a license_expiration_date__v value that
                                    // equals the field default is skipped, so an untouched default
                                    // creates no line.
                                    var defaultValue = Model.GetFieldDefaultValue(field, false);
                                    if (defaultValue != null && defaultValue.Equals(item.Value) || defaultValue == null && item.Value == null) // Default value and Init value are similar the same once opening edit page. 
                                        continue;
                                }

                                // The stored new value is formatted with the invariant culture,
                                // and the localized copy uses the current UI culture.
                                var dcrLine = new MDataChangeRequestLine
                                {
                                    IsNew_vod = true,
                                    field_api_name__v = field.Name,
                                    field_name__v = field.Label,
                                    new_value__v = ValueFormatterAPI.ValueToString(item.Value, field, CultureInfo.InvariantCulture, true),
                                    old_value__v = string.Empty,
                                    new_localized_value__v = ValueFormatterAPI.ValueToFormatString(item.Value, field, LocalizationUtils.Culture),
                                };
                                dcrLine.SetNewId();

                                dcrLines.Add(dcrLine);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fields already carried by a pending request line are dropped from the base result, so
        /// they are not treated as direct changes.
        /// </summary>
        protected override HashSet<Field> GetChangedFields(bool checkForRequired = true)
        {
            var changedFields = base.GetChangedFields(checkForRequired);
            var dcrLineApiNames = GetToBeSavedDataChangeRequestLines().Select(x => x.field_api_name__v).ToList();
            return changedFields.Where(x => !dcrLineApiNames.Contains(x.Name)).ToHashSet();
        }

        protected virtual void RemoveSpecialDCROnlyFields() { }

        /// <summary>
        /// Only account__v, address__v and child_account__v are compared. The stored record is
        /// reloaded with just the DCR-typed fields, the first difference sets the flag, and the
        /// base rules run in every case.
        /// </summary>
        public override bool RunOfflineValidationRules(bool usePageLayout = false)
        {
            DCRFieldsValueChanged = false;
            if (VMFields != null && Model != null)
            {
                if (Model.SObjName == "account__v" ||
                    Model.SObjName == "address__v" ||
                    Model.SObjName == "child_account__v")
                {
                    var changableFields = VMFields.Where(x => x.Value != null && x.Value.DCRFieldTypeDefn != null).Select(x => GetModelFieldName(x.Value)).ToList();
                    if (changableFields != null && changableFields.Count > 0)
                    {
                        var originalModel = DataServiceUtils.GetObjectFromId(Model.SObjName, Model.id, changableFields);
                        if (originalModel != null)
                        {
                            foreach (var field in changableFields)
                            {
                                object originValue = originalModel.GetValue(field);
                                object curValue = Model.GetValue(field);

                                // 值不相等
                                if ((originValue != null && !originValue.Equals(curValue)) || (originValue == null && curValue != null))
                                {
                                    DCRFieldsValueChanged = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            return base.RunOfflineValidationRules(usePageLayout);
        }

        /// <summary>
        /// Does nothing unless notes were prepared; otherwise it copies the current value of each
        /// changed non-DCR field into Parameters.
        /// </summary>
        public void AddParametersForNonDCRsFieldsBeforeSave(bool checkForRequired = true)
        {
            if (DCRSubmitNotes == null) { return; }
            var changedFields = GetChangedFields(checkForRequired);
            foreach (var field in changedFields)
            {
                Parameters[field.Name] = Model.GetValue(field.Name);
            }
        }

        protected override bool ShouldGoBack() => DCRGoBack;

        /// <summary>
        /// Returns null for a field with no DCR type or one flagged to create no line, for formula
        /// or rollup fields, for unchanged fields, and when the old and new values format to the
        /// same invariant string; e.g. a field edited and then set back to its old value yields no
        /// line.
        /// </summary>
        private MDataChangeRequestLine GetDCRLine(VMField vmField)
        {

            if (vmField.DCRFieldTypeDefn == null || vmField.DCRFieldTypeDefn.NotCreateDCRLine) { return null; }
            
            var field = vmField.DescribeControl.DescribeField.DefnField;
            if (field.FormulaField || field.Rollup) { return null; }
            if (!vmField.IsChanged) { return null; }
            object value = Model.GetValue(field.Name);
            
            string newValue = ValueFormatterAPI.ValueToString(value, field, CultureInfo.InvariantCulture, true);
            string oldValue = ValueFormatterAPI.ValueToString(vmField.BeforeChangeValue, field, CultureInfo.InvariantCulture, true);
            if ((newValue != null && newValue.Equals(oldValue))
                || (newValue == null && oldValue == null))
            {
                return null;
            }

            return new MDataChangeRequestLine
            {
                IsNew_vod = true,
                field_api_name__v = field.Name,
                field_name__v = field.Label,
                new_value__v = newValue,
                old_value__v = oldValue, 
                old_localized_value__v = ValueFormatterAPI.ValueToFormatString(vmField.BeforeChangeValue, field, LocalizationUtils.Culture),
                new_localized_value__v = ValueFormatterAPI.ValueToFormatString(value, field, LocalizationUtils.Culture)
            };
        }
    }
}
