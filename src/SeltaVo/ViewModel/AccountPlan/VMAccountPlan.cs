/*
 * View model for an account plan record. After base initialisation, a view that is not in edit
 * mode hands the plan id to a lazily created sunrisebar view model. The related-list setup adds
 * the key stakeholder field to the stakeholder data service. A relay command builds a flyout for
 * creating a medical insight, pre-filled from the current plan.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;
using SeltaVo.Model;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.View.Controls;
using SeltaVo.ViewModel.Detail;

namespace SeltaVo.ViewModel.AccountPlan
{
    public class VMAccountPlan : VMBase
    {
        private VMMyInsightsSunrisebar _accountPlanSunrisebar;
        private RelayCommand<Button> _commandnew_key_medical_insight__v;

        public Boolean DefaultReport { get; set; }

        public VMAccountPlan() : base()
        {
            this.SObjectName = "account_plan__v";
        }

        protected override bool ShouldGoBack()
        {
            return true;
        }

        /// <summary>
        /// Read on each access, so the header button follows the current report configuration
        /// rather than a cached value.
        /// </summary>
        public override Boolean ShowExtraHeaderButton
        {
            get
            {
                return RepoHTMLReports.IsAccountPlanReportConfigured;
            }
        }

        internal override void PostInitInstance()
        {
            base.PostInitInstance();

            // The sunrisebar gets the plan id only outside edit mode; reading the property here
            // creates the sunrisebar if it does not exist yet.
            if (!IsEditMode())
            {
                AccountPlanSunrisebar.AccountPlanId = this.Model.id;
            }

        }

        // Override this method from VMBase to activate reference fields need for JoinedFields
        protected override void InitRelatedListDataSvc()
        {
            base.InitRelatedListDataSvc();

            // The stakeholder related-list service is keyed by this view's service key plus the
            // relationship suffix; when that service or its field list is absent, nothing is
            // added.
            var svc = DataServiceFactory.GetInstance(DataSvc.Key + ".key_stakeholder__vr");
            if (svc != null && svc.SelectFields != null)
            {
                svc.SelectFields.Add("key_stakeholder__v");
            }
        }

        public VMMyInsightsSunrisebar AccountPlanSunrisebar
        {
            get => _accountPlanSunrisebar ?? (_accountPlanSunrisebar = new VMMyInsightsSunrisebar());
        }

        public RelayCommand<Button> Commandnew_key_medical_insight__v
        {
            get
            {
                return _commandnew_key_medical_insight__v ?? (_commandnew_key_medical_insight__v = new RelayCommand<Button>(OnNewKeyMedicalInsightClicked));
            }
        }

        private void OnNewKeyMedicalInsightClicked(Button btn)
        {
            Dictionary<string, object> initialValues = new Dictionary<string, object>();
            initialValues.Add("SObjName", "medical_insight__v");

            // The plan id and today's date are added only when the model is an account plan;
            // otherwise the selector receives just the object name.
            if (this.Model != null && this.Model is MAccountPlan)
            {
                MAccountPlan accountPlan = (MAccountPlan)this.Model;
                initialValues.Add("account_plan__v", accountPlan.id);
                initialValues.Add("date__v", DateTime.Today.Date);
            }

            TortenexFlyout popupContainer = new TortenexFlyout()
            {
                IsOpen = false,
                PlacementTarget = btn,
                Placement = PlacementMode.Bottom
            };
            // The selector receives the flyout that holds it, the initial values and a filter
            // limited to creatable record types.
            popupContainer.Content = new RecordTypeSelector(popupContainer, initialValues, ObjectTypeFilter.Creatable);

        }

    }
}
