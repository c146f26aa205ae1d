/*
 * Contract for saving imported account records as accounts, one at a time or in a batch.
 */
using SeltaVo.Model;
using Tortenex.CrmDesktop.Services.Dto.GlobalAccountSearch;

namespace Tortenex.CrmDesktop.Services.Interfaces;

public interface IAccountImportService
{
    MAccount SaveImportedAccount(ImportedRecordDto importData, bool allowSaveInvalidAccount = false);
    List<MAccount> SaveImportedAccounts(IEnumerable<ImportedRecordDto> importData);
}
