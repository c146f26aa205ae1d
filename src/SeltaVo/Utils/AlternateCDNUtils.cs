/*
 * Tracks an alternate CDN base URL for the current user. QueryDownloadURL adds the user's
 * alternate CDN to an outgoing request body, and ProcessResponse stores the base URL the server
 * returns. UpdateDownloadURL then rewrites download URLs onto that base. Until ProcessResponse
 * finds a base, URLs pass through unchanged.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Text;
using SeltaVo.Auth;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Sync;
using SeltaVo.Utils;
using CommonServiceLocator;

namespace SeltaVo.Utils
{
    public class AlternateCDNUtilsCF
    {
        /// <summary>
        /// Resolved from the service locator on each access, not cached here.
        /// </summary>
        public static IAlternateCDNUtils instance => ServiceLocator.Current.GetInstance<IAlternateCDNUtils>();
    }

    class AlternateCDNUtils : IAlternateCDNUtils
    {
        /// <summary>
        /// Null until ProcessResponse runs, which resets it to empty on every call.
        /// </summary>
        private string _altCDNBaseURL;

        private IDataServiceUtilsAgent _dataService;
        private IAuthLogger _logger;

        public AlternateCDNUtils(IDataServiceUtilsAgent dataService, IAuthLogger logger)
        {
            _dataService = dataService;
            _logger = logger;
        }

        public string UpdateDownloadURL(string urlCDN)
        {
            if(!string.IsNullOrWhiteSpace(_altCDNBaseURL))
            {
                Uri uri = new Uri(urlCDN);
                // Only the path of urlCDN is kept and appended to the stored base, so the original
                // scheme, host, port and query string are dropped.
                urlCDN = _altCDNBaseURL + uri.AbsolutePath;
            }
            return urlCDN;
        }

        public void QueryDownloadURL(StringBuilder body)
        {
            var altCDN = GetUserInfo();
            if (!string.IsNullOrWhiteSpace(altCDN))
            {
                // Separates the parameter from any form fields already in the body.
                if (body.Length > 0)
                    body.Append("&");
                body.AppendFormat("alternateCDN={0}", altCDN);
            }
        }

        private string GetUserInfo()
        {
            // Queries the user record on every call, so each caller triggers a fresh lookup.
            var user = _dataService.GetObjectFromId("user__sys", CommFunc.UserId,
                                                                      fields: new string[] { "alternate_cdn__v" },
                                                                      connectionOveride: null) as MUser;
            return user.alternate_cdn__v;
        }

        public bool ProcessResponse(JObject res)
        {
            // Process the response and store what's needed for using the alt CDN
            _altCDNBaseURL = "";
            if (!string.IsNullOrWhiteSpace(GetUserInfo()))
            {
                JToken altCDNJWT = res.SelectToken("baseURLParamMap.staticBaseURL");
                if (altCDNJWT != null)
                {
                    _altCDNBaseURL = altCDNJWT.ToString();
                }
                else
                {
                    string msg = string.Format("AlternateCDN is set to {0} but the MCServer didn't return the AlternateCDN base URL", GetUserInfo());
                    _logger.Info("getCDNAuth", msg);
                    // The base stays empty, so later UpdateDownloadURL calls return URLs
                    // unchanged.
                    return false;
                }
            }
            return true;
        }
    }
}
