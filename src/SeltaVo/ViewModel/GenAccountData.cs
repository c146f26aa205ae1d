/*
 * Loads every account, address and TSF record through AccountUtils and links them into one
 * GenAccountRecord per account. The constructor fills the three dictionaries first, because
 * InitializeAccountData joins addresses and TSFs to accounts by their account__v value. It then
 * resolves each account's primary parent and sorts its TSF list. Addresses and TSFs whose account
 * is not in Accounts are left out.
 */
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Constants;
using SeltaVo.Localization;
using SeltaVo.Logging;
using SeltaVo.Metadata;
using SeltaVo.Repository;
using SeltaVo.Model;
using Windows.UI.Popups;

namespace SeltaVo.ViewModel
{
    public class GenAccountData
    {
        /// <summary>
        /// Looked up by account__v and primary_parent__v values, so its keys are account ids.
        /// </summary>
        public Dictionary<string, GenAccountRecord> Accounts;
        public Dictionary<string, MAddress> Addresses;
        public Dictionary<string, MTSF> TSFs;
        public Dictionary<string, GenAccountRecord> GenAccounts;

        public GenAccountData() 
        {
            Accounts = AccountUtils.GetAllAccounts();
            Addresses = AccountUtils.GetAllAddresses();
            TSFs = AccountUtils.GetAllTSFs();
            InitializeAccountData();
        }

        private void InitializeAccountData() 
        {
            GenAccountRecord account;
            foreach (KeyValuePair<string, MAddress> kv1 in Addresses)
            {
                if (Accounts.TryGetValue(kv1.Value.account__v, out account))
                {
                    // Lists are created on first use, so an account with no addresses or TSFs
                    // keeps a null list rather than an empty one.
                    if (account.ListAddress == null)
                    {
                        account.ListAddress = new List<MAddress>();
                    }
                    account.ListAddress.Add(kv1.Value);
                    // The first address flagged primary_cda__v, in the enumeration order of
                    // Addresses, becomes AddressPrimary. Later flagged addresses are only added to
                    // the list.
                    if (kv1.Value.primary_cda__v && account.AddressPrimary == null)
                    {
                        account.AddressPrimary = kv1.Value;
                    }
                }
            }

            foreach (KeyValuePair<string, MTSF> kv2 in TSFs)
            {
                if (Accounts.TryGetValue(kv2.Value.account__v, out account))
                {
                    if (account.ListTSF == null)
                    {
                        account.ListTSF = new List<MTSF>();
                    }
                    account.ListTSF.Add(kv2.Value);
                }
            }

            //Populate AccountPrimaryParent
            foreach (KeyValuePair<string, GenAccountRecord> kv3 in Accounts)
            {
                // The parent lookup runs after both joins and over the full dictionary, so a
                // parent is found wherever it sits in Accounts. An unknown parent id leaves
                // AccountPrimaryParent null.
                if (!string.IsNullOrEmpty(kv3.Value.Account.primary_parent__v))
                {
                    GenAccountRecord parentAccount = null;
                    if (Accounts.TryGetValue(kv3.Value.Account.primary_parent__v, out parentAccount))
                    {
                        kv3.Value.AccountPrimaryParent = parentAccount.Account;
                    }
                }

                //Sort TSF
                if (kv3.Value.ListTSF != null && kv3.Value.ListTSF.Count > 0)
                {
                    kv3.Value.ListTSF.Sort(SObject.CompareByLastModifiedDate);
                }
            }
        }
    }

    public class GenAccountRecord
    {
        public MAccount Account { get; set; }
        public List<MAddress> ListAddress { get; set; }
        public List<MTSF> ListTSF { get; set; }
        public MAccount AccountPrimaryParent { get; set; }
        public MAddress AddressPrimary { get; set; }
        public GenAccountRecord(MAccount account)
        {
            Account = account;
        }
    }
}
