/*
 * Request state is exposed through read-only properties, and only ReportId is settable. RunRequest
 * takes no arguments, so it acts on that state, and MessageId may be null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SeltaVo.Utils.JavaScriptHandler
{
    public interface IMyInsightsJavaScriptHelpers2
    {
        String ObjectName { get; }
        int? MessageId { get; }
        String Command { get; }
        Dictionary<string, object> Fields { get; }
        String ReportId { get; set; }

        Task RunRequest();
    }
}
