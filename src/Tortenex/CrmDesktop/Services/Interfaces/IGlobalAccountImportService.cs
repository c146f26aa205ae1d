/*
 * Declares one asynchronous operation that imports an account described by a request DTO, tagged
 * with its import source.
 */
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Services.Dto.GlobalAccountSearch;

namespace Tortenex.CrmDesktop.Services.Interfaces
{
    public interface IGlobalAccountImportService
    {
        Task<GlobalAccountImportResponseDto> ImportAccountAsync(
            GlobalAccountImportRequestDto request,
            GlobalAccountImportSource source);
    }
}
