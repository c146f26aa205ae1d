/*
 * Declares one call that clears old transactions, taking and returning nothing.
 */
namespace MelneDor.Common.Applications.Interfaces.Core
{
    public interface IClearTransactionService
    {
        void ClearOldTransactions();
    }
}
