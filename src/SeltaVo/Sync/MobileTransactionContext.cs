/*
 * Bundles the pending sync items of several kinds so they can be serialized, counted, stamped with
 * an upload time and group id, and have their local flags cleared after an upload. The kinds are
 * call reports, generic object syncs, call objectives, updates, deletes, master-detail, orders and
 * expenses, plus lighter "info" counterparts. The parameterless constructor and OnDeserialized
 * fill every list with an empty one. DeleteTransactions and UpdateTransactions are unserialized
 * wrappers mirrored from DeleteObjects and UpdateObjects, so RefreshTransactions must rebuild them
 * after deserialization or after those lists change. Two small result types carry upload outcomes;
 * one checks the ids returned for account, address and child account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Tortenex.CrmDesktop.Common.Models;

namespace SeltaVo.Sync
{

	/// <summary>
	/// Only members marked DataMember are serialized, so the two wrappers, both timestamps and the
	/// computed counts are lost in a round trip.
	/// </summary>
	[DataContract]
	public class MobileTransactionContext
	{
		/// <summary>
		/// Backing field for GroupId, which fills it lazily on first read.
		/// </summary>
		private string _groupId;

		/// <summary>
		/// Every collection and both wrappers start empty, while GroupId and JobId stay unset.
		/// </summary>
		public MobileTransactionContext()
		{
			Reports = new List<CallReport>();
			OtherObjects = new List<ObjectSync>();
			DeleteTransactions = new MobileTransactions();
			DeleteObjects = new List<ObjectSync>();
			UpdateTransactions = new MobileTransactions();
			UpdateObjects = new List<UpdateObject>();
			MasterDetailTransactions = new List<MasterDetailObject>();
			OrderTransactions = new List<OrderObject>();
			ExpenseTransactions = new List<ExpenseObject>();
			ReportInfos = new List<CallReportInfo>();
			MasterDetailInfos = new List<MasterDetailObjectInfo>();
			DCRDetailInfos = new List<MasterDetailObjectInfo>();
			OrderTransInfos = new List<OrderObjectInfo>();
			CallObjectives = new List<ObjectSync>();
			AttachmentFieldPathsToUploadList = new List<string>();
		}

		/// <summary>
		/// Builds the "info" shape: report, master-detail, DCR detail and order infos are taken
		/// from the caller, while Reports, MasterDetailTransactions, OrderTransactions and
		/// ExpenseTransactions start empty. The lists are stored as references, not copied.
		/// deleteObjects and updateObjects are enumerated here, so they must not be null; the other
		/// arguments are stored as given.
		/// </summary>
		public MobileTransactionContext(List<CallReportInfo> reportInfos, List<ObjectSync> otherObjects,
			List<ObjectSync> callObjectiveObjects,
			List<ObjectSync> deleteObjects, List<UpdateObject> updateObjects, List<MasterDetailObjectInfo> masterDetailInfos, List<MasterDetailObjectInfo> dcrDetailInfos, List<OrderObjectInfo> orderTransactions)
		{
			Reports = new List<CallReport>();
			ReportInfos = reportInfos;
			OtherObjects = otherObjects;
			CallObjectives = callObjectiveObjects;
			DeleteTransactions = new MobileTransactions();
			// The wrapper gets the same items in the same order as DeleteObjects, so both views
			// refer to the same objects.
			foreach (var item in deleteObjects)
			{
				DeleteTransactions.Transactions.Add(item);
			}
			DeleteObjects = deleteObjects;
			UpdateTransactions = new MobileTransactions();
			foreach (var item in updateObjects)
			{
				UpdateTransactions.Transactions.Add(item);
			}
			UpdateObjects = updateObjects;
			MasterDetailInfos = masterDetailInfos;
			MasterDetailTransactions = new List<MasterDetailObject>();
			DCRDetailInfos = dcrDetailInfos;
			OrderTransactions = new List<OrderObject>();
			ExpenseTransactions = new List<ExpenseObject>();
			OrderTransInfos = orderTransactions;
			AttachmentFieldPathsToUploadList = new();
		}

		/// <summary>
		/// Builds the full-object shape: reports, master-detail and order objects come from the
		/// caller, and all info lists and CallObjectives start empty. deleteObjects and
		/// updateObjects must not be null because they are enumerated.
		/// </summary>
		public MobileTransactionContext(List<CallReport> reports, List<ObjectSync> otherObjects,
			List<ObjectSync> deleteObjects, List<UpdateObject> updateObjects, List<MasterDetailObject> masterDetailTransactions, List<OrderObject> orderTransactions)
		{
			Reports = reports;
			ReportInfos = new List<CallReportInfo>();
			OtherObjects = otherObjects;
			DeleteTransactions = new MobileTransactions();
			foreach (var item in deleteObjects)
			{
				DeleteTransactions.Transactions.Add(item);
			}
			DeleteObjects = deleteObjects;
			UpdateTransactions = new MobileTransactions();
			foreach (var item in updateObjects)
			{
				UpdateTransactions.Transactions.Add(item);
			}
			UpdateObjects = updateObjects;
			MasterDetailTransactions = masterDetailTransactions;
			MasterDetailInfos = new List<MasterDetailObjectInfo>();
			DCRDetailInfos = new List<MasterDetailObjectInfo>();
			OrderTransactions = orderTransactions;
			ExpenseTransactions = new List<ExpenseObject>();
			OrderTransInfos = new List<OrderObjectInfo>();
			CallObjectives = new List<ObjectSync>();
			AttachmentFieldPathsToUploadList = new();
		}

		/// <summary>
		/// Filled by PopulateAtfUploadPaths.
		/// </summary>
		[DataMember]
        public List<string> AttachmentFieldPathsToUploadList { get; set; }

		[DataMember]
		public List<CallReportInfo> ReportInfos { get; set; }

		[DataMember]
		public List<CallReport> Reports { get; set; }

		[DataMember]
		public List<ObjectSync> OtherObjects { get; set; }

		[DataMember]
		public List<ObjectSync> CallObjectives { get; set; }

		/// <summary>
		/// Not serialized; OnDeserialized recreates it empty and RefreshTransactions repopulates it
		/// from DeleteObjects.
		/// </summary>
		[IgnoreDataMember]
		public MobileTransactions DeleteTransactions { get; set; }

		[IgnoreDataMember]
		public MobileTransactions UpdateTransactions { get; set; }

		[DataMember]
		public List<MasterDetailObject> MasterDetailTransactions { get; set; }

		[DataMember]
		public List<MasterDetailObjectInfo> MasterDetailInfos { get; set; }

		[DataMember]
		public List<MasterDetailObjectInfo> DCRDetailInfos { get; set; }
		
		[DataMember]
		public List<OrderObject> OrderTransactions { get; set; }

		[DataMember]
		public List<ExpenseObject> ExpenseTransactions { get; set; }

		[DataMember]
		public List<OrderObjectInfo> OrderTransInfos { get; set; }

		[DataMember]
		public List<UpdateObject> UpdateObjects { get; set; }

		[DataMember]
		public List<ObjectSync> DeleteObjects { get; set; }

		/// <summary>
		/// A data contract serializer does not run constructors, so any member missing from the
		/// payload arrives null. This hook swaps each null for an empty collection so the counting
		/// and flag-clearing loops can enumerate safely.
		/// </summary>
		[OnDeserialized]
		private void OnDeserialized(StreamingContext c)
		{
			if (ReportInfos == null)
			{
				ReportInfos = new List<CallReportInfo>();
			}
			if (Reports == null)
			{
				Reports = new List<CallReport>();
			}
			if (OtherObjects == null)
			{
				OtherObjects = new List<ObjectSync>();
			}
			// Both wrappers are ignored by serialization, so they are always null at this point
			// and come out empty rather than mirroring DeleteObjects and UpdateObjects.
			if (DeleteTransactions == null)
			{
				DeleteTransactions = new MobileTransactions();
			}
			if (UpdateTransactions == null)
			{
				UpdateTransactions = new MobileTransactions();
			}
			if (MasterDetailTransactions == null)
			{
				MasterDetailTransactions = new List<MasterDetailObject>();
			}
			if (MasterDetailInfos == null)
			{
				MasterDetailInfos = new List<MasterDetailObjectInfo>();
			}
			if (DCRDetailInfos == null)
			{
				DCRDetailInfos = new List<MasterDetailObjectInfo>();
			}
			if (OrderTransactions == null)
			{
				OrderTransactions = new List<OrderObject>();
			}
			if (ExpenseTransactions == null)
			{
				ExpenseTransactions = new List<ExpenseObject>();
			}
			if (OrderTransInfos == null)
			{
				OrderTransInfos = new List<OrderObjectInfo>();
			}
			if (UpdateObjects == null)
			{
				UpdateObjects = new List<UpdateObject>();
			}
			if (DeleteObjects == null)
			{
				DeleteObjects = new List<ObjectSync>();
			}
			if (CallObjectives == null)
			{
				CallObjectives = new List<ObjectSync>();
			}
			if (AttachmentFieldPathsToUploadList == null)
			{
				AttachmentFieldPathsToUploadList = new();
			}
		}

		/// <summary>
		/// Counts item-level transactions. Each report, other object, objective, delete and update
		/// adds one, while master-detail, order and expense objects add the size of their inner
		/// Transactions. Example: 2 reports, one order holding 3 transactions and one expense
		/// holding 2 give 2 + 3 + 2 = 7. Info lists are not counted.
		/// </summary>
		public int TransactionsCount
		{
			get
			{
				int total = 0;
				total += Reports.Count;
				total += OtherObjects.Count;
				total += CallObjectives.Count;
				total += DeleteObjects.Count;
				total += UpdateObjects.Count;
				foreach (MasterDetailObject masterDetailTransaction in MasterDetailTransactions)
				{
					total += masterDetailTransaction.Transactions.Count;
				}
				foreach (OrderObject orderTransaction in OrderTransactions)
				{
					total += orderTransaction.Transactions.Count;
				}
				foreach (ExpenseObject expenseTransaction in ExpenseTransactions)
				{
					total += expenseTransaction.Transactions.Count;
				}
				return total;
			}
		}

		/// <summary>
		/// Counts the info lists instead of Reports, MasterDetailTransactions and
		/// OrderTransactions, and counts each expense object once rather than its inner
		/// transactions. Example: 2 report infos, 1 order info and one expense with 2 transactions
		/// give 4.
		/// </summary>
		public int PendingAndTransactionCount
		{
			get
			{
				return (0
				    + ReportInfos.Count
				    + OtherObjects.Count
				    + CallObjectives.Count
				    + DeleteObjects.Count
				    + UpdateObjects.Count
				    + MasterDetailInfos.Count
				    + DCRDetailInfos.Count
				    + OrderTransInfos.Count
				    + ExpenseTransactions.Count);
			}
		}
		
		/// <summary>
		/// The getter assigns a new GUID string when the id is null or empty, so the first read
		/// fixes it and later reads return the same value. Serialization reads the getter, so a
		/// serialized context always carries an id. Setting it to null or empty makes the next read
		/// generate a fresh one.
		/// </summary>
		[DataMember]
		public string GroupId
		{
			get
			{
				if (string.IsNullOrEmpty(_groupId))
				{
					_groupId = Guid.NewGuid().ToString();
				}
				return _groupId;
			}
			set
			{
				_groupId = value;
			}
		}
		
		[DataMember]
		public string JobId { get; set; }

		/// <summary>
		/// Not serialized; UpdateTimeStampForTransactionObjects does nothing while this is null or
		/// empty.
		/// </summary>
		public string UploadTimeStamp { get; set; }

		public DateTime? ServerTimeStamp { get; set; }

		/// <summary>
		/// Discards the current wrappers and rebuilds them from DeleteObjects and UpdateObjects.
		/// ResetTranasctionInformation reaches deletes and updates only through the wrappers, so
		/// call this first whenever the lists were replaced or deserialized.
		/// </summary>
		public void RefreshTransactions()
		{
			DeleteTransactions = new MobileTransactions();
			foreach (var item in DeleteObjects)
			{
				DeleteTransactions.Transactions.Add(item);
			}
			UpdateTransactions = new MobileTransactions();
			foreach (var item in UpdateObjects)
			{
				UpdateTransactions.Transactions.Add(item);
			}
		}

		/// <summary>
		/// Clears the list, then unions each item's attachment paths into a set, so a path reported
		/// by several items appears once. Example: two reports both returning "a" and an update
		/// returning "b" yield two entries. The order follows set enumeration. Info lists and
		/// DeleteObjects are not consulted.
		/// </summary>
		public void PopulateAtfUploadPaths()
		{
			AttachmentFieldPathsToUploadList.Clear();
			HashSet<string> pathSet = new();

			foreach(CallReport report in Reports)
			{
				pathSet.UnionWith(report.GetUploadAttachmentFields());
			}
			
			foreach(ObjectSync other in OtherObjects)
			{
				pathSet.UnionWith(other.GetUploadAttachmentFields());
			}

			foreach(MasterDetailObject masterDetail in MasterDetailTransactions)
			{
				pathSet.UnionWith(masterDetail.GetUploadAttachmentFields());
			}

			foreach(OrderObject order in OrderTransactions)
			{
				pathSet.UnionWith(order.GetUploadAttachmentFields());
			}

			foreach(UpdateObject update in UpdateObjects)
			{
				pathSet.UnionWith(update.GetUploadAttachmentFields());
			}
			
			foreach(ObjectSync callObjective in CallObjectives)
			{
				pathSet.UnionWith(callObjective.GetUploadAttachmentFields());
			}

			foreach(ExpenseObject expense in ExpenseTransactions)
			{
				pathSet.UnionWith(expense.GetUploadAttachmentFields());
			}

			AttachmentFieldPathsToUploadList.AddRange(pathSet);
		}

		/// <summary>
		/// Resets each item. For the wrappers, master-detail and order objects it resets the parent
		/// first when one is set, then each child. Expense objects reset only their children.
		/// </summary>
		public void ResetTranasctionInformation()
		{
			foreach(CallReport report in Reports)
			{
				report.ResetTransaction();
			}

			foreach(ObjectSync other in OtherObjects)
			{
				other.ResetTransaction();
			}

			foreach(ObjectSync callObjective in CallObjectives)
			{
				callObjective.ResetTransaction();
			}

			if (DeleteTransactions.ParentTransaction is not null)
			{
				DeleteTransactions.ParentTransaction.ResetTransaction();
			}
			foreach (var item in DeleteTransactions.Transactions)
			{
				item.ResetTransaction();
			}

			if (UpdateTransactions.ParentTransaction is not null)
			{
				UpdateTransactions.ParentTransaction.ResetTransaction();
			}
			foreach (var item in UpdateTransactions.Transactions)
			{
				item.ResetTransaction();
			}

			foreach (MasterDetailObject masterDetail in MasterDetailTransactions)
			{
				if (masterDetail.ParentTransaction is not null)
				{
					masterDetail.ParentTransaction.ResetTransaction();
				}
				foreach (var item in masterDetail.Transactions)
				{
					item.ResetTransaction();
				}
			}

			foreach(OrderObject order in OrderTransactions)
			{
				if (order.ParentTransaction is not null)
				{
					order.ParentTransaction.ResetTransaction();
				}
				foreach (var item in order.Transactions)
				{
					item.ResetTransaction();
				}
			}

			foreach (ExpenseObject expense in ExpenseTransactions)
			{
				foreach (var item in expense.Transactions)
				{
					item.ResetTransaction();
				}
			}
		}

		/// <summary>
		/// Each flag selects one group of full objects, and its items clear themselves through the
		/// given connection.
		/// </summary>
		public void ClearTransactionFlags(SQLite.SQLiteConnection conn, bool clearCallReports, bool clearMasterDetails, bool clearOrders)
		{
			if (clearCallReports)
			{
				foreach (CallReport report in Reports)
				{
					report.clearFlags(conn);
				}
			}

			if (clearMasterDetails)
			{
				foreach (MasterDetailObject mtr in MasterDetailTransactions)
				{
					mtr.clearRealTimeFlags(conn);
				}
			}

			if (clearOrders)
			{
				foreach (OrderObject order in OrderTransactions)
				{
					order.clearRealTimeFlags(conn);
				}
			}
		}

		/// <summary>
		/// Clears real-time flags on items from every list, including the info lists. Deleted
		/// expense transactions are then cleared together with DeleteObjects. The final call clears
		/// flags on full reports, master-details and orders only for a kind whose info list is
		/// empty. For example, with one report info, Reports is skipped here.
		/// </summary>
		public void ClearProcessFlags(SQLite.SQLiteConnection conn)
		{
			foreach (ObjectSync other in OtherObjects)
			{
				other.clearRealTimeFlags(conn);
			}

			foreach (UpdateObject update in UpdateObjects)
			{
				update.clearRealTimeFlags(conn);
			}

			foreach (ObjectSync callObjective in CallObjectives)
			{
				callObjective.clearRealTimeFlags(conn);
			}

			foreach (CallReportInfo reportInfo in ReportInfos)
			{
				reportInfo.clearFlags(conn);
			}

			foreach (MasterDetailObjectInfo masterDetailInfo in MasterDetailInfos)
			{
				masterDetailInfo.clearRealTimeFlags(conn);
			}

			foreach (MasterDetailObjectInfo masterDetailInfo in DCRDetailInfos)
			{
				masterDetailInfo.clearRealTimeFlags(conn);
			}

			foreach (OrderObjectInfo orderInfo in OrderTransInfos)
			{
				orderInfo.clearOrderRealTime(conn);
			}

			// Expense transactions that are ObjectSync and marked IsDelete go to delete handling
			// instead of flag clearing. Transactions of any other type are skipped.
			var expensesToDelete = new List<ObjectSync>();
			foreach(ExpenseObject expense in ExpenseTransactions)
			{
				foreach(var transaction in expense.Transactions)
				{
					if (transaction is ObjectSync sync)
					{
						if(sync.IsDelete)
						{
							expensesToDelete.Add(sync);
						}
						else
						{
							sync.clearRealTimeFlags(conn);
						}
					}
				}
			}

			// Concat builds a new list, so DeleteObjects itself is not modified.
			var deleteList = DeleteObjects.Concat(expensesToDelete).ToList();
			MobileTransactionUtils.clearRealTimeDeletes(conn,deleteList);
			ClearTransactionFlags(conn, ReportInfos.Count == 0, MasterDetailInfos.Count == 0, OrderTransInfos.Count == 0);
		}

		/// <summary>
		/// Stamps every full object and the other, objective and update lists with UploadTimeStamp
		/// and GroupId. Info lists are not stamped. Reading GroupId can generate it on the first
		/// call, after which all items share that value. Only reports also receive syncType.
		/// </summary>
		public void UpdateTimeStampForTransactionObjects(SQLite.SQLiteConnection conn, SyncType syncType)
		{
			if (string.IsNullOrEmpty(UploadTimeStamp))
			{
				return;
			}
			foreach (ObjectSync other in OtherObjects)
			{
				other.StampUploadTimeStamp(conn, UploadTimeStamp, GroupId);
			}

			foreach (ObjectSync callObjective in CallObjectives)
			{
				callObjective.StampUploadTimeStamp(conn, UploadTimeStamp, GroupId);
			}

			foreach (UpdateObject update in UpdateObjects)
			{
				update.StampUploadTimeStamp(conn, UploadTimeStamp, GroupId);
			}
			
			foreach (CallReport report in Reports)
			{
				report.StampUploadTimeStamp(conn, UploadTimeStamp, GroupId, syncType);
			}

			foreach (MasterDetailObject masterDetail in MasterDetailTransactions)
			{
				masterDetail.StampUploadTimeStamp(conn, UploadTimeStamp, GroupId);
			}

			foreach (OrderObject order in OrderTransactions)
			{
				order.StampUploadTimeStamp(conn, UploadTimeStamp, GroupId);
			}

			foreach (ExpenseObject expense in ExpenseTransactions)
			{
				expense.StampUploadTimeStamp(conn, UploadTimeStamp, GroupId);
			}
		}

		/// <summary>
		/// Covers the same lists as UpdateTimeStampForTransactionObjects but passes empty strings
		/// and a trailing true. It does not check UploadTimeStamp, so it runs even when none was
		/// set. Reports are given SyncType.small.
		/// </summary>
		public void ClearUploadTimeStampForTransactionObjects(SQLite.SQLiteConnection conn)
		{
			foreach (ObjectSync other in OtherObjects)
			{
				other.StampUploadTimeStamp(conn, String.Empty, String.Empty, true);
			}

			foreach (ObjectSync callObjective in CallObjectives)
			{
				callObjective.StampUploadTimeStamp(conn, String.Empty, String.Empty, true);
			}

			foreach (UpdateObject update in UpdateObjects)
			{
				update.StampUploadTimeStamp(conn, String.Empty, String.Empty, true);
			}
			
			foreach (CallReport report in Reports)
			{
				report.StampUploadTimeStamp(conn, String.Empty, String.Empty, SyncType.small, true);
			}

			foreach (MasterDetailObject masterDetail in MasterDetailTransactions)
			{
				masterDetail.StampUploadTimeStamp(conn, String.Empty, String.Empty, true);
			}

			foreach (OrderObject order in OrderTransactions)
			{
				order.StampUploadTimeStamp(conn, String.Empty, String.Empty, true);
			}

			foreach (ExpenseObject expense in ExpenseTransactions)
			{
				expense.StampUploadTimeStamp(conn, String.Empty, String.Empty, true);
			}
		}
	}

	/// <summary>
	/// Can only be built through the factories because the setters are private.
	/// </summary>
	public class UploadAndParseResult
	{
		public bool IsSuccess { get; private set; }
		public int ErrorCount { get; private set; }
		public int HTMLError { get; private set; }

		/// <summary>
		/// HTMLError stays 0 in this overload.
		/// </summary>
		public static UploadAndParseResult CreateResult(bool isSuccess, int errorCount)
		{
			return new UploadAndParseResult
			{
				IsSuccess = isSuccess,
				ErrorCount = errorCount
			};
		}

		public static UploadAndParseResult CreateResult(bool isSuccess, int errorCount, int htmlError)
		{
			return new UploadAndParseResult
			{
				IsSuccess = isSuccess,
				ErrorCount = errorCount,
				HTMLError = htmlError
			};
		}
	}

	public class UploadAndParseShadowAccountResult
	{
		public bool IsSuccess { get; private set; }
		public int ErrorCount { get; private set; }
		public MobileTransactionUploadResponse.MobileTransactionData.MobileTransaction MobileTransaction { get; private set; }

		/// <summary>
		/// MobileTransaction stays null on failure.
		/// </summary>
		public static UploadAndParseShadowAccountResult CreateFailedResult(int errorCount = 0)
		{
			return new UploadAndParseShadowAccountResult
			{
				IsSuccess = false,
				ErrorCount = errorCount
			};
		}

		public static UploadAndParseShadowAccountResult CreateResult(MobileTransactionUploadResponse.MobileTransactionData.MobileTransaction mobileTransaction)
		{
			//Workaround for an issue where the server occasionally sends back error responses during call sync.  
			//Parse the response and ensure that there is a valid salesforce id.
			if (HasValidSalesforceId(mobileTransaction))
			{
				return new UploadAndParseShadowAccountResult
				{
					IsSuccess = true,
					MobileTransaction = mobileTransaction
				};
			} 

			// The rejected response is not kept, and ErrorCount is 0.
			return new UploadAndParseShadowAccountResult
			{
				IsSuccess = false
			};
		}

		/// <summary>
		/// Returns false for a null transaction or an empty object list. Otherwise, for each of
		/// account__v, address__v and child_account__v, only the first matching object is checked.
		/// That check fails if its SavedId is empty or a mobile id. A name that is absent does not
		/// fail, so objects containing only other names return true. Every check runs, and result
		/// can only move from true to false.
		/// </summary>
		private static bool HasValidSalesforceId(MobileTransactionUploadResponse.MobileTransactionData.MobileTransaction mobileTransaction)
		{
            bool result = true;

			if(mobileTransaction != null && mobileTransaction.Objects != null && mobileTransaction.Objects.Count > 0)
			{
				var account = mobileTransaction.Objects.FirstOrDefault(x => x.Name == "account__v");
				if (account != null)
				{
					if (string.IsNullOrEmpty(account.SavedId) || SeltaVo.Model.SObject.IsMobileID(account.SavedId))
					{
						result = false;
					}
				}
				var address = mobileTransaction.Objects.FirstOrDefault(x => x.Name == "address__v");
				if (address != null)
				{
					if (string.IsNullOrEmpty(address.SavedId) || SeltaVo.Model.SObject.IsMobileID(address.SavedId))
					{
						result = false;
					}
				}
				var cAccount = mobileTransaction.Objects.FirstOrDefault(x => x.Name == "child_account__v");
				if (cAccount != null)
				{
					if (string.IsNullOrEmpty(cAccount.SavedId) || SeltaVo.Model.SObject.IsMobileID(cAccount.SavedId))
					{
						result = false;
					}
				}
			}
			else
			{
				result = false;
			}

			return result;
		}
	}
}
