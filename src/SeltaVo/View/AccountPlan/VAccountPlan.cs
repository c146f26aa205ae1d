/*
 * Adapts the generic TortenexPage for account plan records, changing its titlebar and action
 * flyout. Outside create and edit states, the titlebar's right panel gets a single More button
 * styled Default. The flyout gains an accent item for adding a medical insight when the layout
 * defines that button and DisplayButton allows it; that item is flagged as a split item before the
 * default entries are added. DisplayButton hides every button while the data context lacks an
 * account plan view model with a model.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using SeltaVo.Repository;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using SeltaVo.View.Utility;
using SeltaVo.Metadata;
using SeltaVo.ViewModel.AccountPlan;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.AccountPlan
{
    class VAccountPlan : TortenexPage
    {
        readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public VAccountPlan(DescribePageConfigBase descr)
            : base(descr)
        { }

        internal override void ConstructTitlebar(TortenexTitlebar titlebar)
        {
            var titleBarLeftPanelActions = new List<ActionItem>();
            base.ConstructTitlebar(titlebar);

            // Don't set the More menu commands for create or edit
            if (VMState == eObjectState.Create || VMState == eObjectState.Edit)
            {
                return;
            }

            titleBarLeftPanelActions.Add(buildTitleMoreButton());
            // The one-item list becomes the right panel's data context and is also stored on the
            // page's view model as TitleBarRightPanelActionsVM.
            titlebar.RightPlanelBtnsCtrl.DataContext = DataContext.TitleBarRightPanelActionsVM = new VMActionItems(DataContext, titleBarLeftPanelActions);
            titlebar.ClearButonsFromRightPlanel();

        }

        protected override ActionItem buildTitleMoreButton()
        {
            var moreAction = base.buildTitleMoreButton();
            moreAction.DSButtonStyle = DSButtonStyle.Default;
            return moreAction;
        }

        internal override void InitVMActionFlyout()
        {
            base.InitVMActionFlyout();

            var actions = new List<ActionItem>();

            // When the layout has no button named "new_key_medical_insight__v", nothing is added
            // here and the flyout holds only the default items.
            TortenexButton addMedInsightBtn = DescribePage.TortenexButtons.FirstOrDefault(x => x.DescribeLayoutAction.Name == "new_key_medical_insight__v");
            if(addMedInsightBtn != null && DisplayButton(addMedInsightBtn.DescribeLayoutAction))
            {
                var action = new ActionItem(null)
                {
                    Key = "AccountPlan",
                    DisplayName = addMedInsightBtn.DescribeLayoutAction.Label,
                    CommandPath = "Commandnew_key_medical_insight__v",
                    DSButtonStyle = DSButtonStyle.Accent,
                    DSButtonType = DSButtonType.TextIcon,
                    DSIconType = DSIconType.Plus,
                    CommandParameter = "PlacementTargetButton"
                };
                actions.Add(action);
            }

            // With at most one custom item, the split flag lands on the medical insight item when
            // present; when the list is empty nothing is flagged.
            var lastAction = actions.LastOrDefault();
            if(lastAction is not null)
            { 
                lastAction.IsSplitItem = true;
            }

            // Called after the split flag is set, so the flag marks the last custom item and not a
            // default one.
            AddDefaultItemsForActionFlyout(ref actions);
            DataContext.ActionFlyoutVM = new VMActionItems(DataContext, actions);
        }

        internal override bool DisplayButton(DescribeLayoutAction detail)
        {
            SeltaVo.ViewModel.AccountPlan.VMAccountPlan accPlanVM = this.DataContext as SeltaVo.ViewModel.AccountPlan.VMAccountPlan;
            if (accPlanVM == null || accPlanVM.Model== null)
            {
                return false;
            }

            // This extra gate applies only in view mode; in other modes the button goes straight
            // to the base rules.
            if ((ViewMode && detail.Name == "new_key_medical_insight__v"))
            {
                var res = _metadataProvider.GetDescribeObjectResult("medical_insight__v");
                // Hidden when the medical insight object has no description, is not retrievable,
                // or cannot be created by the current user.
                if (res == null || !res.Retrieveable || !_metadataProvider.CanCreate("medical_insight__v", true))
                {
                    return false;
                }
            }

            return base.DisplayButton(detail);
        }

        private CachedSunrisebarType getSunrisebarType()
        {
            if (RepoHTMLReports.IsAccountPlanReportConfigured)
            {
                return CachedSunrisebarType.AccountPlanDetail;
            }
            return CachedSunrisebarType.None;
        }
    }
}
