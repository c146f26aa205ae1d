/*
 * Backs a view of an MTSF record. The data service is told to select every property declared on
 * MTSF, and PostInitInstance keeps the loaded model as _tsf. InitLocation and InitAddress then
 * build two pick lists from that record's account__v. Both init methods read _tsf, so they must
 * run after PostInitInstance. Each pick list starts with a shared "none" entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel
{
    public class VMTSF : VMBase
    {
        private MTSF _tsf;

        private List<MAccount> _prefLocations = new List<MAccount>();
        public List<MAccount> PrefLocations
        {
            get { return _prefLocations; }
        }

        private List<MAddress> _addresses = new List<MAddress>();
        public List<MAddress> Addresses
        {
            get { return _addresses; }
        }

        /// <summary>
        /// Static, so one instance is shared by every VMTSF; its empty id marks the "no address"
        /// choice, which InitAddress puts first in Addresses.
        /// </summary>
        internal static MAddress addressNone = new MAddress
        {
            id = String.Empty,
            name__v = MessageManager.StringNone
        };

        internal static MAccount accountNone = new MAccount
        {
            id = String.Empty,
            name__v = MessageManager.StringNone
        };

        public VMTSF() : base() { }

        override protected void InitDataService()
        {
            base.InitDataService();

            // DeclaredProperties lists only the properties declared on MTSF itself, so inherited
            // properties are not added to SelectFields.
            foreach (PropertyInfo propInfo in typeof(MTSF).GetTypeInfo().DeclaredProperties)
            {
                DataSvc.SelectFields.Add(propInfo.Name);
            }
        }

        override internal void PostInitInstance()
        {
            base.PostInitInstance();
            // _tsf is null when Model is not an MTSF, and the init methods below would then fail
            // on _tsf.account__v.
            _tsf = Model as MTSF;
        }

        internal void InitLocation()
        {
            //  the location should be populated with the list of accounts regardless of if it's a person account or not
            HashSet<String> parentIds = new HashSet<string>();
            _prefLocations.Add(accountNone);

            if (AccountUtils.isPersonAccount(_tsf.account__v ))
            {
                RepoCallReports.LoadParentAccounts(_tsf.account__v, parentIds, true);
                foreach (MAccount account in RepoCallReports.LoadAccountDetail(parentIds))
                {
                    _prefLocations.Add(account);
                }


                // The same parentIds set is passed again, so ids from the parent load can come
                // back here; the id check keeps each account in the list once, and person accounts
                // are skipped.
                RepoCallReports.LoadAffiliations(_tsf.account__v, parentIds);
                foreach (MAccount account in RepoCallReports.LoadAccountDetail(parentIds))
                {
                    if (!account.ispersonaccount__v && _prefLocations.FirstOrDefault(x => x.id == account.id) == null)
                    {
                        _prefLocations.Add(account);
                    }
                }
            }
            else
            {
                //  If account is not a person account, then load account and populate it to the preferred location
                ISet<string> ids = new HashSet<string>();
                ids.Add(_tsf.account__v);
                MAccount account = RepoCallReports.LoadAccountDetail(ids).FirstOrDefault();
                _prefLocations.Add(account);
            }
        }

        internal void InitAddress()
        {
            HashSet<string> fields = new HashSet<string> { "id", "name__v" };
            if (MetadataProvider.DoesFieldExist("address__v", "mobile_id__v"))
            {
                fields.Add("mobile_id__v");
            }
            // This replaces the list instance, so Addresses returns the new list after this call;
            // the none entry then goes to index 0.
            _addresses = RepoAddress.GetAccountAddresses(_tsf.account__v, fields, true);
            _addresses.Insert(0, addressNone);
        }
    }
}
