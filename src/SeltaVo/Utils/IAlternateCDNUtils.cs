/*
 * Three hooks: one rewrites a URL string, one writes into a StringBuilder the caller owns, and one
 * judges a Newtonsoft JObject response as a bool.
 */
using SeltaVo.View;
using System.Text;
using Windows.Storage;
using Newtonsoft.Json.Linq;

namespace SeltaVo.Utils
{
    public interface IAlternateCDNUtils
    {
        string UpdateDownloadURL(string urlCDN);

        void QueryDownloadURL(System.Text.StringBuilder body);

        bool ProcessResponse(JObject res);
    }

}
