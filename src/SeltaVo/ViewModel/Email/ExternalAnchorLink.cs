using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Model;
using Repo = SeltaVo.Repository;
using System.Text.RegularExpressions;
using System.Linq;

namespace SeltaVo.ViewModel.Email
{
    class ExternalAnchorLink
    {
        /// <summary>
        /// Prefix of every message posted by the popup scripts; the keyword name without braces
        /// follows it.
        /// </summary>
        public static readonly String ExternalAnchorLinkMsgSignature = "BB881AD8-52E9-406E-8630-95AE5A98CB2A::";
        private MAccount _acct = null;
        private MUser _user = null;

        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        /// <summary>
        /// Maps each distinct original anchor text to its rewritten text, so identical anchors
        /// share one entry.
        /// </summary>
        private Dictionary<String, String> _anchorDict = new Dictionary<string, string>();
        private String _orgHtml = null;
        private String _newHtml = null;
        /// <summary>
        /// Href values treated as vault links; any other href wrapped in {{ }} is treated the same
        /// way.
        /// </summary>
        private List<String> _vaultKeywords = new List<string>() { "{{PieceLink}}", "{{ISILink}}", "{{PILink}}", "{{$DocId}}" };
        /// <summary>
        /// Numbers the generated popup functions so each vault anchor gets its own function name.
        /// </summary>
        private int _popupCount = 0;

        /// <summary>
        /// Loads the account and the user with every field their metadata lists, so any field named
        /// in a placeholder can be read. An empty id leaves that record null, and its placeholders
        /// are then left untouched.
        /// </summary>
        public ExternalAnchorLink(string input, string acctId, string userId)
        {
            _orgHtml = input;
            _acct = null;
            _user = null;

            if (!String.IsNullOrEmpty(acctId))
            {
                HashSet<string> acctFields = new HashSet<string>();
                foreach (var obj in _metadataProvider.GetObjectFields("account__v"))
                {
                    acctFields.Add(obj.Name);
                }
                _acct = Repo.DataServiceUtils.GetObjectFromId("account__v", acctId, acctFields) as MAccount;
            }

            if (!String.IsNullOrEmpty(userId))
            {
                HashSet<string> userFields = new HashSet<string>();
                foreach (var obj in _metadataProvider.GetObjectFields("user__sys"))
                {
                    userFields.Add(obj.Name);
                }
                _user = Repo.DataServiceUtils.GetObjectFromId("user__sys", userId, userFields) as MUser;
            }
        }

        /// <summary>
        /// Returns blank input unchanged, and after the first call returns the cached result.
        /// Anchors are found with a lazy, single-line regex that needs a double-quoted href; they
        /// are rewritten and then substituted back into the original HTML.
        /// </summary>
        public String GetHtml()
        {
            if (String.IsNullOrWhiteSpace(_orgHtml))
                return _orgHtml;

            if (_newHtml != null)
                return _newHtml;

            //find all anchor tags
            String sRegex = "(<a\\s[^>]*href\\s*=\"[^\"]*\"[^>]*>.*?</a>)";
            MatchCollection col = Regex.Matches(_orgHtml, sRegex, RegexOptions.Singleline);

            foreach (Match m in col)
            {
                _anchorDict[m.ToString()] = m.ToString();
            }

            MarkVaultLinkAndTargetAsBlank();

            _newHtml = CreateNewHtml(_orgHtml);
            return _newHtml;
        }

        private String CreateNewHtml(String html)
        {
            // Replace swaps every occurrence of an original anchor, so duplicates in the HTML all
            // get the same rewrite; unchanged anchors are skipped.
            foreach (var item in _anchorDict)
            {
                if (item.Key != item.Value)
                {
                    html = html.Replace(item.Key, item.Value);
                }
            }
            return html;
        }

        private void MarkVaultLinkAndTargetAsBlank()
        {
            // Results go into a new dictionary because the one being enumerated cannot be modified
            // during the loop.
            Dictionary<string, string> clone = new Dictionary<string, String>();
            foreach (var item in _anchorDict)
            {
                String href = hrefUrl(item.Value);
                if (IsVaultKeyword(href)) 
                {
                    clone[item.Key] = MarkVaultLink(item.Value, href);
                }
                else 
                {
                    clone[item.Key] = PatchAnchorAndHref(item.Value);
                }
            }
            _anchorDict = clone;
        }

        private String PatchAnchorAndHref(string anchor)
        {
            var target = MarkTargetAsBlankTarget(anchor);
            target = AddHttpIfNeeded(target);
            target = AddSObjectDataIntoToken(target);
            return target;
        }

        private string hrefUrl(string anchor)
        {
            string capture0, capture1;
            if (!GetMatch(anchor, "href", out capture0, out capture1)) 
            {
                return null;
            }
            return capture1;
        }

        private String AddSObjectDataIntoToken(string anchor)
        {
            string href_with_equal, href;
            if (!GetMatch(anchor, "href", out href_with_equal, out href))
            {
                return anchor;
            }
            string result = anchor;

            // Once the href names that object, its placeholders are replaced anywhere in the
            // anchor, not only in the href.
            if (href.Contains("{{Account."))
            {
                result = AddSObjectData(result, _acct, "{{Account.");
            }

            if (href.Contains("{{User."))
            {
                result = AddSObjectData(result, _user, "{{User.");
            }

            return result;
        }

        /// <summary>
        /// Each placeholder is replaced with the field's URI-escaped value, and a null value
        /// becomes empty. With no record, the input is returned as it is.
        /// </summary>
        private String AddSObjectData(string input, SObject sobj, string beginToken)
        {
            if (sobj == null)
            {
                return input;
            }

            String result = input;

            foreach (string fieldName in GetSObjectFields(input, beginToken))
            {
                var value = sobj.GetValue(fieldName);
                var str = (value == null)? String.Empty: value.ToString();
                str = Uri.EscapeUriString(str);
                var sobjectValue = $"{beginToken}{fieldName}{"}}"}";
                result = result.Replace(sobjectValue, str);
            }

            return result;
        }

        private List<String> GetSObjectFields(string input, string beginToken)
        {
            // Captures the text between the begin token and the next }}; for example
            // "{{Account.Name}}" with the token "{{Account." yields "Name".
            Regex myReg = new Regex(string.Format("(?<={0}).*?(?=}})", beginToken));
            var matches = myReg.Matches(input);

            List<String> result = new List<string>();
            foreach (Match m in matches) 
            {
                result.Add(m.Value.ToString());
            }

            return result;
        }

        /// <summary>
        /// An href that is exactly one {{...}} placeholder, such as {{Account.Name}} on its own,
        /// also counts as a vault link and goes down the popup path.
        /// </summary>
        private bool IsVaultKeyword(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) 
            {
                return false;
            }
            string str = url.Trim();
            if (_vaultKeywords.Contains(str)) 
            {
                return true;
            }
            if (str.StartsWith("{{") && str.EndsWith("}}"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// An existing target attribute is replaced; otherwise one is inserted after the first
        /// "&lt;a ".
        /// </summary>
        private String MarkTargetAsBlankTarget(string anchor)
        {
            if (GetMatch(anchor, "target", out var targetMatch, out _))
            {
                return anchor.Replace(targetMatch, "target=\"_blank\" ");
            }
            return anchor.Replace("<a ", "<a target=\"_blank\" ");
        }

        /// <summary>
        /// Target, onclick and download attributes are removed, and the href becomes "#" with an
        /// onclick that calls a new numbered function. That function's script is appended after the
        /// anchor. For "{{PieceLink}}" the posted message is the signature plus "PieceLink".
        /// </summary>
        private String MarkVaultLink(string anchor, string whichVaultLink)
        {
            var popupFun = $"{"ExternalAnchorLinkBoxPopup"}{++_popupCount}";
            String handleFun = ExternalAnchorLinkMsgSignature + whichVaultLink.Trim().TrimStart('{').TrimEnd('}');
            String popupScript = $@"<script>function {popupFun}(){{window.external.notify(""{handleFun}"");}}</script>";
            if (GetMatch(anchor, "target", out var submatch0, out _))
            {
                anchor = anchor.Replace(submatch0, " ");
            }
            if (GetMatch(anchor, "onclick", out submatch0, out _))
            {
                anchor = anchor.Replace(submatch0, " ");
            }
            if (GetMatch(anchor, "download", out submatch0, out _))
            {
                anchor = anchor.Replace(submatch0, " ");
            }
            if (GetMatch(anchor, "href", out submatch0, out _))
            {
                anchor = anchor.Replace(submatch0, $"href=\"#\" onclick=\"{popupFun}()\" ");
            }
            return anchor + " " + popupScript;
        }

        /// <summary>
        /// Finds the first key=value attribute, ignoring case, with the value quoted or unquoted.
        /// group0 is the whole attribute text used for replacement and group1 is the bare value;
        /// both are empty when nothing matches.
        /// </summary>
        private bool GetMatch(string input, string key, out string group0, out string group1)
        {
            group0 = group1 = string.Empty;
            String matchStr = string.Format("{0}\\s*=\\s*(?:[\"'](?<1>[^\"']*)[\"']|(?<1>\\S+))", key.Trim());
            Match m = Regex.Match(input, matchStr, RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (m.Success)
            {
                group0 = m.Groups[0].Value;
                group1 = m.Groups[1].Value;
                return true;
            }
            return false;
        }

        private String AddHttpIfNeeded(string anchor)
        {
            var hrefresult = GetMatch(anchor, "href", out string submatch0, out string submatch1);
            if (!hrefresult)
            {
                return anchor;
            }
            if (submatch1.ToLower().StartsWith("http://") 
                || submatch1.ToLower().StartsWith("https://")
                || submatch1 == "#")
            {
                return anchor;
            }
            try
            {
                var url = new Uri("http://" + submatch1);
                return anchor.Replace(submatch0, $"href=\"{url.AbsoluteUri}\"");
            }
            catch (Exception)
            {
            }
            return anchor;
        }
    }
}
