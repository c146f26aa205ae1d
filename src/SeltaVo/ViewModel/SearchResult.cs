using System.Diagnostics.CodeAnalysis;
using Microsoft.UI.Xaml.Media.Imaging;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using SeltaVo.Model;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// A singular search result for a lookup.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class SearchResult
    {
        /// <summary>
        /// Every property reads through this lookup, so a null lookup or a lookup with a null MAcct
        /// throws on first access.
        /// </summary>
        private LookupData _lookup;
        // Used when the lookup has no address
        private MAddress _emptyAddress = new MAddress();

        /// <summary>
        /// Identifier for this result, displayed beneath the account.
        /// </summary>
        public string FormattedName => _lookup.AcctFormattedName;
        /// <summary>
        /// Account name
        /// </summary>
        public string Name => _lookup.MAcct.name__v;
        /// <summary>
        /// Icon to the left of the Identifier.
        /// </summary>
        public BitmapImage Icon => _lookup.Icon;
        /// <summary>
        /// Identifier from the account.
        /// </summary>        
        public string Identifier => _lookup.MAcct.account_identifier__v;
        /// <summary>
        /// Determines whether to show the identifier field.
        /// </summary>
        public bool ShowIdentifier => _lookup.IsShowIdentifier;
        /// <summary>
        /// Address
        /// </summary>
        public MAddress Address => _lookup.MAddr ?? _emptyAddress;
        /// <summary>
        /// Id of the account
        /// </summary>
        public string Id => _lookup.MAcct.id;
        /// <summary>
        /// Account record type id.
        /// </summary>
        public string RecordTypeId => _lookup.MAcct.object_type__v;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="lookup">Lookup</param>
        public SearchResult(LookupData lookup)
        {
            _lookup = lookup;
        }
    }
}
