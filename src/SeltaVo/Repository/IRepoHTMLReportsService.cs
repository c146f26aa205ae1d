/*
 * Returns one report type's HTML reports, optionally narrowed by record type id.
 */
using System.Collections.Generic;
using SeltaVo.Model;

namespace SeltaVo.Repository
{
    public interface IRepoHTMLReportsService
    {
        List<MHTMLReport> GetReportsForType(HTMLReportTypes HTMLReportType, string recordTypeId = null);
    }
}
