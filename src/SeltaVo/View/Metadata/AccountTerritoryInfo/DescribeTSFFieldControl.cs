using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.View.AccountTerrInfo;

namespace SeltaVo.View.Metadata.AccountTerritoryInfo
{
    /// <summary>
    /// Field config for territory info fields; it swaps in custom page fields for address and
    /// preferred account and suppresses duplicated header fields.
    /// </summary>
    class DescribeTSFFieldControl : DescribeFieldConfig
    {

        #region constructors
        public DescribeTSFFieldControl() : base() { }
        internal DescribeTSFFieldControl(Field field, DescribeLayoutItem item, DescribeSectionConfig section) : 
            base(field, item, section) { }
        #endregion

        public override TortenexPageField CreateTortenexPageField()
        {
            // Field names not matched here use the base page field.
            switch (this.DescribeField.DefnField.Name)
            {
                case "address__v":
                    {
                        return new TSFAddressPageField(this);
                    }

                case "preferred_account__v":
                    {
                        return new TSFPrefLocationPageField(this);
                    }

                case "account__v":
                case "territory__v":
                case "name__v":
                    {
                        // On the Account Detail page, account territory info is shown as a separate section.
                        // account, territory, and name fields are already being shown at top under 
                        // "Account Header Section".  So, return null to make sure that
                        // these fields are not shown twice
                        if((Parent != null)                                  &&
                           (Parent is DescribeAcctTerrInfoSection)           &&
                           ((Parent as DescribeAcctTerrInfoSection).InsideAccountPage))
                        {
                            return null;
                        }
                    }
                    break;
            }
            return base.CreateTortenexPageField();
        }
    }
}
