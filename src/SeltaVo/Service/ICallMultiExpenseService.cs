using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.Service
{
    /// <summary>
    /// Service for managing Call Multi-Expense configuration and behavior
    /// </summary>
    public interface ICallMultiExpenseService
    {
        /// <summary>
        /// Retrieves the current Call Multi-Expense mode based on setting and metadata
        /// Single-Line: Setting enabled and field(s) not on layout
        /// Multi-Line: Setting enabled and field(s) on layout
        /// If the setting is disabled, returns Disabled mode
        /// </summary>
        CallMultiExpenseMode GetMultiExpenseMode(IMetadataProvider metadataProvider, string callObjectTypeId);

        /// <summary>
        /// Initializes the Multi Expense collection with expense lines based on the current mode
        /// - Single-Line Mode: Creates collection with one pre-filled expense from Call fields
        /// - Multi-Line Mode: Creates collection with saved expenses from database, or one new if none exist
        /// </summary>
        IReadOnlyList<VMCallMultiExpense> InitiMultiExpenses(VMCallReport callReport);

        /// <summary>
        /// Creates a new expense line item with default values based on current mode
        /// </summary>
        VMCallMultiExpense CreateMultiExpense(VMCallReport callReport);

        /// <summary>
        /// Processes multi-expense records and syncs to appropriate Call fields (Single-Line mode only)
        /// </summary>
        void ProcessMultiExpenses(VMCallReport callReport);
    }
}
