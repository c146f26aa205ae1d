/*
 * Looks up the current user's alternate CDN value in the local user table once, caches it, and
 * uses it to fill CDN auth request bodies. Reading AlternateCDN or IsAlternateCdnEnabled runs the
 * lookup on first access. The cached result is kept even when it is null. CName is set from
 * outside and is used separately: IsValidCname checks it, and BuildAlternateCdnKeyMsgUrl moves
 * URLs onto its host.
 */
using System;
using SQLite;
using System.Linq;
using SeltaVo.Metadata;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Wrappers;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Applications.CommunicationContracts;

namespace MelneDor.Common.Applications.Utils
{
    public class AlternateCdnUtils: IAlternateCdnUtils
    {
        private readonly IMetadataProvider _metadata;
        private readonly IDataBaseService _dataBaseService;
        private readonly ILogWrapper _logger;
        private readonly SessionContextProvider _SessionContextProvider;

        private string _alternateCDN;
        private string _cname;
        /// <summary>
        /// Set to true after the first lookup even when that lookup returns null, so a missing
        /// table, column or user is never queried again for this instance.
        /// </summary>
        private bool _isInitialized;

        public const string ALTERNATE_CDN_PARAM_NAME = "alternateCDN";
        public const string ALTERNATE_CDN_BASEURL_PARAM_NAME = "baseURLParamMap";
        public const string STATIC_BASE_URL_PARAM_NAME = "staticBaseURL";

        public bool IsAlternateCdnEnabled
        {
            get
            {
                return !string.IsNullOrEmpty(this.AlternateCDN);
            }
        }

        public string AlternateCDN
        {
            get
            {
                if (!_isInitialized)
                    init();
                return _alternateCDN;
            }
        }

        public string CName
        {
            get
            {
                return _cname;
            }
            set
            {
                _cname = value;
            }
        }

        public bool IsValidCname
        {
            get
            {
                if (string.IsNullOrEmpty(_cname))
                    return false;
                Uri dummy;
                // The cname must be an absolute URI, so a bare host name with no scheme counts as
                // invalid.
                return Uri.TryCreate(_cname, UriKind.Absolute, out dummy);
            }
        }

        public AlternateCdnUtils(IMetadataProvider metadata,
            IDataBaseService dataBaseService, ILogWrapper logger,
            SessionContextProvider sessionContextProvider)
        {
            _metadata = metadata;
            _dataBaseService = dataBaseService;
            _logger = logger;
            _SessionContextProvider = sessionContextProvider;
        }

        private void init()
        {
            _alternateCDN = getAlternateCDN();
            _isInitialized = true;
        }

        private string getAlternateCDN()
        {
            try
            {
                // The query runs only when both the table and the alternate CDN field definition
                // exist; otherwise the method returns null without an exception.
                if (_dataBaseService.MainDbConn.DoesTableExist("user__sys") &&
                    _metadata.GetFieldDefn("user__sys", ConstantsAPI.FLD_USER_ALTERNATE_CDN, true) != null)
                {
                    IEnumerable<user__sys> usersList = _dataBaseService.Query<user__sys>(_dataBaseService.MainDbConn,
                        $"SELECT {ConstantsAPI.FLD_USER_ALTERNATE_CDN} FROM user__sys WHERE username__sys='{this._SessionContextProvider.AuthContext.RestApiParams.VaultUsername?.Replace("'", "''")}' COLLATE NOCASE");
                    if (usersList != null && usersList.Count() > 0)
                    {
                        // Only the first matching row is used, and the count check above
                        // guarantees that FirstOrDefault finds a row.
                        return usersList.FirstOrDefault().alternate_cdn__v;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and turned into a null result, which makes
                // IsAlternateCdnEnabled false.
                _logger.Error(ex);
            }
            return null;
        }

        public string BuildAlternateCdnKeyMsgUrl(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(_cname) || string.IsNullOrEmpty(url))
                    return url;
                UriBuilder ub = new UriBuilder(url);
                UriBuilder cnameUriBuilder = new UriBuilder(_cname);
                // Only the host is replaced; the scheme, port, path and query of url are kept. For
                // example, a url with host A and path /k?x=1 and a cname with host B gives the
                // same url with host B.
                ub.Host = cnameUriBuilder.Host;
                return ub.Uri.AbsoluteUri;
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }
            // Reached only after an exception, such as a malformed url or cname, so the caller
            // gets back its own url.
            return url;
        }

        public void BuildAlternateCdnTokenAuthReqBody(GetCDNAuthRequest request)
        {
            // The request is left unchanged when it has no paths or no alternate CDN is set;
            // reading AlternateCDN here may run the one-time database lookup.
            if (request == null || request.Paths.Count == 0 || string.IsNullOrEmpty(AlternateCDN))
                return;

            request.AlternateCDN = AlternateCDN;
        }
       
    }
}
