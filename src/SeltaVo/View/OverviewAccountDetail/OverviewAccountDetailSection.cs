/*
 * Subclasses TortenexSection for the account overview detail page, passing the parent page and
 * section description straight to the base constructor and adding no members.
 */
using SeltaVo.View.Metadata;

namespace SeltaVo.View.OverviewAccountDetail
{
    public class OverviewAccountDetailSection : TortenexSection
    {
        /// <summary>
        /// All behavior comes from TortenexSection.
        /// </summary>
        public OverviewAccountDetailSection(TortenexPage parentPage, DescribeSectionConfig descr) :
            base(parentPage, descr)
        {
        }
    }
}
