/*
 * Turns pending sync objects into the outgoing XML, and drives a full first refresh. The binder
 * and document builders group objects into MOBILE_TRANSACTIONS elements. Each group is registered
 * in comm.TransactionGroups, and each transaction gets a TransactionId that matches the id written
 * to the XML. WriteCall2 writes a call report, its child rows and its sub-calls as
 * MOBILE_TRANSACTION records, then adds status updates. The shared substitutes set collects ids
 * written in this run; the update writer wraps later long values found in it as @value@. The
 * Written flag on ObjectSync stops the binder builder from emitting the same document or node
 * twice.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Windows.ApplicationModel.Core;
using Windows.Storage;
using CommonServiceLocator;
using Metadata;
using Microsoft.Win32;
using PInvoke;
using SQLite;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models;
using Tortenex.CrmDesktop.Universal;
using Tortenex.CrmDesktop.ValroNor;
using Tortenex.CrmDesktop.SynoTor;
using Tortenex.CrmDesktop.Views;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync.Vault;
using SeltaVo.Utils;
using System.Collections;

namespace SeltaVo.Sync;

public static partial class CommFunc
{
	/// <summary>
	/// Writes a DocumentBinderExpire group only when the update carries a non-blank new id and a
	/// status__v whose new value is exactly expired__v; otherwise it writes nothing. For id "B1",
	/// the group id is "custom-presentation-B1" and the update's own TransactionId is the bare
	/// "B1".
	/// </summary>
	private static void BuildDocumentBinderExpireTransaction(UpdateObject binderUpdateTransaction, SQLiteConnection conn, MobileCommunication comm, XmlWriter xmlout, HashSet<string> substitutes)
	{
		if (!binderUpdateTransaction.Data.TryGetValue("id", out var value))
		{
			return;
		}
		if (string.IsNullOrWhiteSpace(value.NewValue))
		{
			return;
		}
		string text = value.NewValue ?? "";
		if (!binderUpdateTransaction.Data.TryGetValue("status__v", out var value2) || !string.Equals(value2.NewValue, "expired__v"))
		{
			return;
		}
		// Same prefix as the composite groups in BuildDocumentBinderTransactions, so both kinds of
		// binder group use one id form.
		string text2 = "custom-presentation-" + text;
		MobileTransactions mobileTransactions = new MobileTransactions { TransactionId = text2 };
		comm.TransactionGroups.Add(mobileTransactions);
		xmlout.WriteStartElement("MOBILE_TRANSACTIONS");
		xmlout.WriteAttributeString("type", "DocumentBinderExpire");
		xmlout.WriteAttributeString("id", text2);
		binderUpdateTransaction.TransactionId = text;
		mobileTransactions.Transactions.Add(binderUpdateTransaction);
		// The Delete record is built from a fixed three-field dictionary, not from the update's
		// data, so other changed fields on the update are not sent.
		MobileXMLHelpers.WriteMobileCustomBinderObject(conn, xmlout, MobileXMLHelpers.CustomBinderTransactionTypes.Delete, new Dictionary<string, string>
		{
			{ "id", text },
			{ "binder__v", "true" },
			{ "status__v", "expired__v" }
		});
		// Closes the group element opened above, after the helper has written its content.
		xmlout.WriteEndElement();
	}

	/// <summary>
	/// Handles unwritten "documents" objects in one of two ways. Composite uploads become a single
	/// group: the binder record, its binder nodes, then a Transfer record. Otherwise, only
	/// presentation documents become a "binder" group written from their full data.
	/// </summary>
	private static void BuildDocumentBinderTransactions(MobileTransactionContext mobileTransactionObject, SQLiteConnection conn, MobileCommunication comm, XmlWriter xmlout, HashSet<string> substitutes)
	{
		foreach (ObjectSync item in from x in mobileTransactionObject.OtherObjects
			where x.SObjectType.Equals("documents") && !x.Written
			select x)
		{
			if (item.Data.TryGetValue("_composite_upload__x", out var value) && value == "true")
			{
				// The composite path goes on only when type__v exists, is not presentation__v, and
				// mobile_id__v is non-blank. Items skipped here stay unwritten and are not added
				// to any group.
				if (!item.Data.TryGetValue("type__v", out var value2) || !(value2 != "presentation__v") || !item.Data.TryGetValue("mobile_id__v", out var value3) || string.IsNullOrWhiteSpace(value3))
				{
					continue;
				}
				string binderId = value3;
				// This query is deferred and runs at the loop below. It selects unwritten binder
				// nodes whose parent_binder_id__sys equals the binder's mobile_id__v.
				IEnumerable<ObjectSync> enumerable = from x in mobileTransactionObject.OtherObjects
					where x.SObjectType.Equals("binder_node__sys") && !x.Written && x.Data.TryGetValue("parent_binder_id__sys", out var parentBinderId) && binderId == parentBinderId
					select x;
				string text = "custom-presentation-" + binderId;
				MobileTransactions mobileTransactions = new MobileTransactions { TransactionId = text };
				comm.TransactionGroups.Add(mobileTransactions);
				xmlout.WriteStartElement("MOBILE_TRANSACTIONS");
				xmlout.WriteAttributeString("type", "Composite");
				xmlout.WriteAttributeString("id", text);
				// The document is marked written and given the mobile id as its TransactionId
				// before its nodes are added, so the group lists the binder first.
				item.Written = true;
				item.TransactionId = binderId;
				mobileTransactions.Transactions.Add(item);
				// Create when document_id equals the mobile id, otherwise Update. For example,
				// mobile_id__v "M7" with document_id "M7" gives Create; document_id "D2" gives
				// Update.
				MobileXMLHelpers.CustomBinderTransactionTypes action = ((item.Data.TryGetValue("document_id", out var value4) && string.Equals(value4, binderId)) ? MobileXMLHelpers.CustomBinderTransactionTypes.Create : MobileXMLHelpers.CustomBinderTransactionTypes.Update);
				MobileXMLHelpers.WriteMobileCustomBinderObject(conn, xmlout, action, TrimBinderUploadData(item, action));
				foreach (ObjectSync item2 in enumerable)
				{
					// Nodes without content_id__sys are left unwritten and out of the group. For
					// binder "M7" and content "C3", the node's TransactionId is "M7-C3".
					if (item2.Data.TryGetValue("content_id__sys", out var value5))
					{
						string transactionId = binderId + "-" + value5;
						item2.Written = true;
						item2.TransactionId = transactionId;
						mobileTransactions.Transactions.Add(item2);
						// Nodes are written with a new empty set instead of the shared
						// substitutes.
						MobileXMLHelpers.WriteMobileCommObject(conn, xmlout, item2.SObjectType, TrimBinderNodeUploadData(item2), new HashSet<string>());
					}
				}
				// The Transfer record is written after all nodes, so within a group the order is
				// Create or Update, then nodes, then Transfer.
				MobileXMLHelpers.WriteMobileCustomBinderObject(conn, xmlout, MobileXMLHelpers.CustomBinderTransactionTypes.Transfer, TrimBinderUploadData(item, MobileXMLHelpers.CustomBinderTransactionTypes.Transfer));
				xmlout.WriteEndElement();
			}
			else
			{
				// Marked written even when it is not a presentation, so non-composite documents of
				// other types are consumed without any output.
				item.Written = true;
				if (item.Data.TryGetValue("type__v", out var value6) && !(value6 != "presentation__v"))
				{
					xmlout.WriteStartElement("MOBILE_TRANSACTIONS");
					xmlout.WriteAttributeString("type", "binder");
					// The Data indexer throws if "id" is missing; nothing in this method catches
					// that.
					string text2 = item.Data["id"];
					MobileTransactions mobileTransactions = new MobileTransactions();
					mobileTransactions.TransactionId = text2;
					mobileTransactions.Transactions.Add(item);
					comm.TransactionGroups.Add(mobileTransactions);
					xmlout.WriteAttributeString("id", text2);
					// The id joins substitutes before the object is written, so the writer and
					// every later writer in this run already see it.
					substitutes.Add(text2);
					item.TransactionId = text2;
					MobileXMLHelpers.WriteMobileCommObject(conn, xmlout, item.SObjectType, item.Data, substitutes);
					xmlout.WriteEndElement();
				}
			}
		}
	}

	/// <summary>
	/// Builds the field set for a binder record by action. Create and Update copy the data, set
	/// IsNew_vod true, IsChanged_vod false and lifecycle__v custom_presentation__v, and drop
	/// version and status fields. Create also drops document_id; Update drops
	/// unversioned_mobile_id__v. Transfer sends only flags, three copied keys and status
	/// approved__v. Non-documents or other actions get the original Data instance itself, not a
	/// copy.
	/// </summary>
	private static Dictionary<string, string> TrimBinderUploadData(ObjectSync binderTransaction, MobileXMLHelpers.CustomBinderTransactionTypes action)
	{
		if (binderTransaction.SObjectType.Equals("documents"))
		{
			switch (action)
			{
			case MobileXMLHelpers.CustomBinderTransactionTypes.Create:
			{
				// Working on a copy keeps the removals out of the ObjectSync's own Data, which the
				// Transfer step reads afterwards.
				Dictionary<string, string> dictionary2 = new Dictionary<string, string>(binderTransaction.Data)
				{
					["IsNew_vod"] = "true",
					["IsChanged_vod"] = "false",
					["lifecycle__v"] = "custom_presentation__v"
				};
				dictionary2.Remove("status__v");
				dictionary2.Remove("major_version_number__v");
				dictionary2.Remove("minor_version_number__v");
				dictionary2.Remove("document_id");
				dictionary2.Remove("_composite_upload__x");
				return dictionary2;
			}
			case MobileXMLHelpers.CustomBinderTransactionTypes.Update:
			{
				Dictionary<string, string> dictionary = new Dictionary<string, string>(binderTransaction.Data)
				{
					["IsNew_vod"] = "true",
					["IsChanged_vod"] = "false",
					["lifecycle__v"] = "custom_presentation__v"
				};
				dictionary.Remove("status__v");
				dictionary.Remove("major_version_number__v");
				dictionary.Remove("minor_version_number__v");
				dictionary.Remove("_composite_upload__x");
				dictionary.Remove("unversioned_mobile_id__v");
				return dictionary;
			}
			case MobileXMLHelpers.CustomBinderTransactionTypes.Transfer:
			{
				Dictionary<string, string> dictionary3 = new Dictionary<string, string>
				{
					["IsNew_vod"] = "false",
					["IsChanged_vod"] = "true"
				};
				dictionary3.TryCopyValue(binderTransaction.Data, "id");
				dictionary3.TryCopyValue(binderTransaction.Data, "mobile_id__v");
				dictionary3.TryCopyValue(binderTransaction.Data, "binder__v");
				// Status is forced to approved__v whatever the source status was.
				dictionary3["status__v"] = "approved__v";
				return dictionary3;
			}
			}
		}
		return binderTransaction.Data;
	}

	/// <summary>
	/// Returns a copy of a binder node's data without its four parent and content version fields.
	/// Any other object type gets its original Data instance back.
	/// </summary>
	private static Dictionary<string, string> TrimBinderNodeUploadData(ObjectSync binderNodeTransaction)
	{
		if (!binderNodeTransaction.SObjectType.Equals("binder_node__sys"))
		{
			return binderNodeTransaction.Data;
		}
		Dictionary<string, string> obj = new Dictionary<string, string>(binderNodeTransaction.Data);
		obj.Remove("parent_binder_major_version__sys");
		obj.Remove("parent_binder_minor_version__sys");
		obj.Remove("content_major_version__sys");
		obj.Remove("content_minor_version__sys");
		return obj;
	}

	/// <summary>
	/// Writes one group of field updates for binders or slides, with id "Updates_" + kind + "_" +
	/// GroupId. For example, Binder with GroupId "G5" gives "Updates_binder_G5". Nothing is written
	/// when the group is empty or no UpdateObject in it has more than one data entry.
	/// </summary>
	private static void BuildDocumentsUpdateTransaction(SQLiteConnection conn, MobileTransactionContext mobileTransactionObject, DocumentTransactionType transactionType, MobileTransactions documentUpdateTransactions, MobileCommunication comm, XmlWriter xmlout, HashSet<string> substitutes)
	{
		if (documentUpdateTransactions.Transactions.Count <= 0)
		{
			return;
		}
		if (!documentUpdateTransactions.Transactions.Any((MobileTransaction x) => x is UpdateObject { Data: var data } && data.Count > 1))
		{
			return;
		}
		bool flag = true;
		if (documentUpdateTransactions.Transactions.Count == 1 && documentUpdateTransactions.Transactions[0] is UpdateObject updateObject && updateObject.Data.Count < 2)
		{
			flag = false;
		}
		if (!flag)
		{
			return;
		}
		xmlout.WriteStartElement("MOBILE_TRANSACTIONS");
		// Only Binder and Slide map to a group type. Any other value logs an error and closes the
		// element, leaving an empty MOBILE_TRANSACTIONS with no id, and the group is not
		// registered.
		string value = transactionType switch
		{
			DocumentTransactionType.Binder => "binder", 
			DocumentTransactionType.Slide => "document", 
			_ => null, 
		};
		if (value == null)
		{
			Logger.Error("buildMobileComm", "BuildDocumentsUpdateTransaction() called with wrong document transaction type");
			xmlout.WriteEndElement();
			return;
		}
		xmlout.WriteAttributeString("type", value);
		documentUpdateTransactions.TransactionId = "Updates_" + value + "_" + mobileTransactionObject.GroupId;
		comm.TransactionGroups.Add(documentUpdateTransactions);
		xmlout.WriteAttributeString("id", documentUpdateTransactions.TransactionId);
		foreach (MobileTransaction transaction2 in documentUpdateTransactions.Transactions)
		{
			UpdateObject updateObject2 = transaction2 as UpdateObject;
			if (updateObject2 == null)
			{
				continue;
			}
			string sObjectType = updateObject2.SObjectType;
			// Counts the data keys that belong to this object's updatable field set, and skips
			// objects with fewer than two. Say only id and name__v are in the set and the data has
			// those plus one unknown key: the count is 2, so the object is written. Skipped
			// objects stay in the group but get no TransactionId and no XML.
			ISet<string> fieldsForUpdateObject = MobileTransactionUtils.getFieldsForUpdateObject(conn, sObjectType);
			int num = 0;
			foreach (string key in updateObject2.Data.Keys)
			{
				if (fieldsForUpdateObject.Contains(key))
				{
					num++;
				}
			}
			if (num < 2)
			{
				continue;
			}
			try
			{
				// The original id value serves as both the transaction id and the id field. A
				// missing id throws here, before anything is written for this object; the
				// exception is logged and the loop moves on.
				string originalValue = updateObject2.Data["id"].OriginalValue;
				updateObject2.TransactionId = originalValue;
				xmlout.WriteStartElement("MOBILE_TRANSACTION");
				xmlout.WriteAttributeString("id", originalValue);
				xmlout.WriteAttributeString("action", "U");
				xmlout.WriteStartElement("OBJECT");
				xmlout.WriteAttributeString("name", sObjectType);
				xmlout.WriteStartElement("FIELD");
				xmlout.WriteAttributeString("name", "id");
				xmlout.WriteAttributeString("value", originalValue);
				xmlout.WriteEndElement();
				foreach (KeyValuePair<string, DataPair> datum in updateObject2.Data)
				{
					// id is skipped because it was already written, along with ignored fields and
					// fields outside the updatable set.
					if (!datum.Key.Equals("id") && !MobileXMLHelpers.IgnoreFields.Contains(datum.Key) && fieldsForUpdateObject.Contains(datum.Key))
					{
						xmlout.WriteStartElement("FIELD");
						xmlout.WriteAttributeString("name", datum.Key);
						string text = datum.Value.NewValue;
						// A new value longer than 20 characters that was written earlier in this
						// run (found in substitutes) and is not excluded by ExcludeMobileIdField
						// is wrapped. A 36-character id in substitutes becomes "@id@", while a
						// short value or one not in the set is sent unchanged.
						if (!string.IsNullOrEmpty(text) && text.Length > 20 && !MobileXMLHelpers.ExcludeMobileIdField(datum.Key) && substitutes.Contains(text))
						{
							text = "@" + text + "@";
						}
						xmlout.WriteAttributeString("value", MobileXMLHelpers.RemoveInvalidXmlChars(text));
						xmlout.WriteEndElement();
					}
				}
				xmlout.WriteEndElement();
				xmlout.WriteEndElement();
			}
			catch (Exception value2)
			{
				Logger.WriteException("buildMobileComm", value2);
			}
		}
		xmlout.WriteEndElement();
	}

	/// <summary>
	/// Picks the document kind by looking up type__v for the update's original id in the documents
	/// table, with single quotes doubled in the id. slide__v gives Slide. presentation__v gives
	/// BinderDeleteExpire when the new status__v is expired__v, and Binder otherwise. A null
	/// object, a missing or blank id, or any other or absent type gives None.
	/// </summary>
	private static DocumentTransactionType GetDocumentTransactionType(UpdateObject? updateObject)
	{
		if (updateObject != null && updateObject.Data.TryGetValue("id", out var value))
		{
			if (string.IsNullOrWhiteSpace(value.OriginalValue))
			{
				return DocumentTransactionType.None;
			}
			IDataBaseService service = ServiceLocator.Current.GetInstance<IDataBaseService>();
			switch (service.QueryScalar<string>(service.MainDbConn, $"select type__v from {"documents"} where id='{value.OriginalValue.Replace("'", "''")}'"))
			{
			default:
				return DocumentTransactionType.None;
			case "slide__v":
				return DocumentTransactionType.Slide;
			case "presentation__v":
				if (updateObject.Data.TryGetValue("status__v", out var value2) && string.Equals(value2.NewValue, "expired__v"))
				{
					return DocumentTransactionType.BinderDeleteExpire;
				}
				return DocumentTransactionType.Binder;
			}
		}
		return DocumentTransactionType.None;
	}

	/// <summary>
	/// Writes a call and everything under it. Any exception, such as a missing id, IsNew_vod or
	/// call2_status__v key, is logged and the rest is skipped, leaving whatever XML was already
	/// written. substitutes and sendObjectTypes grow across calls and recursion; sendObjectTypes
	/// gets one entry per written row, repeats included.
	/// </summary>
	public static void WriteCall2(SQLiteConnection conn, XmlWriter xmlout, CallReport report, ref HashSet<string> substitutes, ref List<string> sendObjectTypes, bool isChildCall = false)
	{
		try
		{
			string text = report.Data["id"];
			bool flag = report.Data["IsNew_vod"].Equals("true");
			string value = report.Data["call2_status__v"];
			// Computed before the status rewrite below. A submitted call gets false here anyway,
			// because the check rejects submitted status.
			bool flag2 = ShouldAttachSampleTransactionInCallTransactions(report);
			// A submitted call is first sent as saved__v and flagged IsSubmit, so its header and
			// children go out as saved. A separate update at the end then switches the status to
			// submitted__v. The local value keeps the original status for that later check.
			if (value.Equals("submitted__v"))
			{
				report.Data["call2_status__v"] = "saved__v";
				report.IsSubmit = true;
			}
			// A new call's header is written before its children, and its id joins substitutes
			// afterwards. An existing call's header is written after its children instead.
			if (flag)
			{
				HashSet<string> purgedFields = GetCallPurgedFields(report, flag2);
				MobileXMLHelpers.WriteMobileCommObject(conn, xmlout, "call2__v", report.Data, substitutes, purgedFields);
				substitutes.Add(text);
				sendObjectTypes.Add("call2__v");
			}
			// Each child type looks up its purged fields by child object type and then by child
			// id. Rows without an id, or with no entry, are written with null purged fields.
			foreach (Dictionary<string, string> sampleDatum in report.SampleData)
			{
				HashSet<string> purgedFields2 = null;
				if (report.PurgedChildren.ContainsKey("call2_sample__v") && sampleDatum.ContainsKey("id") && report.PurgedChildren["call2_sample__v"].ContainsKey(sampleDatum["id"]))
				{
					purgedFields2 = report.PurgedChildren["call2_sample__v"][sampleDatum["id"]];
				}
				MobileXMLHelpers.WriteMobileCommObject(conn, xmlout, "call2_sample__v", sampleDatum, substitutes, purgedFields2);
				sendObjectTypes.Add("call2_sample__v");
			}
			foreach (Dictionary<string, string> attachmentDatum in report.AttachmentData)
			{
				CommFuncAttachment.WriteInsertXmlTransaction(conn, xmlout, attachmentDatum);
				sendObjectTypes.Add("attachment__sys");
			}
			foreach (Dictionary<string, string> expenseDatum in report.ExpenseData)
			{
				HashSet<string> purgedFields3 = null;
				if (report.PurgedChildren.ContainsKey("call2_expense__v") && expenseDatum.ContainsKey("id") && report.PurgedChildren["call2_expense__v"].ContainsKey(expenseDatum["id"]))
				{
					purgedFields3 = report.PurgedChildren["call2_expense__v"][expenseDatum["id"]];
				}
				MobileXMLHelpers.WriteMobileCommObject(conn, xmlout, "call2_expense__v", expenseDatum, substitutes, purgedFields3);
				sendObjectTypes.Add("call2_expense__v");
			}
			foreach (Dictionary<string, string> multiExpenseDatum in report.MultiExpenseData)
			{
				HashSet<string> purgedFields4 = null;
				if (report.PurgedChildren.ContainsKey("expense__v") && multiExpenseDatum.ContainsKey("id") && report.PurgedChildren["expense__v"].ContainsKey(multiExpenseDatum["id"]))
				{
					purgedFields4 = report.PurgedChildren["expense__v"][multiExpenseDatum["id"]];
				}
				MobileXMLHelpers.WriteMobileCommObject(conn, xmlout, "expense__v", multiExpenseDatum, substitutes, purgedFields4);
				sendObjectTypes.Add("expense__v");
			}
			foreach (Dictionary<string, string> discussionDatum in report.DiscussionData)
			{
				HashSet<string> purgedFields5 = null;
				if (report.PurgedChildren.ContainsKey("call2_discussion__v") && discussionDatum.ContainsKey("id") && report.PurgedChildren["call2_discussion__v"].ContainsKey(discussionDatum["id"]))
				{
					purgedFields5 = report.PurgedChildren["call2_discussion__v"][discussionDatum["id"]];
				}
				MobileXMLHelpers.WriteMobileCommObject(conn, xmlout, "call2_discussion__v", discussionDatum, substitutes, purgedFields5);
				sendObjectTypes.Add("call2_discussion__v");
			}
			foreach (Dictionary<string, string> followupTaskDatum in report.FollowupTaskData)
			{
				HashSet<string> purgedFields6 = null;
				if (report.PurgedChildren.ContainsKey("call_followup_task__v") && followupTaskDatum.ContainsKey("id") && report.PurgedChildren["call_followup_task__v"].ContainsKey(followupTaskDatum["id"]))
				{
					purgedFields6 = report.PurgedChildren["call_followup_task__v"][followupTaskDatum["id"]];
				}
				MobileXMLHelpers.WriteMobileCommObject(conn, xmlout, "call_followup_task__v", followupTaskDatum, substitutes, purgedFields6);
				sendObjectTypes.Add("call_followup_task__v");
			}
			foreach (Dictionary<string, string> surveyDatum in report.SurveyData)
			{
				HashSet<string> purgedFields7 = null;
				if (report.PurgedChildren.ContainsKey("call_clickstream__v") && surveyDatum.ContainsKey("id") && report.PurgedChildren["call_clickstream__v"].ContainsKey(surveyDatum["id"]))
				{
					purgedFields7 = report.PurgedChildren["call_clickstream__v"][surveyDatum["id"]];
				}
				MobileXMLHelpers.WriteMobileCommObject(conn, xmlout, "call_clickstream__v", surveyDatum, substitutes, purgedFields7);
				sendObjectTypes.Add("call_clickstream__v");
			}
			foreach (Dictionary<string, string> keyMessageDatum in report.KeyMessageData)
			{
				MobileXMLHelpers.WriteMobileCommObject(conn, xmlout, "call2_key_message__v", keyMessageDatum, substitutes);
				sendObjectTypes.Add("call2_key_message__v");
			}
			foreach (Dictionary<string, string> medicalDiscussion in report.MedicalDiscussions)
			{
				HashSet<string> purgedFields8 = null;
				if (report.PurgedChildren.ContainsKey("medical_discussion__v") && medicalDiscussion.ContainsKey("id") && report.PurgedChildren["medical_discussion__v"].ContainsKey(medicalDiscussion["id"]))
				{
					purgedFields8 = report.PurgedChildren["medical_discussion__v"][medicalDiscussion["id"]];
				}
				MobileXMLHelpers.WriteMobileCommObject(conn, xmlout, "medical_discussion__v", medicalDiscussion, substitutes, purgedFields8);
				sendObjectTypes.Add("medical_discussion__v");
			}
			// Sub-calls recurse with isChildCall true, which suppresses their own submitted
			// update. The recursion also sets IsSubmit on any sub-call whose status was
			// submitted__v, and the loop further down relies on that.
			foreach (CallReport subHeaderDatum in report.SubHeaderData)
			{
				WriteCall2(conn, xmlout, subHeaderDatum, ref substitutes, ref sendObjectTypes, true);
			}
			if (!flag)
			{
				HashSet<string> purgedFields9 = GetCallPurgedFields(report, flag2);
				MobileXMLHelpers.WriteMobileCommObject(conn, xmlout, "call2__v", report.Data, substitutes, purgedFields9);
				sendObjectTypes.Add("call2__v");
			}
			// Each submitted sub-call gets its status update only after the parent's header, so
			// the parent is already in the stream.
			foreach (CallReport subHeaderDatum2 in report.SubHeaderData)
			{
				if (subHeaderDatum2.IsSubmit)
				{
					WriteSubCallSubmit(subHeaderDatum2, xmlout);
				}
			}
			// A top-level submitted call ends with an update setting call2_status__v to
			// submitted__v. It also carries first_submitted_datetime__v when present. The id field
			// is wrapped when longer than 20 characters, e.g. a 36-character id becomes "@id@",
			// while the transaction id attribute stays unwrapped.
			if (value.Equals("submitted__v") || report.IsSubmit)
			{
				if (!isChildCall)
				{
					Dictionary<string, string> dictionary = new Dictionary<string, string>();
					dictionary.Add("call2_status__v", "submitted__v");
					dictionary.Add("id", (text.Length > 20) ? ("@" + text + "@") : text);
					if (report.Data.TryGetValue("first_submitted_datetime__v", out var value2) && value2.IsSomething())
					{
						dictionary.Add("first_submitted_datetime__v", value2);
					}
					xmlout.WriteStartElement("MOBILE_TRANSACTION");
					xmlout.WriteAttributeString("id", text);
					xmlout.WriteAttributeString("action", "U");
					xmlout.WriteStartElement("OBJECT");
					xmlout.WriteAttributeString("name", "call2__v");
					foreach (var (text2, value3) in dictionary)
					{
						xmlout.WriteStartElement("FIELD");
						xmlout.WriteAttributeString("name", text2);
						xmlout.WriteAttributeString("value", value3);
						xmlout.WriteEndElement();
					}
					xmlout.WriteEndElement();
					xmlout.WriteEndElement();
				}
			}
			else if (flag2)
			{
				xmlout.WriteStartElement("MOBILE_TRANSACTION");
				xmlout.WriteAttributeString("id", text);
				xmlout.WriteAttributeString("action", "U");
				xmlout.WriteStartElement("OBJECT");
				xmlout.WriteAttributeString("name", "call2__v");
				xmlout.WriteStartElement("FIELD");
				xmlout.WriteAttributeString("name", "call2_status__v");
				xmlout.WriteAttributeString("value", "saved__v");
				xmlout.WriteEndElement();
				xmlout.WriteStartElement("FIELD");
				xmlout.WriteAttributeString("name", "id");
				xmlout.WriteAttributeString("value", (text.Length > 20) ? ("@" + text + "@") : text);
				xmlout.WriteEndElement();
				if (report.Data.TryGetValue("mobile_last_modified_datetime__v", out var value4))
				{
					xmlout.WriteStartElement("FIELD");
					xmlout.WriteAttributeString("name", "mobile_last_modified_datetime__v");
					xmlout.WriteAttributeString("value", value4);
					xmlout.WriteEndElement();
				}
				xmlout.WriteEndElement();
				xmlout.WriteEndElement();
			}
		}
		catch (Exception value5)
		{
			Logger.WriteException("WriteCall", value5);
			SeltaVo.Service.ActivityLog.updateActionLog("WriteCall", "", value5.Message + "  " + value5.StackTrace, SeltaVo.Service.ActivityLog.logid.TortenexDbLogException);
		}
	}

	/// <summary>
	/// Returns report.PurgedFields itself unless sample attachment applies and the call is
	/// submitted with a first_submitted_datetime__v value. In that case it returns a copy that also
	/// purges mobile_last_modified_datetime__v and first_submitted_datetime__v.
	/// </summary>
	private static HashSet<string> GetCallPurgedFields(CallReport report, bool shouldAttachSampleTrans)
	{
		bool flag = report.IsSubmit && report.Data.TryGetValue("first_submitted_datetime__v", out var value) && value.IsSomething();
		if (!shouldAttachSampleTrans || !flag)
		{
			return report.PurgedFields;
		}
		HashSet<string> hashSet = new HashSet<string>(report.PurgedFields);
		if (shouldAttachSampleTrans)
		{
			hashSet.Add("mobile_last_modified_datetime__v");
		}
		if (flag)
		{
			hashSet.Add("first_submitted_datetime__v");
		}
		return hashSet;
	}

	/// <summary>
	/// Returns true only for a call in saved__v status that is not marked for submit, with either
	/// the samples-on-save or the samples-on-save-sign setting on. It also needs a non-empty
	/// sample_card__v or sample_send_card__v, or, failing both, a non-empty signature_date__v.
	/// </summary>
	private static bool ShouldAttachSampleTransactionInCallTransactions(CallReport report)
	{
		// The indexer throws if call2_status__v is missing; WriteCall2 catches that.
		string value = report.Data["call2_status__v"];
		if (value.Equals("submitted__v") || report.IsSubmit)
		{
			return false;
		}
		if (!value.Equals("saved__v") || (!SettingUtils.EnableSamplesOnSave() && !SettingUtils.EnableSamplesOnSaveSign()))
		{
			return false;
		}
		if ((!report.Data.TryGetValue("sample_card__v", out var value2) || string.IsNullOrEmpty(value2)) && (!report.Data.TryGetValue("sample_send_card__v", out var value3) || string.IsNullOrEmpty(value3)))
		{
			if (report.Data.TryGetValue("signature_date__v", out var value4))
			{
				return !string.IsNullOrEmpty(value4);
			}
			return false;
		}
		return true;
	}

	/// <summary>
	/// Writes the same submitted-status update that WriteCall2 writes for a top-level call, for a
	/// sub-call whose own write skipped it. Ids over 20 characters are wrapped in the id field
	/// only.
	/// </summary>
	private static void WriteSubCallSubmit(CallReport subReport, XmlWriter xmlout)
	{
		string text = subReport.Data["id"];
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("call2_status__v", "submitted__v");
		dictionary.Add("id", (text.Length > 20) ? ("@" + text + "@") : text);
		if (subReport.Data.TryGetValue("first_submitted_datetime__v", out var value) && value.IsSomething())
		{
			dictionary.Add("first_submitted_datetime__v", value);
		}
		xmlout.WriteStartElement("MOBILE_TRANSACTION");
		xmlout.WriteAttributeString("id", text);
		xmlout.WriteAttributeString("action", "U");
		xmlout.WriteStartElement("OBJECT");
		xmlout.WriteAttributeString("name", "call2__v");
		foreach (var (text2, value2) in dictionary)
		{
			xmlout.WriteStartElement("FIELD");
			xmlout.WriteAttributeString("name", text2);
			xmlout.WriteAttributeString("value", value2);
			xmlout.WriteEndElement();
		}
		xmlout.WriteEndElement();
		xmlout.WriteEndElement();
	}

	/// <summary>
	/// Runs the first full refresh from start to finish. It starts a new sync id and clears errors
	/// and warnings. It drops the B tables and the content file, then locks the screen. It resets
	/// stats and progress as a user_full_sync__v, and runs the connection-based refresh.
	/// </summary>
	public static async Task<bool> FirstRefresh(CancellationToken cancellationToken)
	{
		syncId = "SYNCID" + Guid.NewGuid();
		SeltaVo.Service.ActivityLog.updateActionLog("Sync", "", "Begin Refresh", syncId, "", "", "", "", SeltaVo.Service.ActivityLog.logid.SyncActionBegin);
		syncErrors.Clear();
		syncWarnings.Clear();
		MetadataDbService.DropAllBTables(DbConnectionProvider.SqliteConn);
		await HomePageContentTracking.DeleteContentDataFile();
		DisplayLocker.LockScreen();
		syncStats = new SyncStats();
		SyncStopwatchProxy.Instance.Begin();
		_syncProgressStatus.ResetSyncProgress(true);
		syncStats.SyncType = "user_full_sync__v";
		syncStats.UploadSuccessful = true;
		UpdateProgressUI(false);
		bool flag = await FirstRefresh(DbConnectionProvider.SqliteConn, cancellationToken);
		SyncStopwatchProxy.Instance.End();
		syncStats.Stop();
		if (syncStats != null)
		{
			await sendSyncTracking(cancellationToken, DbConnectionProvider.SqliteConn);
		}
		// Any warning turns the result into a failure, even when the refresh itself returned true;
		// the sync client is told the adjusted result.
		if (syncWarnings.Count > 0)
		{
			flag = false;
		}
		await ServiceLocator.Current.GetInstance<SyncClient>().AcknowledgeSyncCompleted(flag);
		// Attachment fields and post-sync processing run only on success. Both durations are
		// logged to two decimals with invariant culture, e.g. 12.3456 seconds becomes "12.35".
		if (flag)
		{
			ProcessAttachmentFields();
			await doPostSyncProcessing(cancellationToken, true);
			SeltaVo.Service.ActivityLog.updateActionLog("SyncTime", "", "SyncTime = " + syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat) + " seconds.", "Refresh", syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat), syncId, SyncStopwatchProxy.Instance.ReportWorking().ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat), "", SeltaVo.Service.ActivityLog.logid.RefreshFirstTime);
		}
		else
		{
			// Errors are joined with a trailing separator, e.g. errors E1 and E2 give "E1, E2, ".
			string value = "";
			foreach (string syncError in syncErrors)
			{
				value = value + syncError + ", ";
			}
			SeltaVo.Service.ActivityLog.updateActionLog("SyncError", "", "SyncErrorDuration = " + syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat), "Initial Refresh", syncStats.TotalSeconds.ToString("#0.00", CultureInfo.InvariantCulture.NumberFormat), value, syncId, "", SeltaVo.Service.ActivityLog.logid.SyncError);
		}
		SeltaVo.Service.ActivityLog.updateActionLog("Sync", "", "Refresh Complete", syncId, "", "", "", "", SeltaVo.Service.ActivityLog.logid.SyncTimeEnd);
		await ActivityLogSendReceive(false);
		if (flag)
		{
			// Even after a successful sync, having no logged-in user id is reported as a refresh
			// failure, and the method returns false.
			if (string.IsNullOrEmpty(MUser.LoginUser.id))
			{
				ReportRefreshFail();
				flag = false;
			}
		}
		else
		{
			ReportRefreshFail();
		}
		// The screen is unlocked only after all logging and reporting. When the account limit flag
		// is set, the database is then deleted, whatever the result.
		DisplayLocker.UnlockScreen();
		if (isOverAccountLimit)
		{
			MetadataDbService.DeleteDb();
		}
		return flag;
	}
}
