/*
 * Decides whether a call report shows its multi-expense section and, if so, returns a
 * VCallMultiExpense control that shares the page's DataContext. The section is shown only for a
 * VMCallReport DataContext, an expense__v describe that is creatable and editable, and four
 * expense fields that each exist and are editable and creatable. When a describe or field check
 * fails, an error is logged and the section is hidden.
 */
using SeltaVo.Controller;
using SeltaVo.View.Controls.Call;
using SeltaVo.ViewModel;
using Vml = SeltaVo.Metadata.VaultObject;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Call;
using Metadata.SeltaVo.Metadata.VaultObject;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.Call
{
    public class CallMultiExpenseControlSection : CallControlSection
    {
        /// <summary>
        /// Stays null until the first visibility check, which resolves it from the service locator
        /// and keeps it for later checks.
        /// </summary>
        IMetadataProvider _metadataProvider;
        public CallMultiExpenseControlSection(TortenexPage parentPage, DescribeSectionConfig section)
            : base(parentPage, section)
        { }

        protected override bool HasTortenexControl
        {
            get
            {
                // Any other DataContext, including null, hides the section without logging.
                if (ParentPage.DataContext is not VMCallReport vmCallReport) return false;

                //visibility is dependent on metadata fields (used to build UI fields found in the "Create Expense" label) being editable
                var metadataProvider = _metadataProvider ?? (_metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>());

                var expenseObject = metadataProvider.GetDescribeObjectResult("expense__v");
                if (expenseObject == null || !expenseObject.Creatable || !expenseObject.Editable)
                {
                    Logger.Error("MultiExpense", "MultiExpense section not visible because expense__v metadata does not exist");
                    return false;
                }

                // Checks the amount, transaction date, mobile id and call link fields, which are
                // the ones the expense UI creates.
                var amountField = metadataProvider.GetFieldDefn("expense__v", Field.eExpense.amount__v);
                var transactionDateField = metadataProvider.GetFieldDefn("expense__v", Field.eExpense.transaction_date__v);
                var externalIdField = metadataProvider.GetFieldDefn("expense__v", Field.eExpense.mobile_id__v);
                var callField = metadataProvider.GetFieldDefn("expense__v", Field.eExpense.call2__v);

                // All four fields must pass; a single missing, read-only or non-creatable field
                // hides the whole section.
                var editableNotCreatable = (amountField != null && amountField.Editable && amountField.Creatable)
                                                  && (transactionDateField != null && transactionDateField.Editable && transactionDateField.Creatable)
                                                  && (externalIdField != null && externalIdField.Editable && externalIdField.Creatable)
                                                  && (callField != null && callField.Editable && callField.Creatable);

                if (!editableNotCreatable)
                {
                    Logger.Error("MultiExpense", "MultiExpense section not visible because fields permission check failed");
                    return false;
                }
                return true;
            }
        }

        protected override FrameworkElement GetTortenexControl()
        {
            // The control gets the same view model as the page rather than a copy.
            return new VCallMultiExpense()
            {
                DataContext = ParentPage.DataContext
            };
        }
    }
}
