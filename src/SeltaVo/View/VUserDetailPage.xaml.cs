/*
 * Restricts which layout actions a user detail page shows. In view mode only edit__v may appear,
 * and only when the user_detail__v describe result is editable. Otherwise save__v appears when
 * editable and cancel__v appears always. Every other action is hidden, and permitted ones still
 * pass through the base check.
 */
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Utilities;
using MelneDor.Common.Wrappers;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.View.Metadata;
namespace SeltaVo.View
{
    class VUserDetailPage : TortenexPage
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public VUserDetailPage(DescribePageConfigBase descr)
            : base(descr)
        {
        }

        internal override bool DisplayButton(DescribeLayoutAction detail)
        {
            var vm = DataContext;

            // The describe result is fetched on each call, so a change in editability applies the
            // next time buttons are evaluated.
            var userDetailLayout = _metadataProvider.GetDescribeObjectResult("user_detail__v");

            if (ViewMode)
            {
                if (detail.Name == "edit__v" && userDetailLayout.Editable)
                {
                    return base.DisplayButton(detail);
                }

                return false;
            }

            if ((detail.Name == "save__v" && userDetailLayout.Editable) ||
                (detail.Name == "cancel__v"))
            {
                return base.DisplayButton(detail);
            }

            return false;
        }
    }
}
