/*
 * Holds one upload's transaction groups with its group and job ids and timestamps;
 * TransactionGroups and SendObjectTypes have no setters, so callers fill the existing collections
 * in place.
 */
using System;
using System.Collections.Generic;
using SeltaVo.Service;

namespace SeltaVo.Sync
{
	public class MobileCommunication
	{
		private List<MobileTransactions> transactionGroups = new List<MobileTransactions>();

		public List<MobileTransactions> TransactionGroups => transactionGroups;

		public string GroupId
		{
			get;
			set;
		}

		public string JobId
		{
			get;
			set;
		}

		public bool OfflineGeneratedJobId
		{
			get;
			set;
		}

		public string UploadTimeStamp
		{
			get;
			set;
		}

		public DateTime? ServerTimeStamp
		{
			get;
			set;
		}

		private HashSet<string> _sendObjectTypes = new HashSet<string>();

		public HashSet<string> SendObjectTypes
		{
			get
			{
				return _sendObjectTypes;
			}
		}
	}
}
