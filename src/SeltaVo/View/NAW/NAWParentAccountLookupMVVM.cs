/*
 * Parent account lookup for a NAW detail page, built on the MVVM account link label and restricted
 * to business accounts. It becomes read-only when the describe page marks an account-detail entry
 * point. Whenever the selected parent account is written to the model, it notifies the owning
 * NAWDetailPage.
 */
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.NAW;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.NAW;

namespace SeltaVo.View.NAW
{
    internal class NAWParentAccountLookupMVVM : Controls.GenericView.Lookup.Account.AccountLinkLabelMVVM
    {
        public NAWParentAccountLookupMVVM(DescribeFieldConfig descr) : base(descr)
        {
            IsBusinessOnly = true;
        }

        internal VMNAWDetail NAWData
        {
            get { return Parent.ParentPage.DataContext as VMNAWDetail; }
        }

        internal override void InitPageField(TortenexSection section)
        {
            base.InitPageField(section);
            
            if ((section.ParentPage.DescribePage as DescribeNAWDetailPage)!.EntryPointAccountDetail)
            {
                VMField.ReadOnly = true;
            }
        }

        protected override void UpdateModelReferenceField(string id, string name)
        {
            // The base update completes before the page is notified.
            base.UpdateModelReferenceField(id, name);

            if (Parent != null && Parent.ParentPage != null)
            {
                (Parent.ParentPage as NAWDetailPage).PrimaryParentAccountSelectionChanged();
            } 
        }
    }
}
