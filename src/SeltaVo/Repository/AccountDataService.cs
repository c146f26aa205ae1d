using Metadata;
using System.Collections.Generic;
using System.Text;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models.Database;

namespace SeltaVo.Repository
{
    public class AccountDataService(IMetadataProvider MetadataProvider) : DataService<Model.MAccount, account__v>
    {
        // Set by the field initializer, which runs before the base constructor calls AddRelationships.
        private readonly IMetadataProvider _metadataProvider = MetadataProvider;

        // Fetch primary address requested from dashboard loader
        public bool PrimaryAddress { get; set; }

        /// <summary>
        /// Each braced block configures one separate relationship. The locals are scoped so one
        /// block's setup cannot leak into another.
        /// </summary>
        protected override void AddRelationships()
        {
            {
                var addressDataService = new DataService();
                addressDataService.ObjectName = "address__v";
                addressDataService.SelectFields = RepoAddress.GetAddressFields();
                StringBuilder wc = new StringBuilder();
                // With PrimaryAddress set, only primary addresses are pulled as children.
                if (PrimaryAddress)
                    wc.Append("primary_cda__v='true'");
                // The inactive filter is applied only when the metadata defines inactive__v, since
                // querying a missing column would fail.
                if (_metadataProvider.GetObjectField("inactive__v", "address__v") is not null)
                {
                    // Parent Org can create inactive not localized address records.                    
                    // With the new Metadata Driven Long Form address updates inactive__v, 
                    // so we expect only active records to be suggested down
                    if (PrimaryAddress)
                        wc.Append(" and ");
                    wc.Append("inactive__v = 'false'");
                }
                addressDataService.WhereClause = wc.ToString();
                AddChild("address__vr", addressDataService);
            }

            {
                DataService territoryAddressDataService = new();
                territoryAddressDataService.ObjectName = "tsf__v";
                territoryAddressDataService.SelectFields = new HashSet<string>() {
                "address__v",
                "preferred_account__v",
                "modified_date__v",
                "territory__v"};
                // Territory fields are attached as the tsf__vr child list.
                AddChild("tsf__vr", territoryAddressDataService);
            }

            {
                DataService accountDataService = new();
                accountDataService.ObjectName = "account__v";
                accountDataService.SelectFields = new HashSet<string>() { "name__v" };
                // The parent account's name is loaded through primary_parent__vr.
                AddParent("primary_parent__vr", accountDataService);
            }
        }
    }
}
