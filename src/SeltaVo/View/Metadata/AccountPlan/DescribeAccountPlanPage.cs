/*
 * Page configuration for account plan layouts. It renders as a VAccountPlan view and relabels one
 * action. After the base class sets up the legacy detail buttons, the code looks for the
 * new_key_medical_insight__v action. If the user can create medical_insight__v records, its label
 * is replaced with a catalog message filled with that object's label.
 */
using System.Linq;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Settings;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Metadata.AccountPlan
{
    class DescribeAccountPlanPage : DescribePageConfigBase
    {
        #region Fields
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        #endregion
        #region constructors

        public DescribeAccountPlanPage(string objectName, string objectType, DescribeLayout layout, bool viewMode)
            : base(objectName, objectType, layout, viewMode)
        {
        }
        #endregion
        /// <summary>
        /// The vm argument is ignored; the view is built only from this config.
        /// </summary>
        public override View.TortenexPage CreateTortenexPage(VMBase vm = null)
        {
            return new View.AccountPlan.VAccountPlan(this);
        }

        protected override void InitLegacyDetailButtons()
        {
            // The base runs first, so the search below sees the actions as the base left them.
            base.InitLegacyDetailButtons();
            
            var keyMedicalInsight = DescribeLayoutActions.FirstOrDefault(x => x.Name == "new_key_medical_insight__v");
            // Both conditions must hold. If the action is missing or creation is not allowed, the
            // action keeps its existing label.
            if (keyMedicalInsight != null && _metadataProvider.CanCreate("medical_insight__v", true))
            {
                // If the object's describe result is null, a null label is passed into the
                // message, and "Create Note" is the fallback text when the catalog entry is
                // missing.
                keyMedicalInsight.Label = MessageManager.getMessageCatalogWithDefault(
                    MessageCatalogConstants.MSG_COMMON_CREATE_RECORD, 
                    MessageCatalogConstants.MSG_CAT_COMMON,
                    "Create Note", 
                    new string[] { _metadataProvider.GetDescribeObjectResult("medical_insight__v")?.Label });
            }
        }
    }
}
