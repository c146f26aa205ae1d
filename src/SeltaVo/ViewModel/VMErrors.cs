/*
 * Lists the records whose sync failed, as stored in ErrorList_vod, and offers recovery actions for
 * each row. The constructor reads each error row, resolves its record id and display name, and
 * works out which actions apply. GetActionItems decides those actions from the operation, the
 * object type and the record's state, and it runs again when a row's more button opens its flyout.
 * Flyout items bind to the relay commands, whose handlers take the ErrorInfo from the button and
 * call edit, delete, undo, undelete or UnLockEdit. The recovery paths clear pending upload markers
 * in the local SQLite tables, clear the error's transaction data, add the touched object types to
 * the objects-to-refresh option, and drop the row from Errors.
 */
using System;
using System.Net;
using System.Linq;
using System.Data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Tortenex.CrmDesktop.Services.NavigationAndConfirm;
using Tortenex.SELTAVO.MessageCatalog;
using Tortenex.CrmDesktop.Common.Features;

using SeltaVo.Common;
using Tortenex.CrmDesktop.Common.Models;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Error;
using MelneDor.Common;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.Windows.ApplicationModel.Resources;

using Windows.UI.Popups;
using Windows.Foundation;
using Windows.Foundation.Collections;

using SeltaVo.Model;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Sync;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Database;
using SeltaVo.Repository;
using SeltaVo.Metadata;
using SeltaVo.View.Controls;
using SeltaVo.View.Call2;
using SeltaVo.ViewModel.ActionButton;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.ViewModel.CallCommand;
using SeltaVo.ViewModel.KeyMessage;
using SeltaVo.ViewModel.Call;


using SQLite;
using Windows.ApplicationModel;
using SeltaVo.Metadata.ViewModel;
using SeltaVo.Metadata.MetaData;
using Metadata.SeltaVo.Metadata.VaultObject;

using AdaptableMelneDor.UI;
using SeltaVo.View.SignatureControl;
using SeltaVo.ViewModel.Shared;
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml.Media;
using Tortenex.SELTAVO.CrmErrorDescriptionCode;
using Windows.UI.Text;
using Tortenex.CrmDesktop.SynoTor;
using CommonServiceLocator;

using SeltaVo.Metadata.MetaData.Helper;
using SeltaVo.Model.Build;

namespace SeltaVo.ViewModel
{
    public class VMErrors : VMBase
    {
        /// <summary>
        /// Operation names as stored in the Action column of ErrorList_vod. GetActionItems and
        /// OperationDisplayLabel compare against them case-sensitively, and they double as fallback
        /// labels when the message catalog has no entry.
        /// </summary>
        private const string OPERATION_CREATE = "Create";
        private const string OPERATION_UPDATE = "Update";
        private const string OPERATION_DELETE = "Delete";

        /// <summary>
        /// Object types for which GetActionItems turns off Edit, Delete and Undo once the record is
        /// found. A Delete error on these types still gets Undelete, because the operation switch
        /// grants it without looking at the flags.
        /// </summary>
        internal static IList<string> noAppBarButtonsObjectTypes =
            new List<string> { ObjectReferences.ORDER_LINE_OBJECT,
                ObjectReferences.INVENTORY_MONITORING_LINE_OBJECT };

        /// <summary>
        /// Object types that never get an Edit item. Delete, Undo and Undelete are still decided as
        /// for any other type, because no later check sets showEditBtn back to true.
        /// </summary>
        internal static ISet<string> noEditSObjectTypes = new HashSet<string>
        {
            ObjectReferences.DATA_CHANGE_REQUEST,
            ObjectReferences.DATA_CHANGE_REQUEST_LINE,
            ObjectReferences.ATTACHMENT // don't allow edits on attachment__sys
        };
        /// <summary>
        /// Looked up in the message catalog on each read, with Errors as the fallback text.
        /// </summary>
        public string TitleLabel { get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_ERRORS, MessageCatalogConstants.MSG_CAT_TABLET, "Errors"); } }

        private RelayCommand<Button> _moreActionsCommand;
        /// <summary>
        /// Holds the action list for the row whose more button was clicked last. Each click that
        /// carries an ErrorInfo tag replaces it.
        /// </summary>
        private VMActionItems _vmActionFlyout;

        private RelayCommand<Button> _deleteCommand;
        private RelayCommand<Button> _unDeleteCommand;
        private RelayCommand<Button> _unlockEditCommand;
        private RelayCommand<Button> _undoCommand;
        private RelayCommand<Button> _editCommand;

        /// <summary>
        /// Resolved from the service locator when the view model is built, so the container must
        /// already be set up at construction time. Used to map an error's stored id to the current
        /// record id.
        /// </summary>
        private readonly IMetadataDbService _metadataDbService = ServiceLocator.Current.GetInstance<IMetadataDbService>();
        /// <summary>
        /// Semicolon-separated list of object types to refresh. It is read once here, and
        /// updateTortenexOption appends to it and writes it back. If another screen changes the
        /// option while this view model is alive, that change is overwritten on the next write.
        /// </summary>
        private string _objectsToRefresh = TortenexOptions.getVodOption(TortenexOptions.OBJECTSTOREFRESH);

        /// <summary>
        /// Backing list for Errors. sort assigns a new collection here, so any reference taken
        /// before sorting no longer reflects the current list.
        /// </summary>
        private ObservableCollection<ErrorInfo> _errors = new ObservableCollection<ErrorInfo>();

        /// <summary>
        /// Builds the list in one pass over ErrorList_vod, on a pooled connection held under a read
        /// lock for the whole pass. A failure inside the outer try stops reading, but rows already
        /// added stay in the list.
        /// </summary>
        public VMErrors()
        {
            var conn = DbFunc.NewPooledConn;
            // The per-row name lookups below run on the same connection inside this lock.
            using (conn.Lock(false))
            {
                var cmd = conn.CreateCommand();
                // One row per failed operation. id is the error row key, which also serves as the
                // affected record's id until it is resolved below.
                cmd.CommandText = $"Select id, ObjectType, Action, ErrorMessage, ErrorCode from ErrorList_vod";
                
                try
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            string id, objName, errorId, tranType, errMsg, objType;
                            // errorId keeps the ErrorList_vod key for later cleanup, while id may
                            // be replaced by the resolved record id, so the two can differ on the
                            // same ErrorInfo.
                            errorId = id = reader.VGetString(0);
                            objType = reader.VGetString(1);
                            objName = "";
                            tranType = reader.VGetString(2);
                            errMsg = reader.VGetString(3);
                            string errorCode = reader.VGetString(4);
                            
                            // A non-null result that differs from the stored id replaces it. A
                            // null result keeps the stored id, and the name lookup below then
                            // tries that id as it is.
                            string newId = _metadataDbService.DoesObjectExistForError(objType, id);
                            if (newId != null && !newId.Equals(id))
                                id = newId;
                            
                            var sqlCmd = conn.CreateCommand();
                            string t = Field.NAME;
                            // Ids longer than 20 characters may be mobile ids, so when the type
                            // has a mobile_id__v column the lookup also matches that column. A
                            // 36-character id on such a type gives where id = X or mobile_id__v =
                            // X; an 18-character id matches on id only.
                            if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist(objType, ObjectReferences.MOBILEID))
                                sqlCmd.CommandText = $"Select {t} from {objType} where id = '{EscapeSql(id)}' or mobile_id__v = '{EscapeSql(id)}'";
                            else
                                sqlCmd.CommandText = $"Select {t} from {objType} where id = '{EscapeSql(id)}'";

                            try
                            {
                                // If several rows match, the loop keeps the last name read. If
                                // none match, objName stays empty.
                                using (var sqlReader = sqlCmd.ExecuteReader())
                                {
                                    while (sqlReader.Read())
                                        objName = sqlReader.VGetString(0);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed name lookup is only logged. The error row is still
                                // added, with an empty name.
                                SeltaVo.Service.Logger.WriteException("getErrors", ex);
                            }

                            // The stored message is HTML-encoded. It is decoded so that entities
                            // such as &amp; show as plain characters.
                            ErrorInfo info = new ErrorInfo(objName, id, errorId, objType, tranType, WebUtility.HtmlDecode(errMsg), errorCode);

                            // The actions are computed here only to decide whether the row shows a
                            // more button; the flyout computes them again on click. GetActionItems
                            // may also change info.Id and rewrite the ErrorList_vod key.
                            List<ActionItem> actionItems = GetActionItems(info);
                            info.ShowMoreBtn = actionItems.Count > 0;
                            _errors.Add(info);
                        }
                    }
                }
                catch (Exception ex)
                {
                    SeltaVo.Service.Logger.WriteException("getErrors", ex);
                }
            }
        }

        /// <summary>
        /// Columns the sort method can order by. Each one maps to a single ErrorInfo property.
        /// </summary>
        public enum ErrorColumn { OBJECT, ID, TYPE, OPERATION, ERROR }

        /// <summary>
        /// Orders the rows by the chosen column with the default string comparer and replaces the
        /// backing collection. Descending order is the ascending result reversed, and OrderBy is
        /// stable, so tied rows end up in reverse of their earlier order. Example: rows x(B), y(A),
        /// z(B) ascend to y, x, z and descend to z, x, y. An empty list or an undefined enum value
        /// returns the current collection unchanged.
        /// </summary>
        public ObservableCollection<ErrorInfo> sort(ErrorColumn column, bool isAscend)
        {
            if (_errors.Count == 0)
                return _errors;

            IEnumerable<ErrorInfo> list;
            switch (column)
            {
                case ErrorColumn.OBJECT:
                    list = _errors.OrderBy(errorInfo => errorInfo.ObjName);
                    break;
                case ErrorColumn.ID:
                    list = _errors.OrderBy(errorInfo => errorInfo.Id);
                    break;
                case ErrorColumn.TYPE:
                    list = _errors.OrderBy(errorInfo => errorInfo.ObjType);
                    break;
                case ErrorColumn.OPERATION:
                    list = _errors.OrderBy(errorInfo => errorInfo.Operation);
                    break;
                case ErrorColumn.ERROR:
                    list = _errors.OrderBy(errorInfo => errorInfo.ErrorMsg);
                    break;
                default:	// If the column is not assigned, do nothing
                    return _errors;
            }
            if (!isAscend)
                list = list.Reverse();
            // Errors now returns this new collection. Bindings that still hold the old one keep
            // the old order, so callers should use the returned value.
            return _errors = new ObservableCollection<ErrorInfo>(list);
        }

        /// <summary>
        /// Opens the record behind an error in edit mode, with the navigation check skipped. A
        /// contract that is an agreement, and a contract partner whose contract is an agreement,
        /// open the contract view. A call objective opens its parent call when that call exists,
        /// and every other type opens its own view. A contract that is missing or is not an
        /// agreement leads to no navigation.
        /// </summary>
        public void edit(ErrorInfo selected)
        {
            if (selected != null)
            {
                if (ObjectReferences.CONTRACT_OBJECT == selected.ObjType)
                {
                    // Only the object type and the agreement flag are loaded. object_type__v lets
                    // the builder pick the variant of the view model.
                    SObject contractObj = DataServiceUtils.GetObjectFromId(ObjectReferences.CONTRACT_OBJECT, selected.Id, new List<string>() { ObjectReferences.OBJECT_TYPE, Field.AGREEMENT }, null);
                    if (contractObj != null && ((MContract)contractObj).agreement__v)
                    {
                        var additionalInfo = new Dictionary<string, object>();
                        additionalInfo.Add(ContractConstants.CONTRACT_ID_NAME, selected.Id);
                        additionalInfo.Add(ContractConstants.LOAD_EXISTING_CONTRACT_PARAM, true);

                        // indicates this VMContract's created from an error, so that no need to check possession before edit
                        additionalInfo.Add(VMBase.FROM_ERROR_EDIT_MODE, true);
                        // The extra entries tell the built view model to load the existing
                        // contract by its id.
                        VMBase vmClass = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(selected.Id,
                                selected.ObjType, contractObj.object_type__v, eObjectState.Edit_Mode, additionalInfo);
                        vmClass.SkipNavigationCheckFromErrorPage = true;
                        NavigationService.Navigate(selected.ObjType, vmClass);
                    }
                }
                else if (ObjectReferences.CONTRACT_PARTNER_OBJECT == selected.ObjType)
                {
                    SObject contractPartnerObj = DataServiceUtils.GetObjectFromId(ObjectReferences.CONTRACT_PARTNER_OBJECT, selected.Id, new List<string>() { ObjectReferences.MCONTRACT }, null);
                    // A partner without a contract falls through to the plain edit below. If the
                    // partner's contract cannot be loaded, nothing opens.
                    if (!string.IsNullOrEmpty(((MContractPartner)contractPartnerObj).contract__v))
                    {
                        var contractObj = DataServiceUtils.GetObjectFromId(ObjectReferences.CONTRACT_OBJECT, ((MContractPartner)contractPartnerObj).contract__v, new List<string>() { ObjectReferences.OBJECT_TYPE, Field.AGREEMENT }, null);
                        if (contractObj != null)
                        {
                            if (((MContract)contractObj).agreement__v)
                            {
                                var additionalInfo = new Dictionary<string, object>();
                                additionalInfo.Add(ContractConstants.CONTRACT_ID_NAME, contractObj.id);
                                additionalInfo.Add(ContractConstants.LOAD_EXISTING_CONTRACT_PARAM, true);

                                // indicates this VMContract's created from an error, so that no need to check possession before edit
                                additionalInfo.Add(VMBase.FROM_ERROR_EDIT_MODE, true);
                                VMBase vmClass = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(contractObj.id,
                                        ObjectReferences.CONTRACT_OBJECT, contractObj.object_type__v, eObjectState.Edit_Mode, additionalInfo);
                                vmClass.SkipNavigationCheckFromErrorPage = true;
                                NavigationService.Navigate(ObjectReferences.CONTRACT_OBJECT, vmClass);
                            }
                            // Associated Contract is not an agreement. Continue with regular process.
                            else
                            {
                                // This plain path passes no additional info, so
                                // FROM_ERROR_EDIT_MODE is not set here, unlike on the other paths.
                                var vmClass = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(selected.Id,
                                    selected.ObjType, "", eObjectState.Edit_Mode);
                                vmClass.SkipNavigationCheckFromErrorPage = true;
                                NavigationService.Navigate(selected.ObjType, vmClass);
                            }
                        }
                    }
                    // Contract Partner is not associated to any Contracts So continue with regular process
                    else
                    {
                        var vmClass = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(selected.Id,
                                selected.ObjType, "", eObjectState.Edit_Mode);
                        vmClass.SkipNavigationCheckFromErrorPage = true;
                        NavigationService.Navigate(selected.ObjType, vmClass);
                    }

                }
                else if (ObjectReferences.CALL_OBJECTIVE == selected.ObjType)
                {
                    var additionalInfo = new Dictionary<string, object>();
                    additionalInfo.Add(VMBase.FROM_ERROR_EDIT_MODE, true);
                    // The objective itself is loaded only for its call2__v reference.
                    var callObjective = DataServiceUtils.GetObjectFromId(ObjectReferences.CALL_OBJECTIVE, selected.Id, new List<string> { ObjectReferences.CALL2 }, null) as MCallObjective;
                    if (callObjective != null && !string.IsNullOrEmpty(callObjective.call2__v))
                    {
                        // When the parent call loads, its view model opens instead, and the shared
                        // additionalInfo carries FROM_ERROR_EDIT_MODE. The return skips the
                        // fallback below, which runs when the objective has no call or the call
                        // cannot be loaded.
                        var callObj = DataServiceUtils.GetObjectFromId(ObjectReferences.CALLTABLENAME, callObjective.call2__v, new[] { Field.OBJECT_TYPE, Field.ID }, null);
                        if (callObj != null)
                        {
                            var vmClass = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(callObj.id,
                                callObj.SObjName, callObj.object_type__v, eObjectState.Edit_Mode, additionalInfo);
                            vmClass.SkipNavigationCheckFromErrorPage = true;
                            NavigationService.Navigate(callObj.SObjName, vmClass);
                            return;
                        }
                    }
                    // Objective not associate to call
                    var vmClass2 = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(selected.Id,
                            selected.ObjType, "", eObjectState.Edit_Mode, additionalInfo);
                    vmClass2.SkipNavigationCheckFromErrorPage = true;
                    NavigationService.Navigate(selected.ObjType, vmClass2);
                }
                else
                {
                    // Every other type opens its own view model in edit mode, with
                    // FROM_ERROR_EDIT_MODE set.
                    Dictionary<string, object> additionalInfo = new Dictionary<string, object>();
                    additionalInfo.Add(VMBase.FROM_ERROR_EDIT_MODE, true);
                    var vmClass = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(selected.Id,
                            selected.ObjType, "", eObjectState.Edit_Mode, additionalInfo);
                    vmClass.SkipNavigationCheckFromErrorPage = true;
                    NavigationService.Navigate(selected.ObjType, vmClass);
                }
            }
        }

        /// <summary>
        /// Deletes the record behind a Create error and clears the error. It then removes this row
        /// and every other row whose Id is among the ids the delete reported. If the list ends up
        /// empty, the page navigates back.
        /// </summary>
        public void delete(ErrorInfo selected)
        {
            if (selected != null)
            {
                ActivityLog.updateActionLog(OPERATION_DELETE, selected.ObjName, "Delete clicked in errors tab", ActivityLog.logid.CALL_ERROR_DELETE);
                // Loads id, name, mobile id and attachment parent id. Delete fills deletedIds with
                // the ids it reports as removed.
                var sourceObj = DataServiceUtils.GetObjectFromId(selected.ObjType, selected.Id, new HashSet<string>() { Field.ID, Field.NAME, ObjectReferences.MOBILEID, ConstantsAPI.FLD_ATTACHMENT_PARENTID }, null);
                ISet<string> deletedIds = new HashSet<string>();
                DataServiceFactory.GetInstance().Delete(sourceObj, deletedIds);

                // clearError runs before the row leaves the list, and it logs failures instead of
                // throwing, so the row is removed even when clearing fails.
                clearError(selected);
                Errors.Remove(selected);

                // Matching rows are collected first and removed in a second loop, because removing
                // from an ObservableCollection while enumerating it throws
                // InvalidOperationException. Example: if deletedIds holds X and Y, every remaining
                // row whose Id is X or Y goes.
                List<ErrorInfo> removeList = new List<ErrorInfo>();
                foreach (var error in Errors)
                {
                    if (deletedIds.Contains(error.Id))
                        removeList.Add(error);
                }
                foreach (var error in removeList)
                {
                    Errors.Remove(error);
                }
               
                // Only delete navigates back here; undo and undelete leave the page open even when
                // the list becomes empty.
                if (Errors.Count == 0)
                    GoBack.Execute(null);

                RaisePropertyChanged("ErrorsCount"); // to update title count
            }
        }

        /// <summary>
        /// Reverts an Update error locally. It cancels the grouped transactions, clears the error,
        /// drops the record's changed flag and update log entry, and adds the record's type to the
        /// refresh option.
        /// </summary>
        public void undo(ErrorInfo selected)
        {
            if (selected != null)
            {
                ActivityLog.updateActionLog("Undo", selected.ObjName, "Undo clicked in errors tab", ActivityLog.logid.CALL_UNDO_UPDATE);
                // Uses ErrorId, not Id. It runs before clearError, because the grouped
                // transactions are read from this error id and clearError passes the same id to
                // deleteErrorTransactionAndList.
                CancelGroupedTransactions(selected.ErrorId);
                clearError(selected);
                // Id may be the resolved record id that GetActionItems set, rather than the stored
                // one.
                CancelObjectChanges(selected.Id, selected.ObjType);
                updateTortenexOption(selected.ObjType);

                // Errors returns _errors, so this call and undelete's _errors.Remove act on the
                // same collection.
                Errors.Remove(selected);

                RaisePropertyChanged("ErrorsCount"); // to update title count
            }
        }

        /// <summary>
        /// Collects the transactions grouped with an error and cancels the pending upload of every
        /// record they touch. It then adds each distinct object type to the refresh option. Only
        /// ObjectSync and MTransaction entries yield records; other transaction kinds in the groups
        /// are skipped.
        /// </summary>
        private void CancelGroupedTransactions(string errorId)
        {
            var conn = DbFunc.NewPooledConn;
            // The context holds the expense, master-detail, order and call report groups for this
            // error id.
            var transactionContext = ErrorTransactionUtils.BuildErrorTransactionContext(conn, errorId);

            // Transactions from the expense, master-detail and order groups are pooled here; call
            // reports are handled separately below.
            var transactionList = new List<MobileTransaction>();

            foreach (var expense in transactionContext.ExpenseTransactions)
            {
                transactionList.AddRange(expense.Transactions);
            }

            foreach (var masterDetail in transactionContext.MasterDetailTransactions)
            {
                transactionList.AddRange(masterDetail.Transactions);
            }

            foreach (var order in transactionContext.OrderTransactions)
            {
                transactionList.AddRange(order.Transactions);
            }

            var cancelObjects = new List<CancelObject> { };
            // Each kept transaction contributes its type and the id from its Data. A missing id
            // gives null, which CancelPendingUpload skips.
            foreach (var missedTransaction in transactionList)
            {
                if (missedTransaction is SeltaVo.Sync.ObjectSync)
                {
                    var syncTransaction = missedTransaction as SeltaVo.Sync.ObjectSync;
                    cancelObjects.Add(new CancelObject(syncTransaction.SObjectType, syncTransaction.Data.GetValueOrDefault(Field.ID)));
                }
                else if (missedTransaction is SeltaVo.Sync.MTransaction)
                {
                    var mTransaction = missedTransaction as SeltaVo.Sync.MTransaction;
                    cancelObjects.Add(new CancelObject(mTransaction.SObjectType, mTransaction.Data.GetValueOrDefault(Field.ID)));
                }
            }

            // Each call report contributes its call header and every child record, recursively,
            // through GetCallReportObjects.
            foreach (var report in transactionContext.Reports)
            {
                cancelObjects.AddRange(GetCallReportObjects(report));
            }

            // Each record takes its own write lock in CancelPendingUpload. Duplicate entries only
            // repeat the same updates and deletes, so the end state is the same.
            foreach (var (objType, id) in cancelObjects)
            {
                CancelPendingUpload(conn, objType, id);
            }
 
            // Distinct keeps the calls to one per object type. updateTortenexOption would not add
            // a type that is already listed, but each call still writes the option.
            foreach (var objType in cancelObjects.Select(t => t.ObjType).Distinct())
            {
                updateTortenexOption(objType);
            }
        }

        /// <summary>
        /// A positional record, so the loop above can deconstruct each entry into (objType, id).
        /// </summary>
        private record CancelObject(string ObjType, string Id);

        /// <summary>
        /// Flattens a call report into records: the call itself first, then each child list tagged
        /// with its object type, then each sub report in turn. Example: a report with two samples
        /// and one sub report holding one discussion gives 1 + 2 + (1 + 1) = 5 entries.
        /// </summary>
        private List<CancelObject> GetCallReportObjects(CallReport report)
        {
            // Pairs each child data list of the report with the object type its rows belong to. A
            // child list that is not paired here has no records cancelled.
            var reportInfo = new (List<Dictionary<string, string>> defaultData, string objType)[] {
                (report.SampleData, ObjectReferences.CALL2_SAMPLE__V),
                (report.ExpenseData, ObjectReferences.CALL2_EXPENSE__V),
                (report.MultiExpenseData, ObjectReferences.EXPENSE__V),
                (report.DiscussionData, ObjectReferences.CALL2_DISCUSSION__V),
                (report.FollowupTaskData, "call_followup_task__v"),
                (report.SurveyData, "call_clickstream__v"),
                (report.KeyMessageData, ObjectReferences.CALL2_KEY_MESSAGE_OBJECT),
                (report.MedicalDiscussions, ObjectReferences.MEDICAL_DISCUSSION__V),
            };

            // report.Data may be null. The header entry then has a null id, and
            // CancelPendingUpload skips it.
            var cancelObjectList = new List<CancelObject>
            {
                new CancelObject(ObjectReferences.CALLTABLENAME, report.Data?.GetValueOrDefault(Field.ID))
            };

            foreach (var (dataList, objType) in reportInfo)
            {
                foreach (var data in dataList)
                {
                    cancelObjectList.Add(new CancelObject(objType, data.GetValueOrDefault(Field.ID)));
                }
            }

            foreach (var subReport in report.SubHeaderData)
            {
                cancelObjectList.AddRange(GetCallReportObjects(subReport));
            }

            return cancelObjectList;
        }

        /// <summary>
        /// Stops a record from being uploaded. It clears the record's new and changed flags and
        /// removes its entries from the add log, the update log and the deleted objects table. An
        /// empty type or id returns before the lock is taken. The statements run in order under a
        /// write lock; if one fails, the rest are skipped and the exception is logged.
        /// </summary>
        private void CancelPendingUpload(SQLiteConnectionWithLock conn, string objType, string id)
        {
            if (string.IsNullOrEmpty(objType) || string.IsNullOrEmpty(id))
                return;

            using (conn.Lock(true))
            {
                var cmd = conn.CreateCommand();
                try
                {
                    // Same rule as the name lookup: ids over 20 characters also match mobile_id__v
                    // when the type has that column. The two log deletes below match on id only,
                    // while the DeletedObjects delete always matches either column.
                    if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist(objType, ObjectReferences.MOBILEID))
                        cmd.CommandText = $"Update {objType} set IsNew_vod = 'false', IsChanged_vod = 'false' where id = '{EscapeSql(id)}' or mobile_id__v = '{EscapeSql(id)}'";
                    else
                        cmd.CommandText = $"Update {objType} set IsNew_vod = 'false', IsChanged_vod = 'false' where id = '{EscapeSql(id)}'";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = $"Delete from AddLog_vod where id = '{EscapeSql(id)}'";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = $"Delete from UpdateLog_vod where id = '{EscapeSql(id)}'";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = $"Delete from DeletedObjects where id = '{EscapeSql(id)}' or mobile_id__v = '{EscapeSql(id)}'";
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Logger.WriteException("CancelPendingUpload", ex); // DontReport
                }
            }
        }

        /// <summary>
        /// Doubles single quotes for SQL string literals, so it's becomes it''s. Null stays null,
        /// and interpolating null puts nothing between the quotes.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Reverts a Delete error. It cancels the grouped transactions, clears the error, asks the
        /// metadata service to cancel the record's delete, and adds the type to the refresh option.
        /// The row is removed, and the page stays open even when that was the last row.
        /// </summary>
        public void undelete(ErrorInfo selected)
        {
            if (selected != null)
            {
                ActivityLog.updateActionLog("UnDelete", selected.ObjName, "Undelete clicked in errors tab", ActivityLog.logid.CALL_UNDO_DELETE);
                CancelGroupedTransactions(selected.ErrorId);
                clearError(selected);
                // Fetches the service through the locator again instead of using the field. Id
                // here may be the resolved record id.
                ServiceLocator.Current.GetInstance<IMetadataDbService>().CancelDeleteObject(selected.Id);
                updateTortenexOption(selected.ObjType);

                _errors.Remove(selected);

                RaisePropertyChanged("ErrorsCount"); // to update title count
            }
        }

        /// <summary>
        /// Adds the object type to the semicolon list if it is not already there, and writes the
        /// whole list back to the option on every call. Examples: a;b plus c gives a;b;c; a;b plus
        /// b stays a;b; an empty list plus c gives c. The match is exact and case-sensitive.
        /// </summary>
        private void updateTortenexOption(String objectType)
        {
            if (_objectsToRefresh.Length > 0)
            {
                string[] objs = _objectsToRefresh.Split(';');
                if (!objs.Contains(objectType))
                    _objectsToRefresh += ";" + objectType;
            }
            else
                _objectsToRefresh = objectType;

            TortenexOptions.updateVodOption(TortenexOptions.OBJECTSTOREFRESH, _objectsToRefresh);
        }

        /// <summary>
        /// Clears the upload timestamp on the error's transaction objects, deletes the error's
        /// transaction and list by ErrorId, and triggers an automatic send. A null info or an empty
        /// ErrorId does nothing. Any failure is logged and not rethrown, so callers go on to remove
        /// the row.
        /// </summary>
        public void clearError(ErrorInfo info)
        {
            if (info == null || String.IsNullOrEmpty(info.ErrorId))
                return;
            
            try
            {
                var conn = DbFunc.NewPooledConn;
                var transactionContext = ErrorTransactionUtils.BuildErrorTransactionContext(conn, info.ErrorId);
                // ClearUploadTimeStampForTransactionObjects is called on a context whose
                // UploadTimeStamp has already been emptied.
                transactionContext.UploadTimeStamp = string.Empty;
                transactionContext.ClearUploadTimeStampForTransactionObjects(conn);
                MobileTransactionUtils.deleteErrorTransactionAndList(conn, info.ErrorId, null);
                // Runs only when none of the steps above threw.
                RealTimeSyncUtils.TriggerAutoSend();
            }
            catch (Exception ex)
            {
                Logger.WriteException("ClearError", ex); // DontReport
            }
        }

        /// <summary>
        /// Drops the local edits of an existing record: it clears IsChanged_vod and deletes the
        /// record's UpdateLog_vod entry. Unlike CancelPendingUpload, it leaves IsNew_vod,
        /// AddLog_vod and DeletedObjects untouched. An empty id or type returns early. Both
        /// statements run under one write lock, and a failure in the first skips the second.
        /// </summary>
        public void CancelObjectChanges(String id, String objectType)
        {
            if (String.IsNullOrEmpty(objectType) || String.IsNullOrEmpty(id))
                return;

            var conn = DbFunc.NewPooledConn;
            using (conn.Lock(true))
            {
                var cmd = conn.CreateCommand();

                if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist(objectType, ObjectReferences.MOBILEID))
                    cmd.CommandText = $"Update {objectType} set IsChanged_vod = 'false' where id = '{EscapeSql(id)}' or mobile_id__v = '{EscapeSql(id)}'";
                else
                    cmd.CommandText = $"Update {objectType} set IsChanged_vod = 'false' where id = '{EscapeSql(id)}'";

                try
                {
                    cmd.ExecuteNonQuery();

                    cmd.CommandText = $"Delete from UpdateLog_vod where id = '{EscapeSql(id)}'";
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Logger.WriteException("CancelObjectChanges", ex); // DontReport
                }
            }
        }

        /// <summary>
        /// Changes an ErrorList_vod row key from id to newId under a write lock. A failure is only
        /// logged, and no ErrorInfo in memory is changed here.
        /// </summary>
        public void UpdateErrorID(string id, string newId)
        {
            var conn = DbFunc.NewPooledConn;
            using (conn.Lock(true))
            {
                var cmd = conn.CreateCommand();
                cmd.CommandText = $"Update ErrorList_vod"
                    + $" Set id = '{EscapeSql(newId)}'"
                    + $" where id = '{EscapeSql(id)}'";
                try { cmd.ExecuteNonQuery(); }
                catch (Exception ex) { Logger.WriteException("UpdateErrorID", ex); } // DontReport
            }
        }

        #region Property

        /// <summary>
        /// ErrorsCount does not raise a change notice when the collection changes. delete, undo and
        /// undelete raise it themselves after removing rows.
        /// </summary>
        public int ErrorsCount { get { return Errors.Count; } }
        public ObservableCollection<ErrorInfo> Errors { get { return _errors; } }
        #endregion

        /// <summary>
        /// Opens a submitted or signed record in edit mode, passing an empty status field in the
        /// initial values along with FROM_UNLOCK_EDIT_MODE. Orders and inventory monitorings open
        /// their own view. Contracts and partners open the contract view, but only when the
        /// contract is an agreement. Any other type, or a contract that is not an agreement, does
        /// nothing.
        /// </summary>
        internal void UnLockEdit(ErrorInfo selected)
        {
            if (selected != null)
            {
                if (selected.ObjType.Equals(ObjectReferences.INVENTORY_MONITORING) || selected.ObjType.Equals(ObjectReferences.ORDER))
                {
                    // Picks which status field name is blanked for each of the two types.
                    string statusFldName = selected.ObjType.Equals(ObjectReferences.INVENTORY_MONITORING) ?
                        ObjectReferences.INVENTORY_MONITORING_STATUS : ObjectReferences.ORDER_STATUS;

                    var sObjDic = new Dictionary<string, object>();
                    sObjDic.Add(statusFldName, String.Empty);
                    sObjDic.Add(VMBase.FROM_UNLOCK_EDIT_MODE, true);

                    VMBase vmClass = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(selected.Id, selected.ObjType, "", eObjectState.Edit_Mode, sObjDic);
                    vmClass.SkipNavigationCheckFromErrorPage = true;
                    NavigationService.Navigate(selected.ObjType, vmClass);
                }
                else if (selected.ObjType.Equals(ObjectReferences.CONTRACT_OBJECT) ||
                    selected.ObjType.Equals(ObjectReferences.CONTRACT_PARTNER_OBJECT))
                {
                    MContract contractObj = null;
                    if (selected.ObjType.Equals(ObjectReferences.CONTRACT_PARTNER_OBJECT))
                    {
                        MContractPartner contractPartnerObj = DataServiceUtils.GetObjectFromId(ObjectReferences.CONTRACT_PARTNER_OBJECT, selected.Id, new List<string>() { ObjectReferences.MCONTRACT }, null) as MContractPartner;
                        if (!string.IsNullOrEmpty(contractPartnerObj.contract__v))
                            contractObj = DataServiceUtils.GetObjectFromId(ObjectReferences.CONTRACT_OBJECT, contractPartnerObj.contract__v, new List<string>() { ObjectReferences.OBJECT_TYPE, Field.AGREEMENT }, null) as MContract;
                    }
                    else
                        contractObj = DataServiceUtils.GetObjectFromId(ObjectReferences.CONTRACT_OBJECT, selected.Id, new List<string>() { ObjectReferences.OBJECT_TYPE, Field.AGREEMENT }, null) as MContract;

                    if (contractObj != null && contractObj.agreement__v)
                    {
                        var additionalInfo = new Dictionary<string, object>();
                        additionalInfo.Add(ContractConstants.CONTRACT_ID_NAME, contractObj.id);
                        additionalInfo.Add(ContractConstants.LOAD_EXISTING_CONTRACT_PARAM, true);
                        // An empty contract status is passed together with the unlock flag, as the
                        // status field is blanked for orders above.
                        additionalInfo.Add(ContractConstants.CONTRACT_STATUS_FIELD, string.Empty);
                        additionalInfo.Add(VMBase.FROM_UNLOCK_EDIT_MODE, true);

                        VMBase vmClass = ServiceLocator.Current.GetInstance<IViewModelBuilder>().CreateInstance(contractObj.id,
                                ObjectReferences.CONTRACT_OBJECT, contractObj.object_type__v, eObjectState.Edit_Mode, additionalInfo);
                        vmClass.SkipNavigationCheckFromErrorPage = true;
                        NavigationService.Navigate(ObjectReferences.CONTRACT_OBJECT, vmClass);
                    }
                }
            }
        }

        /// <summary>
        /// Created on first read and reused after that, so bindings keep a single command instance.
        /// The other command properties below follow the same pattern.
        /// </summary>
        public RelayCommand<Button> MoreActionsCommand
        {
            get
            {
                return _moreActionsCommand ?? (_moreActionsCommand = new RelayCommand<Button>(OnMoreButtonClicked));
            }
        }
        /// <summary>
        /// Rebuilds the row's actions from the button's Tag and shows them in a flyout to the left
        /// of the button. If the Tag is null or is not an ErrorInfo, VMActionFlyout keeps the list
        /// from the previous click, and that list is shown. An empty action list shows no flyout.
        /// </summary>
        private void OnMoreButtonClicked(Button btn)
        {
            if (btn.Tag != null)
                this.InitVMActionFlyout(btn.Tag);

            if (VMActionFlyout != null && VMActionFlyout.ActionItems != null && VMActionFlyout.ActionItems.Count > 0)
            {
                // A new flyout is built on each click and attached to the button, replacing any
                // flyout attached there before.
                Flyout flyOut = new Flyout() { AreOpenCloseAnimationsEnabled = false };

                // apply custom style for the flyout
                flyOut.FlyoutPresenterStyle = Application.Current.Resources["SunriseDropShadowFlyoutStyle"] as Style;
                flyOut.Placement = FlyoutPlacementMode.Left;
                // set control
                ActionItemListCtrl ctrl = new ActionItemListCtrl()
                {
                    PlacementTargetButton = btn
                };
                // The list control binds to VMActionFlyout and keeps the row button as
                // PlacementTargetButton.
                ctrl.DataContext = VMActionFlyout;
                flyOut.Content = ctrl;
                Flyout.SetAttachedFlyout(btn, flyOut);
                Flyout.ShowAttachedFlyout(btn);
            }
        }

        /// <summary>
        /// Raises a change notice on set, so the list control's DataContext binding picks up the
        /// new list.
        /// </summary>
        public VMActionItems VMActionFlyout
        {
            get
            {
                return this._vmActionFlyout;
            }
            set
            {
                this._vmActionFlyout = value;
                this.RaisePropertyChanged("VMActionFlyout");
            }
        }

        /// <summary>
        /// Only an ErrorInfo argument replaces VMActionFlyout. ActionObject keeps the row alongside
        /// the action list.
        /// </summary>
        private void InitVMActionFlyout(object obj)
        {
            if (null != obj as ErrorInfo)
            {
                var errorItem = obj as ErrorInfo;

                List<ActionItem> actionItems = GetActionItems(errorItem);
                VMActionFlyout = new VMActionItems(this, actionItems)
                {
                    ActionObject = obj
                };
            }
        }

        /// <summary>
        /// Decides which flyout items a row gets. The type checks run only when the record still
        /// resolves, and they set flags. The operation then picks at most one of Delete (Create
        /// errors, when enableCreateUpdateBtn is set), Undo (Update errors, when enableUndoBtn is
        /// set) or Undelete (Delete errors, always). Edit and Unlock and Edit depend only on the
        /// type checks. Items are added in a fixed order: Edit, Delete, Undo, Undelete, Unlock and
        /// Edit.
        /// </summary>
        private List<ActionItem> GetActionItems(ErrorInfo errorItem)
        {
            List<ActionItem> actionList = new List<ActionItem>();

            if (errorItem != null)
            {
                bool isSigned = false, showEditBtn = false, showDeleteBtn = false,  
                    showUndoBtn = false, showUnDeleteBtn = false, showUnlockEdit = false;
                string objectLabel = string.Empty;
                // objectLabel fills the Delete caption. It stays empty when the type has no
                // describe result.
                var describeObject = MetadataProvider.GetDescribeObjectResult(errorItem.ObjType);
                if (!string.IsNullOrEmpty(errorItem.ObjType) && describeObject != null)
                    objectLabel = describeObject.Label;

                // A null result means the record was not found. Every type check is then skipped
                // and Edit is never shown, so the row gets only its operation item, such as Undo
                // for an Update error.
                string newId = _metadataDbService.DoesObjectExistForError(errorItem.ObjType, errorItem.Id);
                string oldId = errorItem.Id;

                // enableCreateUpdateBtn gates only Delete on Create errors, and enableUndoBtn
                // gates only Undo on Update errors. Neither affects the other operations.
                bool enableCreateUpdateBtn = true; // controls the action on create errors, set to false to disable
                bool enableUndoBtn = true; // controls the undo action on update errors

                if (newId != null)
                {
                    // This changes the shared ErrorInfo, so later edit, delete and undo calls on
                    // this row use the resolved id.
                    errorItem.Id = newId; // sets for clear, edit will query for new object

                    // When the id has changed, the ErrorList_vod row keyed by the old id is
                    // rewritten to the new id.
                    if (!newId.Equals(oldId))
                        UpdateErrorID(oldId, newId); // set error message to the newId

                    showEditBtn = !noEditSObjectTypes.Contains(errorItem.ObjType);
                    if (noAppBarButtonsObjectTypes.Contains(errorItem.ObjType))
                    {
                        enableCreateUpdateBtn = false;
                        enableUndoBtn = false;
                        showEditBtn = false;
                    }

                    // Undo is always off for calls. Example: an Update error on an unsigned,
                    // unsubmitted call gets only Edit, and a Create error on a signed call gets
                    // Edit but no Delete.
                    if (errorItem.ObjType.Equals(ObjectReferences.CALLTABLENAME))
                    {
                        enableUndoBtn = false;
                        isSigned = VMCallUtils.isSigned(errorItem.Id);
                        // should disable edit on submitted, denied, or closed both
                        if (VMCallUtils.IsSubmitted(errorItem.Id) ||
                            // Edit edge case: a call that has an invalid values-based picklist for
                            // account__v header will be resolved on a future edit.
                            // Don't allow it while it's still editable.
                            (OPERATION_UPDATE.Equals(errorItem.Operation) && "501V".Equals(errorItem.ErrorCode))
                        )
                        {
                            showEditBtn = false;
                            enableCreateUpdateBtn = false;
                        }
                        if (isSigned)
                        {
                            enableCreateUpdateBtn = false;
                        }
                    }
                    else if (errorItem.ObjType == ObjectReferences.CALL_OBJECTIVE)
                    {
                        // An objective without a call, or one that fails to load, keeps all its
                        // items.
                        var objective = DataServiceUtils.GetObjectFromId(ObjectReferences.CALL_OBJECTIVE, errorItem.Id, new List<string>() { ObjectReferences.CALL2 }, null) as MCallObjective;
                        if (objective != null && !string.IsNullOrEmpty(objective.call2__v))
                        {
                            // only disable if parent Call is submitted
                            if (VMCallUtils.IsSubmitted(objective.call2__v))
                                enableCreateUpdateBtn = false;
                        }
                    }
                    else if (errorItem.ObjType == ObjectReferences.CALL2_EXPENSE_OBJECT)
                    {
                        // Expense, discussion, medical discussion, sample, detail and key message
                        // records lose only Edit when their parent call is submitted; Delete and
                        // Undo stay.
                        var expense = DataServiceUtils.GetObjectFromId(errorItem.ObjType, errorItem.Id, new List<string>() { ObjectReferences.CALL2 }, null) as MCallExpense;
                        if (expense != null && !string.IsNullOrEmpty(expense.call2__v))
                        {
                            if (VMCallUtils.IsSubmitted(expense.call2__v))
                                showEditBtn = false;
                        }
                    }
                    else if (errorItem.ObjType == ObjectReferences.CALL_DISCUSSION)
                    {
                        var disc = DataServiceUtils.GetObjectFromId(errorItem.ObjType, errorItem.Id, new List<string>() { ObjectReferences.CALL2 }, null) as MCallDiscussion;
                        if (disc != null && !string.IsNullOrEmpty(disc.call2__v))
                        {
                            if (VMCallUtils.IsSubmitted(disc.call2__v))
                                showEditBtn = false;
                        }
                    }
                    else if (errorItem.ObjType == ObjectReferences.MEDICAL_DISCUSSION)
                    {
                        // Medical discussions reach their call through interaction__v rather than
                        // call2__v.
                        var disc = DataServiceUtils.GetObjectFromId(errorItem.ObjType, errorItem.Id, new List<string>() { "interaction__v" }, null) as MMedicalDiscussion;
                        if (disc != null && !string.IsNullOrEmpty(disc.interaction__v))
                        {
                            if (VMCallUtils.IsSubmitted(disc.interaction__v))
                                showEditBtn = false;
                        }
                    }
                    else if (errorItem.ObjType == ObjectReferences.CALL_SAMPLE)
                    {
                        var disc = DataServiceUtils.GetObjectFromId(errorItem.ObjType, errorItem.Id, new List<string>() { ObjectReferences.CALL2 }, null) as MCallSample;
                        if (disc != null && !string.IsNullOrEmpty(disc.call2__v))
                        {
                            if (VMCallUtils.IsSubmitted(disc.call2__v))
                                showEditBtn = false;
                        }
                    }
                    else if (errorItem.ObjType == "call2_detail__v")
                    {
                        var disc = DataServiceUtils.GetObjectFromId(errorItem.ObjType, errorItem.Id, new List<string>() { ObjectReferences.CALL2 }, null) as MCallDetail;
                        if (disc != null && !string.IsNullOrEmpty(disc.call2__v))
                        {
                            if (VMCallUtils.IsSubmitted(disc.call2__v))
                                showEditBtn = false;
                        }
                    }
                    else if (errorItem.ObjType == ObjectReferences.CALL2_KEY_MESSAGE_OBJECT)
                    {
                        var disc = DataServiceUtils.GetObjectFromId(errorItem.ObjType, errorItem.Id, new List<string>() { ObjectReferences.CALL2 }, null) as MCallKeyMessage;
                        if (disc != null && !string.IsNullOrEmpty(disc.call2__v))
                        {
                            if (VMCallUtils.IsSubmitted(disc.call2__v))
                                showEditBtn = false;
                        }
                    }
                    else if (errorItem.ObjType.Equals("medical_inquiry__v"))
                    {
                        // A submitted inquiry loses Edit, Undo and Delete. A signed one loses Undo
                        // and Delete but keeps Edit.
                        bool halfSubmit = RepoMedicalInq.IsSubmitted(errorItem.Id);
                        isSigned = RepoMedicalInq.IsSigned(errorItem.Id);
                        if (halfSubmit)
                        {
                            enableUndoBtn = showEditBtn = false;
                            enableCreateUpdateBtn = false;
                        }
                        if (isSigned)
                        {
                            enableCreateUpdateBtn = false;
                            enableUndoBtn = false;
                        }
                    }
                    else if (errorItem.ObjType.Equals(ObjectReferences.MEDICAL_INSIGHT))
                    {
                        // Only Edit is affected. It is hidden when exactly one matching insight
                        // has Submitted status.
                        if (IsSubmittedStatusForMedicalInsight(errorItem.Id))
                            showEditBtn = false;
                    }
                    else if (errorItem.ObjType.Equals(ObjectReferences.MEDICAL_INQUIRY_FULFILLMENT))
                    {
                        // Completed here means the fulfillment reports itself as not editable.
                        // Such a record loses Edit, Undo and Delete.
                        if (IsCompletedStatusForMIF(errorItem.Id))
                        {
                            showEditBtn = enableUndoBtn = enableCreateUpdateBtn = false;
                        }
                    }
                    else if (errorItem.ObjType.Equals(ObjectReferences.INVENTORY_MONITORING) || errorItem.ObjType.Equals(ObjectReferences.ORDER))
                    {
                        // CRM 400563 - Orders and Inventory Monitorings now have a status field
                        string statusFldName = errorItem.ObjType.Equals(ObjectReferences.INVENTORY_MONITORING) ?
                            ObjectReferences.INVENTORY_MONITORING_STATUS : ObjectReferences.ORDER_STATUS;
                        string signatureFldName = Field.SIGNATURE;
                        var outHashset = new HashSet<string>() { statusFldName, signatureFldName};
                        // Loads only the status and signature fields that the checks below need.
                        SObject obj = DataServiceUtils.GetObjectFromId(errorItem.ObjType, errorItem.Id, outHashset, null);

                        // A record that is not editable loses every item, but the status checks
                        // below can turn Undo and Unlock and Edit back on.
                        if (!obj.IsEditable())
                        {
                            enableCreateUpdateBtn = false;
                            showEditBtn = false;
                            enableUndoBtn = false;
                        }

                        object status = obj.GetValue(statusFldName);
                        // Submitted records get Unlock and Edit and Undo back, overriding the
                        // editability check. Example: a submitted order that is not editable, with
                        // an Update error, gets Undo and Unlock and Edit but no Edit.
                        if ((status != null && (status as string).Equals(ObjectStatus.SUBMITTED)))
                        {
                            showUnlockEdit = true;
                            enableUndoBtn = true;
                        }
                        else
                        {
                            // A voided record gets Delete and Undo back even when it is not
                            // editable.
                            if ((status != null && (status as string).Equals(ObjectStatus.VOIDED))) // CRM 544161: Voided order fail with validation message "already exists" when edit error record and manually resubmit error records
                            {
                                enableCreateUpdateBtn = true;
                                enableUndoBtn = true;
                            }
                            else if ((status != null && (status as string).Equals(ObjectStatus.SAVED)))
                            {
                                // Only an MOrder with a non-empty signature__v loses Delete; other
                                // saved records keep it.
                                if(obj is MOrder && (obj as MOrder).signature__v != null && (obj as MOrder).signature__v.Length > 0)
                                    enableCreateUpdateBtn = false; // disable createUpdate for signed orders/inventory_monitorings
                            }
                        }
                    }
                    else if (errorItem.ObjType.Equals(ObjectReferences.CONTRACT_OBJECT))
                    {
                        // Unlike the order branch, this load passes no field list. A contract that
                        // fails to load keeps all its items.
                        var obj = DataServiceUtils.GetObjectFromId(ObjectReferences.CONTRACT_OBJECT, errorItem.Id) as MContract;
                        if (obj != null)
                        {
                            if (!obj.IsEditable())
                            {
                                enableCreateUpdateBtn = false;
                                showEditBtn = false;
                                enableUndoBtn = false;
                            }

                                // Agreements that are submitted or signed get Unlock and Edit and
                                // Undo, whatever their editability.
                                if (obj.agreement__v && (obj.contract_status__v == ObjectStatus.SUBMITTED || obj.contract_status__v == ObjectStatus.SIGNED))
                                {
                                    showUnlockEdit = true;
                                    enableUndoBtn = true;
                                }
                        }
                    }
                    else if (errorItem.ObjType.Equals(ObjectReferences.CONTRACT_PARTNER_OBJECT))
                    {
                        var obj = DataServiceUtils.GetObjectFromId(ObjectReferences.CONTRACT_PARTNER_OBJECT, errorItem.Id) as MContractPartner;
                        if (obj != null)
                        {
                            if (!obj.IsEditable())
                            {
                                enableCreateUpdateBtn = false;
                                showEditBtn = false;
                                enableUndoBtn = false;
                            }

#nullable enable
                            if (!string.IsNullOrEmpty(obj.contract__v))
                            {
                                var objContract = DataServiceUtils.GetObjectFromId(ObjectReferences.CONTRACT_OBJECT, obj.contract__v, new List<string>() { Field.OBJECT_TYPE, Field.AGREEMENT, ContractConstants.CONTRACT_STATUS_FIELD }) as MContract;
                                if (objContract != null)
                                {
                                    // A partner gets Unlock and Edit only when its contract is a
                                    // signed agreement. A submitted agreement does not count here,
                                    // unlike in the contract branch.
                                    if (objContract.agreement__v && objContract.contract_status__v == ObjectStatus.SIGNED)
                                    {
                                        showUnlockEdit = true;
                                        enableUndoBtn = true;
                                    }
                                }
                            }
#nullable disable
                        }
                    }
                    else if(errorItem.ObjType.Equals(ObjectReferences.MEDICAL_EVENT) && errorItem.Operation == OPERATION_CREATE && AnySignedAttendeesAssociatedWithEvent(errorItem.Id))
                    {
                        // A Create error on a medical event with any signed attendee loses Delete.
                        // Because of the && order, the attendee query runs only for Create errors.
                        enableCreateUpdateBtn = false;
                    }
                }

                // Operations other than the three constants add none of these items.
                switch (errorItem.Operation)
                {
                    case OPERATION_DELETE:
                        showUnDeleteBtn = true;
                        break;
                    case OPERATION_CREATE:
                        if (enableCreateUpdateBtn)
                            showDeleteBtn = true;
                        break;
                    case OPERATION_UPDATE:
                        if (enableUndoBtn)
                            showUndoBtn = true;
                        break;
                }

                // Edit
                if (showEditBtn)
                {
                    // Edit binds its parameter to the flyout item button itself, and OnEditAction
                    // reads the ErrorInfo from that button's ActionItem DataContext. The other
                    // items pass the string PlacementTargetButton, and their handlers read the
                    // ErrorInfo from the Tag of the Button they receive.
                    actionList.Add(new ActionItem()
                    {
                        DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_EDIT, MessageCatalogConstants.MSG_CAT_COMMON, "Edit"),
                        CommandPath = nameof(EditCommand),
                        CommandParameterBinding = new Binding()
                        {
                            RelativeSource = new Microsoft.UI.Xaml.Data.RelativeSource() { Mode = RelativeSourceMode.Self }
                        },
                        ActionTag = errorItem,
                        DSButtonStyle = DSButtonStyle.Flyout,
                        DSButtonType = DSButtonType.Default
                    });
                }

                if (showDeleteBtn)
                {
                    // IsRedColor is set on this item only.
                    actionList.Add(new ActionItem()
                    {
                        DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE_OBJECT, MessageCatalogConstants.MSG_CAT_COMMON, "Delete {0}", objectLabel),
                        CommandPath = nameof(DeleteCommand),
                        CommandParameter = "PlacementTargetButton",
                        ActionTag = errorItem,
                        IsRedColor = true,
                        DSButtonStyle = DSButtonStyle.Flyout,
                        DSButtonType = DSButtonType.Default
                    });
                }
                if (showUndoBtn)
                {
                    actionList.Add(new ActionItem()
                    {
                        DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_UNDO, MessageCatalogConstants.MSG_CAT_TABLET, "Undo"),
                        CommandPath = nameof(UndoCommand),
                        CommandParameter = "PlacementTargetButton",
                        ActionTag = errorItem,
                        DSButtonStyle = DSButtonStyle.Flyout,
                        DSButtonType = DSButtonType.Default
                    });
                }
                if (showUnDeleteBtn)
                {
                    actionList.Add(new ActionItem()
                    {
                        DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_UNDELETE, MessageCatalogConstants.MSG_CAT_TABLET, "Undelete"),
                        CommandPath = nameof(UndeleteCommand),
                        CommandParameter = "PlacementTargetButton",
                        ActionTag = errorItem,
                        DSButtonStyle = DSButtonStyle.Flyout,
                        DSButtonType = DSButtonType.Default
                    });
                }

                // Unlock and Edit does not depend on the operation, so it can appear alongside
                // Undo or Undelete.
                if (showUnlockEdit)
                {
                    actionList.Add(new ActionItem()
                    {
                        DisplayName = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_UNLOCK_AND_EDIT, MessageCatalogConstants.MSG_CAT_COMMON, "Unlock and Edit"),
                        CommandPath = nameof(UnlockEditCommand),
                        CommandParameter = "PlacementTargetButton",
                        ActionTag = errorItem,
                        DSButtonStyle = DSButtonStyle.Flyout,
                        DSButtonType = DSButtonType.Default
                    });
                }
            }

            return actionList;
        }

        /// <summary>
        /// Returns true only when exactly one medical insight matches and its status equals the
        /// Submitted value. Zero or several matches give false. A null id becomes empty and is
        /// matched as id = ''.
        /// </summary>
        private bool IsSubmittedStatusForMedicalInsight(string inputId)
        {
            string id = inputId == null ? string.Empty : inputId;

            string whereClause = $"id = '{EscapeSql(id)}'";

            // Example: a 36-character id on a type with mobile_id__v matches either column. If
            // that finds two rows, the result is false.
            if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist(ObjectReferences.MEDICAL_INSIGHT, ObjectReferences.MOBILEID))
                whereClause = $"id = '{EscapeSql(id)}' or mobile_id__v = '{EscapeSql(id)}'";

            var retObs = DataServiceUtils.GetObjectsByQuery(ObjectReferences.MEDICAL_INSIGHT, new List<string>() { Field.MEDICAL_INSIGHT_STATUS }, whereClause);
            if (retObs != null && retObs.Count == 1)
            {
                var mInsight = retObs[0] as MMedicalInsight;
                return (mInsight != null && mInsight.medical_insight_status__v == Field.MEDICAL_INSIGHT_STATUS_VALUES.Submitted());
            }
            return false;
        }

        /// <summary>
        /// Same lookup as the medical insight check, loading status and owner. Exactly one match is
        /// required, and the result is the negation of that record's IsEditable.
        /// </summary>
        private bool IsCompletedStatusForMIF(string inputId)
        {
            string id = inputId == null ? string.Empty : inputId;

            string whereClause = "id = '" + EscapeSql(id) + "'";

            if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist(ObjectReferences.MEDICAL_INQUIRY_FULFILLMENT, ObjectReferences.MOBILEID))
                whereClause = $"id = '{EscapeSql(id)}' or mobile_id__v = '{EscapeSql(id)}'";

            var retObs = DataServiceUtils.GetObjectsByQuery(ObjectReferences.MEDICAL_INQUIRY_FULFILLMENT, new List<string>() { Field.MEDICAL_INQUIRY_FULFILLMENT_STATUS, Field.OWNERID }, whereClause);
            if (retObs != null && retObs.Count == 1)
            {
                var medInqFulfillment = retObs[0] as MMedicalInquiryFulfillment;
                return !medInqFulfillment.IsEditable();
            }
            return false;
        }

        /// <summary>
        /// True when at least one attendee of the event has a non-empty signature. Ids longer than
        /// 18 characters are first resolved as mobile ids to the event id. If that lookup finds
        /// nothing, the given id is used as it is.
        /// </summary>
        private bool AnySignedAttendeesAssociatedWithEvent(string inputId)
        {
            string eventObjId;
            if (inputId != null && inputId.Length > 18)
            {
                //if it is mobileid, get the salesforce id, if that fails will continue with whats sent because 
                //the sql statement is not fustrated.
                eventObjId = DataServiceUtils.GetObjectFromMobileId(ObjectReferences.MEDICAL_EVENT, inputId, new List<string>() { Field.ID })?.id ?? inputId;
            }
            else
            {
                eventObjId = inputId;
            }

            // A null or empty id returns false without running a query.
            if (string.IsNullOrEmpty(eventObjId))
            {
                return false;
            }

            // Attendee rows are matched on the column named by the medical event constant. The
            // signature must be neither empty nor null.
            string whereClause = ObjectReferences.MEDICAL_EVENT + " = '" + EscapeSql(eventObjId) + "'" +
                " AND " + Field.SIGNATURE + " != '' AND " + Field.SIGNATURE + " is not null";

            var retObs = DataServiceUtils.GetObjectsByQuery(ObjectReferences.EVENT_ATTENDEE, new List<string>() { Field.ID }, whereClause);
            if (retObs != null && retObs.Count > 0)
            {
                return true;
            }
            return false;
        }

        #region "Delete Related"
        /// <summary>
        /// Its handler asks for confirmation before anything is deleted.
        /// </summary>
        public RelayCommand<Button> DeleteCommand
        {
            get
            {
                return _deleteCommand ?? (_deleteCommand = new RelayCommand<Button>(OnDeleteAction));
            }
        }
        /// <summary>
        /// Shows a confirm dialog anchored on the button, with Delete and Cancel labels from the
        /// catalog. processDelete is passed as the handler for the dialog.
        /// </summary>
        private async void OnDeleteAction(Button sender)
        {
            await new TortenexWarning(MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_CONFIRM_DELETE,
                        MessageCatalogConstants.MSG_CAT_COMMON, "Are you sure?"),
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE,
                    MessageCatalogConstants.MSG_CAT_COMMON, OPERATION_DELETE),
                MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel"), processDelete).Show(sender);
        }
        /// <summary>
        /// Does nothing unless its sender is a Button whose Tag is an ErrorInfo. In that case it
        /// deletes that error's record.
        /// </summary>
        private void processDelete(object sender, RoutedEventArgs e)
        {
            if (sender is Button)
            {
                var senderTag = (sender as Button).Tag;

                var errInfo = senderTag as ErrorInfo;
                if (errInfo != null)
                {
                    this.delete(errInfo);
                }
            }
        }
        #endregion

        #region "UnDelete Related"
        public RelayCommand<Button> UndeleteCommand
        {
            get
            {
                return _unDeleteCommand ?? (_unDeleteCommand = new RelayCommand<Button>(OnUndeleteAction));
            }
        }
        /// <summary>
        /// A null sender, or a Tag that is not an ErrorInfo, does nothing.
        /// </summary>
        private void OnUndeleteAction(Button sender)
        {
            if (sender != null)
            {
                Button btn = sender;
                var senderTag = sender.Tag;

                var errInfo = senderTag as ErrorInfo;
                if (errInfo != null)
                {
                    this.undelete(errInfo);
                }
            }
        }
        #endregion

        #region "UnlockEdit Related"
        public RelayCommand<Button> UnlockEditCommand
        {
            get
            {
                return _unlockEditCommand ?? (_unlockEditCommand = new RelayCommand<Button>(OnUnlockEditAction));
            }
        }
        /// <summary>
        /// Uses the same Tag lookup as undelete, then calls UnLockEdit.
        /// </summary>
        private void OnUnlockEditAction(Button sender)
        {
            if (sender != null)
            {
                Button btn = sender;
                var senderTag = sender.Tag;
                var errInfo = senderTag as ErrorInfo;
                if (errInfo != null)
                {
                    this.UnLockEdit(errInfo);
                }
            }
        }
        #endregion

        #region "Edit Command Related"
        public RelayCommand<Button> EditCommand
        {
            get
            {
                return _editCommand ?? (_editCommand = new RelayCommand<Button>(OnEditAction));
            }
        }
        /// <summary>
        /// Reads the ErrorInfo from the ActionItem set as the button's DataContext, not from Tag,
        /// to match how the Edit item binds its parameter.
        /// </summary>
        private void OnEditAction(Button sender)
        {
            if (sender is Button)
            {
                var senderDataContext = sender.DataContext;

                var actionItem = senderDataContext as ActionItem;
                if (actionItem != null)
                {
                    var itemTag = actionItem.ActionTag;

                    var errInfo = itemTag as ErrorInfo;
                    if (errInfo != null)
                        this.edit(errInfo);
                }
            }
        }
        #endregion

        #region "Undo Related"
        public RelayCommand<Button> UndoCommand
        {
            get
            {
                return _undoCommand ?? (_undoCommand = new RelayCommand<Button>(OnUndoAction));
            }
        }
        /// <summary>
        /// A null sender, or a Tag that is not an ErrorInfo, does nothing; otherwise the Update
        /// error is reverted.
        /// </summary>
        private void OnUndoAction(Button sender)
        {
            if (sender != null)
            {
                Button btn = sender;
                var senderTag = sender.Tag;

                var errInfo = senderTag as ErrorInfo;
                if (errInfo != null)
                {
                    this.undo(errInfo);
                }
            }
        }
        #endregion

        /// <summary>
        /// One row of the errors list. Each setter raises PropertyChanged so that bound cells
        /// update. ErrorId is the ErrorList_vod key, while Id is the record id and may be replaced
        /// after load.
        /// </summary>
        public class ErrorInfo : INotifyPropertyChanged
        {
            private string _objName;
            private string _errorId;
            private string _id;
            private string _objType;
            private string _operation;
            private string _operationDisplayLabel;
            private string _errorMsg;
            private string _errorCode;
            /// <summary>
            /// Starts as true. The VMErrors constructor sets it from the computed action list.
            /// </summary>
            private bool _showMoreBtn = true;

            public ErrorInfo(string objName, string id, string errorId, string objType, string operation, string errorMsg, string errorCode)
            {
                _objName = objName;
                _id = id;
                _errorId = errorId;
                _objType = objType;
                _operation = operation;
                // The message is trimmed here and in the ErrorMsg setter, so the stored text never
                // has leading or trailing whitespace.
                _errorMsg = errorMsg.Trim();
                _errorCode = errorCode;
            }

            public string ObjName
            {
                get { return _objName; }
                set
                {
                    _objName = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ObjName"));
                }
            }
            public string ErrorId
            {
                get { return _errorId; }
                set
                {
                    _errorId = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ErrorId"));
                }
            }
            public string Id
            {
                get { return _id; }
                set
                {
                    _id = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("id"));
                }
            }
            public string ObjType
            {
                get { return _objType; }
                set
                {
                    _objType = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ObjType"));
                }
            }
            /// <summary>
            /// Also raises OperationDisplayLabel, because that label is derived from Operation.
            /// </summary>
            public string Operation
            {
                get { return _operation; }
                set
                {
                    _operation = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Operation"));
                    OnPropertyChanged(new PropertyChangedEventArgs("OperationDisplayLabel"));
                }
            }
            /// <summary>
            /// Maps the three operation constants to catalog labels. For any other value it returns
            /// the label cached from the last known value, which is null if none has been read yet.
            /// Example: Update gives the catalog's update text, or Update as the fallback.
            /// </summary>
            public string OperationDisplayLabel {
                get
                {
                    switch (Operation)
                    {
                        case OPERATION_DELETE:
                            this._operationDisplayLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_DELETE, MessageCatalogConstants.MSG_CAT_COMMON, OPERATION_DELETE);
                            break;
                        case OPERATION_CREATE:
                            this._operationDisplayLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CREATE, MessageCatalogConstants.MSG_CAT_COMMON, OPERATION_CREATE);
                            break;
                        case OPERATION_UPDATE:
                            this._operationDisplayLabel = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_UPDATE, MessageCatalogConstants.MSG_CAT_COMMON, OPERATION_UPDATE);
                            break;
                    }
                    return this._operationDisplayLabel;
                }
            }
            public string ErrorMsg
            {
                get { return _errorMsg; }
                set
                {
                    _errorMsg = value.Trim();
                    OnPropertyChanged(new PropertyChangedEventArgs("ErrorMsg"));
                }
            }
            public string ErrorCode
            {
                get { return _errorCode; }
                set
                {
                    _errorCode = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ErrorCode"));
                }
            }
            public bool ShowMoreBtn
            {
                get { return _showMoreBtn; }
                set
                {
                    _showMoreBtn = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ShowMoreBtn"));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            protected void OnPropertyChanged(PropertyChangedEventArgs e)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, e);
            }
        }

    }
}
