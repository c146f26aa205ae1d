/*
 * Carries a previous and a new currency symbol as a pair.
 */
using ReactiveUI;
using SeltaVo.Model;

namespace SeltaVo.Utils
{
    public class CurrencyChangedInfo
    {
        public string PreCurrencySymbol { get; set; }
        public string CurrencySymbol { get; set; }
    }
}
