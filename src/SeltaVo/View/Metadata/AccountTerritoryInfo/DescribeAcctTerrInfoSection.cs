/*
 * Configures account-territory info sections and hides the one named sysinfo__c. It picks a field
 * config by field name. account__v, territory__v, name__v, ytd_activity__v and
 * last_activity_date__v become read-only DescribeTSFFieldControl configs, while address__v and
 * preferred_account__v become editable ones. The created and modified dates are dropped when the
 * section sits inside an account page. All other fields get a plain DescribeFieldConfig.
 */
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;

namespace SeltaVo.View.Metadata.AccountTerritoryInfo
{
    class DescribeAcctTerrInfoSection : DescribeSectionConfig
    {
        #region fields

        private bool _bInsideAccountPage;

        #endregion
        #region constructors

        public DescribeAcctTerrInfoSection(DescribePageConfigBase parentPage, 
            bool bInsideAccountPage, DescribeLayoutSection section) : 
            base(parentPage, section) 
        { 
            // The flag is fixed when the section is built and is exposed read-only through
            // InsideAccountPage.
            _bInsideAccountPage = bInsideAccountPage;

            // do not render the sysinfo section
            ToRender = !"sysinfo__c".Equals(section.Name);
        }
        #endregion

        public bool InsideAccountPage
        {
            get 
            {
                return _bInsideAccountPage;
            }
        }

        internal override DescribeFieldConfig CreateDescribeFieldConfig(Field fieldDefn,
            DescribeLayoutItem item, DescribeSectionConfig section)
        {
            switch (fieldDefn.Name)
            {
                case "account__v":
                case "territory__v":
                case "name__v":
                    {
                        // these fields are readonly, and not editable
                        return new DescribeTSFFieldControl(fieldDefn, item, section) { ReadOnly = true }; 
                    }

                case "created_date__v":
                case "modified_date__v":
                    {
                        // Returning null builds no config for the field. For example, inside an
                        // account page created_date__v is omitted, while on a standalone page it
                        // gets a plain config.
                        if (_bInsideAccountPage)
                        {
                            return null;
                        }

                        return new DescribeFieldConfig(fieldDefn, item, section); 
                    }

                case "address__v":
                case "preferred_account__v":
                    {
                        // these fields are editable
                        return new DescribeTSFFieldControl(fieldDefn, item, section);
                    }

                case "ytd_activity__v":
                case "last_activity_date__v":
                    {
                        // these fields are not editable
                        return new DescribeTSFFieldControl(fieldDefn, item, section) { ReadOnly = true };
                    }
            }

            // Fields not named above, and created or modified dates outside an account page, fall
            // through to the plain config.
            return new DescribeFieldConfig(fieldDefn, item, section);
        }
    }
}
