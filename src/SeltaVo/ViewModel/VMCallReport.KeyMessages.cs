/*
 * Manages the key messages recorded on a call report: it loads stored call key messages, builds
 * the list of key messages the user can pick, groups key messages by product for display, and adds
 * new call key messages, including ones that arrive from a CRM desktop presentation.
 * loadCallKeyMessages splits stored records into CLM and non-CLM lists and marks or inserts
 * matching entries in _keyMessages, which initKeyMessages clears and refills, so running
 * initKeyMessages after a load drops those selections. Both grouping paths fill
 * _groupedKeyMessages, order it through SortGroupedKeyMessages and null _callkeyMessagesGroups
 * before reading the groups back through CallKeyMessagesGroups. _defaultReactions and
 * _defaultVehicles are filled during loading and reused whenever key messages are added later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using SeltaVo.Utils;
using AutoMapper;

#nullable enable

using SeltaVo.Common;
using SeltaVo.Utils.PublicServices;
using Tortenex.CrmDesktop.Services.VaultServices;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Dependency;
using Tortenex.CrmDesktop.Universal;
using System.Windows.Input;
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.Services.Miscellaneous;
using SeltaVo.ViewModel.Email;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Metadata;
using SeltaVo.Services;
using SeltaVo.Services.DV;
using SeltaVo.Security.Encryption;
using DataModelsCrossPlatform.Helpers;
using ReactiveUI;
using System.Reactive.Linq;
using TortenexEmail.DTOs.Responses;
using Tortenex.CrmDesktop.Views.Templates;
using Windows.System;
using SeltaVo.API;
using MelneDor.Common.Applications;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Extensions;
using CommonServiceLocator;

namespace SeltaVo.ViewModel
{
    public partial class VMCallReport : VMBase, Email.IEmailReceiptVM, Call.ICallReportForRemoteMeeting, Call.IModal, IHpcrVM
    {
        /// <summary>
        /// Adds a key message that was shown in a presentation. When IsGroupUnique is false it
        /// records one entry on this call. Otherwise it gives a separate clone to each attending
        /// account attendee, or only to those whose entity id is in entityIds when that set is
        /// given.
        /// </summary>
        public void AddCallKeyFromCRMDesktop(LogicalKeyMessage keyMsg, MCallKeyMessage callKey, string ThumbnailPath, HashSet<string>? entityIds = null)
        {

            if (!IsGroupUnique)
            {
                // Passing false means an entry is always created, even when the same key message
                // is already on the call, so repeated views add repeated entries.
                var vmCallKeyMsg = AddCallKeyMessage(keyMsg, callKey, false);

                // The share channel is overridden only when both remote meeting fields are filled:
                // WebConferencing maps to "remote_meeting__v" and ModernMeeting to
                // "ms_teams_remote_meeting__v". Any other meeting type keeps the channel the
                // caller passed.
                if (!string.IsNullOrEmpty(Call.ms_teams_remote_meeting__v) && !string.IsNullOrEmpty(Call.remote_meeting__v))
                {
                    if (Call.RemoteMeetingType == Tortenex.CrmDesktop.Common.Features.RemoteMeetingType.WebConferencing) { callKey.share_channel__v = "remote_meeting__v"; }
                    if (Call.RemoteMeetingType == Tortenex.CrmDesktop.Common.Features.RemoteMeetingType.ModernMeeting) { callKey.share_channel__v = "ms_teams_remote_meeting__v"; }
                }
                // Any channel that is not the name of a picklist entry is blanked. If the picklist
                // returns no entries, All is true, so the channel is always cleared.
                if (ServiceLocator.Current.GetInstance<IMetadataProvider>().GetPicklistEntries("call2_key_message__v", "share_channel__v", null).All(x => x.Name != callKey.share_channel__v))
                    callKey.share_channel__v = string.Empty;

                var thumbnailpath = ThumbnailPath.ToShortPath_8point3_Name();
                vmCallKeyMsg.MediaThumbFilePath = thumbnailpath;
                vmCallKeyMsg.SetThumbImage();

                // This path returns early, so StampCLMDerivedFields at the end of the method is
                // not run a second time.
                this.SetCallDetails();
                StampCLMDerivedFields();
                return;
            }
            else
            {
                // The currently shown view model is read once, before the loop, and used to mirror
                // the new entry into an open child call of this parent.
                var navigatedVM = NavigationService.NavigatedViewModel as VMCallReport;

                // The share channel is checked once on the original record, before cloning, so
                // every clone inherits the checked value. The remote meeting mapping from the
                // single-call path is not applied here.
                if (ServiceLocator.Current.GetInstance<IMetadataProvider>().GetPicklistEntries("call2_key_message__v", "share_channel__v", null).All(x => x.Name != callKey.share_channel__v))
                    callKey.share_channel__v = string.Empty;

                foreach (var attendee in Attendees)
                {
                    if (entityIds != null && !entityIds.Contains(attendee.Entity.id))
                        continue;

                    // Each attendee gets its own clones rather than sharing callKey and keyMsg.
                    // Clones made for attendees who fail the next check are simply discarded.
                    var newKey = (callKey.Clone() as MCallKeyMessage)!;
                    var newMsg = keyMsg.Clone();

                    if (attendee.Attending && attendee.IsAccount)
                    {
                        var vmCallKeyMsg = new Call.CallKeyMessage(newKey, newMsg);
                        attendee.CallCLMKeyMessages.InsertByOrder(vmCallKeyMsg);
                        if (ShowKeyMsgReaction)
                        {
                            vmCallKeyMsg.InitCustomReactions(_defaultReactions, CanEditCallKeyMessageReaction, CanEditCallKeyMessageCustomReaction);
                        }
                        // Each qualifying attendee's key messages are saved right after the
                        // insert, inside the loop.
                        attendee.AttendeeCall.saveUniqueKeyMessages(false);

                        // When the user is viewing this attendee's child call opened from this
                        // parent, the same CallKeyMessage instance is also inserted there and that
                        // call's details are refreshed.
                        if (navigatedVM != null && navigatedVM.IsChildCallMode && navigatedVM.ParentVM == this && navigatedVM.Entity.Entity.id == attendee.Entity.id)
                        {
                            navigatedVM.CallCLMKeyMessages.InsertByOrder(vmCallKeyMsg);
                            vmCallKeyMsg.SetThumbImage();
                            navigatedVM.SetCallDetails();
                        }

                        // Missing product details are added as edetail entries with priority Count
                        // + 1. For example, with 2 existing details two new products get
                        // priorities 3 and 4, because Count grows after each Add.
                        if (vmCallKeyMsg.KeyMessage is not null && vmCallKeyMsg.KeyMessage.HasProducts())
                        {
                            foreach (var prod in vmCallKeyMsg.KeyMessage.UserProducts)
                            {
                                if (!attendee.CallDetails.Any(x => x.Product.ProductKey == prod.ProductKey))
                                {
                                    var vmNewDetail = new Call.CallDetail(new MCallDetail() { type__v = "edetail__v", detail_priority__v = attendee.CallDetails.Count + 1 }, prod);
                                    attendee.CallDetails.Add(vmNewDetail);
                                }
                            }

                            // Details are saved once per attendee, and only when the key message
                            // has products.
                            attendee.AttendeeCall.saveUniqueDetails();
                        }
                    }
                }
            }
            // In the group path the derived fields are stamped once, after all attendees have been
            // processed.
            StampCLMDerivedFields();
        }

        /// <summary>
        /// Groups the selectable key messages in _keyMessages, not only those recorded on the call.
        /// Messages without products go under MProduct.DummyProduct, and a message with several
        /// products appears in every matching group. This method only ever sets IsGroupVisible to
        /// true: a group is marked visible when the call has a detail for its product or when any
        /// recorded CLM or non-CLM call key message references it.
        /// </summary>
        private void buildGroupedCallKeyMessages()
        {
            _groupedKeyMessages.Clear();

            var noproductKeyMessages = _keyMessages.Where(x => !x.KeyMessage.HasProducts()).ToList();

            if (noproductKeyMessages.Count > 0)
            {
                _groupedKeyMessages.Add(new Call.VMKeyMessages(MProduct.DummyProduct, noproductKeyMessages));
            }

            // The HashSet removes repeated product keys so each product gets one group. The sort
            // that follows sets the final order.
            foreach (var prodKey in _keyMessages.SelectMany(x => x.KeyMessage.UserProducts).Select(y => y.ProductKey).ToHashSet())
            {
                var listKeyMsg = _keyMessages.Where(x => x.KeyMessage.UserProducts.Any(y => y.ProductKey == prodKey)).ToList();

                if (listKeyMsg.Count != 0)
                {
                    // The product object for the group is taken from the first key message
                    // carrying that key.
                    var prod = listKeyMsg[0].KeyMessage.UserProducts.FirstOrDefault(x => x.ProductKey == prodKey)!;
                    _groupedKeyMessages.Add(new Call.VMKeyMessages(prod, listKeyMsg));
                }
            }

            SortGroupedKeyMessages();

            // The cached groups are cleared so the CallKeyMessagesGroups reads below see the
            // rebuilt list.
            _callkeyMessagesGroups = null;

            // The dummy group becomes visible here only if some call detail's product key equals
            // DummyProduct's key.
            foreach (var detail in CallDetails)
            {
                foreach (var keyMsgGrp in CallKeyMessagesGroups)
                {
                    if (keyMsgGrp.Product.ProductKey == detail.Product.ProductKey)
                    {
                        keyMsgGrp.IsGroupVisible = true;
                    }
                }
            }

            foreach (var keyMsg in _callKeyMessages)
            {
                if (keyMsg.KeyMessage.HasProducts())
                {
                    foreach (var callKeyMessageGroup in CallKeyMessagesGroups)
                    {
                        if (keyMsg.KeyMessage.UserProducts.Any(x => x.ProductKey == callKeyMessageGroup.Product.ProductKey))
                        {
                            callKeyMessageGroup.IsGroupVisible = true;
                        }
                    }
                }
            }

            foreach (var keyMsg in _callCLMKeyMessages)
            {
                if (keyMsg.KeyMessage.HasProducts())
                {
                    foreach (var callKeyMessageGroup in CallKeyMessagesGroups)
                    {
                        if (keyMsg.KeyMessage.UserProducts.Any(x => x.ProductKey == callKeyMessageGroup.Product.ProductKey))
                        {
                            callKeyMessageGroup.IsGroupVisible = true;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Orders the groups as follows: groups with a null DetailProduct come first and the
        /// DummyProduct group comes last. A group whose product has no detail group sorts before
        /// one whose product has one. When both have a detail group and both display orders were
        /// found, they are ordered by display_order__v, for example 3 before 5. Every other case
        /// falls back to DetailProduct.CompareTo.
        /// </summary>
        private void SortGroupedKeyMessages()
        {
            _groupedKeyMessages.Sort((x, y) =>
            {
                // Each group is assumed to be non-empty; both builders only add groups that hold
                // at least one message. The display orders are looked up on every comparison,
                // before the null and dummy checks.
                var detailGroupX = x.KeyMessages[0].KeyMessage.DetailGroup;
                var detailGroupY = y.KeyMessages[0].KeyMessage.DetailGroup;

                int? detailGroupXDisplayOrder = null;
                int? detailGroupYDisplayOrder = null;

                if (!String.IsNullOrEmpty(detailGroupX))
                {
                    detailGroupXDisplayOrder = RepoCallReports.GetCallProduct(detailGroupX!).display_order__v;
                }

                if (!String.IsNullOrEmpty(detailGroupY))
                {
                    detailGroupYDisplayOrder = RepoCallReports.GetCallProduct(detailGroupY!).display_order__v;
                }

                // Store no prod first 
                if (x.DetailProduct == null && y.DetailProduct == null) return 0;
                if (x.DetailProduct == null) return -1;
                if (y.DetailProduct == null) return 1;

                // Other Category Last
                if (x.DetailProduct == MProduct.DummyProduct && y.DetailProduct == MProduct.DummyProduct) return 0;
                if (x.DetailProduct == MProduct.DummyProduct) return 1;
                if (y.DetailProduct == MProduct.DummyProduct) return -1;

                if (!x.DetailProduct.HasDetailGroup && y.DetailProduct.HasDetailGroup)
                    return -1;

                // If both have detail groups, compare the display order instead
                if (x.DetailProduct.HasDetailGroup && y.DetailProduct.HasDetailGroup
                && detailGroupXDisplayOrder != null && detailGroupYDisplayOrder != null)
                {
                    if (detailGroupXDisplayOrder < detailGroupYDisplayOrder
                    && detailGroupXDisplayOrder != null
                    && detailGroupYDisplayOrder != null)
                        return -1;

                    if (detailGroupXDisplayOrder == detailGroupYDisplayOrder)
                        return 0;

                    return 1;

                }

                return x.DetailProduct.CompareTo(y.DetailProduct);

            });
        }

        /// <summary>
        /// Rebuilds the call's CLM and non-CLM key message lists from the stored call. Any CLM key
        /// message not yet in _CLMkeyMessages is added there. Non-CLM messages are marked as
        /// selected in _keyMessages, or inserted there already selected.
        /// </summary>
        private void loadCallKeyMessages()
        {
            _callCLMKeyMessages.Clear();
            _callKeyMessages.Clear();

            foreach (var sCallKey in global::SeltaVo.ViewModel.Call.VMCallUtils.GetCallKeyMessages(_call!))
            {
                if (sCallKey.KeyMessage.IsCLMKeyMessage())
                {
                    _callCLMKeyMessages.Add(sCallKey);
                    if (_CLMkeyMessages.FirstOrDefault(x => x.KeyMessageId == sCallKey.KeyMessage.KeyMessageId) == null)
                        _CLMkeyMessages.InsertByOrder(sCallKey.KeyMessage);
                }
                else
                {
                    _callKeyMessages.Add(sCallKey);
                    if (_keyMessages.FirstOrDefault(x => x.KeyMessage.KeyMessageId == sCallKey.KeyMessage.KeyMessageId) == null)
                        _keyMessages.InsertByOrder(new Call.VMKeyMessage(sCallKey.KeyMessage, true));
                    else
                        _keyMessages.FirstOrDefault(x => x.KeyMessage.KeyMessageId == sCallKey.KeyMessage.KeyMessageId)!.Selected = true;
                }
            }

            if (ShowKeyMsgReaction)
            {
                // The reaction picklist is filtered by the call's object type and kept in
                // _defaultReactions, which AddCallKeyMessage and AddCallKeyFromCRMDesktop reuse
                // later.
                _defaultReactions = MetadataProvider.GetPicklistEntries("call2_key_message__v", ConstantsAPI.FLD_REACTION, Call.object_type__v).ToList();
                foreach (var call in _callKeyMessages)
                {
                    call.InitCustomReactions(_defaultReactions, CanEditCallKeyMessageReaction, CanEditCallKeyMessageCustomReaction);
                }

                foreach (var call in _callCLMKeyMessages)
                {
                    call.InitCustomReactions(_defaultReactions, CanEditCallKeyMessageReaction, CanEditCallKeyMessageCustomReaction);
                }
            }

            if (ShowKeyMsgVehicle)
            {
                // Vehicles are initialized only for non-CLM key messages, matching
                // AddCallKeyMessage.
                _defaultVehicles = MetadataProvider.GetPicklistEntries("call2_key_message__v", ConstantsAPI.FLD_VEHICLE, Call.object_type__v).ToList();
                foreach (var call in _callKeyMessages)
                {
                    call.InitVehicles(_defaultVehicles, CanEditCallKeyMessageVehicle, CanEditCallKeyMessageCustomVehicle);
                }
            }

            // Edit mode groups the full selectable list. Otherwise the groups are built only from
            // the key messages recorded on the call, and no dummy group is created.
            if (IsEditMode())
            {
                buildGroupedCallKeyMessages();
            }
            else
            {
                // Union drops entries that are equal under default equality, so the same instance
                // is not counted twice.
                var listMsg = _callKeyMessages.Union(_callCLMKeyMessages);
                var _groupingKeyMsgDic = new Dictionary<string, List<Call.VMKeyMessage>>();

                // A message tied to products A and B is added under both A and B, each time as a
                // new selected VMKeyMessage.
                foreach (var call in listMsg)
                {
                    // pass on key messages with no products
                    if (call.KeyMessage != null && call.KeyMessage.HasProducts())
                    {
                        foreach (var prodKey in call.KeyMessage.UserProducts)
                        {
                            if (_groupingKeyMsgDic.ContainsKey(prodKey.ProductKey))
                            {
                                _groupingKeyMsgDic[prodKey.ProductKey].Add(new Call.VMKeyMessage(call.KeyMessage, true));
                            }
                            else
                            {
                                var vmKeyMessages = new List<Call.VMKeyMessage>
                            {
                                new Call.VMKeyMessage(call.KeyMessage, true)
                            };

                                _groupingKeyMsgDic.Add(prodKey.ProductKey, vmKeyMessages);
                            }
                        }
                    }
                }

                foreach (var group in _groupingKeyMsgDic)
                {
                    if (group.Value != null && group.Value.Count > 0 && group.Value[0].KeyMessage is not null)
                    {
                        // The group's product object comes from the first message in that group.
                        var prod = group.Value[0].KeyMessage.UserProducts.FirstOrDefault(x => x.ProductKey == group.Key)!;
                        _groupedKeyMessages.Add(new Call.VMKeyMessages(prod, group.Value));
                    }
                }

                SortGroupedKeyMessages();

                _callkeyMessagesGroups = null;
                // The change is raised explicitly in this path so bindings read the regrouped
                // list.
                RaisePropertyChanged("CallKeyMessagesGroups");

                foreach (var keyMsg in _callKeyMessages)
                {
                    if (keyMsg.KeyMessage.HasProducts())
                    {
                        foreach (var prod in keyMsg.KeyMessage.UserProducts)
                        {
                            var callKeyMessageGroup = CallKeyMessagesGroups.FirstOrDefault(x => x.Product.ProductKey == prod.ProductKey);

                            if (callKeyMessageGroup != null)
                            {
                                callKeyMessageGroup.IsGroupVisible = true;
                            }
                        }
                    }
                }

                foreach (var keyMsg in _callCLMKeyMessages)
                {
                    if (keyMsg.KeyMessage.HasProducts())
                    {
                        foreach (var prod in keyMsg.KeyMessage.UserProducts)
                        {
                            var callKeyMessageGroup = CallKeyMessagesGroups.FirstOrDefault(x => x.Product.ProductKey == prod.ProductKey);

                            if (callKeyMessageGroup != null)
                            {
                                callKeyMessageGroup.IsGroupVisible = true;
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Refills _keyMessages with non-CLM key messages whose language is empty or matches the
        /// user's language. When an account is set, an account without segments accepts only
        /// unsegmented messages, while an account with segments also accepts messages whose trimmed
        /// segment__v it contains. With no account, segments are not checked. Messages without a
        /// product are always added; others are added only if their product is in
        /// IncludeNonFavoriteDetailProducts. All entries start unselected.
        /// </summary>
        private void initKeyMessages()
        {
            _keyMessages.Clear();

            var userLanguage = MetadataProvider.GetUserInfo().userLanguage;

            foreach (var msg in RepoKeyMessages.GetKeyMessages())
            {
                if ((string.IsNullOrEmpty(msg.language__v) ||
                        LanguageCodeHelpers.DoesLanguagePicklistValueMatchUserLanguage(msg.language__v,
                            userLanguage)) && !(msg.IsCLMKeyMessage()))
                {
                    if (Account != null)
                    {
                        if (Account.Segmentations.Count == 0)
                        {
                            if (!string.IsNullOrWhiteSpace(msg.segment__v))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(msg.segment__v))
                            {
                                var seg = msg.segment__v.Trim();
                                if (!Account.Segmentations.Contains(seg))
                                    continue;
                            }
                        }
                    }


                    if (msg.product__v == string.Empty)
                    {
                        _keyMessages.Add(new Call.VMKeyMessage(new LogicalKeyMessage(msg), false));

                    }
                    else if (IncludeNonFavoriteDetailProducts
                        .FirstOrDefault(x => x.Product.ProductKey == msg.Product.ProductKey) != null)
                    {
                        _keyMessages.Add(new Call.VMKeyMessage(new LogicalKeyMessage(msg), false));
                    }
                }
            }
        }

        /// <summary>
        /// Adds a call key message to the CLM or non-CLM list depending on the key message type. It
        /// returns null when either argument is null, even though the return type is not nullable,
        /// so callers must check the result.
        /// </summary>
        public Call.CallKeyMessage AddCallKeyMessage(LogicalKeyMessage? msg, MCallKeyMessage? mCallKey,
            bool updateReactionIfExisting)
        {
            if (msg == null || mCallKey == null)
            {
                return null!;
            }

            var isClmKeyMessage = msg.IsCLMKeyMessage();
            var callKeyMessages = isClmKeyMessage ? _callCLMKeyMessages : _callKeyMessages;
            // The last entry with the same KeyMessageId is the one reused. Its CallKey is replaced
            // without reinitializing reactions or vehicles.
            var existingMessage = callKeyMessages.LastOrDefault(x => x.KeyMessage.KeyMessageId == msg.KeyMessageId);

            if ((existingMessage is not null) && updateReactionIfExisting)
            {
                existingMessage.CallKey = mCallKey;
                return existingMessage;
            }
            else
            {
                var newKeyMessage = new Call.CallKeyMessage(mCallKey, msg);

                if (ShowKeyMsgReaction)
                {
                    newKeyMessage.InitCustomReactions(
                        _defaultReactions, CanEditCallKeyMessageReaction, CanEditCallKeyMessageCustomReaction);
                }

                if (ShowKeyMsgVehicle && !isClmKeyMessage)
                {
                    newKeyMessage.InitVehicles(
                        _defaultVehicles, CanEditCallKeyMessageVehicle, CanEditCallKeyMessageCustomVehicle);
                }

                // A CLM entry is inserted after every entry whose CallKey compares less than or
                // equal to the new one, stopping at the first greater key. For example, keys
                // 1,2,2,5 with a new 2 give index 3, so equal keys keep their arrival order. This
                // relies on the list already being sorted.
                if (isClmKeyMessage)
                {
                    var keyMessageIndex = 0;
                    foreach (var call in callKeyMessages)
                    {
                        if (call.CallKey.CompareTo(mCallKey) <= 0)
                            keyMessageIndex++;
                        else
                            break;
                    }

                    callKeyMessages.Insert(keyMessageIndex, newKeyMessage!);
                }
                else
                {
                    callKeyMessages.InsertByOrder(newKeyMessage);
                }

                return newKeyMessage;
            }
        }

        /// <summary>
        /// Replaces the clickstream list with the call's "call_clickstreams__vr" child records. The
        /// foreach cast throws InvalidCastException if any child is not an MCallClickstream.
        /// </summary>
        private void loadCallClickstreams()
        {
            _callClickStreams.Clear();

            foreach (MCallClickstream item in Call.GetChild("call_clickstreams__vr"))
            {
                _callClickStreams.Add(item);
            }
        }
    }
}
