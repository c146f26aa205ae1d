/*
 * Turns one raw start-up argument into a set of read-only flags and, for URL-style arguments, a
 * table of query parameters. The constructor does all the work: it strips a "----ms-protocol:"
 * marker and sets the null, empty and whitespace flags. It then classifies the text with regexes
 * and literal checks, and parses the query string of activation and custom-action URLs into
 * dictionaries keyed by trimmed, lower-cased names. The lookup methods only read those
 * dictionaries, and AppArgumentQueryParam values are turned into wire names through
 * _QueryParamsMap. Nothing changes after construction.
 */
using Tortenex.CrmDesktop.Common.Features;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Web;

namespace Tortenex.CrmDesktop.Common.Models.Core;

public class ParsedAppArgument
{
    #region Constants

    /// <summary>
    /// Position of the argument in the array it came from; GetRawArgs in
    /// ParsedAppArgumentCollection sorts by it.
    /// </summary>
    public int Index { get; }

    /// <summary>
    /// Not anchored, case-insensitive: the scheme followed by "//" may appear anywhere in the text.
    /// </summary>
    private static readonly Regex _TortenexActivationProtocol = new("(com.tortenex.vaultcrm://|tortenex://)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex _TortenexNavagationProtocol = new("(com.tortenex.vaultcrm:[^/]\\w|tortenex:[^/]\\w)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex _TortenexVaultProtocol = new(Regex.Escape("com.tortenex.vaultcrm") + ":[^/]\\w", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    private static readonly Regex _CustomActionProtocol = new("com.tortenex.vaultcrm://(CallReport|Call|MediaLibrary|Slide|DataLoader|Engage|ClmMedia|Cobrowse)[\\/]?\\?Action=.+", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Not anchored: any text with at least one character before ".exe", such as "C:\App\App.exe",
    /// counts as an executable path.
    /// </summary>
    private static readonly Regex _ExecutablePath = new(".+\\.exe", RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// The prefix group can match nothing, so "#error" or any occurrence of "error=" sets IsError,
    /// e.g. "...?error=access_denied".
    /// </summary>
    private static readonly Regex _Error = new("#error|(/?|&)error=", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Maps each enum value to the query key it reads. None maps to null, so lookups for None find
    /// nothing and return the default. Mixed-case names such as "PresentationId" still match,
    /// because both stored and requested keys are lower-cased. Indexing with an enum value missing
    /// from this map throws KeyNotFoundException.
    /// </summary>
    private static readonly ReadOnlyDictionary<AppArgumentQueryParam, string> _QueryParamsMap = new(
        new Dictionary<AppArgumentQueryParam, string>()
        {
            { AppArgumentQueryParam.None, default },
            { AppArgumentQueryParam.UserId, "uid" },
            { AppArgumentQueryParam.VaultId, "vault_id" },
            { AppArgumentQueryParam.AccessToken, "access_token" },
            { AppArgumentQueryParam.RefreshToken, "refresh_token" },
            { AppArgumentQueryParam.InstanceUrl, "instance_url" },
            { AppArgumentQueryParam.Id, "id" },
            { AppArgumentQueryParam.Code, "code" },

            { AppArgumentQueryParam.MeetingId, "m" },
            { AppArgumentQueryParam.SecurityToken, "t" },
            { AppArgumentQueryParam.UserName, "u" },
            { AppArgumentQueryParam.BaseApiAddress, "b" },
            { AppArgumentQueryParam.MCServerUrl, "msu" },
            { AppArgumentQueryParam.MCContextRoot, "mcr" },
            { AppArgumentQueryParam.CallId, "c" },
            { AppArgumentQueryParam.RemoteMeetingId, "v" },
            { AppArgumentQueryParam.TortenexMeetingId, "r" },
            { AppArgumentQueryParam.Password, "p" },
            { AppArgumentQueryParam.Endpoint, "e" },

            { AppArgumentQueryParam.PresentationId, "PresentationId" },
            { AppArgumentQueryParam.KeyMessageMediaFileName, "KeyMessageMediaFileName" },
            { AppArgumentQueryParam.AccountId, "AccountId" },
            { AppArgumentQueryParam.ObjectType, "ObjectType" },
            { AppArgumentQueryParam.ParentObjectType, "ParentObjectType" },
            { AppArgumentQueryParam.ParentObjectId, "ParentObjectId" },
            { AppArgumentQueryParam.ClmUrl, "ClmUrl" },
            { AppArgumentQueryParam.ClmMediaContextId, "ClmMediaContextId" },
            { AppArgumentQueryParam.ClmPresentationContext, "ClmPresentationContext" },
        }
    );

    #endregion

    #region Properties

    public bool IsNull { get; }
    public bool IsEmpty { get; }    
    public bool IsWhitespace { get; }

    public bool IsRecognized { get; }
    public bool IsValid { get; }
    public bool IsError { get; }

    /// <summary>
    /// Gates every classification step in the constructor; an argument that is null, empty or only
    /// whitespace keeps every other flag false.
    /// </summary>
    public bool IsSomething => !this.IsNull && !this.IsEmpty && !this.IsWhitespace;
    public bool IsNothing => !this.IsSomething;

    public bool IsExecutablePath { get; }

    public bool IsSquirrelOtherAction { get; }
    public bool IsSquirrelFirstRun { get; }
    public bool IsSquirrelUpdated { get; }

    public bool IsNavigationProtocol { get; }
    public bool IsActivationProtocol { get; }
    public bool IsCustomAppAction { get; }
    public bool IsOfflineMode { get; }

    /// <summary>
    /// Stays 0 for any argument that is not recognized, or that is recognized but has no '?'.
    /// </summary>
    public int ParameterCount => this.QueryParameters.Count;

    /// <summary>
    /// Starts as an empty dictionary so lookups never meet null; the constructor replaces it only
    /// for recognized arguments.
    /// </summary>
    private ReadOnlyDictionary<string, string> QueryParameters { get; } = new ReadOnlyDictionary<string, string>(new Dictionary<string, string>());

    // The same parameters as the query string gives them; the query string has already decoded them once.
    private ReadOnlyDictionary<string, string> UndecodedQueryParameters { get; } = new ReadOnlyDictionary<string, string>(new Dictionary<string, string>());

    /// <summary>
    /// Argument with the marker removed; stays null when the input was null.
    /// </summary>
    public string RawArgument { get; }

    #endregion

    #region Constructor

    public ParsedAppArgument(int index, string argument)
    {
      // Removes every occurrence of the marker, not just a leading one; the null-conditional keeps
      // a null argument null instead of throwing.
      this.RawArgument = argument?.Replace("----ms-protocol:", String.Empty);
      this.Index = index;
      this.IsNull = RawArgument == null;
      this.IsEmpty = RawArgument == String.Empty;
      // string.IsNullOrWhiteSpace is also true for "", so an empty argument sets both IsEmpty and
      // IsWhitespace.
      this.IsWhitespace = !this.IsNull && string.IsNullOrWhiteSpace(RawArgument);

      if(this.IsSomething)
      {
        this.IsError = _Error.IsMatch(RawArgument);
        this.IsExecutablePath = _ExecutablePath.IsMatch(RawArgument);
        this.IsSquirrelFirstRun = RawArgument.IsSameAs("--squirrel-firstrun");
        this.IsSquirrelUpdated = RawArgument.IsSameAs("--squirrel-updated");

        // Without this guard, "--squirrel-firstrun" would also set IsSquirrelOtherAction. Two kind
        // flags would then be true, and IsValid would come out false.
        if(!this.IsSquirrelFirstRun && !this.IsSquirrelUpdated)
        {
          this.IsSquirrelOtherAction = RawArgument.StartsWith("--squirrel", StringComparison.OrdinalIgnoreCase);
        }

        this.IsOfflineMode = RawArgument.IsSameAs("Offline_Mode");

        // If anyone finds this and is wondering why we switched to using regex
        // THE POST-SEQUENCE "//" ADDED TO THE URL BY MICROSOFT WILL BREAK EQUALITY CHECKS IMMEDIATELY
        this.IsNavigationProtocol = _TortenexNavagationProtocol.IsMatch(this.RawArgument);
        this.IsActivationProtocol = _TortenexActivationProtocol.IsMatch(this.RawArgument);
        this.IsCustomAppAction    = _CustomActionProtocol.IsMatch(this.RawArgument);

#pragma warning disable CA2265
        this.IsRecognized = 
               this.IsError
            || this.IsExecutablePath
            || this.IsSquirrelOtherAction
            || this.IsSquirrelFirstRun
            || this.IsSquirrelUpdated
            || this.IsOfflineMode
            || this.IsNavigationProtocol
            || this.IsActivationProtocol
            || this.IsCustomAppAction;
#pragma warning restore

        // Unrecognized arguments keep the empty dictionaries and leave IsValid false.
        if(this.IsRecognized)
        {
          var queryParameters = new Dictionary<string, string>();
          var undecodedQueryParameters = new Dictionary<string, string>();
          var raw = this.RawArgument;

          // Only activation and custom-action URLs are parsed. Navigation URLs, paths, Squirrel
          // hooks and offline mode keep empty dictionaries even when they hold a '?'.
          if(this.IsActivationProtocol || this.IsCustomAppAction)
          {
            // Go and get all the query parameters out of the app arugment string
            if(raw.Contains("?"))
            {
              var startIndex = raw.IndexOf("?");
              var query = HttpUtility.ParseQueryString(raw.Substring(startIndex + 1, this.RawArgument.Length - startIndex - 1));

              // ParseQueryString gives a segment without '=' a null key, which would break
              // StandardizeKey and the dictionary, so such segments are dropped.
              foreach (var nullableKey in query.AllKeys.Where(x => x != null))
              {
                var key = this.StandardizeKey(nullableKey);
                var value = query[nullableKey];

                // Dictionary.Add throws ArgumentException if two query keys become equal once
                // trimmed and lower-cased, e.g. " id" and "id".
                queryParameters.Add(key, value);
                undecodedQueryParameters.Add(key, query[nullableKey]);
              }
            }
          }

          this.QueryParameters = new ReadOnlyDictionary<string, string>(queryParameters);
          this.UndecodedQueryParameters = new ReadOnlyDictionary<string, string>(undecodedQueryParameters);

          // The kind flags, leaving out IsError and IsExecutablePath; exactly one of them must be
          // true for a normal valid argument.
          var expectedConditions = new List<bool>() { 
            this.IsSquirrelOtherAction,
            this.IsSquirrelFirstRun,
            this.IsSquirrelUpdated,
            this.IsOfflineMode,
            this.IsNavigationProtocol,
            this.IsActivationProtocol,
            this.IsCustomAppAction
          };

          // && binds before ||. A custom-action URL sets activation and custom action, giving a
          // count of 2, yet the first clause makes it valid. "--squirrel-updated" gives a count of
          // 1 and is valid. A lone "App.exe" gives a count of 0, so it is recognized but not
          // valid. Any error marker makes the argument invalid.
          this.IsValid =
            (!IsError && (IsActivationProtocol && IsCustomAppAction || expectedConditions.Count(x => x) == 1));
        }
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Passes Unknown for both id types and does not require a non-blank value. A key that is
    /// present with an empty value returns "", not defaultValue; a null or absent key returns
    /// defaultValue.
    /// </summary>
    public string GetQueryParameter(string key, string defaultValue = default)
    {
      var retVal = defaultValue;
      if(this.TryGetQueryParameter(this.StandardizeKey(key), StartCallReportIdType.Unknown, StartCallReportIdType.Unknown, default,
        out var target, out _, out _, false))
      {
        retVal = target;
      }

      return retVal;
    }

    /// <summary>
    /// AppArgumentQueryParam.None maps to a null key and so always yields defaultValue.
    /// </summary>
    public string GetQueryParameter(AppArgumentQueryParam appArgumentQueryParam, string defaultValue = default)
    {
      return this.GetQueryParameter(_QueryParamsMap[appArgumentQueryParam], defaultValue);
    }

    /// <summary>
    /// With valueMustBeSomething set, a key that is present with a blank value returns false but
    /// still leaves that blank value in target.
    /// </summary>
    public bool TryGetQueryParameter(string key, out string target, bool valueMustBeSomething = false, bool decodeValue = true)
    {
      if(!decodeValue)
      {
        // The value as the query string gives it, decoded once like the other overloads.
        var safeKey = key?.Trim()?.ToLower();
        target = null;
        if(safeKey == null || !this.UndecodedQueryParameters.TryGetValue(safeKey, out target))
        {
          return false;
        }
        return !valueMustBeSomething || !string.IsNullOrWhiteSpace(target);
      }
      return this.TryGetQueryParameter(key, StartCallReportIdType.Unknown, StartCallReportIdType.Unknown, default, out target, out _, out _, valueMustBeSomething);
    }

    /// <summary>
    /// On a hit, the value goes to both target and accumulator and idType becomes successType. On a
    /// miss, idType and accumulator pass currentType and currnetAccum through unchanged. A hit with
    /// a blank value and valueMustBeSomething set still updates all three outputs, yet returns
    /// false.
    /// </summary>
    public bool TryGetQueryParameter(string key, StartCallReportIdType successType, StartCallReportIdType currentType, string currnetAccum, out string target, out StartCallReportIdType idType, out string accumulator, bool valueMustBeSomething = false)
    {
      var retVal = false;
      target = null;
      idType = currentType;
      accumulator = currnetAccum;

      var safeKey = key?.Trim()?.ToLower();
      if(safeKey != null && this.QueryParameters.ContainsKey(safeKey))
      {
        target = this.QueryParameters[safeKey];
        accumulator = target;
        idType = successType;
        retVal = !valueMustBeSomething || !string.IsNullOrWhiteSpace(target);
      }

      return retVal;
    }

    public bool TryGetQueryParameter(AppArgumentQueryParam appArgumentQueryParam, out string target, bool valueMustBeSomething = false)
    {
      return this.TryGetQueryParameter(_QueryParamsMap[appArgumentQueryParam], out target, valueMustBeSomething);
    }

    /// <summary>
    /// True whenever the key exists, even when its value is empty, because valueMustBeSomething is
    /// left false.
    /// </summary>
    public bool ContainsQueryParameter(AppArgumentQueryParam appArgumentQueryParam)
    {
      return this.TryGetQueryParameter(_QueryParamsMap[appArgumentQueryParam], out _);
    }

    /// <summary>
    /// new Uri throws ArgumentNullException for a null RawArgument and UriFormatException for text
    /// that is not an absolute URI, such as "--squirrel-updated".
    /// </summary>
    public Uri CreateUri()
    {
      return new Uri(this.RawArgument);
    }

    /// <summary>
    /// Trims and lower-cases the key; null stays null, and callers treat null as "not found".
    /// </summary>
    private string StandardizeKey(string key) => key?.Trim()?.ToLower();

    #endregion
  }
