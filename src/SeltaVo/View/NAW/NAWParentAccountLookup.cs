/*
 * Parent account lookup for a NAW detail page, limited to business accounts. It becomes read-only
 * when the describe page is an account-detail entry point. After each reference update, it tells
 * the owning NAWDetailPage that the primary parent changed.
 */
using SeltaVo.Utils;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.NAW;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.NAW;

namespace SeltaVo.View.NAW
{	
    internal class NAWParentAccountLookup : TortenexLinkLabel
    {
        public NAWParentAccountLookup(DescribeFieldConfig descr) : base(descr)
        {
            IsBusinessOnly = true;
        }

        /// <summary>
        /// Yields null when the page's data context is not a VMNAWDetail.
        /// </summary>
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
            base.UpdateModelReferenceField(id, name);

            if (Parent != null && Parent.ParentPage != null)
            {
                (Parent.ParentPage as NAWDetailPage).PrimaryParentAccountSelectionChanged();
            } 
        }
    }
}
