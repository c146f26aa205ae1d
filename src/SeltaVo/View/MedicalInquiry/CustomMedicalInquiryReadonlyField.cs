/*
 * Two field controls for medical inquiry screens. MIAssignedUserLookup is a user lookup that reads
 * the label of the assign_to_user__v field on medical_inquiry__v once, at construction, and uses
 * it as the lookup title. Each call to GetVMLookup replaces the previous lookup view model with a
 * new one built on the current data context's model. MIDisclaimerPageField shows a read-only text
 * bound to the path DefaultDisclaimer.
 */
using System.Collections.Generic;
using CommunityToolkit.WinUI.UI.Controls;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Services;
using Tortenex.CrmDesktop.Services.Interfaces;
using SeltaVo.View.Controls.GenericView.Lookup.User;
using SeltaVo.ViewModel.GenericVM.Lookup;


namespace SeltaVo.View.MedicalInquiry
{
    public class MIAssignedUserLookup : UserLinkLabelMVVM
    {
        /// <summary>
        /// Stays empty when no field definition is found, and then the lookup keeps its default
        /// title.
        /// </summary>
        internal string Title = string.Empty;

        private readonly IMetadataProvider _metadataProvider = 
            CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        // Constructor
        public MIAssignedUserLookup(View.Metadata.DescribeFieldConfig descr) : base(descr)
        {
            Field fieldDef = _metadataProvider.GetFieldDefn("medical_inquiry__v", "assign_to_user__v", true);
            if (null != fieldDef)
            {
                Title = fieldDef.Label;
            }
        }

        protected override VMLookup GetVMLookup(string sobjName, List<string> extraFields, string initialFilter = null)
        {
            // Cleans up the view model from any earlier call before replacing it; the null check
            // skips this when none exists yet.
            _lookupVM?.Cleanup();

            var dataContext = GetDataContext();

            _lookupVM = new VMLookup(sobjName, dataContext.Model, "assign_to_user__v", GetControllingFieldPredicate(sobjName));
            if (null != extraFields && extraFields.Count > 0)
            {
                // Extra fields are added before Initialize runs on the next step.
                _lookupVM.ExtraFieldNames.AddRange(extraFields);
            }
            _lookupVM.Initialize(GetLookupItems(), WhereClause(), initialFilter);

            if (Title.IsSomething(true))
            {
                _lookupVM.Title = Title;
            }

            return _lookupVM;
        }
    }

    public class MIDisclaimerPageField : TortenexPageField
    {
        public MIDisclaimerPageField(View.Metadata.DescribeFieldConfig descr) : base(descr) { }

        public override FrameworkElement CreateControl()
        {
            Binding bindingDisclaimer = new Binding
            {
                Path = new PropertyPath("DefaultDisclaimer")
            };

            var valueText = GetReadonlyTextControl(bindingDisclaimer, null);
            // Gives the text control an automation id so UI automation can find it.
            AutomationProperties.SetAutomationId(valueText, GetAutomationId());
            return valueText;
        }

    }
}
