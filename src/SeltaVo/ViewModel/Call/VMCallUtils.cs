/*
 * Static helpers behind the call report screen. They load a call's product details and key
 * messages from its stored fields and child records, and turn UI key messages back into records
 * that can be saved. They run the call-level checks on details and key messages, read signature,
 * submission and sync status from the local SQLite call table, and look up per-state sample
 * settings. Most of the code computes sample limits: GetCallSampleLimits totals the call's samples
 * per product and per account and attaches matching limit records through LookupSampleLimits.
 * FindMostRestrictiveLimit keeps the tightest limits, which then become error messages or
 * per-sample display state. Three static dictionaries cache per-state flags until Clear empties
 * them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using CommonServiceLocator;
using DataModel;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.Services.Interfaces;
using Tortenex.CrmDesktop.Universal;

using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Metadata;
using MelneDor.Common.Applications;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Model;
using SeltaVo.Navigation;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Validation;
using SeltaVo.View;
using SeltaVo.Database.TableConstants;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.Call;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Interfaces;
using SQLite;
using Tortenex.CrmDesktop.Common.Utilities;

using SeltaVo.Domain.Call;
using Microsoft.UI.Xaml.Controls;
using FlyoutBase = Microsoft.UI.Xaml.Controls.Primitives.FlyoutBase;
using FlyoutPlacementMode = Microsoft.UI.Xaml.Controls.Primitives.FlyoutPlacementMode;
using Microsoft.UI.Xaml;

namespace SeltaVo.ViewModel.Call
{
    /// <summary>
    /// Holds only static members, so every caller shares the same three state caches and the same
    /// two sample-type lists.
    /// </summary>
    class VMCallUtils
    {
        /// <summary>
        /// Resolved from the service locator each time it is read, so callers always get whatever
        /// instance the container currently returns instead of a value captured when the class was
        /// first used.
        /// </summary>
        private static IMetadataProvider MetadataProvider => ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private static IMetadataDbService MetadataDbService => ServiceLocator.Current.GetInstance<IMetadataDbService>();
        /// <summary>
        /// Maps a state code to its cached "state distributor required" flag. A state whose query
        /// found no row is cached as false, so it is not queried again until Clear runs.
        /// </summary>
        private static IDictionary<string, bool> StateDistributorRequiredDictionary = new Dictionary<string, bool>();
        /// <summary>
        /// Caches the controlled-substance CDS flag per state.
        /// GetStateControlledSubstanceCDSSetting fills it, and a missing row or a non-boolean value
        /// is stored as false.
        /// </summary>
        private static IDictionary<string, bool> CdsStateRequiredDictionary = new Dictionary<string, bool>();
        /// <summary>
        /// Caches the non-controlled CDS flag per state, filled by GetCdsNonControlledSetting.
        /// Missing rows are stored as false in the same way.
        /// </summary>
        private static IDictionary<string, bool> CdsStateNonControlledRequiredDictionary = new Dictionary<string, bool>();
        /// <summary>
        /// Public and mutable list holding the same four product types as SignableSampleTypes. Code
        /// that adds to or removes from it changes what every later reader sees.
        /// </summary>
        public static List<string> NonPromoNonOtherSampleTypes = new List<string>() {
            ConstantsTable_Products.ValueSampleProductType,
            ConstantsTable_Products.BrcValueSampleProductType,
            ConstantsTable_Products.AlternativeProductType,
            ConstantsTable_Products.HighValuePromotionalSampleProductType
        };
        /// <summary>
        /// Product types for which sample limit errors are reported when the call is not being
        /// submitted. GetSampleLimitValidationErrorMessage checks both the sample's own product
        /// type and, for product groups, the types of the group's member products against this
        /// list.
        /// </summary>
        internal static List<string> SignableSampleTypes = new List<string>() {
            ConstantsTable_Products.ValueSampleProductType,
            ConstantsTable_Products.BrcValueSampleProductType,
            ConstantsTable_Products.AlternativeProductType,
            ConstantsTable_Products.HighValuePromotionalSampleProductType
        };

        /// <summary>
        /// Drops every cached per-state flag, so the next lookup for any state queries the sample
        /// state settings table again. The two state-credential lookups and
        /// GetStateControlledSubstanceSetting do not cache, so this call does not affect them.
        /// </summary>
        public static void Clear()
        {
            StateDistributorRequiredDictionary.Clear();
            CdsStateRequiredDictionary.Clear();
            CdsStateNonControlledRequiredDictionary.Clear();
        }
        /// <summary>
        /// Generates a new key for lookup.
        /// </summary>
        /// <returns>Id to reference.</returns>
        public static string getNewName()
        {
            // The prefix is followed by the counter value left-padded with zeros to nine digits.
            // For a counter of "42" the loop runs from 2 to 8 and adds seven zeros, giving
            // "newC000000042". A counter of nine or more digits gets no padding and is appended as
            // it is.
            String lookupkey = "newC";
            String numstr = SeltaVo.Database.DatabaseNewNameHelpers.getNextCounterValue();
            for (int i = numstr.Length; i < 9; i++)
            {
                lookupkey = lookupkey + "0";
            }
            lookupkey = lookupkey + numstr;

            return lookupkey;
        }

        /// <summary>
        /// Walks the chain from the call to its account, then to its parent call, then to the
        /// parent's account, and stops at the first record that cannot be loaded. When the call has
        /// no account, the parent call is never checked. When a link is missing, it shows the
        /// message and returns true so the caller can stop. It returns false when every referenced
        /// record loads.
        /// </summary>
        public static bool ShowNoAccessToCallError(SObject sobj)
        {
            // Loads only the id, account and parent-call fields, because only existence and the
            // two references are needed for the access checks.
            SeltaVo.Model.MCall call = DataServiceUtils.GetObjectFromId(ConstantsTable_Call2.LocalCallObjectName, sobj.id, new List<string>() { ConstantsTable_Account.Field_Id, ConstantsTable_Call2.Field_Account, ConstantsTable_Call2.Field_ParentCall }) as SeltaVo.Model.MCall;
            bool showError = false;
            if (call == null)
            {
                showError = true;
            }
            else if (!string.IsNullOrEmpty(call.account__v))
            {
                // An account id that is set but cannot be loaded is treated as no access. This is
                // what triggers the error even though the call itself loaded.
                SeltaVo.Model.MAccount account = DataServiceUtils.GetObjectFromId(ConstantsTable_Account.AccountObjectName, call.account__v, new List<string>() { ConstantsTable_Account.Field_Id }) as SeltaVo.Model.MAccount;
                if (account == null)
                {
                    showError = true;
                }
                else if (!string.IsNullOrEmpty(call.parent_call__v))
                {
                    // The parent call is loaded only to reach its account. A parent call that
                    // cannot be found counts as no access, in the same way as a missing account.
                    SeltaVo.Model.MCall parentCall = DataServiceUtils.GetObjectFromId(ConstantsTable_Call2.LocalCallObjectName, call.parent_call__v, new List<string>() { ConstantsTable_Call2.Field_Id, ConstantsTable_Call2.Field_Account }) as SeltaVo.Model.MCall;
                    if (parentCall == null)
                    {
                        showError = true;
                    }
                    else if (!string.IsNullOrEmpty(parentCall.account__v))
                    {
                        SeltaVo.Model.MAccount parentAccount = DataServiceUtils.GetObjectFromId(ConstantsTable_Account.AccountObjectName, parentCall.account__v, new List<string>() { ConstantsTable_Account.Field_Id }) as SeltaVo.Model.MAccount;
                        if (parentAccount == null)
                        {
                            showError = true;
                        }
                    }
                }
            }
            if (showError)
            {
                // Uses the catalog text when the message catalog has an entry, and otherwise the
                // English default passed here.
                TortenexMessageOK msgView = new TortenexMessageOK(MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_CALLREPORT_NO_ACCOUNT_ACCESS,
                    MessageCatalogConstants.MSG_CAT_CALLREPORT,
                    "Cannot load call. You do not have access to the associated account."));
                msgView.Show();
                return true;
            }
            return false;
        }

        /// <summary>
        /// A null call is ignored silently. The access check runs first, so navigation happens only
        /// when the call and every account in its chain can be loaded. The view model is then built
        /// for the call's id and object type in View state.
        /// </summary>
        public static void ViewCall(SeltaVo.Model.MCall sobj)
        {
            if (sobj == null)
            {
                return;
            }
            if (ShowNoAccessToCallError(sobj)) return;

            ServiceLocator.Current.GetInstance<INavigationService>().Navigate(
                ConstantsTable_Call2.LocalCallObjectName,
                ServiceLocator.Current.GetInstance<IViewModelBuilder>()
                    .CreateInstance(
                    sobj.id,
                    ConstantsTable_Call2.LocalCallObjectName,
                    sobj.object_type__v,
                    eObjectState.View));
        }

        #region Details

        /// <summary>
        /// Initalize the call product details observers.
        /// </summary>
        internal static BatchObservableCollection<CallDetail> GetCallDetails(SeltaVo.Model.MCall call)
        {
            // The literal "DELETE" in add_detail__v marks a call whose details were cleared. Such
            // a call, like a null call, gets an empty collection instead of falling back to its
            // stored child detail records.
            if (call == null || call.add_detail__v == "DELETE")
            {
                return new BatchObservableCollection<CallDetail>();
            }

            var callDetails = new List<CallDetail>();
            int priority = 1;
            // A non-empty add_detail__v takes priority over stored child records. It is a
            // comma-separated list of entries of the form productKey;;detailType, where productKey
            // is itself split on MProduct.KeySeparator to find the product.
            if (!string.IsNullOrEmpty(call.add_detail__v))
            {
                // add only unique product/detail_type pairs
                var details = new HashSet<string>();
                var productArray = call.add_detail__v.Split(',');
                foreach (var product in productArray)
                {
                    // Duplicates are removed by exact string match only. "A;;x" repeated twice
                    // collapses to one entry, while "A;;x" and "A;;y" both remain.
                    details.Add(product);
                }

                foreach (var detail in details)
                {
                    var tokenArray = detail.Split(new string[] { ";;" }, StringSplitOptions.None);
                    // Entries whose product cannot be resolved are skipped without consuming a
                    // priority number, so priorities stay consecutive. For three entries where the
                    // second product is unknown, the other two get priorities 1 and 2.
                    MProduct product = RepoCallReports.GetCallProduct(tokenArray[0].Split(MProduct.KeySeparator, StringSplitOptions.None));
                    if (product != null)
                    {
                        MCallDetail callDetail = new MCallDetail();
                        // An entry without the ";;" separator gives a detail with no type set,
                        // which InitAddDetails later writes back as a paper detail when the type
                        // field exists.
                        if (tokenArray.Length > 1)
                        {
                            callDetail.type__v = tokenArray[1];
                        }

                        callDetail.detail_priority__v = priority++;
                        callDetails.Add(new CallDetail(callDetail, product));
                    }
                }
            }
            else
            {
                // When there is no add_detail__v string, the saved call2_detail__vr child records
                // are used as they are, keeping their stored priority and type. Records whose
                // product or detail group no longer resolves are dropped.
                List<SObject> details = null;
                if (call.Children.TryGetValue("call2_detail__vr", out details))
                {
                    foreach (SObject item in details)
                    {
                        var detail = item as SeltaVo.Model.MCallDetail;
                        var product = RepoCallReports.GetCallProduct(detail.detail_group__v, detail.product__v);
                        if (product != null)
                        {
                            callDetails.Add(new CallDetail(detail, product));
                        }
                    }
                }
            }

            // Both branches end sorted by CallDetail's own comparison before being wrapped for the
            // UI.
            callDetails.Sort();
            return new BatchObservableCollection<CallDetail>(callDetails);
        }

        /// <summary>
        /// Init add_details string and product names.
        /// </summary>
        internal static KeyValuePair<string, string> InitAddDetails(IEnumerable<CallKeyMessage> callCLMKeyMessages, IEnumerable<CallDetail> callDetails, bool IsNew)
        {
            // Builds two strings that are returned as key and value: the add_detail__v encoding
            // and a readable product list. Manually detailed products come first, then products
            // shown through CLM key messages. One set of product keys covers both loops, so a
            // product present in both keeps its manual detail type. For manual A with no type and
            // CLM products A and B, the key is "A;;<paper type>,B;;<eDetail type>".
            var addDetailsBuilder = new StringBuilder();
            var productNamesBuilder = new StringBuilder();

            var callDetailObject = MetadataProvider.GetObjectField(
                "type__v",
                ConstantsTable_CallDetail.LocalCallDetailObjectName);
            // The ";;type" suffix is written only when call detail metadata defines a type__v
            // field. Without it the encoding holds bare product keys, which GetCallDetails reads
            // back with no type.
            bool hasDetailType = callDetailObject != null;

            // Details
            var setAddDetails = new HashSet<string>();
            foreach (var cd in callDetails)
            {
                // Details without a product or with an empty product id are left out of both
                // strings.
                if (cd.Product != null && !string.IsNullOrEmpty(cd.Product.id))
                {
                    string uniqueKey = cd.Product.ProductKey;
                    if (!setAddDetails.Contains(uniqueKey))
                    {
                        // Don't save duplicates
                        setAddDetails.Add(uniqueKey);
                        if (addDetailsBuilder.Length > 0)
                        {
                            addDetailsBuilder.Append(",");
                        }
                        addDetailsBuilder.Append(cd.Product.ProductKey);
                        if (hasDetailType)
                        {
                            if (string.IsNullOrEmpty(cd.Detail.type__v))
                            {
                                addDetailsBuilder.Append(";;").Append(ConstantsTable.Detail_Type_PaperDetail);
                            }
                            else
                            {
                                addDetailsBuilder.Append(";;").Append(cd.Detail.type__v);
                            }
                        }

                        if (productNamesBuilder.Length > 0)
                        {
                            // Names are separated by two spaces, and a product's group name
                            // follows in parentheses with no space, e.g. "Alpha(Group1)  Beta".
                            productNamesBuilder.Append("  ");
                        }
                        productNamesBuilder.Append(cd.Product.name__v);
                        if (cd.Product.ProductGroup != null)
                        {
                            productNamesBuilder.Append("(").Append(cd.Product.ProductGroup.name__v).Append(")");
                        }
                    }
                }
            }

            // CLM 
            foreach (CallKeyMessage clmkeyMessage in callCLMKeyMessages)
            {
                // Only key messages that report products contribute. Each of their user products
                // is encoded with the eDetail type, because it was presented through CLM rather
                // than detailed by hand.
                if (clmkeyMessage.KeyMessage.HasProducts())
                {
                    foreach (MProduct prod in clmkeyMessage.KeyMessage.UserProducts)
                    {
                        string uniqueKey = prod.ProductKey;
                        if (!setAddDetails.Contains(uniqueKey))
                        {
                            // Don't save duplicates
                            setAddDetails.Add(uniqueKey);
                            if (addDetailsBuilder.Length > 0)
                            {
                                addDetailsBuilder.Append(",");
                            }
                            addDetailsBuilder.Append(prod.ProductKey);
                            if (hasDetailType)
                            {
                                addDetailsBuilder.Append(";;").Append(ConstantsTable.Detail_Type_eDetail);
                            }

                            if (productNamesBuilder.Length > 0)
                            {
                                productNamesBuilder.Append("  ");
                            }
                            productNamesBuilder.Append(prod.name__v);
                            if (prod.ProductGroup != null)
                            {
                                productNamesBuilder.Append("(").Append(prod.ProductGroup.name__v).Append(")");
                            }
                        }
                    }
                }
            }
            // A new call with no products gets the Delete marker instead of an empty string. An
            // existing call with no products returns an empty key.
            if (addDetailsBuilder.Length == 0 && IsNew)
            {
                addDetailsBuilder.Append(ConstantsTable_CallDetail.Delete);
            }

            return new KeyValuePair<string, string>(addDetailsBuilder.ToString(), productNamesBuilder.ToString());
        }

        /// <summary>
        /// Convert MCallKeyMessage objects into CallKeyMessages for use in the UI
        /// </summary>
        /// <param name="call">Call object to be converted</param>
        internal static ObservableCollection<CallKeyMessage> GetCallKeyMessages(SeltaVo.Model.MCall call)
        {
            // Builds the UI list from the call2_key_message__vr children. Deleted records are
            // skipped. Each remaining record resolves its logical key message from key_message__v
            // when set, or else from slide_document__v, through the matching presentation service.
            // Records that resolve to nothing are dropped.
            if (call == null)
            {
                return new ObservableCollection<CallKeyMessage>();
            }

            var collection = new List<CallKeyMessage>();
            List<SObject> objects = null;
            if (call.Children.TryGetValue("call2_key_message__vr", out objects))
            {
                foreach (SObject item in objects)
                {
                    if (!item.IsDeleted)
                    {
                        var callKey = item as SeltaVo.Model.MCallKeyMessage;
                        LogicalKeyMessage logicalKeyMessage = null;
                        if (callKey.key_message__v.IsSomething())
                        {
                            logicalKeyMessage = ServiceLocator.Current.GetInstance<CustomPresentationService>().GetKeyMessages(new List<string> { callKey.key_message__v }).FirstOrDefault();
                        }
                        else if (callKey.slide_document__v.IsSomething())
                        {
                            logicalKeyMessage = ServiceLocator.Current.GetInstance<CustomDocumentPresentationService>().GetKeyMessages(new List<string> { callKey.slide_document__v }).FirstOrDefault();
                        }
                        if (logicalKeyMessage != null)
                        {
                            collection.Add(new CallKeyMessage(callKey, logicalKeyMessage));
                        }
                    }
                }
            }
            // This first sort uses CallKeyMessage's own comparison. Because the final OrderBy on
            // display_order__v is stable, that order decides the position of key messages that
            // share a display order.
            collection.Sort();

            // Lookup CLM Names
            var presentationLookup = new Dictionary<string, List<MCallKeyMessage>>();
            foreach (CallKeyMessage callKeyMessage in collection)
            {
                if (!string.IsNullOrWhiteSpace((callKeyMessage.CallKey.presentation_id__v)))
                {
                    List<MCallKeyMessage> keys = null;
                    if (!presentationLookup.TryGetValue(callKeyMessage.CallKey.presentation_id__v, out keys))
                    {
                        keys = new List<MCallKeyMessage>();
                        presentationLookup.Add(callKeyMessage.CallKey.presentation_id__v, keys);
                    }
                    keys.Add(callKeyMessage.CallKey);
                }
            }
            if (presentationLookup.Count > 0)
            {
                IDataService dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = ConstantsTable_ClmPresentation.LocalObjectName;
                dataService.SelectFields = new HashSet<string>() { ConstantsTable.Field_Id, ConstantsTable_ClmPresentation.Field_Name };
                // Fetches only presentations whose id is in the collected set, giving one query no
                // matter how many key messages there are.
                dataService.WhereClause = new StringBuilder(" id in ").Append(Tortenex.CrmDesktop.Common.Utilities.StringUtils.ToCommaSeperated(presentationLookup.Keys)).ToString();
                dataService.Execute();

                foreach (SObject presentation in dataService.GetSObjects())
                {
                    foreach (MCallKeyMessage callKeyMessage in presentationLookup[presentation.id])
                    {
                        // Writes the name onto the MCallKeyMessage records themselves. The
                        // CallKeyMessage wrappers hold those same records, so the returned UI
                        // items show the names without further copying.
                        callKeyMessage.clm_presentation_name__v = (presentation as MCLMPresentation).name__v;
                    }
                }
            }

            return new ObservableCollection<CallKeyMessage>(collection.OrderBy(s => s.CallKey?.display_order__v));
        }

        /// <summary>
        /// Convert CallKeyMessage to MCallKeyMessage
        /// </summary>
        /// <param name="callKeyMessage">CallKeyMessage object to be converted</param>
        /// <param name="call">Call object to be required for creating a new call_key_message__v</param>
        /// <returns>MCallKeyMessage object</returns>
        internal static MCallKeyMessage CreateCallKMFromVCallKM(CallKeyMessage callKeyMessage, SeltaVo.Model.MCall call, string entityRefId, string attendeeType)
        {
            // Creates a fresh call key message record flagged IsNew_vod and fills it through
            // UpdateCallKMFromVCallKM, so new and existing records are populated by the same field
            // mapping.
            var callKeyMessageModel = SObjectBuilder.CreateNewInstance(ConstantsTable_CallKeyMessage.LocalKeyMessageObjectName) as SeltaVo.Model.MCallKeyMessage;
            callKeyMessageModel.IsNew_vod = true;
            UpdateCallKMFromVCallKM(callKeyMessageModel, callKeyMessage, call, entityRefId, attendeeType);

            return callKeyMessageModel;
        }

        /// <summary>
        /// Overwrites the listed fields on an existing or new record from the UI key message and
        /// the call. Fields not listed keep whatever value the record already had. The call
        /// supplies its id, call date and user, and the two string arguments set the entity
        /// reference and attendee type.
        /// </summary>
        internal static void UpdateCallKMFromVCallKM(MCallKeyMessage callKeyMessageModel, CallKeyMessage callKeyMessage, SeltaVo.Model.MCall call, string entityRefId, string attendeeType)
        {
            callKeyMessageModel.product__v = callKeyMessage.CallKey.product__v;
            callKeyMessageModel.detail_group__v = callKeyMessage.KeyMessage.DetailGroup;
            // Only legacy key messages store their id in key_message__v. Slide-document key
            // messages get an empty string here and are identified by slide_document__v, copied
            // further down.
            callKeyMessageModel.key_message__v = callKeyMessage.KeyMessage.IsLegacyKeyMessage() ? callKeyMessage.KeyMessage.KeyMessageId : string.Empty;
            callKeyMessageModel.call2__v = call.id;
            callKeyMessageModel.reaction__v = callKeyMessage.CallKey.reaction__v;
            callKeyMessageModel.custom_reaction__v = callKeyMessage.CallKey.custom_reaction__v;
            callKeyMessageModel.vehicle__v = callKeyMessage.CallKey.vehicle__v;
            callKeyMessageModel.custom_vehicle__v = callKeyMessage.CallKey.custom_vehicle__v;
            callKeyMessageModel.duration__v = callKeyMessage.CallKey.duration__v;
            callKeyMessageModel.start_time__v = callKeyMessage.CallKey.start_time__v;
            callKeyMessageModel.clm_id__v = callKeyMessage.CallKey.clm_id__v;
            callKeyMessageModel.presentation_id__v = callKeyMessage.CallKey.presentation_id__v;
            callKeyMessageModel.slide_version__v = callKeyMessage.CallKey.slide_version__v;
            callKeyMessageModel.call_date__v = call.call_date__v;
            callKeyMessageModel.segment__v = callKeyMessage.KeyMessage.Segment;
            callKeyMessageModel.display_order__v = callKeyMessage.CallKey.display_order__v;
            callKeyMessageModel.key_message_name__v = callKeyMessage.CallKey.key_message_name__v;
            callKeyMessageModel.clm_presentation__v = callKeyMessage.CallKey.clm_presentation__v;
            callKeyMessageModel.clm_presentation_version__v = callKeyMessage.CallKey.clm_presentation_version__v;
            callKeyMessageModel.clm_presentation_name__v = callKeyMessage.CallKey.clm_presentation_name__v;
            callKeyMessageModel.share_channel__v = callKeyMessage.CallKey.share_channel__v;
            callKeyMessageModel.category__v = callKeyMessage.CallKey.category__v;
            callKeyMessageModel.user__v = call.user__v;
            callKeyMessageModel.entity_reference_id__v = entityRefId;
            callKeyMessageModel.attendee_type__v = attendeeType;
            callKeyMessageModel.products_on_slide_document__v = callKeyMessage.CallKey.products_on_slide_document__v;
            callKeyMessageModel.user_products_on_slide_document__v = callKeyMessage.CallKey.user_products_on_slide_document__v;
            callKeyMessageModel.presentation_binder__v = callKeyMessage.CallKey.presentation_binder__v;
            callKeyMessageModel.slide_document__v = callKeyMessage.CallKey.slide_document__v;
        }

        #endregion
        #region eSigning Helpers

        /// <summary>
        /// Reports whether the call, a call whose parent is this id, or (for ids over 20
        /// characters, when mobile_id__v exists) a call with this mobile id carries both a
        /// signature and a signature date. The WHERE clause is picked from which of those fields
        /// the metadata defines. Only the first returned row is read.
        /// </summary>
        public static bool isSigned(string id)
        {
            SQLiteConnectionWithLock conn = DbFunc.NewPooledConn;

            // The pooled connection is held under its lock while the command is built and read, so
            // other code sharing the pool does not use it during this query.
            using (conn.Lock(false))
            {
                SQLiteCommand command = conn.CreateCommand();

                if (MetadataProvider.GetObjectField("parent_call__v", "call2__v") != null)
                {
                    // Check if the ID is longer than 20 characters and if field exists
                    if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist("call2__v", "mobile_id__v"))
                    {
                        command.CommandText = "Select signature_date__v, signature__v from call2__v where id = @id or parent_call__v = @id or mobile_id__v = @id";
                    }
                    else
                    {
                        command.CommandText = "Select signature_date__v, signature__v from call2__v where id = @id or parent_call__v = @id";
                    }
                }
                else
                {
                    // Check if the ID is longer than 20 characters and if field exists
                    if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist("call2__v", "mobile_id__v"))
                    {
                        command.CommandText = "Select signature_date__v, signature__v from call2__v where id = @id or mobile_id__v = @id";
                    }
                    else
                    {
                        //do not check for parent_call__v if it does not exist
                        command.CommandText = "Select signature_date__v, signature__v from call2__v where id = @id";
                    }
                }
                // The id is passed as a bound parameter, so one @id placeholder serves every OR
                // branch of the chosen query.
                command.Bind("@id", id);



                try
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            string callDate = reader.VGetString(0);
                            string signature = reader.VGetString(1);

                            //if call has signature and signature date, it's been signed
                            if (!string.IsNullOrEmpty(callDate) && !string.IsNullOrEmpty(signature) && !callDate.Equals("0"))
                            {
                                return true;
                            }
                            else // call is unsigned
                            {
                                return false;
                            }
                        }
                        // No matching row means the call is reported as unsigned.
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteException("getStatus", ex);
                }
            }

            // Reached only when the query throws. The exception is logged and the method reports
            // the call as signed.
            return true;
        }

        // is this call already submitted - check to see if signature is required
        public static bool IsSubmitted(string id)
        {
            SQLiteConnectionWithLock conn = DbFunc.NewPooledConn;

            using (conn.Lock(false))
            {
                SQLiteCommand command = conn.CreateCommand();

                // Check if the ID is longer than 20 characters and if field exists
                if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist(ConstantsTable_Call2.LocalCallObjectName, ConstantsTable_Call2.Field_MobileId))
                {
                    // Column, table and field names come from constants and are formatted into the
                    // text, while the id itself stays a bound parameter.
                    command.CommandText = string.Format(@"Select {0} from {1} where {2} = @id or {3} = @id", ConstantsTable_Call2.Field_Status,
                        ConstantsTable_Call2.LocalCallObjectName, ConstantsTable.Field_Id, ConstantsTable_Call2.Field_MobileId);
                }
                else
                {
                    command.CommandText = string.Format(@"Select {0} from {1} where {2} = @id", ConstantsTable_Call2.Field_Status, ConstantsTable_Call2.LocalCallObjectName,
                        ConstantsTable.Field_Id);
                }
                command.Bind("@id", id);

                try
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            string callStatus = reader.VGetString(0);

                            if (callStatus.Equals(ConstantsTable_Call2.ValueStatus_Submitted))
                            {
                                return true;
                            }
                            else // call is not submitted
                            {
                                return false;
                            }
                        }
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    Logger.WriteException("getStatus", ex);
                }
            }

            return true;
        }

        /// <summary>
        /// Checks if a call is synced
        /// </summary>
        internal static bool IsCallSynced(string callId)
        {
            //Offline call report does not have remote ID, so the length of ID is less than 20
            if (callId.Length < 20) 
            {
                return true;
            }
            var call = DataServiceUtils.GetObjectFromId(
                MCall.ObjectName,
                callId,
                new List<string>() { ConstantsTable_Call2.Field_Status, SeltaVo.Model.MCall.fieldIsNewVod })
                as SeltaVo.Model.MCall;

            if (call != null && !call.IsNew_vod)
                return true;
            return false;
        }
        #endregion

        #region Secondary Detailing / Key Message

        /// <summary>
        /// Runs every validation rule defined for call key messages against every CLM and manual
        /// key message, and returns one error string per failing rule and message pair, so a rule
        /// failing on three messages adds three entries. Union drops key messages that appear in
        /// both inputs, as judged by CallKeyMessage equality.
        /// </summary>
        internal static IList<string> ValidateKeyMessagesRule(
            VMCallReport vmCallReport,
            IEnumerable<CallKeyMessage> callCLMKeyMessages,
            IEnumerable<CallKeyMessage> callKeyMessages,
            IEnumerable<CallDetail> callDetails,
            MCall call)
        {
            var errors = new List<string>();
            var allKeyMessages = callCLMKeyMessages.Union(callKeyMessages).ToList();

            foreach (var validationRule in RepoValidationRules.GetValidationRules(ConstantsTable_CallKeyMessage.LocalKeyMessageObjectName))
            {
                foreach (var keyMessage in allKeyMessages)
                {
                    // Each rule is evaluated on a clone, so the references and the new id set
                    // below never reach the record the UI and later saving use.
                    SObject modifiedObject = keyMessage.CallKey.Clone();
                    modifiedObject.References[ConstantsTable_CallKeyMessage.ReferenceField_Call2] = call;

                    // Legacy key messages expose their backing record under the key message
                    // reference, while slide documents are exposed under the slide document
                    // reference, so rules can read fields of whichever one applies.
                    if (keyMessage.KeyMessage.IsLegacyKeyMessage())
                    {
                        modifiedObject.References[ConstantsTable_CallKeyMessage.ReferenceField_KeyMessage] = keyMessage.KeyMessage.BackingObject;
                    }
                    else
                    {
                        modifiedObject.References[ConstantsTable_CallKeyMessage.ReferenceField_SlideDocument] = keyMessage.KeyMessage.BackingObject;
                    }

                    // The clone receives a fresh id before evaluation, while the original key's id
                    // is untouched.
                    modifiedObject.SetNewId();

                    string errorMessage = ValidationHelpers.RunValidationRule(validationRule, modifiedObject);
                    if (!string.IsNullOrWhiteSpace(errorMessage))
                    {
                        errors.Add(errorMessage);
                    }
                }
            }

            return errors;
        }

        /// <summary>
        /// Returns errors only when the command is Submit. Other commands return an empty list and
        /// leave every ErrorReaction and ErrorVehicle value as it was. On submit, each key message
        /// that requires key message data gets its reaction and vehicle checked when the report
        /// shows those fields. The per-item error text is set on failure and cleared on success.
        /// </summary>
        internal static IList<string> ValidateKeyMessages(
            VMCallReport vmCallReport,
            IEnumerable<CallKeyMessage> callCLMKeyMessages,
            IEnumerable<CallKeyMessage> callKeyMessages,
            IEnumerable<CallDetail> callDetails,
            MCall call)
        {
            var errors = new List<string>();
            var allKeyMessages = callCLMKeyMessages.Union(callKeyMessages).ToList();

            // Check required fields for SF/KM
            string reactionLabel = MetadataProvider.GetObjectFieldLabel(ConstantsTable_CallKeyMessage.Field_Reaction, ConstantsTable_CallKeyMessage.LocalKeyMessageObjectName, "");
            string vehicleLabel = MetadataProvider.GetObjectFieldLabel(ConstantsTable_CallKeyMessage.Field_Vehicle, ConstantsTable_CallKeyMessage.LocalKeyMessageObjectName, "");

            if (vmCallReport.CommandName == KnownCommand.Submit)
            {
                foreach (CallKeyMessage keyMessage in allKeyMessages)
                {
                    string strErrorMessage = string.Empty;
                    if (keyMessage.KeyMessage.RequireKeyMessage)
                    {
                        if (vmCallReport.ShowKeyMsgReaction && string.IsNullOrEmpty(keyMessage.Reaction))
                        {
                            strErrorMessage = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_CALLREPORT_REQUIRED_FIELDS_MISSING, MessageCatalogConstants.MSG_CAT_CALLREPORT, reactionLabel);
                            keyMessage.ErrorReaction = strErrorMessage;
                            errors.Add(strErrorMessage);
                        }
                        else
                        {
                            keyMessage.ErrorReaction = String.Empty;
                        }

                        if (vmCallReport.ShowKeyMsgVehicle && string.IsNullOrEmpty(keyMessage.Vehicle))
                        {
                            strErrorMessage = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_CALLREPORT_REQUIRED_FIELDS_MISSING, MessageCatalogConstants.MSG_CAT_CALLREPORT, vehicleLabel);
                            keyMessage.ErrorVehicle = strErrorMessage;
                            errors.Add(strErrorMessage);
                        }
                        else
                        {
                            keyMessage.ErrorVehicle = String.Empty;
                        }
                    }
                }

                // Every detailed product flagged require_key_message__v must match, by ProductKey,
                // at least one user product of some key message. For example, a call detailing
                // products A and B where only A appears on a key message gets one error naming B.
                string strKeyMessageRequired = MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_TABLET_KM_REQUIRED, MessageCatalogConstants.MSG_CAT_TABLET);
                foreach (var item in callDetails)
                {
                    if (item.Product.require_key_message__v)
                    {
                        if (allKeyMessages.FirstOrDefault(x => x.KeyMessage.UserProducts.Any(a => a.ProductKey == item.Product.ProductKey)) == null)
                        {
                            errors.Add(strKeyMessageRequired + " " + item.Product?.ToString());
                        }
                    }
                }
            }

            return errors;
        }       
        #endregion

        #region Detail Validation

        /// <summary>
        /// Runs each call detail validation rule against each detail's real record. Unlike the key
        /// message rules, no clone is made, so the call reference set here stays on the detail
        /// records after validation.
        /// </summary>
        internal static IList<string> ValidateDetailsRules(MCall mCall, IEnumerable<CallDetail> callDetails)
        {
            List<string> errors = new List<string>();
            foreach (var validationRule in RepoValidationRules.GetValidationRules(ConstantsTable_CallDetail.LocalCallDetailObjectName))
            {
                foreach (CallDetail CallDetail in callDetails)
                {
                    CallDetail.Detail.References[ConstantsTable_CallDetail.ReferenceField_Call2] = mCall;
                    string errorMessage = ValidationHelpers.RunValidationRule(validationRule, CallDetail.Detail);
                    if (!string.IsNullOrWhiteSpace(errorMessage))
                    {
                        errors.Add(errorMessage);
                    }
                }
            }
            return errors;
        }

        /// <summary>
        /// Checks only when the report requires details. On Sign it checks only when details must
        /// be signed, and on Submit it always checks. An empty detail list then produces one error,
        /// and other commands produce none.
        /// </summary>
        internal static IList<string> ValidateDetails(VMCallReport vmCallReport, IEnumerable<CallDetail> callDetails)
        {
            List<string> errors = new List<string>();
            if (vmCallReport.Detailing_RequireDetails)
            {
                if ((vmCallReport.CommandName == KnownCommand.Sign && vmCallReport.Detailing_SignDetails)
                    || vmCallReport.CommandName == KnownCommand.Submit)
                {
                    if (callDetails.Count() == 0)
                    {
                        errors.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_CALLREPORT_REQUIRE_DETAILS, MessageCatalogConstants.MSG_CAT_CALLREPORT, "A detailed product must be selected in order to submit the call."));
                    }
                }
            }

            return errors;
        }
        #endregion

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil. Null stays null, and concatenated into a where clause it becomes an
        /// empty string.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Blank or whitespace states return false without querying or caching. Any other state is
        /// read from the cache, or queried once and then cached, including false results.
        /// </summary>
        public static bool GetStateDistributorRequiredSetting(string state)
        {
            if (string.IsNullOrWhiteSpace(state))
            {
                return false;
            }

            bool isDistributorRequired = false;

            if (StateDistributorRequiredDictionary.TryGetValue(state, out isDistributorRequired))
            {
                return isDistributorRequired;
            }

            isDistributorRequired = QueryStateDistributorRequiredSetting(state);
            StateDistributorRequiredDictionary[state] = isDistributorRequired;

            return isDistributorRequired;
        }

        private static bool QueryStateDistributorRequiredSetting(string state)
        {
            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = ConstantsTable_SampleStateSetting.LocalObjectName;
            dataService.SelectFields = new HashSet<string>() { ConstantsTable_SampleStateSetting.Field_State_Distributor_Required };
            // The setting row is found by an external id made of the state plus a fixed suffix,
            // e.g. "CA" becomes "CA_State_Distributor_Required".
            dataService.WhereClause = "external_id__v = '" + EscapeSqlValue(state) + "_State_Distributor_Required'";
            dataService.Execute();

            foreach (SObject entity in dataService.GetSObjects())
            {
                object value = entity.GetValue(ConstantsTable_SampleStateSetting.Field_State_Distributor_Required);
                // Only the first returned row matters, and a null field value counts as not
                // required.
                return value == null ? false : (bool)value;
            }

            return false;
        }

        /// <summary>
        /// True when metadata returns a definition for the distributor-required field on the sample
        /// state settings object. It is checked separately from the value lookup, which does not
        /// consult field access.
        /// </summary>
        public static bool HasFLSToStateDistributorRequired
        {
            get
            {
                return MetadataProvider.GetFieldDefn("samples_state_settings__v", "state_distributor_required__v", true) != null;
            }
        }
        /// <summary>
        /// True when metadata returns a definition for the state distributor category field on
        /// products.
        /// </summary>
        public static bool HasFLSToStateDistCategoryOnProduct
        {
            get
            {
                return MetadataProvider.GetFieldDefn("product__v", ConstantsTable_Products.StateDistributorCategory, true) != null;
            }
        }

        /// <summary>
        /// Returns false for a state that IsNothing reports as empty, without caching. Otherwise it
        /// reads the cache, or queries the row with external id state plus "_NonControlled". Any
        /// value that is not a boolean, including a missing row, is cached and returned as false.
        /// </summary>
        public static bool GetCdsNonControlledSetting(string state)
        {

            if (state.IsNothing())
            {
                return false;
            }

            bool isRequired = false;

            if (CdsStateNonControlledRequiredDictionary.TryGetValue(state, out isRequired))
            {
                return isRequired;
            }

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = ConstantsTable_SampleStateSetting.LocalObjectName;
            dataService.SelectFields = new HashSet<string>() { ConstantsTable_SampleStateSetting.Field_CdsNonControlledRequired };
            dataService.WhereClause = "external_id__v = '" + EscapeSqlValue(state) + "_NonControlled'";
            dataService.Execute();

            object value = dataService.GetSObjects().FirstOrDefault()?.GetValue(ConstantsTable_SampleStateSetting.Field_CdsNonControlledRequired);
            if (value is bool)
            {
                bool requiredValue = (bool)value;
                isRequired = requiredValue;
            }
            CdsStateNonControlledRequiredDictionary[state] = isRequired;
            return isRequired;
        }

        /// <summary>
        /// Same pattern as the non-controlled lookup, but it uses the "_CDSRequired" external id
        /// suffix, the CDS required field and its own cache.
        /// </summary>
        public static bool GetStateControlledSubstanceCDSSetting(string state)
        {

            if (state.IsNothing())
            {
                return false;
            }

            bool isRequired = false;

            if (CdsStateRequiredDictionary.TryGetValue(state, out isRequired))
            {
                return isRequired;
            }

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = ConstantsTable_SampleStateSetting.LocalObjectName;
            dataService.SelectFields = new HashSet<string>() { ConstantsTable_SampleStateSetting.Field_CdsRequired };
            dataService.WhereClause = "external_id__v = '" + EscapeSqlValue(state) + "_CDSRequired'";
            dataService.Execute();

            object value = dataService.GetSObjects().FirstOrDefault()?.GetValue(ConstantsTable_SampleStateSetting.Field_CdsRequired);
            if (value is bool)
            {
                bool requiredValue = (bool)value;
                isRequired = requiredValue;
            }
            CdsStateRequiredDictionary[state] = isRequired;
            return isRequired;
        }

        /// <summary>
        /// Not cached, so it queries on every call. The row's external id is the bare state code.
        /// It returns the first row's setting text, or an empty string when the state is blank, no
        /// row exists or the value is null.
        /// </summary>
        public static string GetStateControlledSubstanceSetting(string state)
        {
            if (string.IsNullOrWhiteSpace(state))
            {
                return string.Empty;
            }

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = ConstantsTable_SampleStateSetting.LocalObjectName;
            dataService.SelectFields = new HashSet<string>() { ConstantsTable_SampleStateSetting.Field_Setting };
            dataService.WhereClause = "external_id__v = '" + EscapeSqlValue(state) + "'";
            dataService.Execute();

            foreach (SObject item in dataService.GetSObjects())
            {
                object value = item.GetValue(ConstantsTable_SampleStateSetting.Field_Setting);
                if (value == null)
                {
                    return string.Empty;
                }
                else
                {
                    return value as string;
                }
            }

            return string.Empty;
        }


        //Retrieve scheduling setting specific to each state and credential combination
        public static SObject GetScheduleSetting(string state, string credential)
        {
            try
            {
                IDataService dataService = DataServiceFactory.GetInstance();
                dataService.ObjectName = "samples_state_credential_settings__v";
                dataService.SelectFields = new HashSet<string>() { "allowed_schedules__v" };
                dataService.WhereClause = "external_id__v = '" + EscapeSqlValue(state) + "_" + EscapeSqlValue(credential) + "'";
                dataService.Execute();

                foreach (SObject entity in dataService.GetSObjects())
                {
                    return entity;
                }
            }
            catch (Exception error)
            {
                Logger.WriteException("GetScheduleSetting", error);
            }

            return null;
        }

        //Retrieve collaborative relationship requirement specific to each state and credential combination
        public static bool IsCollaborativeRequired(string state, string credential)
        {
            if (string.IsNullOrWhiteSpace(state) || string.IsNullOrWhiteSpace(credential))
            {
                return false;
            }

            if (MetadataProvider.GetFieldDefn("samples_state_credential_settings__v", "collaborative_relationship_required__v", true) == null)
            {
                return false;
            }

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "samples_state_credential_settings__v";
            dataService.SelectFields = new HashSet<string>() { "collaborative_relationship_required__v" };
            dataService.WhereClause = "external_id__v = '" + EscapeSqlValue(state) + "_" + EscapeSqlValue(credential) + "_CollaborativeRequired'";
            dataService.Execute();

            foreach (SObject entity in dataService.GetSObjects())
            {

                object value = entity.GetValue("collaborative_relationship_required__v");
                if (value is bool)
                {
                    bool requiredValue = (bool)value;
                    if (requiredValue)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #region Location Services Monitoring 

        /// <summary>
        /// Reads the location services setting and falls back to false when it is not set.
        /// </summary>
        public static bool IsEnableLocationServicesActive
        {
            get
            {
                return TortenexSettings.GetBooleanWithDefault(ConstantsTable_TortenexSettings.Setting_enable_location_services, def: false);
            }
        }

        /// <summary>
        /// True only when all three signature location fields (longitude, latitude, status) have
        /// definitions and each one is editable. Any missing or read-only field gives false.
        /// </summary>
        public static bool HasFLSToSignatureLocationFields
        {
            get
            {
                var longitude = MetadataProvider.GetFieldDefn(ConstantsTable_Call2.LocalCallObjectName, ConstantsTable_Call2.Field_SignatureLocationLongitude);
                var latitude = MetadataProvider.GetFieldDefn(ConstantsTable_Call2.LocalCallObjectName, ConstantsTable_Call2.Field_SignatureLocationLatitude);
                var status = MetadataProvider.GetFieldDefn(ConstantsTable_Call2.LocalCallObjectName, ConstantsTable_Call2.Field_LocationServicesStatus);

                if (longitude != null
                    && latitude != null
                    && status != null
                    && longitude.Editable
                    && latitude.Editable
                    && status.Editable)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Same all-or-nothing rule for the three CLM location fields on the call.
        /// </summary>
        public static bool HasFLSToCLMLocationFields
        {
            get
            {
                var longitude = MetadataProvider.GetFieldDefn(
                    ConstantsTable_Call2.LocalCallObjectName,
                    ConstantsTable_Call2.Field_ClmLocationLongitude);

                var latitude = MetadataProvider.GetFieldDefn(
                    ConstantsTable_Call2.LocalCallObjectName,
                    ConstantsTable_Call2.Field_ClmLocationLatitude);

                var status = MetadataProvider.GetFieldDefn(
                    ConstantsTable_Call2.LocalCallObjectName,
                    ConstantsTable_Call2.Field_ClmLocationStatus);

                if (longitude != null
                    && latitude != null
                    && status != null
                    && longitude.Editable
                    && latitude.Editable
                    && status.Editable)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Same rule for submit location, which also includes the submit timestamp, so four fields
        /// must all exist and be editable.
        /// </summary>
        public static bool HasFLSToSubmitLocationFields
        {
            get
            {
                var longitude = MetadataProvider.GetFieldDefn(ConstantsTable_Call2.LocalCallObjectName, ConstantsTable_Call2.Field_SubmitLocationLongitude);
                var latitude = MetadataProvider.GetFieldDefn(ConstantsTable_Call2.LocalCallObjectName, ConstantsTable_Call2.Field_SubmitLocationLatitude);
                var status = MetadataProvider.GetFieldDefn(ConstantsTable_Call2.LocalCallObjectName, ConstantsTable_Call2.Field_SubmitLocationStatus);
                var timestamp = MetadataProvider.GetFieldDefn(ConstantsTable_Call2.LocalCallObjectName, ConstantsTable_Call2.Field_SubmitTimestamp);

                if (longitude != null
                    && latitude != null
                    && status != null
                    && timestamp != null
                    && longitude.Editable
                    && latitude.Editable
                    && status.Editable
                    && timestamp.Editable)
                {
                    return true;
                }
                return false;
            }
        }

        #endregion

        #region Call Back Dating

        /// <summary>
        /// Gets the Call Date Threshold (in days) from Vault Settings. 
        /// The Call Date (in Call Report) can only be as far back as X days from Today's Date
        /// </summary>
        public static int CALL_BACKDATE_THRESHOLD
        {
            get
            {
                return TortenexSettings.GetIntegerWithDefault("call_backdate_limit__v"); //Default value for exception is -1
            }
        }

        /// <summary>
        /// Determines if the passed in call date is within the threshold
        /// </summary>
        public static bool IsCallBackDatingValid(DateTime callDate)
        {
            // A negative threshold switches the check off and every date is accepted. Only the
            // whole-day difference from today counts. With threshold 7 and today the 10th, a call
            // on the 3rd (7 days) is valid and one on the 2nd (8 days) is not. Future dates give a
            // negative difference and are always valid.
            int callBackDateThreshold = VMCallUtils.CALL_BACKDATE_THRESHOLD;

            if (callBackDateThreshold >= 0)
            {
                callDate = callDate.Date; //This strips the time component if any
                DateTime callDateLimit = DateTime.Today.Date;
                if (callDateLimit.Subtract(callDate).Days > callBackDateThreshold)
                {
                    return false;
                }
            }
            return true;
        }

        #region Public \ Private methods that do data retrieval operations

        /// <summary>
        /// This function gets the Next Call Notes for this Account for the latest Call Report that this User created.
        /// </summary>
        public static string GetNextCallNotes(string accountId)
        {
            IMetadataProvider metadataProvider = MetadataProvider;
            IDataService dataService = DataServiceFactory.GetInstance();

            dataService.ObjectName = ConstantsTable_Call2.LocalCallObjectName;
            dataService.SelectFields = new HashSet<string>() { ConstantsTable_Call2.Field_NextCallNotes };

            //Sort first by Call Date then by DateTime then by ID, in case the call_date is the same.
            if (metadataProvider.GetFieldDefn(ConstantsTable_Call2.LocalCallObjectName, ConstantsTable_Call2.Field_CallDateTime) != null)
            {
                // Tie-breaking on id makes the result repeatable when two calls share the same
                // date and time.
                dataService.WhereClause = ConstantsTable_Call2.Field_Status + "!='" + ConstantsTable_Call2.ValuePlanned + "'"
                                          + " and " + ConstantsTable.Field_Account + "='" + EscapeSqlValue(accountId) + "' "
                                          + " and " + ConstantsTable.Field_OwnerId + "='" + EscapeSqlValue(metadataProvider.GetUserInfo()?.userId) + "' "
                                          + $"Order By {ConstantsTable_Call2.Field_CallDate} DESC, {ConstantsTable_Call2.Field_CallDateTime} DESC, {ConstantsTable.Field_Id} DESC LIMIT 1";
            }
            else
            {
                dataService.WhereClause = ConstantsTable_Call2.Field_Status + "!='" + ConstantsTable_Call2.ValuePlanned + "'"
                                          + " and " + ConstantsTable.Field_Account + "='" + EscapeSqlValue(accountId) + "' "
                                          + " and " + ConstantsTable.Field_OwnerId + "='" + EscapeSqlValue(metadataProvider.GetUserInfo()?.userId) + "' "
                                          + $"Order By {ConstantsTable_Call2.Field_CallDate} DESC, {ConstantsTable.Field_Id} DESC LIMIT 1";
            }

            // When accounts have a mobile id field and this account has one, the clause built
            // above is replaced by one that matches calls stored under either the account's id or
            // its mobile id. Sorting and filters stay the same.
            if (metadataProvider.DoesFieldExist(
                ConstantsTable_Account.AccountObjectName,
                ConstantsTable_Account.Field_MobileId))
            {
                // The account Id will be a local Id. In case the call is synced, skip the 
                // records saved with local Id and get those with remote Id.
                var acct = DataServiceUtils.GetObjectFromId(
                    ConstantsTable_Account.AccountObjectName,
                    accountId,
                    new List<string>() { ConstantsTable_Account.Field_MobileId, ConstantsTable_Account.Field_Id })
                    as MAccount;
                if (acct != null && !string.IsNullOrEmpty(acct.mobile_id__v))
                {
                    // The default Id of the remote call should also be sorted by id
                    if (metadataProvider.GetFieldDefn(ConstantsTable_Call2.LocalCallObjectName, ConstantsTable_Call2.Field_CallDateTime) != null)
                    {
                        dataService.WhereClause = ConstantsTable_Call2.Field_Status + "!='" + ConstantsTable_Call2.ValuePlanned + "'"
                                                  + " and ("
                                                  + ConstantsTable.Field_Account + "='" + EscapeSqlValue(acct.id) + "'"
                                                  + " or " + ConstantsTable.Field_Account + "='" + EscapeSqlValue(acct.mobile_id__v) + "')"
                                                  + " and " + ConstantsTable.Field_OwnerId + "='" + EscapeSqlValue(metadataProvider?.GetUserInfo()?.userId) + "' "
                                                  + $"Order By {ConstantsTable_Call2.Field_CallDate} DESC, {ConstantsTable_Call2.Field_CallDateTime} DESC, {ConstantsTable.Field_Id} DESC LIMIT 1";
                    }
                    else
                    {
                        dataService.WhereClause = ConstantsTable_Call2.Field_Status + "!='" + ConstantsTable_Call2.ValuePlanned + "'"
                                                  + " and ("
                                                  + ConstantsTable.Field_Account + "='" + EscapeSqlValue(acct.id) + "'"
                                                  + " or " + ConstantsTable.Field_Account + "='" + EscapeSqlValue(acct.mobile_id__v) + "')"
                                                  + " and " + ConstantsTable.Field_OwnerId + "='" + EscapeSqlValue(metadataProvider?.GetUserInfo()?.userId) + "' "
                                                  + $"Order By {ConstantsTable_Call2.Field_CallDate} DESC, {ConstantsTable.Field_Id} DESC LIMIT 1";
                    }
                }
            }

            dataService.Execute();

            // Only the first row is returned, which is the single row the LIMIT 1 allows.
            foreach (SObject obj in dataService.GetSObjects())
            {
                return (obj as MCall).next_call_notes__v;
            }
            return string.Empty;
        }

        #endregion
        #endregion

        #region Sample Limit Monitoring
        /// <summary>
        /// Requires the sample limit object, the call sample object, a limit-applied field and an
        /// editable apply-limit field. If the call sample object is missing, the other checks are
        /// skipped and the result is false.
        /// </summary>
        public static bool IsSampleLimitsConfigured()
        {
            IMetadataProvider metadataProvider = MetadataProvider;
            var slObject = metadataProvider.GetDescribeObjectResult(
                                SeltaVo.Model.ISampleLimit.ObjectName);

            bool result = false;
            if (metadataProvider.GetDescribeObjectResult(
                ConstantsTable_CallSample.LocalObjectName) != null)
            {
                var applyLimit = metadataProvider.GetObjectField(
                    ConstantsTable_CallSample.Field_ApplyLimit, 
                    ConstantsTable_CallSample.LocalObjectName);

                var limitApplied = metadataProvider.GetObjectField(
                    ConstantsTable_CallSample.Field_LimitApplied, 
                    ConstantsTable_CallSample.LocalObjectName);

                if (slObject != null
                    && limitApplied != null
                    && (applyLimit != null && applyLimit.Editable))
                {
                    result = true;
                }
            }
            return result;
        }

        #region Validation Sample Limit

        // For sync purpose
        public static List<string> GetSampleLimitErrors(IEnumerable<CallSample> samples, string sampleReceiverId, DateTime? callDate, bool submitting, bool isSwap, bool bUserLevel = false)
        {
            if (samples.Count() == 0 || callDate == null)
            {
                return null;
            }

            // Null or empty product ids are dropped after Distinct. The Union calls that follow
            // keep the sequence free of duplicates.
            IEnumerable<string> allProds = samples.Select(x => x.Product.Product.id).Distinct().Where(x => !string.IsNullOrEmpty(x));
            var prodGroupMapping = 
                RepoProducts.GetProductGroups(
                    allProds, 
                    ConstantsTable_Products.SampleProductGroupType);

            foreach (var item in prodGroupMapping)
            {
                allProds = allProds.Union(item.Value.Select(x => x.product_catalog__v));
            }

            var prodMapping = RepoProducts.GetProducts(allProds);

            // Handle UC9 - Call date changed
            if (TortenexSettings.GetIntegerWithDefault(ConstantsTable_TortenexSettings.Setting_disable_call_datetime_overwrite__v, def: -1) < 0 && !submitting)
            {
                callDate = DateTime.Now.Date;
            }

            var sampleDataMapping = GetCallSampleLimits(samples, prodMapping, prodGroupMapping, callDate, sampleReceiverId, bUserLevel);
            var finalLimits = FindMostRestrictiveLimit(sampleDataMapping, samples, true);
            return GetSampleLimitValidationErrorMessage(finalLimits, prodMapping, submitting, isSwap);
        }

        /// <summary>
        /// Earmarked quantities are updated before limits. The two steps read the same sample list
        /// but write different properties.
        /// </summary>
        public static void UpdateSampleLimitsAndQuantities(VMCallReport vmCallReport, ObservableCollection<CallSample> displaySampleItems = null)
        {
            UpdateSampleEarmarkedQuantities(vmCallReport, displaySampleItems);
            UpdateSampleLimitMonitoringLimits(vmCallReport, displaySampleItems);
        }

        /// <summary>
        /// Update earmarked quantity for signed samples on the call. This should not include current sample if existing,
        /// since the current sample will be included in the sample limit validation
        /// </summary>
        private static void UpdateSampleEarmarkedQuantities(VMCallReport vmCallReport, ObservableCollection<CallSample> displaySampleItems = null)
        {
            IEnumerable<CallSample> samples = displaySampleItems != null 
                ? displaySampleItems 
                : vmCallReport.CallDataSamples.GetAllSamples();

            if (!samples.Any())
            {
                return;
            }

            foreach (CallSample sample in samples)
            {
                var grpSamples = samples.Where(s => s?.Sample != null
                                                    && !s.Equals(sample)
                                                    && s.SelectedLot != null
                                                    && s.SelectedLot.Equals(sample.SelectedLot));
                sample.EarmarkedQuantity = grpSamples.Sum(s => s.Sample.quantity__v);
            }
        }

        /// <summary>
        /// Sets the display limit and error text on each sample. Soft limits are included, unlike
        /// in GetSampleLimitErrors. It does nothing when sample limit monitoring is off or there
        /// are no samples. Limits are judged against the call's own date, and account-level totals
        /// use the sample receiver's account id.
        /// </summary>
        private static void UpdateSampleLimitMonitoringLimits(VMCallReport vmCallReport, ObservableCollection<CallSample> displaySampleItems = null)
        {
            if(!TortenexSettings.EnableSLMonitoring)
            {
                return;
            }
            IEnumerable<CallSample> samples = new List<CallSample>();

            if (displaySampleItems != null)
            {
                samples = displaySampleItems;
            }
            else
            {
                samples = vmCallReport.CallDataSamples.GetAllSamples();
            }

            if (samples.Count() == 0)
            {
                return;
            }

            // populate all related prodcuts
            IEnumerable<string> allProds = samples.Select(x => x.Product.Product.id).Distinct().Where(x => !string.IsNullOrEmpty(x));
            var prodGroupMapping = RepoProducts.GetProductGroups(allProds, ConstantsTable_Products.SampleProductGroupType);
            foreach (var item in prodGroupMapping)
            {
                allProds = allProds.Union(item.Value.Select(x => x.product_catalog__v));
            }
            // lookup all related products
            var prodMapping = RepoProducts.GetProducts(allProds);

            var accountId = vmCallReport.SampleReceiver == null ? null : vmCallReport.SampleReceiver.Entity.id;

            //get sampleProduct limits for calculation
            var sampleDataMapping = GetCallSampleLimits(samples, prodMapping, prodGroupMapping, vmCallReport.Call.call_date__v, accountId, false);
            var finalLimits = FindMostRestrictiveLimit(sampleDataMapping, samples, false);

            foreach (CallSample sample in samples)
            {
                string currentAccount = string.Empty;
                // A sample with no account of its own is matched against limits for the sample
                // receiver.
                if (string.IsNullOrEmpty(sample.Sample.account__v))
                {
                    currentAccount = accountId;
                }
                else
                {
                    currentAccount = sample.Sample.account__v;
                }


                // A limit applies when it is on this sample's product or lists the product among
                // its group members, and it is either not tied to an account or tied to the
                // sample's effective account.
                var sampleLimits = finalLimits.Where(x => (x.ProductId == sample.Product.Product.id || x.Products.Contains(sample.Product.Product.id)) && 
                    (string.IsNullOrEmpty(x.AccountId) || x.AccountId == currentAccount));
                bool isOverlimit = false;
                var sampleLimitDisplay = new SampleLimitDisplay();
                
                var amountDbfield = MetadataProvider.GetObjectField(
                    ISampleLimit.FieldLimitAmount,
                    ISampleLimit.ObjectName, true);
                if (sampleLimits != null && sampleLimits.Count() > 0)
                {
                    sampleLimitDisplay.Price =  sample.Product.Product.product_value__v;
                    string quantityError = string.Empty;
                    foreach (var limit in sampleLimits)
                    {
                        bool overLimit = false;
                        // The display keeps the lowest remaining quantity seen so far, and a limit
                        // equal to the current minimum replaces it. Over-limit handling runs only
                        // for a limit that becomes the new minimum. With limits remaining 5 then
                        // 3, both are handled; with 3 then 5, the 5 is skipped.
                        if (limit.RemainingQuantity != null && (sampleLimitDisplay.Quantity == null || limit.RemainingQuantity <= sampleLimitDisplay.Quantity))
                        {
                            sampleLimitDisplay.Quantity = limit.RemainingQuantity;
                            if (limit.Overlimit)
                            {
                                if (limit.IsHardLimit)
                                {
                                    sampleLimitDisplay.IsHardLimit = true;
                                    sample.ErrorLimit = MessageManager.getMessageCatalogWithDefault("SAMPLE_LIMIT_REACHED", MessageCatalogConstants.MSG_CAT_SAMPLE_LIMITS,
                                        "Limit reached");
                                    // Only a hard quantity breach sets this flag. It stops the
                                    // amount branch of the same limit from overwriting "Limit
                                    // reached" with an amount message.
                                    overLimit = true;
                                }
                                else
                                {
                                    sampleLimitDisplay.IsHardLimit = false;
                                    // The excess is the total quantity minus the remaining
                                    // quantity. With 12 units on the call against 10 remaining,
                                    // the message reports 2.
                                    quantityError = (limit.Quantity - limit.RemainingQuantity).ToString();
                                    sample.ErrorLimit = MessageManager.getMessageCatalogWithDefault("SAMPLE_LIMIT_EXCEEDED",
                                        MessageCatalogConstants.MSG_CAT_SAMPLE_LIMITS, "Limit Exceeded by {0}", quantityError);
                                }
                                isOverlimit = true;
                            }
                        }
                        // Amounts follow the same lowest-remaining rule as quantities, tracked
                        // independently, so the displayed quantity and amount may come from
                        // different limits.
                        if (limit.RemainingAmount != null && (sampleLimitDisplay.Amount == null || limit.RemainingAmount <= sampleLimitDisplay.Amount))
                        {
                            sampleLimitDisplay.Amount = limit.RemainingAmount;
                            if (limit.Overlimit && !overLimit)
                            {
                                if (limit.IsHardLimit)
                                {
                                    sampleLimitDisplay.IsHardLimit = true;
                                    sample.ErrorLimit = MessageManager.getMessageCatalogWithDefault("SAMPLE_LIMIT_REACHED", MessageCatalogConstants.MSG_CAT_SAMPLE_LIMITS,
                                        "Limit reached");
                                }
                                else if (limit.Amount != null)
                                {
                                    sampleLimitDisplay.IsHardLimit = false;
                                    // The excess amount is formatted with the sample limit amount
                                    // field's metadata and the current culture. When a soft
                                    // quantity excess was already found, both are shown as
                                    // "quantity/amount".
                                    var amount = ValueFormatterAPI.ValueToString((limit.Amount - limit.RemainingAmount), amountDbfield, LocalizationUtils.Culture);
                                    if (string.IsNullOrEmpty(quantityError))
                                    {
                                        sample.ErrorLimit = MessageManager.getMessageCatalogWithDefault("SAMPLE_LIMIT_EXCEEDED", MessageCatalogConstants.MSG_CAT_SAMPLE_LIMITS,
                                           "Limit Exceeded by {0}", amount);
                                    }
                                    else
                                    {
                                        sample.ErrorLimit = MessageManager.getMessageCatalogWithDefault("SAMPLE_LIMIT_EXCEEDED", MessageCatalogConstants.MSG_CAT_SAMPLE_LIMITS,
                                           "Limit Exceeded by {0}", quantityError + "/" + amount);
                                    }
                                }
                                isOverlimit = true;
                            }
                        }
                    }
                }
                sample.UpdateSampleLimit(sampleLimitDisplay);
                // Error text left over from an earlier run is cleared when none of the sample's
                // limits is now exceeded.
                if (!isOverlimit && !string.IsNullOrEmpty(sample.ErrorLimit))
                    sample.ErrorLimit = string.Empty;
            }
        }

        #region Retrieve Limits
        /// <summary>
        /// Returns a map keyed by product id. For each product it holds user-level totals and
        /// limits (UserSampleLimitData) and per-account totals and limits keyed by AccountKey.
        /// Samples whose limit is already applied or marked to apply are left out of the totals.
        /// Group products found through productGroups get their own entries, filled from the sample
        /// products' account totals. An empty sample list returns an empty map.
        /// </summary>
        public static Dictionary<string, ProductSampleLimitData> GetCallSampleLimits(IEnumerable<CallSample> samples, Dictionary<string, MProduct> productsDict, Dictionary<string, List<MProductGroup>> productGroups, DateTime? callDate, string sampleReceiverId, bool bUserLevel)
        {
            var sampleDataMapping = new Dictionary<string, ProductSampleLimitData>();
            if (samples.Count() == 0)
            {
                return sampleDataMapping;
            }

            //lookup all sample limit at one time
            var samplelimitsMappingbyProd = RepoSampleLimit.GetProductSampleLimits(productsDict.Keys);
            // get All limit first to save sql lookup time
            foreach (var group in samples.GroupBy(x => x.Product))
            {
                var prodKeyForMapping = group.Key.Product.id;
                if (!sampleDataMapping.ContainsKey(prodKeyForMapping))
                {
                    sampleDataMapping[prodKeyForMapping] = new ProductSampleLimitData();
                }

                var accountLimitMapping = sampleDataMapping[prodKeyForMapping].AccountSampleLimitMapping;
                foreach (var sample in group)
                {
                    if (!sample.Sample.limit_applied__v && !sample.Sample.apply_limit__v)
                    {
                        // adding a sample to the mapping object
                        if (sampleDataMapping[prodKeyForMapping].UserSampleLimitData == null)
                        {
                            sampleDataMapping[prodKeyForMapping].UserSampleLimitData = new SampleLimitData();
                        }

                        // add current value to product level data
                        sampleDataMapping[prodKeyForMapping].UserSampleLimitData.Quantity += sample.Sample.quantity__v;
                        if (group.Key.Product.product_value__v != null)
                        {
                            // The amount is quantity times product value, added onto the running
                            // total. Products without a value leave the amount null. For example,
                            // samples of 2 and 3 units at value 10 give quantity 5 and amount 50.
                            sampleDataMapping[prodKeyForMapping].UserSampleLimitData.Amount = sampleDataMapping[prodKeyForMapping].UserSampleLimitData.Amount.GetValueOrDefault() +
                                (sample.Sample.quantity__v * group.Key.Product.product_value__v);
                        }
                        if (!bUserLevel)
                        {
                            // add value to account level data
                            string AccountId = string.Empty;
                            //use sample receiver account if there is no account specified
                            if (string.IsNullOrEmpty(sample.Sample.account__v) || (sample.Product.Product.product_type__v != null && sample.Product.Product.product_type__v.Equals(ConstantsTable_Products.HighValuePromotionalSampleProductType)))
                            {
                                AccountId = sampleReceiverId;
                            }
                            else
                            {
                                AccountId = sample.Sample.account__v;
                            }
                            if (!string.IsNullOrEmpty(AccountId))
                            {
                                // Loads the account once per sample to get its name and object
                                // type. The key then carries these, so later stages can build
                                // messages and match templates without further queries.
                                var account =
                                    DataServiceUtils.GetObjectFromId(
                                        ConstantsTable_Account.AccountObjectName,
                                        AccountId,
                                        new HashSet<string>() { ConstantsTable_Account.Field_Id, "formatted_name__v", "object_type__v" })
                                    as MAccount;
                                if (account != null)
                                {
                                    // Save off account id and name so we don't have to query the database later.
                                    var accountKey =
                                        new AccountKey
                                        {
                                            Id = account.id,
                                            AccountType = MetadataProvider.GetObjectTypeApiNameById(account.object_type__v, ConstantsTable_Account.AccountObjectName, ObjectTypeFilter.CLMSentAccount),
                                            FormattedName = account.formatted_name__v,
                                        };
                                    account.AccountType = MetadataProvider.GetObjectTypeApiNameById(account.object_type__v, ConstantsTable_Account.AccountObjectName, ObjectTypeFilter.CLMSentAccount);
                                    if (!accountLimitMapping.ContainsKey(accountKey))
                                    {
                                        accountLimitMapping.Add(accountKey, new SampleLimitData());
                                    }

                                    //add current value to account level limit
                                    accountLimitMapping[accountKey].Quantity += sample.Sample.quantity__v;
                                    if (group.Key.Product.product_value__v != null)
                                    {
                                        accountLimitMapping[accountKey].Amount = accountLimitMapping[accountKey].Amount.GetValueOrDefault() +
                                            (sample.Sample.quantity__v * group.Key.Product.product_value__v);
                                    }
                                }
                            }
                        }
                    }
                }

                // lookup all related limit at product level
                if (sampleDataMapping[prodKeyForMapping].UserSampleLimitData != null)
                {
                    // A null account id makes LookupSampleLimits search only for user-level limit
                    // groups.
                    var keylimits = LookupSampleLimits(group.Key.Product.id, null, callDate, samplelimitsMappingbyProd, false);
                    bool bCurrencyMatch = true;
                    foreach (var limit in keylimits)
                    {
                        // Once any limit's currency differs from the product's currency, this flag
                        // stays false for the rest of the loop, so remaining amounts are dropped
                        // for that limit and every later one. Remaining quantities are still used.
                        if (!string.IsNullOrEmpty(limit.CurrencyIsoCode) && !string.IsNullOrEmpty(group.Key.Product.CurrencyIsoCode) && !limit.CurrencyIsoCode.Equals(group.Key.Product.CurrencyIsoCode))
                        {
                            bCurrencyMatch = false;
                        }

                        if (!string.IsNullOrEmpty(limit.sample_limit_type__v))
                        {
                            var limitType = limit.sample_limit_type__v;
                            var limitSubType = VSampleLimitType.None;
                            // User-level limits map to UserProduct, or to UserProductPerCall when
                            // the per-call flag is set. Per-call types without that flag, and
                            // every other type, are skipped.
                            if (limitType.Equals(ConstantsTable_SampleLimits.LimitTypeUserSingle))
                            {
                                limitSubType = VSampleLimitType.UserProduct;
                            }
                            else if (limitType.Equals(ConstantsTable_SampleLimits.LimitTypeUserSingleCall))
                            {
                                if (limit.limit_per_call__v)
                                {
                                    limitSubType = VSampleLimitType.UserProductPerCall;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }

                            var prodSampleLimits = sampleDataMapping[prodKeyForMapping].UserSampleLimitData.ProdSampleLimits;
                            if (!prodSampleLimits.ContainsKey(limitSubType))
                            {
                                prodSampleLimits.Add(limitSubType, new List<QuantityAmount>());
                            }

                            var newQuantityAmount = new QuantityAmount();
                            if (limit.remaining_quantity__v != null)
                            {
                                newQuantityAmount.Quantity = limit.remaining_quantity__v;
                            }
                            if (limit.remaining_amount__v != null && bCurrencyMatch)
                            {
                                newQuantityAmount.Amount = limit.remaining_amount__v;
                            }
                            newQuantityAmount.IsHardLimit = limit.enforce_limit__v;

                            prodSampleLimits[limitSubType].Add(newQuantityAmount);
                        }
                    }
                }
                // lookup related limit at account level
                if (accountLimitMapping.Count > 0)
                {
                    // Each account gets the limits found for that account and product and its own
                    // currency check. The account-specific and template limits are then merged, so
                    // a limit set on the account overrides the matching template values.
                    foreach (var keyValue in accountLimitMapping)
                    {
                        var sampleLimitData = keyValue.Value;

                        var keylimits = LookupSampleLimits(group.Key.Product.id, keyValue.Key.Id, callDate, samplelimitsMappingbyProd, false);
                        bool bCurrencyMatch = true;
                        foreach (var limit in keylimits)
                        {
                            if (!string.IsNullOrEmpty(limit.CurrencyIsoCode) && !string.IsNullOrEmpty(group.Key.Product.CurrencyIsoCode) && !limit.CurrencyIsoCode.Equals(group.Key.Product.CurrencyIsoCode))
                            {
                                bCurrencyMatch = false;
                            }
                            //populate Account file at this point for convenience
                            if (!string.IsNullOrEmpty(limit.sample_limit_type__v))
                            {
                                var limitType = limit.sample_limit_type__v;
                                var limitSubType = VSampleLimitType.None;
                                if (limitType.Equals(ConstantsTable_SampleLimits.LimitTypeUserAccountProduct))
                                {
                                    limitSubType = VSampleLimitType.AccountUserProduct;
                                }
                                else if (limitType.Equals(ConstantsTable_SampleLimits.LimitTypeAccountProduct))
                                {
                                    // A limit with no account but with account types is a
                                    // template. It applies only when the account's type equals
                                    // that text exactly. Otherwise the limit is skipped for this
                                    // account.
                                    if (string.IsNullOrEmpty(limit.account__v) && !string.IsNullOrEmpty(limit.account_types__v))
                                    {
                                        if (string.IsNullOrEmpty(keyValue.Key.AccountType) || !limit.account_types__v.Equals(keyValue.Key.AccountType))
                                        {
                                            continue;
                                        }
                                        limitSubType = VSampleLimitType.AccountProductTemplate;
                                    }
                                    else
                                    {
                                        limitSubType = VSampleLimitType.AccountProduct;
                                    }
                                }
                                else if (limitType.Equals(ConstantsTable_SampleLimits.LimitTypeUserAccountProductCall))
                                {
                                    if (limit.limit_per_call__v)
                                    {
                                        limitSubType = VSampleLimitType.AccountUserProductPerCall;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                else if (limitType.Equals(ConstantsTable_SampleLimits.LimitTypeAccountProductCall))
                                {
                                    if (limit.limit_per_call__v)
                                    {
                                        if (string.IsNullOrEmpty(limit.account__v) && !string.IsNullOrEmpty(limit.account_types__v))
                                        {
                                            if (string.IsNullOrEmpty(keyValue.Key.AccountType) || !limit.account_types__v.Equals(keyValue.Key.AccountType))
                                            {
                                                continue;
                                            }
                                            limitSubType = VSampleLimitType.AccountProductPerCallTemplate;
                                        }
                                        else
                                        {
                                            limitSubType = VSampleLimitType.AccountProductPerCall;
                                        }
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    continue;
                                }

                                var prodSampleLimits = sampleLimitData.ProdSampleLimits;
                                if (prodSampleLimits != null)
                                {
                                    if (!prodSampleLimits.ContainsKey(limitSubType))
                                    {
                                        prodSampleLimits.Add(limitSubType, new List<QuantityAmount>());
                                    }

                                    var newQuantityAmount = new QuantityAmount();
                                    if (limit.remaining_quantity__v != null)
                                    {
                                        newQuantityAmount.Quantity = limit.remaining_quantity__v;
                                    }
                                    if (limit.remaining_amount__v != null && bCurrencyMatch)
                                    {
                                        newQuantityAmount.Amount = limit.remaining_amount__v;
                                    }
                                    newQuantityAmount.IsHardLimit = limit.enforce_limit__v;
                                    prodSampleLimits[limitSubType].Add(newQuantityAmount);
                                }
                            }
                        }
                        // merge user account limit with user account template limit
                        mergeAccountWithTemplate(sampleLimitData.ProdSampleLimits);
                    }
                }
            }

            // look for additional product group to add to the mapping
            if (sampleDataMapping.Count > 0 && !bUserLevel)
            {
                var callProdGroups = productGroups;

                foreach (var prodgroup in callProdGroups)
                {
                    if (prodgroup.Value.Count > 0)
                    {
                        // Finds the entry already built for the sample product that owns this
                        // group list, along with its key, which equals the group list's key.
                        var sampleDataMappingProd = sampleDataMapping.First(x => x.Key == prodgroup.Key).Value;
                        var prodGroupIdForMapping = sampleDataMapping.First(x => x.Key == prodgroup.Key).Key;
                        if (sampleDataMappingProd != null)
                        {
                            var accountLimitMapping = sampleDataMappingProd.AccountSampleLimitMapping;
                            // Check for product group limits
                            foreach (var pdgroup in prodgroup.Value)
                            {
                                var startdt = pdgroup.start_date__v;
                                var enddt = pdgroup.end_date__v;
                                // The group membership must have both a start and an end date, and
                                // the call date must fall between them, inclusive at both ends.
                                if (startdt != null && enddt != null && !(startdt > callDate) && !(enddt < callDate))
                                {
                                    var newprod = pdgroup.product_catalog__v;
                                    if (productsDict.ContainsKey(newprod))
                                    {
                                        if (!sampleDataMapping.ContainsKey(newprod))
                                        {
                                            sampleDataMapping.Add(newprod, new ProductSampleLimitData());
                                        }
                                        // Records which sample products on the call belong to this
                                        // group product. FindMostRestrictiveLimit uses this to add
                                        // template quantities.
                                        sampleDataMapping[newprod].ProductsOnCall.Add(prodGroupIdForMapping);
                                        // check account based limit for this group
                                        foreach (var accountLimit in accountLimitMapping)
                                        {
                                            AccountKey accountKey = accountLimit.Key;
                                            var keylimits = LookupSampleLimits(newprod, accountKey.Id, callDate, samplelimitsMappingbyProd, true);
                                            if (keylimits.Count > 0)
                                            {
                                                var accountGroupLimits = sampleDataMapping[newprod].AccountSampleLimitMapping;
                                                if (!accountGroupLimits.ContainsKey(accountKey))
                                                {
                                                    accountGroupLimits.Add(accountKey, new SampleLimitData());
                                                }
                                                accountGroupLimits[accountKey].Products.Add(prodGroupIdForMapping);
                                                // add value to account level data
                                                accountGroupLimits[accountKey].Quantity += accountLimit.Value.Quantity;
                                                if (sampleDataMappingProd.AccountSampleLimitMapping[accountKey].Amount != null)
                                                {
                                                    accountGroupLimits[accountKey].Amount = accountGroupLimits[accountKey].Amount.GetValueOrDefault() + accountLimit.Value.Amount;
                                                }

                                                bool bCurrencyMatch = true;
                                                foreach (var limit in keylimits)
                                                {
                                                    if (!string.IsNullOrEmpty(limit.CurrencyIsoCode) && !string.IsNullOrEmpty(productsDict[newprod].CurrencyIsoCode) && !limit.CurrencyIsoCode.Equals(productsDict[newprod].CurrencyIsoCode))
                                                    {
                                                        bCurrencyMatch = false;
                                                    }

                                                    if (!string.IsNullOrEmpty(limit.sample_limit_type__v))
                                                    {
                                                        var limitType = limit.sample_limit_type__v;
                                                        var limitSubType = VSampleLimitType.None;
                                                        if (limitType.Equals(ConstantsTable_SampleLimits.LimitTypeAccountGroup))
                                                        {
                                                            if (string.IsNullOrEmpty(limit.account__v) && !string.IsNullOrEmpty(limit.account_types__v))
                                                            {
                                                                if (string.IsNullOrEmpty(accountKey.AccountType) || !limit.account_types__v.Equals(accountKey.AccountType))
                                                                {
                                                                    continue;
                                                                }
                                                                limitSubType = VSampleLimitType.AccountProductGroupTemplate;
                                                            }
                                                            else
                                                            {
                                                                limitSubType = VSampleLimitType.AccountProductGroup;
                                                            }
                                                        }
                                                        else if (limitType.Equals(ConstantsTable_SampleLimits.LimitTypeAccountGroupCall))
                                                        {
                                                            if (limit.limit_per_call__v)
                                                            {
                                                                if (string.IsNullOrEmpty(limit.account__v) && !string.IsNullOrEmpty(limit.account_types__v))
                                                                {
                                                                    if (string.IsNullOrEmpty(accountKey.AccountType) || !limit.account_types__v.Equals(accountKey.AccountType))
                                                                    {
                                                                        continue;
                                                                    }
                                                                    limitSubType = VSampleLimitType.AccountProductGroupPerCallTemplate;
                                                                }
                                                                else
                                                                {
                                                                    limitSubType = VSampleLimitType.AccountProductGroupPerCall;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                continue;
                                                            }
                                                        }
                                                        else if (!limit.limit_per_call__v)
                                                        {
                                                            continue;
                                                        }

                                                        var prodSampleLimits = accountGroupLimits[accountKey].ProdSampleLimits;
                                                        if (!prodSampleLimits.ContainsKey(limitSubType))
                                                        {
                                                            prodSampleLimits.Add(limitSubType, new List<QuantityAmount>());
                                                        }

                                                        var newQuantityAmount = new QuantityAmount();
                                                        if (limit.remaining_quantity__v != null)
                                                        {
                                                            newQuantityAmount.Quantity = limit.remaining_quantity__v;
                                                        }
                                                        if (limit.remaining_amount__v != null && bCurrencyMatch)
                                                        {
                                                            newQuantityAmount.Amount = limit.remaining_amount__v;
                                                        }
                                                        newQuantityAmount.IsHardLimit = limit.enforce_limit__v;
                                                        // An entry equal to one already stored, as judged by
                                                        // QuantityAmount's equality, is not added twice. A
                                                        // second sample product in the same group therefore
                                                        // does not repeat the group's limits.
                                                        if (!prodSampleLimits[limitSubType].Contains(newQuantityAmount))
                                                            prodSampleLimits[limitSubType].Add(newQuantityAmount);
                                                    }
                                                }
                                                // merge user account limit with user account template limit
                                                mergeAccountWithTemplate(accountGroupLimits[accountKey].ProdSampleLimits);
                                            }
                                        }
                                        //do not look up product group level limit as we do not need it
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return sampleDataMapping;
        }


        /// <summary>
        /// Lookup applicable sample limit from cached mapping
        /// </summary>
        internal static List<SeltaVo.Model.MSampleLimit> LookupSampleLimits(string productId, string accountId, DateTime? callDate, Dictionary<string, List<SeltaVo.Model.MSampleLimit>> productSamplelimitsMapping, bool bGroupSample)
        {
            // Holds the current user's id, which is passed where a limit group key expects a user.
            string userCredential = MetadataProvider.GetUserInfo()?.userId;
            var result = new List<SeltaVo.Model.MSampleLimit>();
            if (productSamplelimitsMapping.ContainsKey(productId))
            {
                List<SeltaVo.Model.MSampleLimit> samplelimitsItem = productSamplelimitsMapping[productId];
                if (samplelimitsItem.Count == 0)
                {
                    return result;
                }
                // deternime the group id we need to do lookup for
                ISet<string> searchSLGId = new HashSet<string>();
                if (string.IsNullOrEmpty(accountId))
                {
                    searchSLGId.Add(RepoSampleLimit.getSampleLimitGroupIdforAccount(null, productId, userCredential, isTemplate: false));
                }
                else if (!bGroupSample)
                {
                    searchSLGId.Add(RepoSampleLimit.getSampleLimitGroupIdforAccount(accountId, productId, userCredential, isTemplate: false));
                    searchSLGId.Add(RepoSampleLimit.getSampleLimitGroupIdforAccount(accountId, productId, null, isTemplate: false));
                    searchSLGId.Add(RepoSampleLimit.getSampleLimitGroupIdforAccount(null, productId, null, isTemplate: true));
                }
                else
                {
                    searchSLGId.Add(RepoSampleLimit.getSampleLimitGroupIdforAccount(accountId, productId, null, isTemplate: false));
                    searchSLGId.Add(RepoSampleLimit.getSampleLimitGroupIdforAccount(null, productId, null, isTemplate: true));

                }
                foreach (var item in samplelimitsItem)
                {
                    // A limit needs a start date to apply. A null end date never excludes it,
                    // because a lifted comparison with null is false. A null call date passes both
                    // date checks for any limit that has a start date.
                    if (item.start_date__v != null && !(item.start_date__v > callDate) && !(item.end_date__v < callDate))
                    {
                        if (searchSLGId.Contains(item.group_id__v))
                        {
                            result.Add(item);
                        }
                    }
                }
            }
            return result;
        }

        #region Restrictive Limit
        /// <summary>
        /// Reduces each product's limits to at most one quantity entry and one amount entry per
        /// account, plus user-level entries. A user-level entry is kept only if no account entry
        /// already covers that measure. When bOnlyHardLimit is set, soft limits are ignored. An
        /// entry is flagged Overlimit when its remaining value is below the total on the call.
        /// </summary>
        public static List<ProductSampleLimit> FindMostRestrictiveLimit(Dictionary<string, ProductSampleLimitData> samplelimitsData, IEnumerable<CallSample> samples, bool bOnlyHardLimit)
        {
            var overLimitList = new List<ProductSampleLimit>();
            foreach (var proditem in samplelimitsData)
            {
                ProductSampleLimit productLimit = null, productAmountLimit = null;
                long? qty = null;
                decimal? amount = null;
                var prodLvlData = proditem.Value.UserSampleLimitData;
                if (prodLvlData != null)
                {
                    foreach (var limitItem in prodLvlData.ProdSampleLimits)
                    {
                        foreach (var limit in limitItem.Value)
                        {
                            if (!limit.IsHardLimit && bOnlyHardLimit)
                                continue;
                            var limitqty = limit.Quantity;
                            var limitamt = limit.Amount;
                            // Keeps the smallest remaining quantity across all user-level limit
                            // types. For limits remaining 10 and 6, the entry carries 6 together
                            // with that limit's per-call flag and hardness.
                            if (limitqty != null && ((qty == null || limitqty < qty)))
                            {
                                qty = limitqty;

                                productLimit = new ProductSampleLimit();
                                productLimit.ProductId = proditem.Key;
                                productLimit.IsTemplate = false;
                                productLimit.IsPerCall = IsPerCallType(limitItem.Key);
                                productLimit.Quantity = prodLvlData.Quantity;
                                productLimit.RemainingQuantity = qty;
                                productLimit.IsHardLimit = limit.IsHardLimit;
                            }

                            // Amount limits are considered only when the product has a value on
                            // the call.
                            if (limitamt != null && ((prodLvlData.Amount != null && (amount == null || limitamt < amount))))
                            {
                                amount = limitamt;

                                productAmountLimit = new ProductSampleLimit();
                                productAmountLimit.ProductId = proditem.Key;
                                productAmountLimit.IsTemplate = false;
                                productAmountLimit.IsPerCall = IsPerCallType(limitItem.Key);
                                productAmountLimit.Amount = prodLvlData.Amount;
                                productAmountLimit.RemainingAmount = amount;
                                productAmountLimit.IsHardLimit = limit.IsHardLimit;
                            }

                        }
                    }
                    // For example, 8 units on the call against a remaining quantity of 6 flags the
                    // entry as over the limit. With exactly 6 units it is not flagged.
                    if (productLimit != null && productLimit.RemainingQuantity != null && productLimit.RemainingQuantity < prodLvlData.Quantity)
                    {
                        productLimit.Overlimit = true;
                    }
                    if (productAmountLimit != null && productAmountLimit.RemainingAmount != null && productAmountLimit.RemainingAmount < prodLvlData.Amount)
                    {
                        productAmountLimit.Overlimit = true;
                    }
                }
                foreach (var acccountItem in proditem.Value.AccountSampleLimitMapping)
                {
                    var accountLvlData = acccountItem.Value;
                    if (accountLvlData.ProdSampleLimits.Count == 0)
                        continue;
                    ProductSampleLimit accountSampleLimit = null, accountSampleAmountLimit = null;
                    // Account checks start from the user-level minimums, so an account entry is
                    // made only when its limit is tighter. A user limit of 10 remaining with an
                    // account limit of 15 gives no account entry, while an account limit of 4
                    // does.
                    decimal? accountAmount = amount;
                    long? accountQty = qty;
                    foreach (var limitItem in accountLvlData.ProdSampleLimits)
                    {
                        foreach (var limit in limitItem.Value)
                        {
                            var limitqty = limit.Quantity;
                            var limitamt = limit.Amount;
                            if (!limit.IsHardLimit && bOnlyHardLimit)
                                continue;
                            if (limitqty != null && ((accountQty == null || limitqty < accountQty)))
                            {
                                accountQty = limitqty;
                                accountSampleLimit = new ProductSampleLimit();
                                accountSampleLimit.Quantity = accountLvlData.Quantity;
                                accountSampleLimit.IsPerCall = IsPerCallType(limitItem.Key);
                                accountSampleLimit.IsTemplate = IsTemplate(limitItem.Key);
                                accountSampleLimit.RemainingQuantity = accountQty;
                                accountSampleLimit.ProductId = proditem.Key;
                                accountSampleLimit.AccountName = acccountItem.Key.FormattedName;
                                accountSampleLimit.AccountId = acccountItem.Key.Id;
                                // add quantity up for the same product in temple sample limit
                                if (proditem.Value.ProductsOnCall.Count > 0 && accountSampleLimit.IsTemplate)
                                {
                                    foreach (var sample in samples)
                                    {
                                        if (proditem.Value.ProductsOnCall.Contains(sample.Sample.product__v) && sample.Sample.apply_limit__v && sample.Sample.account__v.Equals(accountSampleLimit.AccountId))
                                        {
                                            accountSampleLimit.Quantity = accountSampleLimit.Quantity + sample.Sample.quantity__v;
                                            acccountItem.Value.Products.Add(sample.Sample.product__v);
                                        }
                                    }

                                }
                                if (acccountItem.Value.Products.Count > 0)
                                {
                                    accountSampleLimit.Products.AddRange(acccountItem.Value.Products);
                                }
                                accountSampleLimit.IsHardLimit = limit.IsHardLimit;
                            }
                            if (limitamt != null && ((accountLvlData.Amount != null) && (accountAmount == null || limitamt < accountAmount)))
                            {
                                accountAmount = limitamt;

                                accountSampleAmountLimit = new ProductSampleLimit();
                                accountSampleAmountLimit.Amount = accountLvlData.Amount;
                                accountSampleAmountLimit.IsPerCall = IsPerCallType(limitItem.Key);
                                accountSampleAmountLimit.IsTemplate = IsTemplate(limitItem.Key);

                                accountSampleAmountLimit.ProductId = proditem.Key;
                                accountSampleAmountLimit.RemainingAmount = accountAmount;

                                accountSampleAmountLimit.AccountName = acccountItem.Key.FormattedName;
                                accountSampleAmountLimit.AccountId = acccountItem.Key.Id;

                                if (proditem.Value.ProductsOnCall.Count > 0 && accountSampleAmountLimit.IsTemplate)
                                {
                                    foreach (var sample in samples)
                                    {
                                        // Samples without an amount are left out of the template
                                        // amount total.
                                        if (proditem.Value.ProductsOnCall.Contains(sample.Sample.product__v) && sample.Sample.apply_limit__v && sample.Sample.account__v.Equals(accountSampleAmountLimit.AccountId))
                                        {
                                            if (sample.Sample.amount__v != null)
                                            {
                                                accountSampleAmountLimit.Amount = accountSampleAmountLimit.Amount.GetValueOrDefault() + sample.Sample.amount__v;
                                                acccountItem.Value.Products.Add(sample.Sample.product__v);
                                            }
                                        }
                                    }
                                }
                                if (acccountItem.Value.Products.Count > 0)
                                {
                                    accountSampleAmountLimit.Products.AddRange(acccountItem.Value.Products);
                                }
                                accountSampleAmountLimit.IsHardLimit = limit.IsHardLimit;
                            }
                        }
                    }
                    if (accountSampleLimit != null)
                    {
                        if (accountSampleLimit.RemainingQuantity != null && accountSampleLimit.RemainingQuantity < accountSampleLimit.Quantity)
                        {
                            accountSampleLimit.Overlimit = true;
                        }
                        overLimitList.Add(accountSampleLimit);
                    }
                    if (accountSampleAmountLimit != null)
                    {
                        if (accountSampleAmountLimit.RemainingAmount != null && accountSampleAmountLimit.Amount != null && accountSampleAmountLimit.RemainingAmount < accountSampleAmountLimit.Amount)
                        {
                            accountSampleAmountLimit.Overlimit = true;
                        }
                        overLimitList.Add(accountSampleAmountLimit);
                    }
                }
                // The user-level amount entry is kept only when no account entry for this product
                // already carries a remaining amount. The quantity check below follows the same
                // rule.
                if (productAmountLimit != null && overLimitList.FirstOrDefault(x => x.ProductId == proditem.Key && x.RemainingAmount != null) == null)
                {
                    overLimitList.Add(productAmountLimit);
                }
                if (productLimit != null && overLimitList.FirstOrDefault(x => x.ProductId == proditem.Key && x.RemainingQuantity != null) == null)
                {
                    overLimitList.Add(productLimit);
                }
            }

            return overLimitList;
        }

        #endregion

        #region Validation

        /// <summary>
        /// Builds one message per entry flagged Overlimit. Quantity messages take precedence: when
        /// both quantity values are present, the amount message is skipped. The wording depends on
        /// whether the limit is per call, a template, or a swap, and swap messages name the
        /// account. An entry whose product is missing from the dictionary still gets a message with
        /// an empty product label.
        /// </summary>
        public static List<string> GetSampleLimitValidationErrorMessage(List<ProductSampleLimit> sldata, Dictionary<string, MProduct> products, bool isSubmit, bool isSwap)
        {
            var errormessages = new List<string>();
            foreach (ProductSampleLimit item in sldata)
            {
                if (item.Overlimit)
                {
                    var sbProduct = new StringBuilder();
                    if (products.ContainsKey(item.ProductId))
                    {
                        var productType = products[item.ProductId].product_type__v;
                        // A known product with no product type produces no message.
                        if (productType == null)
                        {
                            continue;
                        }

                        // filter useless error message
                        if (!isSubmit)
                        {
                            // Outside submit, a product group is reported only if at least one
                            // listed member product has a signable type, and a single product only
                            // if its own type is signable.
                            if (productType.Equals(ConstantsTable_SampleLimits.ProductGroupType))
                            {
                                bool bSignable = false;
                                foreach (string pid in item.Products)
                                {
                                    if (products.ContainsKey(pid) && SignableSampleTypes.Contains(products[pid].product_type__v))
                                    {
                                        bSignable = true;
                                        break;
                                    }
                                }
                                if (!bSignable)
                                {
                                    continue;
                                }
                            }
                            else if (!SignableSampleTypes.Contains(productType))
                            {
                                // Only concerned with signable sample product types
                                continue;
                            }
                        }
                        // The label is the product's ToString followed by the member product
                        // names, comma separated in parentheses, e.g. "Group(Alpha,Beta)". Ids not
                        // in the dictionary add only a comma.
                        sbProduct.Append(products[item.ProductId]);
                        var spb = new StringBuilder();
                        foreach (string pgid in item.Products)
                        {
                            if (spb.Length > 0)
                            {
                                spb.Append(",");
                            }
                            if (products.ContainsKey(pgid))
                            {
                                spb.Append(products[pgid].name__v);
                            }
                        }

                        if (spb.Length > 0)
                        {
                            sbProduct.Append("(").Append(spb.ToString()).Append(")");
                        }
                    }

                    var amountField = MetadataProvider.GetObjectField(MSampleLimit.FieldLimitAmount, MSampleLimit.ObjectName);
                    // Per-call templates use the same template messages as other templates. Only
                    // non-template per-call limits get the "per call" wording.
                    if (item.IsPerCall)
                    {
                        if (item.IsTemplate)
                        {
                            if (item.Quantity != null)
                            {
                                if (item.RemainingQuantity != null)
                                {
                                    errormessages.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SAMPLELIMIT_TEMPLATE_ERROR,
                                        MessageCatalogConstants.MSG_CAT_SAMPLE_LIMITS, "The quantity entered {0} exceeds the limit quantity {1} for {2}",
                                        item.Quantity.ToString(), item.RemainingQuantity.ToString(), sbProduct.ToString()));
                                    continue;
                                }
                            }
                            if (item.Amount != null)
                            {
                                if (item.RemainingAmount != null)
                                {
                                    errormessages.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SAMPLELIMIT_VALUE_ERROR,
                                        MessageCatalogConstants.MSG_CAT_SAMPLE_LIMITS, "The calculated value {0} exceeds the authorized value {1} for {2}",
                                        ValueFormatterAPI.ValueToString(item.Amount, amountField, LocalizationUtils.Culture),
                                        ValueFormatterAPI.ValueToString(item.RemainingAmount, amountField, LocalizationUtils.Culture),
                                        sbProduct.ToString()));
                                }
                            }
                        }
                        else
                        {
                            if (item.Quantity != null)
                            {
                                if (item.RemainingQuantity != null)
                                {
                                    errormessages.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SAMPLELIMIT_PER_CALL,
                                        MessageCatalogConstants.MSG_CAT_SAMPLE_LIMITS, "The quantity entered {0} exceeds the limited quantity per call {1} for {2}",
                                        item.Quantity.ToString(), item.RemainingQuantity.ToString(), sbProduct.ToString()));
                                    continue;
                                }
                            }
                            if (item.Amount != null)
                            {
                                if (item.RemainingAmount != null)
                                {
                                    errormessages.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SAMPLELIMIT_VALUE_PER_CALL,
                                        MessageCatalogConstants.MSG_CAT_SAMPLE_LIMITS, "The calculated value {0} exceeds the authorized value per call {1} for {2}",
                                        ValueFormatterAPI.ValueToString(item.Amount, amountField, LocalizationUtils.Culture),
                                        ValueFormatterAPI.ValueToString(item.RemainingAmount, amountField, LocalizationUtils.Culture),
                                        sbProduct.ToString()));
                                }
                            }
                        }
                    }
                    else if (item.IsTemplate)
                    {
                        if (item.Quantity != null)
                        {
                            if (item.RemainingQuantity != null)
                            {
                                errormessages.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SAMPLELIMIT_TEMPLATE_ERROR,
                                        MessageCatalogConstants.MSG_CAT_SAMPLE_LIMITS, "The quantity entered {0} exceeds the limit quantity {1} for {2}",
                                        item.Quantity.ToString(), item.RemainingQuantity.ToString(), sbProduct.ToString()));
                                continue;
                            }
                        }
                        if (item.Amount != null)
                        {
                            if (item.RemainingAmount != null)
                            {
                                errormessages.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SAMPLELIMIT_VALUE_ERROR,
                                    MessageCatalogConstants.MSG_CAT_SAMPLE_LIMITS, "The calculated value {0} exceeds the authorized value {1} for {2}",
                                    ValueFormatterAPI.ValueToString(item.Amount, amountField, LocalizationUtils.Culture),
                                    ValueFormatterAPI.ValueToString(item.RemainingAmount, amountField, LocalizationUtils.Culture),
                                    sbProduct.ToString()));
                            }
                        }
                    }
                    else
                    {
                        if (item.Quantity != null)
                        {
                            if (item.RemainingQuantity != null)
                            {
                                if (isSwap)
                                {
                                    errormessages.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SAMPLELIMIT_SWAP_ERROR,
                                        MessageCatalogConstants.MSG_CAT_SAMPLE_LIMITS, "The quantity entered [{0}] exceeds the remaining quantity [{1}] on {2} for {3}",
                                        item.Quantity.ToString(), item.RemainingQuantity.ToString(), sbProduct.ToString(), item.AccountName));
                                }
                                else
                                {
                                    errormessages.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SAMPLELIMIT_ERROR,
                                        MessageCatalogConstants.MSG_CAT_SAMPLE_LIMITS, "The quantity entered [{0}] exceeds the remaining quantity [{1}] on {2}",
                                        item.Quantity.ToString(), item.RemainingQuantity.ToString(), sbProduct.ToString()));
                                }
                                continue;
                            }
                        }
                        if (item.Amount != null)
                        {
                            if (item.RemainingAmount != null)
                            {
                                if (isSwap)
                                {
                                    errormessages.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SAMPLELIMIT_SWAP_VALUE_ERROR,
                                        MessageCatalogConstants.MSG_CAT_SAMPLE_LIMITS, "The calculated value [{0}] exceeds the authorized value [{1}] on {2} for {3}",
                                        ValueFormatterAPI.ValueToString(item.Amount, amountField, LocalizationUtils.Culture),
                                        ValueFormatterAPI.ValueToString(item.RemainingAmount, amountField, LocalizationUtils.Culture),
                                        sbProduct.ToString(), item.AccountName));
                                }
                                else
                                {
                                    errormessages.Add(MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_SAMPLELIMIT_VALUE_ERROR,
                                    MessageCatalogConstants.MSG_CAT_SAMPLE_LIMITS, "The calculated value {0} exceeds the authorized value {1} for {2}",
                                    ValueFormatterAPI.ValueToString(item.Amount, amountField, LocalizationUtils.Culture),
                                    ValueFormatterAPI.ValueToString(item.RemainingAmount, amountField, LocalizationUtils.Culture),
                                    sbProduct.ToString()));
                                }
                            }
                        }
                    }
                }
            }
            return errormessages;
        }

        /// <summary>
        /// Six sub-types count as per call: user, account-user, account and account-group per call,
        /// plus the two per-call templates. They set IsPerCall on the entries used for message
        /// wording.
        /// </summary>
        private static bool IsPerCallType(VSampleLimitType type)
        {
            if (type.Equals(VSampleLimitType.UserProductPerCall)
                || type.Equals(VSampleLimitType.AccountUserProductPerCall)
                || type.Equals(VSampleLimitType.AccountProductPerCallTemplate)
                || type.Equals(VSampleLimitType.AccountProductGroupPerCall)
                || type.Equals(VSampleLimitType.AccountProductGroupPerCallTemplate)
                || type.Equals(VSampleLimitType.AccountProductPerCall))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The four template sub-types are the ones found through an account type rather than a
        /// specific account.
        /// </summary>
        private static bool IsTemplate(VSampleLimitType type)
        {
            if (type.Equals(VSampleLimitType.AccountProductPerCallTemplate)
                || type.Equals(VSampleLimitType.AccountProductGroupPerCallTemplate)
                || type.Equals(VSampleLimitType.AccountProductGroupTemplate)
                || type.Equals(VSampleLimitType.AccountProductTemplate))
            {
                return true;
            }
            return false;
        }

        #endregion

        #region merge account limit with template

        /// <summary>
        /// Applies the account-over-template rule to the four account and template sub-type pairs.
        /// User-level and account-user sub-types have no template and are left as they are.
        /// </summary>
        private static void mergeAccountWithTemplate(IDictionary<VSampleLimitType, List<QuantityAmount>> prodSampleLimits)
        {
            mergeAccountWithTemplateforTypes(prodSampleLimits, VSampleLimitType.AccountProduct, VSampleLimitType.AccountProductTemplate);
            mergeAccountWithTemplateforTypes(prodSampleLimits, VSampleLimitType.AccountProductGroup, VSampleLimitType.AccountProductGroupTemplate);
            mergeAccountWithTemplateforTypes(prodSampleLimits, VSampleLimitType.AccountProductPerCall, VSampleLimitType.AccountProductPerCallTemplate);
            mergeAccountWithTemplateforTypes(prodSampleLimits, VSampleLimitType.AccountProductGroupPerCall, VSampleLimitType.AccountProductGroupPerCallTemplate);
        }

        /// <summary>
        /// Acts only when both the account sub-type and its template are present. If any account
        /// limit has a quantity and any has an amount, the template is removed. If only a quantity
        /// exists, template quantities are nulled. Otherwise, including when the account limits
        /// have neither, template amounts are nulled. For example, an account quantity of 5 with a
        /// template quantity of 10 and amount of 100 leaves the template contributing only its
        /// amount.
        /// </summary>
        private static void mergeAccountWithTemplateforTypes(IDictionary<VSampleLimitType, List<QuantityAmount>> prodSampleLimits, VSampleLimitType limitType, VSampleLimitType templateType)
        {
            if (prodSampleLimits.ContainsKey(limitType) && prodSampleLimits.ContainsKey(templateType))
            {
                var accountQuantity = prodSampleLimits[limitType].FirstOrDefault(x => x.Quantity != null) != null;
                var accountAmount = prodSampleLimits[limitType].FirstOrDefault(x => x.Amount != null) != null;
                //if both quantity and amount are set in account limit, ignore the template limit for each type.
                if (accountQuantity && accountAmount)
                {
                    prodSampleLimits.Remove(templateType);
                }
                else if (accountQuantity)
                {
                    //if only quantity is set in account limit, ignore the quantity in template limit
                    foreach (var limit in prodSampleLimits[templateType])
                    {
                        limit.Quantity = null;
                    }
                }
                else
                {
                    //if only amout is set in account limit, ignore the amount in template limit
                    foreach (var limit in prodSampleLimits[templateType])
                    {
                        limit.Amount = null;
                    }
                }
            }
        }
        #endregion

        #endregion
        #endregion
        #endregion

        #region Sorting
        /// <summary>
        /// Public, mutable glyph strings for sort direction. Only the ascending one has a trailing
        /// space.
        /// </summary>
        public static string ascend = "▲ ";
        public static string descend = "▼";
        /// <summary>
        /// Reorders the collection in place by the named column. An empty or unknown tag leaves it
        /// unchanged. Items are added back one by one after Clear, so the bound UI receives a reset
        /// followed by one add per item.
        /// </summary>
        public static void SortSample(string sortingcolumnTag, bool isAscend, ObservableCollection<CallSample> collectionsToSort)
        {
            if (string.IsNullOrEmpty(sortingcolumnTag))
            {
                return;
            }

            IEnumerable<CallSample> orderedList = null;
            if (sortingcolumnTag == "Product")
            {
                orderedList = isAscend ? collectionsToSort.OrderBy(x => x.Product.Product.name__v) :
                    collectionsToSort.OrderByDescending(x => x.Product.Product.name__v);
            }
            else if (sortingcolumnTag == "Lot")
            {
                orderedList = isAscend ? collectionsToSort.OrderBy(x => x.Sample.lot__v) :
                    collectionsToSort.OrderByDescending(x => x.Sample.lot__v);
            }
            else if (sortingcolumnTag == "Quantity")
            {
                orderedList = isAscend ? collectionsToSort.OrderBy(x => x.Sample.quantity__v) :
                    collectionsToSort.OrderByDescending(x => x.Sample.quantity__v);
            }
            else if (sortingcolumnTag == "Recipient")
            {
                orderedList = isAscend ? collectionsToSort.OrderBy(x => x.Sample.AccountDisplayName) :
                    collectionsToSort.OrderByDescending(x => x.Sample.AccountDisplayName);
            }

            if (orderedList == null)
                return;

            // The ordered query reads from the same collection it will refill. It must be
            // materialised before Clear, or the enumeration would see an empty collection and
            // every item would be lost.
            var list = orderedList.ToList();
            if (list != null)
            {
                collectionsToSort.Clear();
                foreach (CallSample sample in list)
                {
                    collectionsToSort.Add(sample);
                }
            }
        }

        /// <summary>
        /// Custom sort based on Other Attendee column header name
        /// </summary>
        public static void SortOtherAttendees(string sortingcolumnTag, bool isAscend, ObservableCollection<OtherAttendee> collectionsToSort)
        {
            if (string.IsNullOrEmpty(sortingcolumnTag))
            {
                return;
            }

            IEnumerable<OtherAttendee> orderedList = null;
            if (sortingcolumnTag == "FirstName")
            {
                orderedList = isAscend ? collectionsToSort.OrderBy(x => x.FirstName) :
                    collectionsToSort.OrderByDescending(x => x.FirstName);
            }
            else if (sortingcolumnTag == "LastName")
            {
                orderedList = isAscend ? collectionsToSort.OrderBy(x => x.LastName) :
                    collectionsToSort.OrderByDescending(x => x.LastName);
            }
            else if (sortingcolumnTag == "Designation")
            {
                orderedList = isAscend ? collectionsToSort.OrderBy(x => x.Designation) :
                    collectionsToSort.OrderByDescending(x => x.Designation);
            }
            else if (sortingcolumnTag == "IncurredExpense")
            {
                orderedList = isAscend ? collectionsToSort.OrderBy(x => x.IncurExpense) :
                    collectionsToSort.OrderByDescending(x => x.IncurExpense);
            }

            if (orderedList == null)
                return;

            var list = orderedList.ToList();
            if (list != null)
            {
                collectionsToSort.Clear();
                foreach (OtherAttendee attendee in list)
                {
                    collectionsToSort.Add(attendee);
                }
            }
        }
        #endregion

        #region Sample Wizard
        public static void ShowAddSampleWizard(Button sender, VMCallReport callReport)
        {
            // Only show wizard if the button carries a tag
            if (sender == null)
                return;

            // A Tag that is not a string counts as empty, because the as cast yields null, so the
            // wizard is not shown.
            if (string.IsNullOrEmpty(sender.Tag as string))
            {
                return;
            }

            // Each call builds a new wizard view and view model from the button and report,
            // wrapped in a left-placed flyout with open and close animations turned off.
            var viewHost = new VAddSampleWizard(VMSampleWizardHostBase.CreateInstance(sender, callReport));
            var flyout = new Flyout()
            {
                AreOpenCloseAnimationsEnabled = false,
                Content = viewHost,
                Placement = FlyoutPlacementMode.Left,
                FlyoutPresenterStyle = Application.Current.Resources["SunriseFlyoutStyle"] as Style
            };

            // The wizard's Complete event closes the flyout. The handler captures this flyout
            // instance, so it hides only the flyout opened by this call.
            viewHost.Complete += (sc, arg) =>
            {
                flyout.Hide();
            };

            // Attaching replaces any flyout previously attached to the button, and showing it
            // anchors the wizard to that button.
            FlyoutBase.SetAttachedFlyout(sender, flyout);
            FlyoutBase.ShowAttachedFlyout(sender);

        }
        #endregion

    }
}
