/*
 * Groups one parent MTransaction with its list of MobileTransaction entries so they can be
 * serialized together and reconciled with another group. After deserialization the parent is
 * relinked to the first list entry. PurgeData and MergeNew pair this group with another by parent
 * id, then walk both lists pairing MTransaction entries by id. PurgeData hands each pair to
 * MTransaction.PurgeData, while MergeNew only copies a true IsNew_vod flag across.
 */
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Models;
using SeltaVo.Service;
using System.Runtime.Serialization;

namespace SeltaVo.Sync
{
    [DataContract]
    [KnownType(typeof(MTransaction))]
    [KnownType(typeof(OrderObject))]
    [KnownType(typeof(MasterDetailObject))]
    [KnownType(typeof(ObjectSync))]
    [KnownType(typeof(ExpenseObject))]     
    public class MobileTransactions
    {
        private string transactionId;
        //backing field for parentTransaction
        private MTransaction parentTransaction;

        /// <summary>
        /// Ensures Transactions is non-null after reading. When the first entry is an MTransaction,
        /// ParentTransaction is pointed at that same entry: always when no parent was read,
        /// otherwise only when the group, the parent and the first entry all share transactionId.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext c)
        {
            if (transactions == null)
            {
                this.transactions = new List<MobileTransaction>();
            }
            if (transactions.Count > 0)
            {
                if (ParentTransaction == null)
                {
                    if (transactions[0] is MTransaction)
                    {
                        ParentTransaction = (MTransaction) transactions[0];
                    }
                }
                else if (ParentTransaction.TransactionId == transactionId && transactions[0].TransactionId == transactionId && transactions[0] is MTransaction)
                {
                    ParentTransaction = (MTransaction)transactions[0];
                }
            }
        }

        [DataMember]
        public string TransactionId
        {
            get
            {
                return transactionId;
            }
            set
            {
                transactionId = value;
            }
        }

        [DataMember]
        public MTransaction ParentTransaction
        {
            get
            {
                return parentTransaction;
            }
            set
            {
                parentTransaction = value;
            }
        }

        [DataMember]
        public List<MobileTransaction> Transactions
        {
            get { return transactions; }
            set { transactions = value; }
        }

        private List<MobileTransaction> transactions = new List<MobileTransaction>();

        /// <summary>
        /// Not a DataMember, so it is not serialized and reads false after deserialization.
        /// </summary>
        public bool IsParsed { get; set; }


        public void PurgeData(MobileTransactions specialObject)
        {
            // A group lacking a parent or a list on either side leaves this group unchanged.
            if (ParentTransaction == null || specialObject.ParentTransaction == null || Transactions == null || specialObject.Transactions == null)
            {
                return;
            }
            // Parents match on equal ids, or when this parent's mobile_id__v equals the other
            // parent's id; e.g. a local mobile_id__v "M1" pairs with an incoming id "M1".
            if (ParentTransaction.Data["id"] != specialObject.ParentTransaction.Data["id"])
            {
                if (!ParentTransaction.Data.ContainsKey("mobile_id__v") || ParentTransaction.Data["mobile_id__v"] != specialObject.ParentTransaction.Data["id"])
                {
                    return;
                }
            }
            foreach (MobileTransaction item in Transactions)
            {
                MTransaction transaction = item as MTransaction;
                if (transaction != null)
                {
                    foreach (MobileTransaction specialItem in specialObject.Transactions)
                    {
                        MTransaction specialTransaction = specialItem as MTransaction;
                        if (specialTransaction != null)
                        {
                            // The same rule pairs entries: the first incoming MTransaction with
                            // the same id, or whose id equals this entry's mobile_id__v, is purged
                            // against, and the search stops.
                            if ((specialTransaction.Data["id"] == transaction.Data["id"]) || ((transaction.Data.ContainsKey("mobile_id__v") && (transaction.Data["mobile_id__v"] == specialTransaction.Data["id"]))))
                            {
                                transaction.PurgeData(specialTransaction);
                                break;
                            }
                        }
                    }
                }
            }
        }

        public void MergeNew(MobileTransactions otherMD)
        {
            if (ParentTransaction == null || otherMD.ParentTransaction == null || Transactions == null || otherMD.Transactions == null)
            {
                return;
            }
            // Unlike PurgeData, only an exact parent id match counts; mobile_id__v is not
            // consulted.
            if (ParentTransaction.Data["id"] != otherMD.ParentTransaction.Data["id"])
            {
                return;
            }
            foreach (MobileTransaction item in Transactions)
            {
                MTransaction transaction = item as MTransaction;
                if (transaction != null)
                {
                    foreach (MobileTransaction otherItem in otherMD.Transactions)
                    {
                        MTransaction otherTransaction = otherItem as MTransaction;
                        if (otherTransaction != null && (otherTransaction.Data["id"] == transaction.Data["id"]))
                        {
                            // The flag is only ever raised to true, never cleared, and the inner
                            // loop stops at the first id match whether or not that entry carried
                            // the flag.
                            if (otherTransaction.Data.ContainsKey("IsNew_vod") && otherTransaction.Data["IsNew_vod"] == "true")
                            {
                                transaction.Data["IsNew_vod"] = "true";
                            }
                            break;
                        }
                    }
                }
            }
        }
    }
}
