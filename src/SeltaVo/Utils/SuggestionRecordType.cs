/*
 * CallObjective is 0 and the default; None is last at 4.
 */
using System.Text.Json;
using System.Text.Unicode;
using Newtonsoft.Json;
using Tortenex.CrmDesktop.Services;

namespace SeltaVo.Utils
{
    public enum SuggestionRecordType
    {
        CallObjective,
        Call,
        Email,
        Insight,
        None
    }
    
}
