using ClmPlayer.Interfaces;
using ClmPlayer.Models;
using ClmPlayer.Utils;
using ClmPlayer.ViewModel;
using CommonServiceLocator;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Localization;
using Tortenex.CrmDesktop.Common.Utilities;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Applications.Interfaces.Models;
using MelneDor.Common.Applications.Metadata;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Services;
using MelneDor.Common.Wrappers;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Service;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Utility;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace ClmPlayer.ViewModel
{
	/// <summary>
	/// Implements IVMTortenexApiHelper so that the nested parameter classes can call GetField, both
	/// translators, GetCurrentObjectId and the callback runners through that interface while they
	/// translate names and report errors.
	/// </summary>
	public class VMTortenexApi : VMBase, IVMTortenexApiHelper
	{
		/// <summary>
		/// Every reply to the page goes through this field. runErrorCallBack and runCallBack use it
		/// without a null check, so they need an instance built with the full constructor.
		/// </summary>
		protected IBrowserUtils _browserUtils;
		private IProcessWrapper _processWrap;
		private readonly IDataUtils _dataUtils;
		private readonly IDataBaseService _dataBaseService;
		private readonly IProductService _productService;
		private readonly IEngageLogUploadService _engageLogUploadService;
		private readonly IMetadataProvider _metadata;
		private readonly IVaultMetadataService _vaultMetadataLocalService;
		private readonly IVaultDataService _vaultDataLocalService;

		public delegate void GoToNextSlideDelegate();
		/// <summary>
		/// Set by the hosting view. CleanUp sets all three to null, and because runRequest invokes
		/// them with null-conditional calls, navigation requests then do nothing.
		/// </summary>
		public GoToNextSlideDelegate GoToNextSlide { get; set; }

		public delegate void GoToPrevSlideDelegate();
		public GoToPrevSlideDelegate GoToPrevSlide { get; set; }

		public delegate void GoToSlideDelegate(GotoSlideParams param);
		public GoToSlideDelegate GoToSlide { get; set; }

		/// <summary>
		/// Resolved from the service locator on every access rather than stored, so each
		/// translation call gets the instance the container returns at that moment.
		/// </summary>
		public IClmDocModelTranslator ClmDocModelTranslator => ServiceLocator.Current.GetInstance<IClmDocModelTranslator>();

		// TortenexJSAPI data functions
		public enum DataFunctionType { getSession, getDataForObjectV2, saveObjectV2, queryObject }
		// TortenexJSAPI navigation functions
		public enum NavigationFunctionType { nextslide, prevSlide, gotoSlide, gotoSlideV2 }

		/// <summary>
		/// ValidateOriginalObjectName yields only Valid or Invalid_Empty. The three parse methods
		/// still map the third member to error 1102 in their switches.
		/// </summary>
		private enum ObjectNameValidity
		{
			Valid,
			Invalid_Empty,
			Invalid_DocModelEnabled_TargetPlatformNotVault
		}

		private const string _nextSlideFunctionName = "nextSlide";
		private const string _prevSlideFunctionName = "prevSlide";
		private const string _gotoSlideFunctionName = "gotoSlide";
		private const string _gotoSlideV2FunctionName = "gotoSlideV2";
		private const string _getSessionFunctionName = "getSession";
		private const string _getDataForObjectV2FunctionName = "getDataForObjectV2";
		private const string _saveObjectV2FunctionName = "saveObjectV2";
		protected const string _requestFunctionName = "request";
		protected const string _queryObjectFunctionName = "queryObject";
		protected const string _launchAEFunctionName = "launchApprovedEmail";

		private const string _getDataForObjectObjIdParamName = "objId";
		private const string _getDataForObjectFieldNameParamName = "fieldname";

		private const string _saveObjectValueParamName = "value";
		private const string _saveObjectIdNumberParamName = "IdNumber";
		private const string _saveObjectUpdateCurrentRecordParamName = "updateCurrentRecord";

		private const string _errorCodeResponseParamName = "code";
		private const string _errorMessageResponseParamName = "message";
		private const string _successResponseParamName = "success";

		/// <summary>
		/// The "id" constant is used well beyond getSession. It names the record id column in every
		/// SQL query here, the id key in query results, and one of the two keys that isIdNumber
		/// treats as a record id.
		/// </summary>
		private const string _getSessionIdResponseParamName = "id";
		private const string _getSessionServerUrlResponseParamName = "serverUrl";
		private const string _saveObjectObjectIdResponseParamName = "objectId";
		private const string _saveObjectOperationTypeResponseParamName = "operation";

		// Existing zqJS-only object name keywords.
		private const string _accountKeyword = "Account";
		/// <summary>
		/// Keywords that ObjectKeywordToObjectName maps to object API names. Matching there is
		/// exact and case-sensitive, so "account" is not mapped.
		/// </summary>
		private const string _addressKeyword = "Address";
		private const string _callKeyword = "Call";
		private const string _tsfKeyword = "TSF";
		private const string _userKeyword = "User";
		private const string _presentationKeyword = "Presentation";
		private const string _keyMessageKeyword = "KeyMessage";
		
		// New zqJS/JS-API object name keywords, needed due to existing zqJS objects HTMLReport, Orders, InventoryMonitoring, AccountPlan (which have inaccurate, zqJS-only "Vault..." values)
		private const string _presentationBinderKeyword = "PresentationBinder";
		private const string _slideDocumentKeyword = "SlideDocument";
		private const string _callObjectiveKeyword = "CallObjective";
		private const string _htmlReportKeyword = "HTMLReport";
		private const string _ordersKeyword = "Orders";
		private const string _invMonKeyword = "InventoryMonitoring";
		private const string _accPlanKeyword = "AccountPlan";

		/// <summary>
		/// Keys and SQL fragments shared by queryRecord and its parser. QR_WHERE is also the
		/// keyword IsValidQueryOperator requires and the tokenizer copies verbatim, and QR_CALLBACK
		/// is the key under which parseRequestFuncAPICmd stores the callback name.
		/// </summary>
		public const string QR_OBJECT_NAME = "objectName";
		public const string QR_OBJECT_ID = "objid";
		public const string QR_FIELD_NAME = "fieldname";
		public const string QR_FIELDS = "fields";
		public const string QR_CALLBACK = "callBack";
		public const string QR_WHERE = "where";
		public const string QR_SORT = "sort";
		public const string QR_LIMIT = "limit";
		public const string QR_QUERY_OBJECT = "queryobject";
		public const string QR_CLAUSE_ORDER_BY = "ORDER BY";
		public const string QR_SORT_ASC = "ASC";
		public const string QR_SORT_DESC = "DESC";
		public const string QR_ERROR_INVALID_REQUEST = "Invalid queryRecord request: {0}";

		/// <summary>
		/// Joined into regex alternations. The navigation and data checks are unanchored, so a name
		/// may appear anywhere after a call prefix and colon.
		/// </summary>
		private readonly List<string> _navigationFunctions = new() { _gotoSlideFunctionName, _gotoSlideV2FunctionName, _nextSlideFunctionName, _prevSlideFunctionName };
		private readonly List<string> _dataFunctions = new() { _getSessionFunctionName, _getDataForObjectV2FunctionName, _saveObjectV2FunctionName, _queryObjectFunctionName };
		/// <summary>
		/// getDataForObjectV2 compares entries case-insensitively against the keyword-mapped object
		/// name. "Account" and "account__v" both pass, while an object such as "order__v" is
		/// refused with error 1110.
		/// </summary>
		private readonly List<string> _getDataForObjectWhiteList = new() { "account__v", "call2__v", "call_objective__v", "address__v", "tsf__v", "user__sys", "clm_presentation__v", "key_message__v", "documents" };
		/// <summary>
		/// Objects that can be read or saved without a current call. getDataForObjectV2 and the
		/// UpdateCurrent save path accept only these when GetCallReportId is empty.
		/// </summary>
		private readonly List<string> _validPreviewModeGetDataObjects = new() { "clm_presentation__v", "key_message__v", "user__sys", "documents" };
		private readonly List<string> _clmDocModelSpecificObjects = new List<string> { "documents", "binder_node__sys", "relationships" };
		/// <summary>
		/// A key_message__v query goes through document model translation only if a selected field
		/// or a where-clause field is in this list. Otherwise GetIsSkipClmDocModelTranslation keeps
		/// it on the object model.
		/// </summary>
		private static readonly List<string> _clmKeyMessageSpecificFields = new List<string>
		{
			"media_file_name__v",
			"cdn_path__v",
			"clm_id__v",
			"target_platform__v",
			"custom_reaction__v",
			"disable_actions__v",
			"ios_resolution__v",
			"ios_viewer__v",
			"is_shared_resource__v",
			"isi_document__v",
			"keywords__v",
			"media_file_crc__v",
			"media_file_size__v",
			"media_type__v",
			"pi_document__v",
			"rendition_md5__v",
			"shared_resource__v",
			"hq_slide_notes__v",
			"slide_notes_version__v",
			"slide_version__v",
			"url__v",
			"vault_dns__v",
			"vault_doc_id__v",
			"vault_external_id__v",
			"vault_guid__v",
			"vault_last_modified_date_time__v",
		};

		private ICcmTranslator _ccmTranslator;
		/// <summary>
		/// Shared across queries. StartTheCounter runs it just before the local query, and
		/// LogQueryRecordExecutionTime stops it and uploads the elapsed milliseconds.
		/// </summary>
		private Stopwatch _stopwatch = new Stopwatch();

		/// <summary>
		/// Sets only _dataUtils and _ccmTranslator; every other service field stays null. Members
		/// that reach the database, metadata, data service, browser or process wrapper therefore
		/// need the full constructor.
		/// </summary>
		public VMTortenexApi(IDataUtils dataUtils, ICcmTranslator ccmTranslator)
		{
			_dataUtils = dataUtils;
			_ccmTranslator = ccmTranslator;
		}

		/// <summary>
		/// Stores every dependency. repoProducts backs the product__v filter in queryRecord, and
		/// processWrap opens the Approved Email URL.
		/// </summary>
		public VMTortenexApi(IEngageLogUploadService engageLogUploadService, IBrowserUtils browserUtils, IDataUtils dataUtils,
			IVaultMetadataService vaultMetadataLocalService, IVaultDataService vaultDataLocalService,
			IDataBaseService dataBaseService, IProductService repoProducts, IMetadataProvider metadata, IProcessWrapper processWrap, ICcmTranslator ccmTranslator)
		{
			_engageLogUploadService = engageLogUploadService;
			_browserUtils = browserUtils;
			_dataUtils = dataUtils;
			_vaultMetadataLocalService = vaultMetadataLocalService;
			_vaultDataLocalService = vaultDataLocalService;
			_dataBaseService = dataBaseService;
			_productService = repoProducts;
			_metadata = metadata;
			_processWrap = processWrap;
			_ccmTranslator = ccmTranslator;
		}

		/// <summary>
		/// Entry point for raw strings from the page; anything that does not start with a known
		/// call prefix and a colon is ignored. Being async void, it gives the caller nothing to
		/// await, so results reach the page only through callbacks.
		/// </summary>
		public async void notify(string request)
		{
			if (isTortenexApiCall(request))
				await runRequest(request);
		}

		// add an additional logic for checking 'Tortenex:' call
		protected bool isTortenexApiCall(string request)
		{
			// The ^ anchor makes this test positional, unlike the other matchers here. "tortenex :
			// x" passes, but a request with leading whitespace fails because it is not trimmed
			// first.
			if (string.IsNullOrEmpty(request)) return false;
			return Regex.IsMatch(request, "^" + CallPrefixRegex + "\\s*[:]", RegexOptions.IgnoreCase);
		}

		protected bool isNavigationFunction(string request)
		{
			if (string.IsNullOrEmpty(request)) return false;
			// Matches any navigation name after the prefix, wherever it occurs.
			// getNavigationFunctionType then picks the exact function.
			return Regex.IsMatch(request, $"{CallPrefixRegex}\\s*:\\s*({string.Join("|", _navigationFunctions)})", RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Extracts gotoSlide or gotoSlideV2 arguments. The two-argument pattern is tried first; it
		/// needs a comma, so it cannot capture a one-argument call, and its greedy first group
		/// splits at the last comma. "tortenex:gotoSlide(slide.zip, P1)" gives KeyMessage
		/// "slide.zip" and PresentationId "P1". "tortenex:gotoSlideV2(s1)" gives only Slide "s1".
		/// No match or an exception returns null, and runRequest passes that null on to GoToSlide.
		/// </summary>
		protected GotoSlideParams parseGotoSlideRequest(string request, NavigationFunctionType type)
		{
			try
			{
				if (string.IsNullOrEmpty(request)) return null;
				var patternGotoSlideWithTwoParams = $"{CallPrefixRegex}\\s*:\\s*{((type == NavigationFunctionType.gotoSlide) ? _gotoSlideFunctionName : _gotoSlideV2FunctionName)}\\s*\\(\\s*(.*)\\s*\\,\\s*(.*)\\s*\\)";
				var patternGotoSlideWithOneParam = $"{CallPrefixRegex}\\s*:\\s*{((type == NavigationFunctionType.gotoSlide) ? _gotoSlideFunctionName : _gotoSlideV2FunctionName)}\\s*\\(\\s*(.*)\\s*\\s*\\)";

				var match = Regex.Matches(request, patternGotoSlideWithTwoParams, RegexOptions.IgnoreCase);
				// The group counts 3 and 2 follow from the capture groups in these patterns, so
				// these checks pass whenever exactly one match is found.
				if (match.Count == 1 && match[0].Groups.Count == 3)
				{
					switch (type)
					{
						case NavigationFunctionType.gotoSlide:
						return new GotoSlideParams(GotoSlideParams.GoToSlideType.gotoSlide) { KeyMessage = match[0].Groups[1].Value.Trim(), PresentationId = match[0].Groups[2].Value.Trim() };
						case NavigationFunctionType.gotoSlideV2:
						return new GotoSlideParams(GotoSlideParams.GoToSlideType.gotoSlideV2) { Slide = match[0].Groups[1].Value.Trim(), PresentationVaultExternalId = match[0].Groups[2].Value.Trim() };
						default:
						return null;
					}
				}

				match = Regex.Matches(request, patternGotoSlideWithOneParam, RegexOptions.IgnoreCase);
				if (match.Count == 1 && match[0].Groups.Count == 2)
				{
					switch (type)
					{
						case NavigationFunctionType.gotoSlide:
						return new GotoSlideParams(GotoSlideParams.GoToSlideType.gotoSlide) { KeyMessage = match[0].Groups[1].Value.Trim() };
						case NavigationFunctionType.gotoSlideV2:
						return new GotoSlideParams(GotoSlideParams.GoToSlideType.gotoSlideV2) { Slide = match[0].Groups[1].Value.Trim() };
						default:
						return null;
					}
				}

				return null;
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex);
			}
			return null;
		}

		/// <summary>
		/// Each pattern requires "(" right after the name, so "gotoSlide" does not match
		/// "gotoSlideV2(" and the order of these checks cannot misclassify the V2 call.
		/// </summary>
		protected NavigationFunctionType? getNavigationFunctionType(string request)
		{
			if (string.IsNullOrEmpty(request)) return null;
			string pattern = CallPrefixRegex + "\\s*:\\s*{0}\\s*\\(";
			if (Regex.IsMatch(request, string.Format(pattern, _nextSlideFunctionName), RegexOptions.IgnoreCase))
				return NavigationFunctionType.nextslide;
			if (Regex.IsMatch(request, string.Format(pattern, _prevSlideFunctionName), RegexOptions.IgnoreCase))
				return NavigationFunctionType.prevSlide;
			if (Regex.IsMatch(request, string.Format(pattern, _gotoSlideFunctionName), RegexOptions.IgnoreCase))
				return NavigationFunctionType.gotoSlide;
			if (Regex.IsMatch(request, string.Format(pattern, _gotoSlideV2FunctionName), RegexOptions.IgnoreCase))
				return NavigationFunctionType.gotoSlideV2;

			return null;
		}

		/// <summary>
		/// Known call prefixes. The flag marks prefixes whose callbacks are reverse-translated, and
		/// IsLegacyCallPrefix treats only prefixes without the flag as legacy. With these entries,
		/// "tortenex" is legacy and "vaultcrm" is not.
		/// </summary>
		public static (string Prefix, bool ReverseTranslationCallbackFunctions)[] CallPrefixes => new[]
		{
			// "Tortenex" is always 1st
			("tortenex", false),
			("vaultcrm", true)
		};
		/// <summary>
		/// Rebuilt on each access into the non-capturing alternation "(?:tortenex|vaultcrm)", so
		/// adding a prefix above extends every matcher in the class.
		/// </summary>
		private static string CallPrefixRegex => $"(?:{string.Join('|', CallPrefixes.Select(x => x.Prefix))})";
		/// <summary>
		/// Trims the request and reports whether its prefix is a legacy one, returning the matched
		/// prefix through prefix. A "vaultcrm:" request sets prefix but returns false. An unknown
		/// or blank request returns false with an empty prefix. CheckTargetPlatform compares the
		/// result with IsLegacyCRMContent.
		/// </summary>
		private static bool IsLegacyCallPrefix(string request, out string prefix)
		{
			prefix = string.Empty;

			if (string.IsNullOrWhiteSpace(request))
				return false;

			request = request.Trim();
			foreach (var callPrefix in CallPrefixes)
				if (Regex.IsMatch(request, $"^{callPrefix.Prefix}\\s*[:]", RegexOptions.IgnoreCase))
				{
					prefix = callPrefix.Prefix;
					return !callPrefix.ReverseTranslationCallbackFunctions;
				}

			return false;
		}

		protected bool isRequestFunction(string request)
		{
			if (string.IsNullOrEmpty(request)) return false;
			return Regex.IsMatch(request, $"{CallPrefixRegex}\\s*:\\s*({_requestFunctionName})", RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Finds every "prefix:" occurrence and parses from the last one. This match is
		/// case-sensitive and allows no space before the colon, unlike the other matchers. The loop
		/// body returns on its first pass, so earlier occurrences are never parsed. Returns null
		/// when no prefix occurs.
		/// </summary>
		protected Dictionary<string, object> parseRequestFuncValues(string request, string cmdName)
		{
			Regex regex = new Regex(CallPrefixRegex + ":");
			MatchCollection matches = regex.Matches(request);
			if (matches.Count > 0)
			{
				int i = matches.Count - 1;
				while (i >= 0)
				{
					Match match = matches[i];
					return parseRequestFuncAPICmd(request, match.Index, cmdName);
				}
			}
			return null;
		}

		/// <summary>
		/// Splits "prefix:cmd(value),key(value),...,callback(name)" into a dictionary. The first
		/// parenthesised value is held aside; then each ",key(value)" pair is read until no comma
		/// follows, and that last pair supplies the callback. For "request" the held value is JSON
		/// that replaces the pairs, and for launchApprovedEmail it is a comma list. Example:
		/// "tortenex:launchApprovedEmail(ET1, F1, ,F2),callback(cb)" yields callBack "cb",
		/// emailTemplate "ET1" and emailFragments ["F1","F2"].
		/// </summary>
		private Dictionary<string, object> parseRequestFuncAPICmd(string source, int startIndex, string apiCmdName)
		{
			var reqParams = new Dictionary<string, object>();
			int curIndex = startIndex;
			// The command's own argument comes from the first parenthesised value. The value( span
			// rules in parseRequestFuncValue keep parentheses inside a JSON body from cutting it
			// short.
			string valueOfvalue = parseRequestFuncValue(source, startIndex, "(", ")");
			// Moves to the first comma after the command's closing parenthesis; that comma starts
			// the first key.
			curIndex = source.IndexOf(")", curIndex);
			curIndex = source.IndexOf(',', curIndex);
			var bCont = true;
			do
			{
				var strKey = "";
				// The key is the text between the comma and the next "(", and the value is the
				// text inside that parenthesis. curIndex then jumps to the next comma beyond the
				// value.
				strKey = parseRequestFuncValue(source, curIndex, ",", "(");
				curIndex += strKey.Length;
				string strValue = null;
				strValue = parseRequestFuncValue(source, curIndex, "(", ")");
				curIndex = source.IndexOf(',', curIndex + strValue.Length);
				// No further comma means this is the final pair. A key literally named "callback"
				// stores its value; any other key, such as a bare "myCb(...)", is itself taken as
				// the callback name.
				if (curIndex < 0)
				{
					if ("callback".Equals(strKey))
						reqParams.Add(QR_CALLBACK, strValue);
					else
						reqParams.Add(QR_CALLBACK, strKey); //key is callback
					bCont = false;
				}
				else if (!string.IsNullOrEmpty(strKey) && !string.IsNullOrEmpty(strValue))
					reqParams.Add(strKey.ToLower().Trim(), strValue);
			} while (bCont);
			try
			{
				// With no main value the pairs are returned as they are. Exceptions in this block
				// are swallowed, so malformed JSON leaves the pairs already collected.
				if (string.IsNullOrWhiteSpace(valueOfvalue))
					return reqParams;
				if (apiCmdName.Equals(_requestFunctionName, StringComparison.OrdinalIgnoreCase))
				{
					//checking the object to put right properites into the Dictionary
					var valuesDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(valueOfvalue);
					// The callback from the pairs is copied in only when the JSON lacks one, and
					// "command" defaults to the command name. The JSON dictionary then replaces
					// the pairs entirely, dropping any other key/value arguments.
					if (valuesDic != null)
					{
						if (reqParams.ContainsKey(QR_CALLBACK) && !valuesDic.ContainsKey(QR_CALLBACK))
							valuesDic.Add(QR_CALLBACK, reqParams[QR_CALLBACK]);
						if (!valuesDic.ContainsKey("command"))
							valuesDic.Add("command", apiCmdName);
					}
					reqParams = valuesDic;
				}
				else if (apiCmdName.Equals(_launchAEFunctionName, StringComparison.OrdinalIgnoreCase))
				{
					// The first element is the email template. The rest are trimmed fragment ids
					// with empty entries skipped, and emailFragments is added only when at least
					// one remains.
					var valuesArry = valueOfvalue.Split(',');
					if (valuesArry != null && valuesArry.Count() >= 1)
					{
						reqParams.Add("emailTemplate", valuesArry[0].Trim());
						List<string> emailFragments = new List<string>();
						for (int i = 1; i < valuesArry.Count(); i++)
						{
							if (!string.IsNullOrEmpty(valuesArry[i].Trim()))
								emailFragments.Add(valuesArry[i].Trim());
						}
						if (emailFragments.Count > 0)
							reqParams.Add("emailFragments", emailFragments);
					}
				}
			}
			catch
			{ }
			return reqParams;
		}

		/// <summary>
		/// Returns the text between the last prefix string before the first postfix at or after
		/// startIndex, or null when either is missing. If the request holds a "value(...)"
		/// argument, delimiters found inside it are skipped, so a JSON body may contain parentheses
		/// and commas. The span is located from the start of the whole string, and the
		/// "value({...})," form is preferred over "value(...),".
		/// </summary>
		private string parseRequestFuncValue(string source, int startIndex, string prefix, string postfix)
		{
			string value = null;
			int endIndex = source.IndexOf(postfix, startIndex); // end boundary signal
			int valueTagStart = -1;
			int valueTagEnd = -1;
			if (source.Contains("value({") && source.Contains("}),"))
			{
				valueTagStart = source.IndexOf("value({"); // value value start boundry
				// valueTagStart is moved past "value(", so for the JSON form it points at the
				// opening brace and the extracted value keeps its braces.
				valueTagStart += "value(".Length;
				valueTagEnd = source.IndexOf("}),", valueTagStart); // value value end boundry
			}
			else if (source.Contains("value(") && source.Contains("),"))
			{
				valueTagStart = source.IndexOf("value("); // alue value start boundry
				valueTagStart += "value(".Length;
				valueTagEnd = source.IndexOf("),", valueTagStart); // value value end boundry
			}
			// If the first postfix lies inside the value span, step forward one postfix at a time
			// until one falls outside it or none is left. For postfix ")" and value({"n":"a)b"}),
			// the ")" inside the string is skipped. The one after "}" is used because it sits past
			// valueTagEnd.
			if (endIndex > 0 && endIndex > valueTagStart && endIndex < valueTagEnd)
			{
				do
				{
					endIndex = source.IndexOf(postfix, endIndex = endIndex + 1);
					//check if we are still within the bounds of the value(value) so as to allow space
				} while (endIndex > valueTagStart && endIndex < valueTagEnd && endIndex >= 0);
			}
			if (endIndex >= 0)
			{
				int startBound = source.LastIndexOf(prefix, endIndex);
				// The same skipping runs backwards for the prefix. valueTagStart must be positive,
				// so this happens only when a value span was found.
				if (valueTagStart > 0 && startBound > valueTagStart && startBound < valueTagEnd)
				{
					do
					{
						startBound = source.LastIndexOf(prefix, startBound = startBound - 1);
						//check if we are still within the bounds of the value(value) so as to allow space
					} while (startBound > valueTagStart && startBound < valueTagEnd && startBound >= 0);
				}

				if (startBound >= 0)
				{
					startBound = startBound + prefix.Length;
					value = source.Substring(startBound, endIndex - startBound);
				}
			}
			return value;
		}

		/*
		 * Desc: Query the value of a system variable: developer console, device platform, objects accessible from the device
		 */
		protected void getSession(string callBack)
		{
			// Answers getSession with {"success":true,"id":...,"serverUrl":...}, taking both
			// values from _dataUtils. If either value is missing or anything throws, the page gets
			// error 0, whose message is " request failed" because no arguments are passed.
			try
			{
				// Return failure if the saved values are null or empty
				if (string.IsNullOrEmpty(_dataUtils.GetSessionId()) || string.IsNullOrEmpty(_dataUtils.GetServerUrl()))
				{
					runErrorCallBack(callBack, 0);
					return;
				}
				Dictionary<string, JToken> optValues = new Dictionary<string, JToken>();
				optValues.Add(_getSessionIdResponseParamName, _dataUtils.GetSessionId());
				optValues.Add(_getSessionServerUrlResponseParamName, _dataUtils.GetServerUrl());
				var response = buildResponse(true, optValues);
				runCallBack(callBack, response);
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex);
				try
				{
					runErrorCallBack(callBack, 0);
				}
				catch (Exception e) { }
			}
		}

		/*
		 * Desc: Retrieves data from a detail, edit or layout page.
		 */
		protected async void getDataForObjectV2(string request, string callBack)
		{
			// Reads one field of one record for getDataForObjectV2. It runs as async void, so
			// runRequest does not wait for it, and every outcome, exceptions included, is reported
			// only through the callback. Steps: parse and translate names, validate, resolve
			// object and field through metadata, find the record id (given or current), read the
			// value from the local database, undo document model and Ccm translation of the value,
			// resolve attachment content, then reply using the names the page sent.
			try
			{
				// The parser has already applied Ccm and document model name translation, so
				// Object and FieldName may differ from what the page sent. The *Before* properties
				// keep the originals for the reply.
				var reqParams = parseGetDataForObjectRequest(request, callBack);

				if (reqParams == null)
				{
					Logger.Error($"Invalid getDataForObject request: {request}");
					runErrorCallBack(callBack, 0);
					return;
				}
				else if (reqParams.WasErrorHandled)
					return;
				else if (string.IsNullOrEmpty(reqParams.Object))
				{
					// Error 1102 carries the whole request text as its detail.
					runErrorCallBack(callBack, 1102, new string[] { request });
					return;
				}
				else if (string.IsNullOrEmpty(reqParams.FieldName))
				{
					runErrorCallBack(callBack, 2, new string[] { _getDataForObjectV2FunctionName, _getDataForObjectFieldNameParamName });
					return;
				}
				else if (reqParams.ObjectId.IsNothing() && isPreviewMode() && !isValidPreviewModeObject(reqParams.Object))
				{
					// In preview mode (no current call), a read without objId may target only
					// objects in _validPreviewModeGetDataObjects, because there is no call to
					// derive the record from.
					runErrorCallBack(callBack, 1112, new string[] { reqParams.Object });
					return;
				}
				else if (!_getDataForObjectWhiteList.Any(x => string.Compare(x, ObjectKeywordToObjectName(reqParams.Object), true) == 0))
				{
					// The whitelist test uses the keyword-mapped name. "documents" is whitelisted,
					// so presentations and slides translated to the document model pass.
					runErrorCallBack(callBack, 1110, new string[] { reqParams.Object });
					return;
				}

				// Without session info this only maps keywords. Otherwise the name must exist in
				// the cached metadata object list, and the list's own spelling is used in the SQL
				// below; null gives error 1111.
				var sfdcObjName = await getSfdcFormattedObjectName(reqParams.Object);

				if (string.IsNullOrEmpty(sfdcObjName))
				{
					runErrorCallBack(callBack, 1111, new string[] { reqParams.Object });
					return;
				}

				// ObjectNotFound gives error 11, naming the function and object. FieldNotFound, or
				// a field without a name, gives 1121, naming the field as the page sent it.
				var field = await GetField(sfdcObjName, reqParams.FieldName);
				if (field.Status == FieldInfo.FieldInfoStatus.ObjectNotFound)
				{
					runErrorCallBack(callBack, 11, new string[] { _getDataForObjectV2FunctionName, reqParams.Object });
					return;
				}
				else if (field.Status == FieldInfo.FieldInfoStatus.FieldNotFound || string.IsNullOrEmpty(field.Name))
				{
					runErrorCallBack(callBack, 1121, new string[] { reqParams.FieldNameBeforeCcmConvertion });
					return;
				}

				// Attachment fields also need the record id, because their stored value is only a
				// reference that is resolved by id further down.
				var isAttachField = field.Field.Type == FieldType.Attachment;

				// Without objId the record comes from the current call. getCurrentObjectId maps
				// the object to the call itself or to its account, address, TSF, objective,
				// presentation, key message or user.
				var objId = string.Empty;
				if (string.IsNullOrEmpty(reqParams.ObjectId))
				{
					var callReportId = _dataUtils.GetCallReportId();
					if (string.IsNullOrEmpty(callReportId) && !isValidPreviewModeObject(sfdcObjName))
					{
						runErrorCallBack(callBack, 1112, new string[] { sfdcObjName });
						return;
					}
					objId = await getCurrentObjectId(sfdcObjName, reqParams.ObjectBeforeDocModelConvertion, callReportId);
					if (string.IsNullOrEmpty(objId))
					{
						Logger.Error("getDataForCurrentObject could not find requested current object");
					}
				}
				else
				{
					objId = reqParams.ObjectId;
				}
				if (string.IsNullOrEmpty(objId))
				{
					runErrorCallBack(callBack, 0);
					return;
				}

				// The field name is escaped with DBUtils.Esc and quotes in objId are doubled, so
				// objId "a'b" becomes 'a''b'. The query looks like SELECT name__v FROM account__v
				// WHERE id='A1'.
				var fieldsToQuery = DBUtils.Esc(field.Name);
				if (isAttachField)
				{
					fieldsToQuery = "id, " + DBUtils.Esc(field.Name);
				}
				var sqlQuery = $"SELECT {fieldsToQuery} FROM {sfdcObjName} WHERE {_getSessionIdResponseParamName}='{objId.Replace("'", "''")}'";
				// Exactly one row is accepted. Zero rows and several rows both end in error 1131,
				// naming the id.
				var queryResult = _dataBaseService.QueryAsDict(_dataBaseService.MainDbConn, sqlQuery);
				Dictionary<string, string> record = null;
				if (queryResult != null && queryResult.Count == 1)
				{
					record = queryResult.First();
				}
				if (record == null || !record.ContainsKey(field.Name))
				{
					runErrorCallBack(callBack, 1131, new string[] { objId });
					return;
				}

				var val = record[field.Name];
				// Restores Object and FieldName to their pre-document-model values and maps the
				// value back. If that fails, the callback has already been sent and
				// WasErrorHandled stops this method.
				val = reqParams.ReverseDocModelTranslate(field, val);
				if (reqParams.WasErrorHandled)
				{
					return;
				}

				// Ccm reverse translation changes only picklist values. Skip is true only when
				// TryReverseCcmTranslateValue has already sent error 0.
				if (val != null && IsLegacyCRMContent)
				{
					var valueTranslation = TryReverseCcmTranslateValue(reqParams.Object, field, val, callBack);
					bool skellyReverseTranslate = valueTranslation.Item1;
					string translatedFieldValue = valueTranslation.Item2;

					if (skellyReverseTranslate)
						return;

					val = translatedFieldValue;
				}

				// A non-empty attachment value is first validated (size, file type, missing data)
				// through the data service, then replaced by the file content. Each failure maps
				// to 1031, 1061 or 1062 through CheckAttachmentFieldValidationResult.
				if (isAttachField)
				{
					var strValue = val?.ToString();
					if (strValue.IsSomething())
					{
						// The id column was selected together with the attachment field. A row
						// without it cannot be resolved and gets error 1031.
						var idValue = record.ContainsKey(_getSessionIdResponseParamName) ? record[_getSessionIdResponseParamName] : "";
						if (idValue.IsNothing())
						{
							runErrorCallBack(callBack, 1031, new string[] { request, string.Empty }); //file for attachment field cannot be downloaded due to restrictions
							return;
						}
						var attachmentFieldValidationResult = await _vaultDataLocalService.ValidateAttachmentFields(sfdcObjName, new HashSet<string> { objId }, new HashSet<string> { field.Name }, new HashSet<string> { strValue });
						var validationError = CheckAttachmentFieldValidationResult(request, attachmentFieldValidationResult);
						if (validationError != null)
						{
							runErrorCallBack(callBack, validationError.ErrorCode, validationError.ErrorArgs);
							return;
						}
						// Null content gives 1031, naming the object, id and field as "object:id -
						// field".
						var attachmentValue = await _vaultDataLocalService.GetAttachmentFieldValue(sfdcObjName, idValue, field.Name, strValue);
						if (attachmentValue == null)
						{
							runErrorCallBack(callBack, 1031, new string[] { $"{sfdcObjName}:{idValue} - {field.Name}", string.Empty });
							return;
						}
						val = attachmentValue.ToString();
					}
				}

				// Replies under the names the page used: for object "Account" and field "Name" the
				// JSON is {"success":true,"Account":{"Name":value}}. Each *BeforeCcmConvertion
				// getter falls back to the current name when no Ccm translation was recorded.
				var optvaluesDic = new Dictionary<string, object>();
				optvaluesDic.Add(reqParams.FieldNameBeforeCcmConvertion, val);
				var optValues = new Dictionary<string, object>
				{
					[_successResponseParamName] = true,
					[reqParams.ObjectBeforeCcmConvertion] = optvaluesDic
				};
				runCallBack(callBack, JsonConvert.SerializeObject(optValues));
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex);
				try
				{
					runErrorCallBack(callBack, 0);
				}
				catch (Exception e) { }
			}
		}

		/// <summary>
		/// Maps a stored picklist value back to the form the page uses for legacy content. A
		/// missing object name or an unresolved field sends error 0 and returns Skip true, after
		/// which callers must stop without replying again. Null values and non-picklist fields come
		/// back unchanged.
		/// </summary>
		public (bool Skip, string Value) TryReverseCcmTranslateValue(string vaultObjectName, FieldInfo field, string fieldValue, string callback)
		{
			if (string.IsNullOrWhiteSpace(vaultObjectName) || field == null || !field.IsSuccess)
			{
				runErrorCallBack(callback, 0);
				return (true, null);
			}

			if (fieldValue == null)
			{
				return (false, null);
			}
			else if (field.IsPicklistFieldType)
			{
				string unmodifiedVal = fieldValue;
				if (field.Field.Multivalue)
				{
					// Multi-value picklists are stored separated by ";". Each trimmed, non-empty
					// entry is mapped on its own; entries with no mapping are dropped and
					// duplicates collapse in the HashSet. For "a; b;;a", "a" and "b" are mapped
					// once each and the results are joined with ";".
					string[] vals = fieldValue.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
					HashSet<string> result = new HashSet<string>();
					foreach (var t in vals)
					{
						var converted = _ccmTranslator.PicklistValueToSalesforce(vaultObjectName, field.Name, t);
						if (converted.IsSomething())
							result.Add(converted);
						//otherwise this picklist value needs to be updated in ccm_picklist_xref in the mdm database
					}
					fieldValue = string.Join(';', result);
				}
				else
				{
					// For a single value, a null mapping falls back to the stored value below.
					// string.Join never yields null, so that fallback applies only to this branch.
					fieldValue = _ccmTranslator.PicklistValueToSalesforce(vaultObjectName, field.Name, fieldValue);
				}

				if (fieldValue == null) //"NullOrEmpty" \ "" is valid return value in this case. ApprovedDocumentsById will be "" if all docs are approved
					fieldValue = unmodifiedVal;
			}

			return (false, fieldValue);
		}

		/// <summary>
		/// Rejects only an empty or whitespace name. Every other name is Valid here and is checked
		/// later against metadata.
		/// </summary>
		private ObjectNameValidity ValidateOriginalObjectName(string objectName)
		{
			if (string.IsNullOrWhiteSpace(objectName))
				return ObjectNameValidity.Invalid_Empty;

			return ObjectNameValidity.Valid;
		}

		/*
		* Desc: Saves new or updated data for a detail, layout or edit page.
		*/
		private async void saveObjectV2(string request, string callBack)
		{
			// Creates or updates records for saveObjectV2, again as async void, so all results go
			// through the callback. After parsing and translation it checks session info, the
			// object name, the object's existence in metadata and the presence of values, then
			// checks each field for create or edit rights. It adds defaults for
			// call_clickstream__v creates, writes through _vaultDataLocalService, and replies with
			// the operation and the new or updated id.
			try
			{
				var reqParams = await parseSaveObjectRequest(request, callBack);

				// A null result or WasErrorHandled means the parser has already replied, either
				// with an error or with a field-not-available response.
				if (reqParams == null || reqParams.WasErrorHandled)
					return;
				// Return failure if the saved values are null or empty
				else if (!isSfdcSessionInfoPopulated())
				{
					runErrorCallBack(callBack, 0);
					return;
				}
				else if (string.IsNullOrEmpty(reqParams.Object))
				{
					runErrorCallBack(callBack, 1202, new string[] { request });
					return;
				}

				var sfdcObjName = await getSfdcFormattedObjectName(reqParams.Object);

				if (string.IsNullOrEmpty(sfdcObjName))
				{
					runErrorCallBack(callBack, 1211, new string[] { reqParams.ObjectBeforeCcmConvertion });
					return;
				}

				// Return failure if no value is not specified for any field
				else if (reqParams.Values == null || (reqParams.Values != null && reqParams.Values.Count == 0))
				{
					// Error 2 renders as "saveObjectV2 called with no value".
					runErrorCallBack(callBack, 2, new string[] { _saveObjectV2FunctionName, _saveObjectValueParamName });
					return;
				}

				// Only an Update with an explicit id is checked here. UpdateCurrent gets its id
				// later and is checked in the write step.
				var isMissingObject = (reqParams.SaveType == SaveObjectParams.SaveObjectType.Update && !string.IsNullOrEmpty(reqParams.ObjectId));
				if (isMissingObject)
				{
					isMissingObject = !await isObjectExisting(sfdcObjName, reqParams.ObjectId);
				}
				if (isMissingObject)
				{
					runErrorCallBack(callBack, 1231, new string[] { reqParams.ObjectId });
					return;
				}

				Dictionary<string, string> sfdcFieldNames = new Dictionary<string, string>();
				var attachmentFields = new HashSet<string>();
				foreach (var val in reqParams.Values)
				{
					// Each field must be described on the resolved object. A missing field, or one
					// that lacks Creatable on Create or Editable on Update/UpdateCurrent, stops
					// the save with the 0200-style response from SaveObjectFieldNotAvailableError
					// instead of an error callback.
					var field = await GetField(sfdcObjName, val.Key);
					if (!field.IsSuccess || string.IsNullOrEmpty(field.Name))
					{
						await reqParams.SaveObjectFieldNotAvailableError(sfdcObjName, reqParams.ObjectBeforeDocModelConvertion, val.Key);
						return;
					}
					else if (reqParams.SaveType == SaveObjectParams.SaveObjectType.Create && !field.Creatable)
					{
						await reqParams.SaveObjectFieldNotAvailableError(sfdcObjName, reqParams.ObjectBeforeDocModelConvertion, val.Key);
						return;
					}
					else if (reqParams.SaveType != SaveObjectParams.SaveObjectType.Create && !field.Editable)
					{
						await reqParams.SaveObjectFieldNotAvailableError(sfdcObjName, reqParams.ObjectBeforeDocModelConvertion, val.Key);
						return;
					}
					else if (field.Field.Type == FieldType.Attachment)
					{
						attachmentFields.Add(field.Name);
						// The size test measures the JSON serialisation in UTF-8 bytes, so quotes
						// and escapes count: a plain 10-character ASCII string is 12 bytes. Values
						// over ClmApiDataServiceShared.MAX_FILE_SIZE get error 1262.
						var serializedFieldValue = Newtonsoft.Json.JsonConvert.SerializeObject(val.Value);
						if (Encoding.UTF8.GetBytes(serializedFieldValue).Length > ClmApiDataServiceShared.MAX_FILE_SIZE)
						{
							runErrorCallBack(callBack, 1262, new string[] { reqParams.ObjectId });
							return;
						}
					}
					// Records the page's key against the metadata spelling of the field.
					// UpdateValueNames then renames the value keys so the write uses the metadata
					// names.
					sfdcFieldNames.Add(val.Key, field.Name);
				}
				reqParams.UpdateValueNames(sfdcFieldNames);
				// Checks or supplies the record id for each save type and, for call_clickstream__v
				// creates, fills in defaults the page did not send.
				switch (reqParams.SaveType)
				{
					case SaveObjectParams.SaveObjectType.Update:
						if (string.IsNullOrEmpty(reqParams.ObjectId))
						{
							runErrorCallBack(callBack, 0);
							return;
						}
						break;
					case SaveObjectParams.SaveObjectType.UpdateCurrent:
						{
							// UpdateCurrent needs a current call unless the object is one of the
							// preview objects. The id then comes from getCurrentObjectId and may
							// still be empty, which the write step rejects with error 0.
							var callReportId = _dataUtils.GetCallReportId();
							if (string.IsNullOrEmpty(callReportId) && !isValidPreviewModeObject(sfdcObjName))
							{
								runErrorCallBack(callBack, 1221, new string[] { request });
								return;
							}
							else
							{
								reqParams.ObjectId = await getCurrentObjectId(sfdcObjName, reqParams.ObjectBeforeDocModelConvertion, callReportId);
							}
						}
						break;
					case SaveObjectParams.SaveObjectType.Create:
						{
							// Each default below is added only when the page did not send that
							// field and the field is creatable on call_clickstream__v.
							if (sfdcObjName == "call_clickstream__v")
							{
								// call__v is filled from the current call only for a normal call.
								// For a group unique call, the write step creates one record per
								// child call instead.
								var callCreatable = !reqParams.Values.ContainsKey("call__v") && !_dataUtils.IsGroupUniqueCall;
								if (callCreatable)
								{
									callCreatable = await isFieldCreateable("call__v", sfdcObjName);
								}
								if (callCreatable)
								{
									var callReportId = _dataUtils.GetCallReportId();
									if (!string.IsNullOrEmpty(callReportId))
									{
										reqParams.Values.Add("call__v", callReportId);
									}
								}
								var clmIdCreatable = !reqParams.Values.ContainsKey("clm_id__v");
								if (clmIdCreatable)
								{
									clmIdCreatable = await isFieldCreateable("clm_id__v", sfdcObjName);
								}
								if (clmIdCreatable)
								{
									var keyMessage = _dataUtils.GetCurrentKeyMessage();
									if (!string.IsNullOrEmpty(keyMessage?.CLM_ID))
									{
										reqParams.Values.Add("clm_id__v", keyMessage.CLM_ID);
									}
								}
								var productCreatable = !reqParams.Values.ContainsKey("product__v");
								if (productCreatable)
								{
									productCreatable = await isFieldCreateable("product__v", sfdcObjName);
								}
								if (productCreatable)
								{
									// product__v takes the first product id of the current key
									// message.
									var keyMessage = _dataUtils.GetCurrentKeyMessage();
									if (keyMessage?.GetProductIds()?.Count > 0)
									{
										reqParams.Values.Add("product__v", keyMessage?.GetProductIds()[0]);
									}
								}
								var presIdCreatable = !reqParams.Values.ContainsKey("presentation_id__v");
								if (presIdCreatable)
								{
									presIdCreatable = await isFieldCreateable("presentation_id__v", sfdcObjName);

								}
								if (presIdCreatable)
								{
									// presentation_id__v uses the presentation's PresentationId,
									// falling back to its Id when that is empty.
									var currentPresentation = _dataUtils.GetCurrentPresentation();
									string presId = currentPresentation?.PresentationId;
									if (string.IsNullOrEmpty(presId))
									{
										presId = currentPresentation?.Id;
									}
									if (!string.IsNullOrEmpty(presId))
									{
										reqParams.Values.Add("presentation_id__v", presId);
									}
								}
								// With the document model the key message goes into
								// slide_document__v, otherwise into key_message__v. In both cases
								// the value is the current key message's KeyMessageId.
								string keyMessageFieldName = IsClmDocModelEnabled ? "slide_document__v" : "key_message__v";
								var keyMessageCreatable = !reqParams.Values.ContainsKey(keyMessageFieldName);
								if (keyMessageCreatable)
								{
									keyMessageCreatable = await isFieldCreateable(keyMessageFieldName, sfdcObjName);
								}
								if (keyMessageCreatable)
								{
									var currentKeyMessage = _dataUtils.GetCurrentKeyMessage();
									if (!string.IsNullOrEmpty(currentKeyMessage?.KeyMessageId))
									{
										reqParams.Values.Add(keyMessageFieldName, currentKeyMessage.KeyMessageId);
									}
								}
							}
						}
						break;
				}
				var results = new List<SuccessResponse>();
				switch (reqParams.SaveType)
				{
					case SaveObjectParams.SaveObjectType.Create:
						// if a clickstream is group unique, we need multiply the call ids and then respective call clickstream records in this array, then save each record independently
						if (sfdcObjName == "call_clickstream__v")
						{
							// A group unique call with no call__v from the page writes one copy of
							// the values per non-empty child call id, each with its own call__v.
							// If there are no child ids, nothing is written and results stays
							// empty, which ends in error 0.
							var createPerChildCall = _dataUtils.IsGroupUniqueCall && !reqParams.Values.ContainsKey("call__v");
							if (createPerChildCall)
							{
								createPerChildCall = await isFieldCreateable("call__v", sfdcObjName);
							}
							if (createPerChildCall)
							{
								var addedCallIds = _dataUtils.ChildCallIds?.Where(x => !string.IsNullOrEmpty(x));
								if (addedCallIds != null && addedCallIds.Count() > 0)
								{
									foreach (var id in addedCallIds)
									{
										// The values are copied per record, so each create gets
										// its own call__v without changing reqParams.Values.
										var callValues = new Dictionary<string, object>();
										foreach (var fieldValue in reqParams.Values)
										{
											callValues.Add(fieldValue.Key, fieldValue.Value);
										}
										callValues.Add("call__v", id);
										results.Add(await _vaultDataLocalService.CreateAsync(sfdcObjName, callValues, attachmentFields));
									}
								}
							}
							else
							{
								results.Add(await _vaultDataLocalService.CreateAsync(sfdcObjName, reqParams.Values, attachmentFields));
							}
						}
						else
						{
							results.Add(await _vaultDataLocalService.CreateAsync(sfdcObjName, reqParams.Values, attachmentFields));
						}

						break;
					case SaveObjectParams.SaveObjectType.Update:
					case SaveObjectParams.SaveObjectType.UpdateCurrent:
						{
							// UpdateCurrent reaches this point with no id when no current record
							// was found, which gives error 0. The existence check then runs for
							// both update types.
							if (string.IsNullOrEmpty(reqParams.ObjectId))
							{
								runErrorCallBack(callBack, 0);
								return;
							}

							// Verify the record exists
							if (!await isObjectExisting(sfdcObjName, reqParams.ObjectId))
							{
								runErrorCallBack(callBack, 1231, new string[] { reqParams.ObjectId });
								return;
							}
							results.Add(await _vaultDataLocalService.UpdateAsync(sfdcObjName, reqParams.ObjectId, reqParams.Values, attachmentFields));
						}
						break;
				}
				// Success requires at least one result and every result successful. Anything else
				// falls through to error 0.
				if (results.Count > 0) // Check if the result exists
				{
					if (results.All(x => x.Success))// Check the update was successful
					{
						var optValues = new Dictionary<string, object>();
						optValues.Add(_successResponseParamName, true);
						// Create replies "new" and Update replies "update"; UpdateCurrent adds no
						// operation key.
						switch (reqParams.SaveType)
						{
							case SaveObjectParams.SaveObjectType.Create:
								optValues.Add(_saveObjectOperationTypeResponseParamName, "new");
								break;
							case SaveObjectParams.SaveObjectType.Update:
								optValues.Add(_saveObjectOperationTypeResponseParamName, "update");
								break;
						}
						// A single result replies with its id, or with the request's id when the
						// service returned none. Several results (the per-child-call case) reply
						// with an array of {"id":...} objects.
						if (results.Count == 1)
						{
							optValues.Add(_saveObjectObjectIdResponseParamName, string.IsNullOrEmpty(results.FirstOrDefault().Id) ? reqParams.ObjectId : results.FirstOrDefault().Id);
						}
						else
						{
							var ids = new List<object>();
							foreach (var result in results)
							{
								ids.Add(new
								{
									id = result.Id
								});
							}
							optValues.Add(_saveObjectObjectIdResponseParamName, ids);
						}

						runCallBack(callBack, JsonConvert.SerializeObject(optValues));
						return;
					}
				}
				runErrorCallBack(callBack, 0);
			}
			catch(Exception ex)
			{
				Logger.WriteException(ex);
				try
				{
					runErrorCallBack(callBack, 0);
				}
				catch (Exception e) { }
			}
		}

		/// <summary>
		/// Runs queryObject: parse and translate the request, validate object, fields, where
		/// clause, sort and limit, run one SQL query on the local database, then undo the
		/// translations and send the records. Unlike the other data functions it returns a Task,
		/// which runRequest awaits. Every failure sends an error callback and returns.
		/// </summary>
		public async Task queryRecord(string request, string callBack)
		{
			var reqParams = await parseQueryRecordRequest(request, callBack);

			if (reqParams == null)
			{
				Logger.Error(string.Format(QR_ERROR_INVALID_REQUEST, request));
				runErrorCallBack(callBack, 0);
				return;
			}
			else if (reqParams.WasErrorHandled)
				return;
			else if (string.IsNullOrEmpty(callBack))
			{
				// With no callback name the error is still sent, addressed to an empty callback
				// name.
				runErrorCallBack(string.Empty, 1001, new string[] { request });
				return;
			}
			else if (string.IsNullOrEmpty(reqParams.Object))
			{
				runErrorCallBack(callBack, 1002, new string[] { request });
				return;
			}
			else if (reqParams.FieldNames == null || !reqParams.FieldNames.Any())
			{
				runErrorCallBack(callBack, 1002, new string[] { request });
				return;
			}

			// The keyword is mapped and written back to reqParams.Object, so the table check,
			// field lookups and SQL all use the mapped name.
			var objectName = reqParams.Object = ObjectKeywordToObjectName(reqParams.Object);
			// Objects without a local table are refused with 1011; the query below goes only to
			// the local database.
			var objectExistsInLocalDB = _dataBaseService.MainDbConn.DoesTableExist(reqParams.Object);

			if (!objectExistsInLocalDB)
			{
				runErrorCallBack(callBack, 1011, new string[] { reqParams.Object });
				return;
			}

			// Every selected field must exist in metadata. An unknown field gives 1021 and any
			// other lookup failure gives 1011. Attachment fields are collected so their content
			// can be resolved after the query.
			var attachFields = new List<FieldInfo>();
			foreach (var fieldName in reqParams.FieldNames)
			{
				var fieldInfo = await GetField(reqParams.Object, fieldName);
				if (fieldInfo.IsSuccess)
				{
					if (fieldInfo.Field.Type == FieldType.Attachment)
					{
						attachFields.Add(fieldInfo);
					}
				}
				else if (fieldInfo.Status == FieldInfo.FieldInfoStatus.FieldNotFound)
				{
					runErrorCallBack(callBack, 1021, new string[] { fieldName });
					return;
				}
				else
				{
					runErrorCallBack(callBack, 1011, new string[] { reqParams.Object });
					return;
				}
			}

			// attachment values are resolved by record id, so request it when it is missing
			var removeIdField = false;
			if (attachFields.Count > 0 && !reqParams.FieldNames.Contains(_getSessionIdResponseParamName))
			{
				reqParams.FieldNames.Add(_getSessionIdResponseParamName);
				// removeIdField makes queryRecordFromLocalDB strip this added id from each row
				// before serialising.
				removeIdField = true;
			}

			// Duplicates are found case-sensitively, after the id column may have been added, so
			// "name__v,name__v" fails with error 6 while "Name,name" does not. The message shows
			// only the first duplicate because getErrorMsg reads the first argument.
			if (reqParams.FieldNames.Count != reqParams.FieldNames.Distinct().Count())
			{
				var duplicatedFieldNames = reqParams.FieldNames.GroupBy(x => x)
					.Where(g => g.Count() > 1)
					.Select(y => y.Key)
					.ToList();
				runErrorCallBack(callBack, 6, duplicatedFieldNames.ToArray());
				return;
			}

			if (!string.IsNullOrEmpty(reqParams.WhereString)) // local DB untranslated where clause will have values like "presentation_type__v != 'Content'" where "Content" is the storage Enum, rather than the display UI value
			{
				// check for extra spaces in queryObject request where clause
				if (!IsValidQueryOperator(reqParams.WhereString))
				{
					// The parser ran the same check on the untranslated clause; this run sees the
					// clause after Ccm and document model translation.
					runErrorCallBack(callBack, 1030, new string[] { reqParams.WhereString });
					return;
				}
			}

			// For the products metadata, the object has to be a subset by the user segments
			if (reqParams.Object.Equals("product__v", StringComparison.CurrentCultureIgnoreCase))
			{
				// product__v results are limited to the products valid for the current call, and
				// an empty list gives error 0. An existing "WHERE x" is wrapped as "WHERE (x)" so
				// the added AND binds to the whole clause. With no where and products p1, p2 the
				// clause becomes " WHERE id CONTAINS ('p1','p2')"; with "WHERE a = 1" it becomes
				// "WHERE (a = 1) AND id CONTAINS ('p1','p2')".
				var products = _productService.GetAllValidProductsForCall();
				var tmpWhere = string.Empty;
				if (!products.Any())
				{
					runErrorCallBack(callBack, 0);
					return;
				}
				if (products.Count > 0)
				{
					if (!string.IsNullOrEmpty(reqParams.WhereString))
					{
						var trimmedWhere = reqParams.WhereString.TrimStart();
						if (trimmedWhere.StartsWith(QR_WHERE, StringComparison.OrdinalIgnoreCase))
							reqParams.WhereString = "WHERE (" + trimmedWhere.Substring(QR_WHERE.Length).Trim() + ")";
					}
					tmpWhere += string.IsNullOrEmpty(reqParams.WhereString) ? " WHERE id CONTAINS (" : " AND id CONTAINS (";
					var isFirst = true;
					foreach (var id in products.Select(x => x.id))
					{
						if (isFirst)
						{
							isFirst = false;
						}
						else
						{
							tmpWhere += ",";
						}
						tmpWhere += "'" + id + "'";
					}
					tmpWhere += ")";
					reqParams.WhereString += tmpWhere;
				}
			}

			// Each sort item needs ASC or DESC in any case (otherwise 1042) and a field known to
			// metadata (otherwise 1041, or 1011 when the object lookup fails).
			if (reqParams.SortFields != null && reqParams.SortFields.Any())
			{
				foreach (var sortItem in reqParams.SortFields)
				{
					if (!sortItem.Sort.Equals(QR_SORT_ASC, StringComparison.CurrentCultureIgnoreCase) &&
						!sortItem.Sort.Equals(QR_SORT_DESC, StringComparison.CurrentCultureIgnoreCase))
					{
						runErrorCallBack(callBack, 1042, new string[] { sortItem.FieldName }); // sortorder invalid
						return;
					}
					var field_one = await GetField(reqParams.Object, sortItem.FieldName);

					if (!field_one.IsSuccess)
					{
						if (field_one.Status == FieldInfo.FieldInfoStatus.FieldNotFound)
						{
							runErrorCallBack(callBack, 1041, new string[] { sortItem.FieldName });
							return;
						}
						else
						{
							runErrorCallBack(callBack, 1011, new string[] { reqParams.Object });
							return;
						}
					}
				}
			}

			if (!string.IsNullOrEmpty(reqParams.LimitString)) // ensure limit clause is an integer
			{
				// Limit stays 0 when LimitString is not an integer, so "abc", "0" and "-1" all
				// give error 1051, while "10" becomes LIMIT 10.
				if (reqParams.Limit <= 0)
				{
					runErrorCallBack(callBack, 1051, new string[] { reqParams.LimitString });
					return;
				}
			}

			// ORDER BY is built from SortFields through SortItem.ToString, for example "ORDER BY
			// name__v ASC,id DESC".
			var sort = string.IsNullOrEmpty(reqParams.SortFieldsString) ? string.Empty : $"{QR_CLAUSE_ORDER_BY} {string.Join(',', reqParams.SortFields)}";
			var limit = string.IsNullOrEmpty(reqParams.LimitString) ? string.Empty : $"LIMIT {reqParams.Limit}";
			var where = string.IsNullOrEmpty(reqParams.WhereString) ? string.Empty : reqParams.WhereString;

			QueryRecordResult queryRecordResult = new QueryRecordResult(); // query response
			if (objectExistsInLocalDB)
			{
				// The query takes the form "SELECT name__v,id FROM account__v WHERE (x) ORDER BY
				// name__v ASC LIMIT 10". Empty parts only leave extra spaces.
				var localQuery = $"SELECT {reqParams.FieldsString} FROM {reqParams.Object} {where} {sort} {limit}";
				// The timing covers the local query and any attachment content fetches. It is
				// uploaded with the record count and the attachment field names.
				StartTheCounter();
				queryRecordResult = await queryRecordFromLocalDB(localQuery, reqParams.Object, request, removeIdField, attachFields);
				LogQueryRecordExecutionTime(request, localQuery, queryRecordResult.NumRecords, attachFields);
				// Attachment failures keep their specific codes and arguments. Other failures
				// reach the generic error branch below.
				if (!queryRecordResult.Success && (queryRecordResult.ErrorCode == 1031 || queryRecordResult.ErrorCode == 1061 || queryRecordResult.ErrorCode == 1062))
				{
					// file for attachment field cannot be downloaded because of file restrictions
					runErrorCallBack(callBack, queryRecordResult.ErrorCode, queryRecordResult.ErrorArgs);
					return;
				}
			}

			// Translations are undone in the reverse of the order used during parsing. The
			// document model step runs first and also resets Object to its pre-document-model
			// name; the Ccm step then finds the result under that name. A false return means an
			// error callback was already sent.
			if (queryRecordResult.Success)
			{
				// Return data received from the local db
				if (!await reqParams.ReverseDocModelTranslate(queryRecordResult))
				{
					return;
				}

				if (!await reqParams.ReverseCcmTranslate(queryRecordResult))
				{
					return;
				}

				runCallBack(callBack, queryRecordResult.Result);

			}
			else
			{
				runErrorCallBack(callBack, queryRecordResult.ErrorCode, queryRecordResult.ErrorArgs);
			}
		}

		/// <summary>
		/// An empty clause is accepted. Otherwise the clause, split on single spaces, must contain
		/// a "where" token in any case plus at least one more token, and must not contain GROUP BY,
		/// JOIN, ON, IS NULL, IS NOT NULL, ORDER BY, ASC, DESC or LIMIT. "WHERE name__v = 'A'"
		/// passes; "WHERE a = 1 LIMIT 5" and "WHERE x IS NULL" fail.
		/// </summary>
		private bool IsValidQueryOperator(string whereClause)
		{
			if (string.IsNullOrEmpty(whereClause))
			{
				return true;
			}

			var tempStringList = whereClause.Split(' ').ToList();
			if (tempStringList == null || !tempStringList.Contains(QR_WHERE, StringComparer.CurrentCultureIgnoreCase) || tempStringList.Count() <= 1)
			{
				return false;
			}

			List<String> unsupportedKeywordToFailValidation = new()
			{
				"GROUP BY",
				"JOIN",
				"ON",
				"IS NULL",
				"IS NOT NULL",
				QR_CLAUSE_ORDER_BY,
				QR_SORT_DESC,
				QR_SORT_ASC,
				"LIMIT"
			};

			foreach (string keyword in unsupportedKeywordToFailValidation)
			{
				// Two-word keywords are searched as substrings, ignoring case. Single words are
				// compared as whole tokens, case-sensitively here and again ignoring case in the
				// final Intersect.
				if (keyword.Contains(" "))
				{
					//for keywords containing "keyword Keyword" pair
					if (whereClause.IndexOf(keyword, StringComparison.CurrentCultureIgnoreCase) > -1)
					{
						return false;
					}
				}
				else
				{
					//for keyword ~ "keyword"
					if (tempStringList.Contains(keyword))
					{
						return false;
					}
				}
			}

			// fail if 'where' clause exists twice in WHERE clause
			var wherePresentTwice = tempStringList.GroupBy(x => x) // Group by value
							.Where(g => g.Count() > 1) // Filter groups with a count greater than 1
							.Select(y => y.Key) // Select the key from the filtered group
							.ToList(); // Convert to list of values

			// The grouping is case-sensitive, so only repeats with identical spelling count as a
			// second where.
			if (wherePresentTwice != null && wherePresentTwice.Any() && wherePresentTwice.Contains(QR_WHERE, StringComparer.OrdinalIgnoreCase))
			{
				return false;
			}

			// The final whole-token check ignores case, so lower-case "limit" or "asc" also fail.
			return !tempStringList.Intersect(unsupportedKeywordToFailValidation, StringComparer.OrdinalIgnoreCase).Any();
		}

		/// <summary>
		/// Pulls the text inside "where(...)" out of the raw request. From the first "where(" it
		/// takes everything up to the first ")" followed by a comma, rewrites "in {...}" lists to
		/// "IN (...)", and applies EnsureVQLNotation. "where(WHERE id in {'a','b'})," becomes
		/// "WHERE id CONTAINS ('a','b')". The clause cannot contain ")," itself, and the result is
		/// null when nothing matches or on an exception.
		/// </summary>
		private string ParseWhereClause(string source)
		{
			string retVal = null;
			try
			{
				var pattern_where = "where\\s*\\(";
				Match m = Regex.Match(source, pattern_where, RegexOptions.IgnoreCase);
				if (m.Success)
				{
					var restOfQuerySource = source.Substring(m.Index);
					m = Regex.Match(restOfQuerySource, "\\(");
					var pattern_whereText = "\\)\\s*,";
					var m2 = Regex.Match(restOfQuerySource, pattern_whereText);
					if (m2.Success && m2.Index > m.Index)
					{
						retVal = restOfQuerySource.Substring(m.Index + 1, m2.Index - m.Index - 1);
						//search for "in {" and replace it with " IN ("
						pattern_where = "in\\s*\\{";
						var m3 = Regex.Match(retVal, pattern_where, RegexOptions.IgnoreCase);
						if (m3.Success)
						{
							// Every "}" after the first "in {" becomes ")". Each such swap keeps
							// the length, so positions found in translated still line up in
							// retVal.
							var translated = Regex.Replace(retVal, "in\\s*\\{", "IN (", RegexOptions.IgnoreCase);
							var mTemp = Regex.Matches(translated, "\\}");
							if (mTemp.Count > 0)
							{
								retVal = translated;
								foreach (Match m1 in mTemp)
								{
									if (m1.Success && m1.Index > m3.Index)
									{
										retVal = retVal.Substring(0, m1.Index) + ")" + translated.Substring(m1.Index + 1);
									}
								}
							}
						}

						retVal = EnsureVQLNotation(retVal);

					}
				}
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex);
			}
			return retVal;
		}

		/// <summary>
		/// Runs the SQL on the local database and wraps the rows as
		/// {"success":true,"record_count":N,"&lt;object&gt;":[rows]}. Attachment references are
		/// replaced by file content, and the id column is dropped again when only attachments
		/// needed it. A null result or any exception becomes error 1000 with the request text and,
		/// for exceptions, the message.
		/// </summary>
		private async Task<QueryRecordResult> queryRecordFromLocalDB(string queryString, string objectName, string apiRequest, bool removeIdField, List<FieldInfo> attachFields)
		{
			var resultsForCallback = new QueryRecordResult();
			try
			{
				queryString = ClmApiDataServiceShared.EnsureSQLNotation(queryString);

				var result = _dataBaseService.QueryAsDict(_dataBaseService.MainDbConn, queryString);
				if (result == null)
				{
					resultsForCallback.Success = false;
					resultsForCallback.ErrorCode = 1000;
					resultsForCallback.ErrorArgs = new string[] { apiRequest, string.Empty };
					return resultsForCallback;
				}

				if (attachFields.Any())
				{
					// Only rows with an id and a non-empty attachment value are resolved. All of
					// them are validated in one call with the sets of ids, field names and values
					// before any content is fetched, so one failing file fails the whole query.
					var populatedAttachFlds = new List<(string Id, string FieldName, Dictionary<string, string> Record)>();
					foreach (var record in result)
					{
						if (record.TryGetValue(_getSessionIdResponseParamName, out var id))
						{
							foreach (var attachField in attachFields)
							{
								if (record.TryGetValue(attachField.Name, out var attachValue) && attachValue.IsSomething())
								{
									populatedAttachFlds.Add((id, attachField.Name, record));
								}
							}
						}
					}
					if (populatedAttachFlds.Count > 0)
					{
						var ids = new HashSet<string>(populatedAttachFlds.Select(x => x.Id));
						var fieldNames = new HashSet<string>(populatedAttachFlds.Select(x => x.FieldName));
						var fieldValues = new HashSet<string>(populatedAttachFlds.Select(x => x.Record[x.FieldName]));
						var attachmentFieldValidationResult = await _vaultDataLocalService.ValidateAttachmentFields(objectName, ids, fieldNames, fieldValues);
						var validationError = CheckAttachmentFieldValidationResult(apiRequest, attachmentFieldValidationResult);
						if (validationError != null)
						{
							return validationError;
						}
						foreach (var popField in populatedAttachFlds)
						{
							var attachmentValue = await _vaultDataLocalService.GetAttachmentFieldValue(objectName, popField.Id, popField.FieldName, popField.Record[popField.FieldName]);
							// The content replaces the reference inside the row itself, so the
							// rows serialised below carry the content.
							popField.Record[popField.FieldName] = attachmentValue.Value<string>();
						}
					}
				}

				if (removeIdField)
				{
					foreach (var record in result)
					{
						record.Remove(_getSessionIdResponseParamName);
					}
				}

				// NullValueHandling.Ignore leaves null columns out of each row object.
				var jsonString = JsonConvert.SerializeObject(result, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore});
				var resultsFinalString = string.Empty;
				if (!string.IsNullOrEmpty(jsonString))
					resultsFinalString = $"{{\"success\":true,\"record_count\":{result.Count},\"{objectName}\":{jsonString}}}";

				if (!string.IsNullOrEmpty(resultsFinalString))
				{
					resultsForCallback.Success = true;
					resultsForCallback.Result = resultsFinalString;
					resultsForCallback.NumRecords = result.Count;
					return resultsForCallback;
				}
				else
				{
					resultsForCallback.Success = false;
					resultsForCallback.ErrorCode = 1000;
					resultsForCallback.ErrorArgs = new string[] { apiRequest, string.Empty };
					return resultsForCallback;
				}
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex);
				resultsForCallback.Success = false;
				resultsForCallback.ErrorCode = 1000;
				resultsForCallback.ErrorArgs = new string[] { apiRequest, ex.Message };
				return resultsForCallback;
			}
		}

		/// <summary>
		/// Maps a validation outcome to a failed QueryRecordResult whose arguments are the request
		/// and a detail: OverMaxSize gives 1062, WrongFileType 1061, and MissingData or Exception
		/// 1031. Any other outcome returns null, meaning the caller may continue.
		/// </summary>
		private QueryRecordResult CheckAttachmentFieldValidationResult(string apiRequest, (AttachmentFieldValidationResult, string) attachmentFieldValidationResult)
		{
			switch (attachmentFieldValidationResult.Item1)
			{
				case AttachmentFieldValidationResult.OverMaxSize:
					return new QueryRecordResult(false, 1062, new string[] { apiRequest, attachmentFieldValidationResult.Item2 });
				case AttachmentFieldValidationResult.WrongFileType:
					return new QueryRecordResult(false, 1061, new string[] { apiRequest, attachmentFieldValidationResult.Item2 });
				case AttachmentFieldValidationResult.MissingData:
				case AttachmentFieldValidationResult.Exception:
					return new QueryRecordResult(false, 1031, new string[] { apiRequest, string.Empty }); //file for attachment field cannot be downloaded due to restrictions
				default:
					return null;
			}
		}

		/// <summary>
		/// Rewrites legacy where syntax: " IsActive == YES" becomes " status__v='active__v'", " in
		/// (" becomes " CONTAINS (", " IdNumber" becomes " id ", and all double quotes become
		/// single quotes. Each pattern needs a leading space, so a term at the very start is left
		/// as is. "WHERE IdNumber = \"a1\"" becomes "WHERE id = 'a1'". On an exception the partly
		/// rewritten text is returned.
		/// </summary>
		private string EnsureVQLNotation(string query)
		{
			string retVal = query;
			try
			{
				// ensure various thing are replaced
				Match m0 = Regex.Match(retVal, " IsActive\\s*==\\s*YES\\s*", RegexOptions.IgnoreCase);
				if (m0.Success)
				{
					retVal = Regex.Replace(retVal, " IsActive\\s*==\\s*YES\\s*", " status__v='active__v'", RegexOptions.IgnoreCase);
				}
				Match m = Regex.Match(retVal, " in\\s*\\(", RegexOptions.IgnoreCase);
				if (m.Success)
				{
					retVal = Regex.Replace(retVal, " in\\s*\\(", " CONTAINS (", RegexOptions.IgnoreCase);
				}
				Match m2 = Regex.Match(retVal, " IdNumber\\s*", RegexOptions.IgnoreCase);
				if (m2.Success)
				{
					retVal = Regex.Replace(retVal, " IdNumber\\s*", " id ", RegexOptions.IgnoreCase);
				}
				retVal = retVal.Replace('\"', '\'');
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex);
			}
			return retVal;
		}

		/// <summary>
		/// Runs a query through _vaultDataLocalService and builds the same
		/// success/record_count/object JSON as the local path. "attributes" properties are
		/// stripped, and so is the id when removeIdField is set. Date and datetime values of the
		/// given fields are reformatted with the invariant culture. Attachment values are validated
		/// and replaced with their content, and missing content gives 1031.
		/// </summary>
		private async Task<QueryRecordResult> queryRecordFromVault(string qry, string objectName, List<FieldInfo> fields, string apiRequest, bool removeIdField)
		{
			var resultsForCallback = new QueryRecordResult();
			try
			{
				var result = await _vaultDataLocalService.QueryAsync(qry);

				if (result == null || result.Records == null)
				{
					resultsForCallback.Success = false;
					resultsForCallback.ErrorCode = 1000;
					resultsForCallback.ErrorArgs = new string[] { apiRequest, string.Empty };
					return resultsForCallback;
				}

				var attributesToRemove = new List<JProperty>();
				var populatedAttachement = new Dictionary<string, List<JProperty>>();
				// Need to remove "attributes"
				foreach (var record in result.Records)
				{
					if (record.HasValues)
					{
						if (record.Children().Any())
						{
							var kv = record.Children().OfType<JProperty>().ToList();
							// The id is read before any property is removed, so attachment lookup
							// still has it when the id is stripped from the output.
							var id = kv.FirstOrDefault(x => x.Name == _getSessionIdResponseParamName)?.Value.ToString();
							foreach (var property in kv)
							{
								if (property.Name.Equals("attributes", StringComparison.CurrentCultureIgnoreCase))
									attributesToRemove.Add(property);
								else if (removeIdField && property.Name == _getSessionIdResponseParamName)
									attributesToRemove.Add(property);
								else
								{
									var field = fields.FirstOrDefault(f => f.Name.Equals(property.Name, StringComparison.CurrentCultureIgnoreCase))?.Field;
									if (field != null)
									{
										if (field.Type == FieldType.DateTime || field.Type == FieldType.Date)
										{
											if (property.Value.ToString() == string.Empty)
											{
												property.Value = string.Empty;
											}

											DateTime datetime;
											DateTime.TryParse(property.Value.ToString(), out datetime);

											string localizedDateString = null;
											if (field.Type == FieldType.DateTime)
											{
												localizedDateString = LocalizationHelper.DatetimeToString(datetime, System.Globalization.CultureInfo.InvariantCulture, true);

											}
											else
											{
												localizedDateString = LocalizationHelper.DateToString(datetime, System.Globalization.CultureInfo.InvariantCulture);
											}
											if (!string.IsNullOrEmpty(localizedDateString))
											{
												property.Value = localizedDateString;
											}
										}
										else if (field.Type == FieldType.Attachment && property.Value != null && property.Value.ToString().IsSomething() && id.IsSomething())
										{
											if (!populatedAttachement.TryGetValue(id, out var properties))
											{
												properties = new List<JProperty>();
												populatedAttachement[id] = properties;
											}
											properties.Add(property);
										}
									}
								}
							}
						}
					}
				}

				// Attachments are grouped by record id, and validation receives the union of ids,
				// field names and values across all records.
				if (populatedAttachement.Any())
				{
					var ids = new HashSet<string>(populatedAttachement.Keys);
					var fieldNames = new HashSet<string>();
					var fieldValues = new HashSet<string>();
					foreach (var key in populatedAttachement.Keys)
					{
						fieldNames.UnionWith(populatedAttachement[key].Select(x=>x.Name));
						fieldValues.UnionWith(populatedAttachement[key].Select(x => x.Value.ToString()));
					}
					var attachmentFieldValidationResult = await _vaultDataLocalService.ValidateAttachmentFields(objectName, ids, fieldNames, fieldValues);
					var validationError = CheckAttachmentFieldValidationResult(apiRequest, attachmentFieldValidationResult);
					if (validationError != null)
					{
						return validationError;
					}

					foreach (var populatedAttachementKey in populatedAttachement.Keys)
					{
						foreach (var prop in populatedAttachement[populatedAttachementKey])
						{
							var newValue = await _vaultDataLocalService.GetAttachmentFieldValue(objectName, populatedAttachementKey, prop.Name, prop.Value.ToString());
							if (newValue == null)
							{
								resultsForCallback.Success = false;
								resultsForCallback.ErrorCode = 1031;
								resultsForCallback.ErrorArgs = new string[] { $"{objectName}:{populatedAttachementKey} - {prop.Name}", string.Empty };
								return resultsForCallback;
							}
							prop.Value = newValue;
						}
					}
				}

				for (var i = 0; i < attributesToRemove.Count; i++)
				{
					attributesToRemove[i].Remove();
				}

				var jsonString = JsonConvert.SerializeObject(result.Records);
				string resultsFinalString = null;
				if (!string.IsNullOrEmpty(jsonString))
				{
					resultsFinalString = string.Format("\"success\":true,\"record_count\":{0},\"{1}\":{2}", result.Records.Count, objectName, jsonString);
					resultsFinalString = "{" + resultsFinalString + "}";
				}

				if (!string.IsNullOrEmpty(resultsFinalString))
				{
					resultsForCallback.Success = true;
					resultsForCallback.Result = resultsFinalString;
					resultsForCallback.NumRecords = result.Records.Count;
					// Return data received from vault
					return resultsForCallback;
				}
				else
				{
					resultsForCallback.Success = false;
					resultsForCallback.ErrorCode = 1000;
					resultsForCallback.ErrorArgs = new string[] { apiRequest, string.Empty };
					return resultsForCallback;
				}
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex);
				resultsForCallback.Success = false;
				resultsForCallback.ErrorCode = 1000;
				resultsForCallback.ErrorArgs = new string[] { apiRequest, ex.Message };
				return resultsForCallback;
			}
		}

		/// <summary>
		/// Stops the shared stopwatch and uploads the request, SQL, elapsed milliseconds, record
		/// count and attachment field names (null when there are none). Does nothing unless the
		/// stopwatch is running. The null-conditional call skips the upload when the short
		/// constructor left the service unset.
		/// </summary>
		private void LogQueryRecordExecutionTime(string request, string query, int numOfRecords, List<FieldInfo> attachFields)
		{
			if (_stopwatch != null && _stopwatch.IsRunning)
			{
				_stopwatch.Stop();

				_engageLogUploadService?.UploadLog(EngageLogMessageType.QueryRecordRunTime, request, query, $"{_stopwatch.ElapsedMilliseconds}", $"{numOfRecords}",
					attachFields.Count > 0 ? string.Join(',', attachFields.Select(x => x.Name)) : null);
			}
		}

		/// <summary>
		/// Makes sure the stopwatch exists and is running before a timed query; a running one is
		/// restarted from zero.
		/// </summary>
		private void StartTheCounter()
		{
			if (_stopwatch == null)
			{
				_stopwatch = new Stopwatch();
			}

			if (_stopwatch.IsRunning)
			{
				_stopwatch.Restart();
			}
			else
			{
				_stopwatch.Start();
			}
		}

		/// <summary>
		/// Public form used by SaveObjectParams, which has no call report id of its own.
		/// </summary>
		public async Task<string> GetCurrentObjectId(string objectName, string objNameBeforeDocModelConversion)
		{
			return await getCurrentObjectId(objectName, objNameBeforeDocModelConversion, _dataUtils.GetCallReportId());
		}

		/// <summary>
		/// Finds the record a request means when it names an object but gives no id. Call-related
		/// objects come from the call record, and call2__v is the call id itself. Presentations and
		/// key messages come from the current presentation and key message, and user__sys from the
		/// session's user id. With the document model, "documents" is resolved by the name the page
		/// used before conversion. Other objects give null, as does "documents" when the document
		/// model is off.
		/// </summary>
		protected async Task<string> getCurrentObjectId(string objName, string objNameBeforeDocModelConversion, string callReportId)
		{
			if (objName == "address__v")
			{
				return await getCallAddressId(callReportId);
			}
			else if (objName == "call2__v")
			{
				return callReportId;
			}
			else if (objName == "account__v")
			{
				// Check if the calls current account value is known
				return await getCallAccountId(callReportId);
			}
			else if (objName == "call_objective__v")
			{
				return await getCallObjective(callReportId, _dataUtils.GetCurrentPresentation().Id);
			}
			else if (objName == "clm_presentation__v")
			{
				return _dataUtils.GetCurrentPresentation()?.Id;
			}
			else if (objName == "key_message__v")
			{
				return _dataUtils.GetCurrentKeyMessage()?.KeyMessageId;
			}
			else if (objName == "documents" && IsClmDocModelEnabled)
			{
				switch (objNameBeforeDocModelConversion)
				{
					case _presentationKeyword:
					case _presentationBinderKeyword:
					case "clm_presentation__v":
						return _dataUtils.GetCurrentPresentation()?.Id;
					case _keyMessageKeyword:
					case _slideDocumentKeyword:
					case "key_message__v":
						return _dataUtils.GetCurrentKeyMessage()?.KeyMessageId;
				}
			}
			else if (objName == "tsf__v")
			{
				return await getCallTsf(callReportId);
			}
			else if (objName == "user__sys")
			{
				// Returns an empty string, not null, when no session context or user id is
				// available.
				return CommonServiceLocator.ServiceLocator.Current.GetInstance<SessionContextProvider>()?.AuthContext?.VaultUserId ?? string.Empty;
			}
			return null;
		}

		/// <summary>
		/// Reads account__v from the cached call2__v record. Returns null when the call or the
		/// field is missing.
		/// </summary>
		private async Task<string> getCallAccountId(string callReportId)
		{
			var record = await _vaultDataLocalService.QueryAsyncCached(new List<string>() { "account__v" }, "call2__v", callReportId, _getSessionIdResponseParamName);
			return record?["account__v"]?.ToString();
		}
		private async Task<string> getCallAddressId(string callReportId)
		{
			var record = await _vaultDataLocalService.QueryAsyncCached(new List<string>() { "parent_address__v" }, "call2__v", callReportId, _getSessionIdResponseParamName);
			return record?["parent_address__v"]?.ToString();
		}

		/// <summary>
		/// Returns one entry per requested field, with null values when the query returned nothing.
		/// Null or empty fieldNames return null.
		/// </summary>
		private async Task<Dictionary<string, object>> getCallFieldValues(List<string> fieldNames, string callReportId)
		{
			if (fieldNames == null || fieldNames.Count == 0)
				return null;
			var queryResult = await _vaultDataLocalService.QueryAsyncCached(fieldNames, "call2__v", callReportId, _getSessionIdResponseParamName);
			var result = new Dictionary<string, object>();
			foreach(var fieldName in fieldNames)
				result.Add(fieldName, queryResult?[fieldName]);
			return result;
		}

		/// <summary>
		/// The objective is the first call_objective__v row linked to both the call and the
		/// presentation. Missing ids, no rows or an exception give null.
		/// </summary>
		private async Task<string> getCallObjective(string callReportId, string presId)
		{
			try
			{
				if (string.IsNullOrEmpty(callReportId) || string.IsNullOrEmpty(presId))
				{
					return null;
				}

				var query = $"SELECT {_getSessionIdResponseParamName} FROM {"call_objective__v"} WHERE {"call2__v"}='{callReportId}' AND {"clm_presentation__v"}='{presId}'";
				var queryResult = await _vaultDataLocalService.QueryAsync(query);
				if (queryResult != null)
				{
					return queryResult.Records?.FirstOrDefault()?.Value<JValue>(_getSessionIdResponseParamName)?.ToString();
				}
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex);
			}
			return null;
		}
		/// <summary>
		/// A TSF is resolved only when the call has an address, an account and a territory. The
		/// first tsf__v row whose account__v and address__v match and whose territory_name__v
		/// equals the call's territory__v value is used.
		/// </summary>
		private async Task<string> getCallTsf(string callReportId)
		{
			try
			{
				// Get the current information for the call
				var foundAddress = await getCallFieldValues(new List<string> { "parent_address__v", "account__v", "territory__v" }, callReportId);
				var adr = foundAddress?["parent_address__v"]?.ToString();
				var acc = foundAddress?["account__v"]?.ToString();
				var ter = foundAddress?["territory__v"]?.ToString();

				if (string.IsNullOrEmpty(adr) || string.IsNullOrEmpty(acc) || string.IsNullOrEmpty(ter))
				{
					return null;
				}

				// If all of these are available, then query for a matching tsf
				var query = $"SELECT {_getSessionIdResponseParamName}, {"territory__v"} FROM {"tsf__v"} WHERE {"account__v"}='{acc}' AND {"address__v"}='{adr}' AND {"territory_name__v"}='{ter}'";
				var queryResult = await _vaultDataLocalService.QueryAsync(query);
				return queryResult?.Records?.FirstOrDefault()?.Value<JValue>(_getSessionIdResponseParamName)?.Value.ToString();
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex);
			}
			return null;
		}

		//
		// Object/Method to parse the strings and extract data
		//
		protected async Task<SaveObjectParams> parseSaveObjectRequest(string request, string callBack)
		{
			// Parses saveObjectV2 into SaveObjectParams, translates it and applies the document
			// model create rules.
			// "prefix:saveObjectV2(Obj),updateCurrentRecord(),value({...}),callback(...)" yields
			// UpdateCurrent. "prefix:saveObjectV2(Obj),value({...}),callback(...)" yields Create,
			// or Update when the values carry id or IdNumber. value({"IdNumber":"A1","Name":"x"})
			// gives ObjectId "A1", Values {Name:"x"} and Update.
			SaveObjectParams result = null;
			try
			{
				if (string.IsNullOrEmpty(request))
				{
					runErrorCallBack(callBack, 0); // Probably Null argument exception
					return null;
				}

				// The value group is lazy and ends at the first ")" followed by ",callback", so
				// JSON containing parentheses still parses unless it contains that exact sequence.
				// A JSON error is only logged; the params then hold no values, which saveObjectV2
				// reports as error 2.
				var patternSaveObjectWithTwoParams = $"{CallPrefixRegex}\\s*:\\s*{_saveObjectV2FunctionName}\\s*\\(\\s*(.*?)\\s*\\)\\s*,{_saveObjectUpdateCurrentRecordParamName}\\s*\\(\\s*\\)\\s*,\\s*{_saveObjectValueParamName}\\s*\\((.*?)\\s*\\)\\s*,callback";
				var patternSaveObjectWithOneParams = $"{CallPrefixRegex}\\s*:\\s*{_saveObjectV2FunctionName}\\s*\\(\\s*(.*?)\\s*\\)\\s*,{_saveObjectValueParamName}\\s*\\((.*?)\\s*\\)\\s*,\\s*callback";

				var match = Regex.Matches(request, patternSaveObjectWithTwoParams, RegexOptions.IgnoreCase);
				if (match.Count == 1)
				{
					if (match.Count == 1 && match[0].Groups.Count == 3)
					{
						Dictionary<string, object> val = null;
						try
						{
							val = JsonConvert.DeserializeObject<Dictionary<string, object>>(match[0].Groups[2].Value.Trim());
						}
						catch (Exception ex)
						{
							Logger.WriteException(ex);
						}
						result = new SaveObjectParams(this, callBack, match[0].Groups[1].Value.Trim(), val, SaveObjectParams.SaveObjectType.UpdateCurrent);
					}
				}
				else
				{
					match = Regex.Matches(request, patternSaveObjectWithOneParams, RegexOptions.IgnoreCase);
					if (match.Count == 1 && match[0].Groups.Count == 3)
					{
						Dictionary<string, object> val = null;
						try
						{
							val = JsonConvert.DeserializeObject<Dictionary<string, object>>(match[0].Groups[2].Value.Trim());
						}
						catch (Exception ex)
						{
							Logger.WriteException(ex);
						}
						result = new SaveObjectParams(this, callBack, match[0].Groups[1].Value.Trim(), val);
					}
				}

				if (result == null)
				{
					runErrorCallBack(callBack, 0);
					return null;
				}
				// clm_presentation__v and key_message__v are part of both CRM object model and Document model, query each translatable separately
				//  * CRM queries for clm_presentation__v and key_message__v contain CRM-only objects 
				//  * Document Model queries for clm_presentation__v are type='presentation__v', and key_message__v are type='slide__v'
				else if (result != null && !string.IsNullOrWhiteSpace(result.Object) && result.Values != null && result.Values.Count > 0)
				{
					// Translation runs only when there is an object and at least one value.
					// Otherwise the result is returned untranslated and saveObjectV2 reports the
					// missing part.
					switch (ValidateOriginalObjectName(result.Object))
					{
						case ObjectNameValidity.Invalid_Empty:
							runErrorCallBack(callBack, 1202, new string[] { request });
							result.WasErrorHandled = true;
							return null;
						case ObjectNameValidity.Invalid_DocModelEnabled_TargetPlatformNotVault:
							runErrorCallBack(callBack, 1102, new string[] { request });
							result.WasErrorHandled = true;
							return null;
						default:
							// Ccm translation runs before document model translation. Either step
							// may already have replied with an error, which WasErrorHandled
							// signals.
							if (IsLegacyCRMContent)
							{
								await result.CcmTranslate();
							}
							if (result.WasErrorHandled)
								return result;
							if (IsClmDocModelEnabled)
							{
								await result.ClmDocModelTranslate();
								if (result.WasErrorHandled)
								{
									return result;
								}

								//we only want to save for presentation and slide types, not admin documents or sentence datapoints
								if (result.SaveType == SaveObjectParams.SaveObjectType.Create &&
									ObjectKeywordToObjectName(result.Object) == "documents")
								{
									// A create that began as clm_presentation__v becomes a
									// presentation document, with defaults for type__v and
									// lifecycle__v unless the page set them. Any other document
									// create, such as one from key_message__v without type__v
									// "presentation__v", is refused with error 0.
									if (result.ObjectBeforeDocModelConvertion == "clm_presentation__v") //clm_presentation__v -> presentation__v
									{
										if (!result.Values.ContainsKey("type__v"))
											result.Values.Add("type__v", "presentation__v");

										if (!result.Values.ContainsKey("lifecycle__v"))
											result.Values.Add("lifecycle__v", "crm_content_lifecycle__v");
									}

									if (result.Values.TryGetValue("type__v", out object fieldValueObj)
										&& fieldValueObj is string fieldValuePicklist
										&& fieldValuePicklist == "presentation__v")
									{
										break;
									}
									runErrorCallBack(callBack, 0);
									result.WasErrorHandled = true;
									return null;
								}
							}
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex);
			}
			return result;
		}

		protected GetDataForObjectParams parseGetDataForObjectRequest(string request, string callBack)
		{
			GetDataForObjectParams result = null;
			try
			{
				if (string.IsNullOrEmpty(request))
				{
					return null;
				}

				// Exactly one ",objId(" selects the four-part form
				// "getDataForObjectV2(Obj),objId(Id),fieldname(F)"; zero or several select the
				// three-part form without an id.
				// "tortenex:getDataForObjectV2(Account),objId(A1),fieldname(Name),callback(cb)"
				// gives Object "Account", ObjectId "A1" and FieldName "Name". Each group stops at
				// the first ")", so values cannot contain one.
				var patternGetDataForObjectHasObjId = $"\\,\\s*objId\\s*\\(";
				var patternGetDataForObject_4params = $"{CallPrefixRegex}\\s*:\\s*{_getDataForObjectV2FunctionName}\\s*\\(\\s*(.*?)\\s*\\)\\s*\\,\\s*{_getDataForObjectObjIdParamName}\\s*\\((.*?)\\)\\s*\\,\\s*{_getDataForObjectFieldNameParamName}\\s*\\((.*?)\\)";
				var patternGetDataForObject_3params = $"{CallPrefixRegex}\\s*:\\s*{_getDataForObjectV2FunctionName}\\s*\\(\\s*(.*?)\\s*\\)\\s*\\,\\s*{_getDataForObjectFieldNameParamName}\\s*\\((.*?)\\)";

				var match = Regex.Matches(request, patternGetDataForObjectHasObjId, RegexOptions.IgnoreCase);
				if (match.Count == 1)
				{
					// getDataForObject has objId parameter
					match = Regex.Matches(request, patternGetDataForObject_4params, RegexOptions.IgnoreCase);
					if (match.Count == 1 && match[0].Groups.Count == 4)
					{
						result = new GetDataForObjectParams(this, callBack)
						{
							Object = match[0].Groups[1].Value.Trim(),
							ObjectId = match[0].Groups[2].Value.Trim(),
							FieldName = match[0].Groups[3].Value.Trim()
						};
					}
				}
				else
				{
					// not objId, preview mode getDataForObject
					match = Regex.Matches(request, patternGetDataForObject_3params, RegexOptions.IgnoreCase);
					if (match.Count == 1 && match[0].Groups.Count == 3)
					{
						result = new GetDataForObjectParams(this, callBack)
						{
							Object = match[0].Groups[1].Value.Trim(),
							FieldName = match[0].Groups[2].Value.Trim()
						};
					}
				}

				if (result != null)
				{
					switch (ValidateOriginalObjectName(result.Object))
					{
						case ObjectNameValidity.Invalid_Empty:
							runErrorCallBack(callBack, 1102, new string[] { request });
							result.WasErrorHandled = true;
							return null;
						case ObjectNameValidity.Invalid_DocModelEnabled_TargetPlatformNotVault:
							runErrorCallBack(callBack, 1102, new string[] { request });
							result.WasErrorHandled = true;
							return null;
						default:
							// For legacy content the keyword is mapped and Ccm-translated, and the
							// field is translated against the translated object; the originals are
							// kept for the reply. Document model translation then runs
							// synchronously.
							if (IsLegacyCRMContent)
							{
								result.ObjectBeforeCcmConvertion = result.Object;
								result.Object = _ccmTranslator.ObjectToVault(ObjectKeywordToObjectName(result.Object));
								result.FieldNameBeforeCcmConvertion = result.FieldName;
								result.FieldName = _ccmTranslator.FieldToVault(result.Object, result.FieldName);
							}
							if (IsClmDocModelEnabled)
							{
								result.ClmDocModelTranslate();
							}
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex);
			}
			return result;
		}

		protected async Task<QueryRecordParams> parseQueryRecordRequest(string request, string callBack)
		{
			QueryRecordParams result = null;
			try
			{
				if (string.IsNullOrEmpty(request))
				{
					return null;
				}

				// Requires exactly one "queryObject(Obj),fields(a,b)" part. The optional parts are
				// found separately: where(...) only when a comma follows it, and sort(...) and
				// limit(...) up to their first ")". Example:
				// "tortenex:queryObject(Account),fields(name__v,id),where(WHERE name__v =
				// 'A'),sort(["name__v,ASC"]),limit(10),callback(cb)".
				var patterQueryObjectTemplate = $"{CallPrefixRegex}\\s*:\\s*{_queryObjectFunctionName}" +
					$"\\s*\\(\\s*(.*?)\\s*\\)\\s*\\,\\s*{QR_FIELDS}\\s*\\((.*?)\\)";
				var patternQueryObjectWhereClause = "\\,\\s*where\\s*\\((.*?)\\)\\,";
				var patternQueryObjectSortClause = "\\,\\s*sort\\s*\\((.*?)\\)";
				var patternQueryObjectLimitClause = "\\,\\s*limit\\s*\\((.*?)\\)";

				var match = Regex.Matches(request, patterQueryObjectTemplate, RegexOptions.IgnoreCase);
				if (match.Count == 1 && match[0].Groups.Count == 3)
				{
					result = new QueryRecordParams(this, callBack) { Object = match[0].Groups[1].Value.Trim() };
					result.SetFieldNames(match[0].Groups[2].Value.Trim());

					match = Regex.Matches(request, patternQueryObjectWhereClause, RegexOptions.IgnoreCase);
					if (match.Count == 1 && match[0].Groups.Count == 2)
					{
						// The where match only gates this call. ParseWhereClause scans the whole
						// request again and applies the in{}, IsActive and IdNumber rewrites.
						result.WhereString = ParseWhereClause(request);
					}

					match = Regex.Matches(request, patternQueryObjectSortClause, RegexOptions.IgnoreCase);
					if (match.Count == 1 && match[0].Groups.Count == 2)
					{
						var sortString = match[0].Groups[1].Value.Trim();
						// A sort that is neither a JSON list of "field,order" strings nor a single
						// such pair gives error 1042 at parse time.
						if (!result.SetSortFields(sortString))
						{
							result.WasErrorHandled = true;
							runErrorCallBack(callBack, 1042, new string[] { sortString });
							return result;
						}
					}

					match = Regex.Matches(request, patternQueryObjectLimitClause, RegexOptions.IgnoreCase);
					if (match.Count == 1 && match[0].Groups.Count == 2)
					{
						result.LimitString = match[0].Groups[1].Value.Trim();
					}
				}

				if (result != null)
				{
					// add check in queryObject() for where clause translation cases
					if (!IsValidQueryOperator(result.WhereString))
					{
						// This checks the clause before translation, and queryRecord checks it
						// again afterwards. A null WhereString passes.
						result.WasErrorHandled = true;
						runErrorCallBack(callBack, 1030, new string[] { result.WhereString });
						return result;
					}

					switch (ValidateOriginalObjectName(result.Object))
					{
						case ObjectNameValidity.Invalid_Empty:
							runErrorCallBack(callBack, 1002, new string[] { request });
							result.WasErrorHandled = true;
							return null;
						case ObjectNameValidity.Invalid_DocModelEnabled_TargetPlatformNotVault:
							runErrorCallBack(callBack, 1102, new string[] { request });
							result.WasErrorHandled = true;
							return null;
						default:
							// Ccm runs first, then the document model. Either may reply and set
							// WasErrorHandled, in which case the result is returned for
							// queryRecord to stop on.
							if (IsLegacyCRMContent)
							{
								await result.CcmTranslate();
							}
							if (result.WasErrorHandled)
								return result;
							if (IsClmDocModelEnabled)
							{
								await result.ClmDocModelTranslate();
								if (result.WasErrorHandled)
									return result;
							}
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex);
			}
			return result;
		}

		protected bool isDataFunction(string request)
		{
			if (string.IsNullOrEmpty(request)) return false;
			return Regex.IsMatch(request, $"{CallPrefixRegex}\\s*:\\s*(" + string.Join("|", _dataFunctions) + ")", RegexOptions.IgnoreCase);
		}

		/// <summary>
		/// Each name must be followed by "(", so no name matches another and the order of checks
		/// does not matter.
		/// </summary>
		protected DataFunctionType? getDataFunctionType(string request)
		{
			if (string.IsNullOrEmpty(request)) return null;
			string pattern = CallPrefixRegex + "\\s*:\\s*{0}\\s*\\(";
			if (Regex.IsMatch(request, string.Format(pattern, _getSessionFunctionName), RegexOptions.IgnoreCase))
				return DataFunctionType.getSession;
			if (Regex.IsMatch(request, string.Format(pattern, _getDataForObjectV2FunctionName), RegexOptions.IgnoreCase))
				return DataFunctionType.getDataForObjectV2;
			if (Regex.IsMatch(request, string.Format(pattern, _saveObjectV2FunctionName), RegexOptions.IgnoreCase))
				return DataFunctionType.saveObjectV2;
			if (Regex.IsMatch(request, string.Format(pattern, _queryObjectFunctionName), RegexOptions.IgnoreCase))
				return DataFunctionType.queryObject;
			return null;
		}

		/// <summary>
		/// Preview mode means there is no current call report id.
		/// </summary>
		private bool isPreviewMode()
		{
			return string.IsNullOrEmpty(_dataUtils.GetCallReportId());
		}

		private bool isSfdcSessionInfoPopulated()
		{
			return !string.IsNullOrEmpty(_dataUtils.GetSessionId()) && !string.IsNullOrEmpty(_dataUtils.GetServerUrl());
		}

		/// <summary>
		/// Keywords are mapped first, so "Presentation" and "KeyMessage" count as preview objects
		/// just like clm_presentation__v and key_message__v.
		/// </summary>
		private bool isValidPreviewModeObject(string objName)
		{
			if (string.IsNullOrEmpty(objName)) return false;
			return _validPreviewModeGetDataObjects.Contains(ObjectKeywordToObjectName(objName));
		}

		public bool IsClmDocModelEnabled => ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled();

		// CRM object label name map in JS
		internal static string ObjectKeywordToObjectName(string objName)
		{
			// Only exact, case-sensitive keyword matches are mapped; anything else, including API
			// names, is returned unchanged. "PresentationBinder" and "SlideDocument" both map to
			// "documents", and null or empty input is returned as is.
			if (string.IsNullOrEmpty(objName)) return objName;
			switch (objName)
			{
				case _accountKeyword:
					return "account__v";
				case _addressKeyword:
					return "address__v";
				case _callKeyword:
					return "call2__v";
				case _tsfKeyword:
					return "tsf__v";
				case _userKeyword:
					return "user__sys";
				case _presentationKeyword:
					return "clm_presentation__v";
				case _keyMessageKeyword:
					return "key_message__v";
				case _presentationBinderKeyword:
				case _slideDocumentKeyword:
					return "documents";
				case _callObjectiveKeyword:
					return "call_objective__v";
				case _accPlanKeyword:
					return "account_plan__v";
				case _htmlReportKeyword:
					return "html_report__v";
				case _ordersKeyword:
					return "order__v";
				case _invMonKeyword:
					return "inventory_monitoring__v";
				default:
					return objName;
			}
		}

		/// <summary>
		/// For objects the document model supports only through custom fields, translation is
		/// skipped unless some requested field translates to a different name. A null field list
		/// also skips.
		/// </summary>
		private static bool SkipCustomOnlyObjectWithoutTranslatableField(string docModelObjectName, IEnumerable<string> requestedFields)
		{
			var translator = ServiceLocator.Current.GetInstance<IClmDocModelTranslator>();
			if (!translator.IsSupportedViaCustomFieldOnly(docModelObjectName))
				return false;

			return requestedFields == null || !requestedFields.Any(fieldName =>
				!string.IsNullOrEmpty(fieldName) && !string.Equals(translator.FieldToDocModel(docModelObjectName, fieldName), fieldName, StringComparison.Ordinal));
		}

		/// <summary>
		/// Without session info the keyword-mapped name is returned unchecked. Otherwise it must
		/// appear, ignoring case, in the cached object names, and that list's spelling is returned,
		/// or null when it is absent or the list is null.
		/// </summary>
		private async Task<string> getSfdcFormattedObjectName(string objName)
		{
			var formattedObjName = ObjectKeywordToObjectName(objName);
			if (!isSfdcSessionInfoPopulated())
			{
				return formattedObjName;
			}

			var allObjs = await GetAllObjectNames();
			if (allObjs != null)
			{
				return allObjs.Find(x => string.Compare(x, formattedObjName, StringComparison.OrdinalIgnoreCase) == 0);
			}
			return null;
		}

		private async Task<List<string>> GetAllObjectNames()
		{
			return await _vaultMetadataLocalService.GetObjectNamesAsyncCached();
		}

		/// <summary>
		/// Asks the data service, not the local database, whether the id exists; quotes in objId
		/// are doubled. Any non-empty result counts as existing.
		/// </summary>
		private async Task<bool> isObjectExisting(string sfdcObjName, string objId)
		{
			var queryResult = await _vaultDataLocalService.QueryAsync($"SELECT {_getSessionIdResponseParamName} FROM {sfdcObjName} WHERE {_getSessionIdResponseParamName}='{objId?.Replace("'", "''")}'");
			return queryResult != null && queryResult.Records != null && queryResult.Records.Count != 0;
		}

		private async Task<bool> isFieldUpdateable(string fieldName, string objName)
		{
			if (string.IsNullOrEmpty(fieldName) || string.IsNullOrEmpty(objName))
			{
				return false;
			}

			var field = await GetField(objName, fieldName);
			return field != null && field.IsSuccess && field.Editable;
		}

		/// <summary>
		/// Both names are required, and the field must be described and Creatable. Each call does a
		/// new metadata lookup through GetField.
		/// </summary>
		private async Task<bool> isFieldCreateable(string fieldName, string objName)
		{
			if (string.IsNullOrEmpty(fieldName) || string.IsNullOrEmpty(objName))
			{
				return false;
			}

			var field = await GetField(objName, fieldName);
			return field != null && field.IsSuccess && field.Creatable;
		}

		/// <summary>
		/// Sorts a prefixed request into a category and dispatches it. The Ccm translator is
		/// initialised first because the parsers use it. Navigation is tested before the data
		/// functions, then the generic request, then launchApprovedEmail; a request that matches
		/// none is ignored.
		/// </summary>
		private async Task runRequest(string request)
		{
			// ensure _ccmTranslator is initialized
			await _ccmTranslator.EnsureInitialized();
			
			CheckTargetPlatform(request);

			var callBack = getCallBackFunctionName(request);
			if (isNavigationFunction(request))
			{
				if (!string.IsNullOrEmpty(callBack))
				{
					runErrorCallBack(callBack, 0, new string[] { getNavigationFunctionType(request)?.ToString() ?? string.Empty });
					return;
				}
				// Navigation runs on the UI thread. The function type is evaluated inside the
				// queued action and gotoSlide arguments are parsed there too, so a parse failure
				// hands GoToSlide a null.
				DispatcherHelper.CheckBeginInvokeOnUi(() =>
				{
					switch (getNavigationFunctionType(request))
					{
						case NavigationFunctionType.nextslide:
							GoToNextSlide?.Invoke();
							break;
						case NavigationFunctionType.prevSlide:
							GoToPrevSlide?.Invoke();
							break;
						case NavigationFunctionType.gotoSlide:
							GoToSlide?.Invoke(parseGotoSlideRequest(request, NavigationFunctionType.gotoSlide));
							break;
						case NavigationFunctionType.gotoSlideV2:
							GoToSlide?.Invoke(parseGotoSlideRequest(request, NavigationFunctionType.gotoSlideV2));
							break;
					}
				});
			}
			else if (isDataFunction(request))
			{
				// A data function without a callback is dropped, because there is nowhere to send
				// its result.
				if (string.IsNullOrEmpty(callBack))
					return;
				switch (getDataFunctionType(request))
				{
					case DataFunctionType.getSession:
						getSession(callBack);
						break;
					case DataFunctionType.getDataForObjectV2:
						// getDataForObjectV2 and saveObjectV2 are async void and not awaited, so
						// runRequest returns before they finish; queryObject is awaited.
						getDataForObjectV2(request, callBack);
						break;
					case DataFunctionType.saveObjectV2:
						saveObjectV2(request, callBack);
						break;
					case DataFunctionType.queryObject:
						await queryRecord(request, callBack);
						break;
				}
			}
			else if (isRequestFunction(request))
			{
				var cmdName = _requestFunctionName;
				// The parsed key/value dictionary, which may be null, goes to
				// ExternalServiceJavaScriptHelper together with _browserUtils, and that helper
				// runs the request.
				var externalServiceJavaScriptHelper = new ExternalServiceJavaScriptHelper(parseRequestFuncValues(request, cmdName), _browserUtils);
				await externalServiceJavaScriptHelper.RunRequestExternalService();
			}
			else if (isLaunchApprovedEmailFunction(request, out string cmdName))
			{
				await LaunchApprovedEmail(request, callBack);
			}
		}

		/// <summary>
		/// Only logs and does not block the request. A SkellyMetadata entry is written when the
		/// prefix's legacy status differs from IsLegacyCRMContent and a key message is current.
		/// "vaultcrm:..." with legacy content gives false against true and is logged;
		/// "tortenex:..." with legacy content matches and is not.
		/// </summary>
		private void CheckTargetPlatform(string request)
		{
			bool isLegacyCallPrefix = IsLegacyCallPrefix(request, out string prefix);
			bool isSkellyConfig = IsLegacyCRMContent;

			if (isLegacyCallPrefix != isSkellyConfig)
			{
				LogicalKeyMessage keyMessage = _dataUtils.GetCurrentKeyMessage();
				if (keyMessage != null)
				{
					_engageLogUploadService.UploadLog(EngageLogMessageType.SkellyMetadata,
						$"JS API call prefix '{prefix}' is inconsistent with a KeyMessage/Shared KeyMessage Content Target Platform '{(IsLegacyCRMContent ? "salesforce__v" : "vault__v")}'.",
						$"Request: '{request}'",
						$"Key Message: '{keyMessage.Name}', id='{keyMessage.KeyMessageId}'",
							"Please check that the correct Tortenex JS API Library is used.");
				}
			}
		}

		/// <summary>
		/// Parses the template and fragments from the whole request and picks a call id: the parent
		/// call's id, else the current call report id when ApprovedEmailCalls is not empty, else
		/// empty. It asks IApprovedEmailComposer for a URL and opens it through _processWrap.
		/// Success replies "Success"; a null URL or an exception replies error 1302.
		/// </summary>
		private async Task LaunchApprovedEmail(string request, string callBack)
		{
			if (!isLaunchApprovedEmailFunction(request, out string cmdName))
				return;
			try
			{
				Dictionary<string, object> reqParams = parseRequestFuncAPICmd(request, 0, cmdName);

				string etName = reqParams.ContainsKey("emailTemplate") ? reqParams["emailTemplate"] as string : null;

				var emailFragments = reqParams.ContainsKey("emailFragments") ? reqParams["emailFragments"] as List<string> : null;

				string callId = "";
				if (ServiceLocator.Current.GetInstance<ICallReportService>().ParentCall != null)
				{
					callId = ServiceLocator.Current.GetInstance<ICallReportService>().ParentCall.id;
				}
				else if (_dataUtils.ApprovedEmailCalls.Count > 0)
				{
					callId = _dataUtils.GetCallReportId();
				}
				string url = ServiceLocator.Current.GetInstance<IApprovedEmailComposer>().ComposeApprovedEmail_JSApi(
					callId, etName, emailFragments, ApprovedEmailLocation.clm);
				if (url != null)
				{
					_processWrap.Run(url);
					runCallBack(callBack, ApprovedEmail_Callback_Success);
				}
				else
				{
					runErrorCallBack(callBack, 1302, new string[] { "Failed to compose Approved Email url, please see client logs for details" });
				}
			}
			catch (Exception e)
			{
				Logger.WriteException(e);
				runErrorCallBack(callBack, 1302, new string[] { e.Message });
			}
		}

		/// <summary>
		/// Sent as the callback argument exactly as it is, not wrapped in the JSON that
		/// buildResponse produces.
		/// </summary>
		public string ApprovedEmail_Callback_Success => "Success";

		public ICcmTranslator CcmTranslator => _ccmTranslator;
		public bool IsLegacyCRMContent => _dataUtils.IsLegacyCRMContent;
		LogUtils IVMTortenexApiHelper.Logger => Logger;
		private bool isLaunchApprovedEmailFunction(string request, out string cmdName)
		{
			cmdName = "";
			if (!string.IsNullOrEmpty(request) &&
				Regex.IsMatch(request, $"{CallPrefixRegex}\\s*:\\s*({_launchAEFunctionName})", RegexOptions.IgnoreCase))
			{
				cmdName = _launchAEFunctionName;
				return true;
			}
			return false;

		}

		/// <summary>
		/// Finds the callback name. The explicit ",callback(name)" form must occur exactly once.
		/// Otherwise the last ")," followed by a name and "(" is used, skipping names that start
		/// with where, sort, fields or limit, so "tortenex:getSession(),myCb()" gives "myCb".
		/// Navigation requests and failures return null.
		/// </summary>
		protected string getCallBackFunctionName(string request)
		{
			try
			{
				if (String.IsNullOrEmpty(request)) return null;
				if (isNavigationFunction(request)) return null;
				var patternWithOneParam = @"\s*,\s*callback\s*\(\s*(.*?)\s*\)";
				var patternWithTwoParam = @"[)]\s*[,]((?!where|sort|fields|limit).*?)\s*[(]";
				MatchCollection match = Regex.Matches(request, patternWithOneParam, RegexOptions.IgnoreCase);
				if (match.Count == 1 && match[0].Groups.Count == 2)
				{
					return match[0].Groups[1].Value;
				}
				else
				{
					match = Regex.Matches(request, patternWithTwoParam, RegexOptions.IgnoreCase);
					if (match.Count > 0)
					{
						var singleMatch = match[match.Count - 1];
						if (singleMatch.Groups.Count == 2)
						{
							return singleMatch.Groups[1].Value;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex);
			}
			return null;
		}

		/// <summary>
		/// Sends {"success":false,"code":N,"message":...}. Code 1102 with arguments ["Foo"] gives
		/// the message "getDataForObject called with no object: Foo".
		/// </summary>
		public void runErrorCallBack(string callBackFunctionName, int errorCode, string[] args = null)
		{
			_browserUtils.RunErrorCallBack(callBackFunctionName, buildFailResponse(errorCode, args), errorCode);
		}

		public void runCallBack(string callBackFunctionName, string callBackArg)
		{

			_browserUtils.RunCallBack(callBackFunctionName, callBackArg);
		}

		protected string buildFailResponse(int errorCode, string[] args = null)
		{
			Dictionary<string, JToken> optValues = new Dictionary<string, JToken>();
			optValues.Add(_errorCodeResponseParamName, errorCode);
			optValues.Add(_errorMessageResponseParamName, getErrorMsg(errorCode, args));
			return buildResponse(false, optValues);
		}

		/// <summary>
		/// success is written first, then the values in dictionary order. A values key named
		/// "success" would make JObject.Add throw.
		/// </summary>
		private string buildResponse(bool isSuccess, Dictionary<string, JToken> values)
		{
			var response = new JObject();
			response.Add(_successResponseParamName, isSuccess);
			foreach (var kv in values)
			{
				response.Add(kv.Key, kv.Value);
			}

			return JsonConvert.SerializeObject(response);
		}

		/// <summary>
		/// Builds the message text. Codes 2, 10, 11 and 21 use the first argument as the function
		/// name and the second as the detail. 1000 uses the first and last arguments, 1061 and 1062
		/// show the second as Id and the first as Request, and most other codes append only the
		/// first. Code 2 with ["saveObjectV2","value"] gives "saveObjectV2 called with no value";
		/// unknown codes give an empty string.
		/// </summary>
		protected static string getErrorMsg(int errorCode, string[] args = null)
		{
			switch (errorCode)
			{
				// Error code is 0
				case 0:
					// With no arguments this renders as " request failed", with a leading space.
					return (args?.FirstOrDefault() ?? string.Empty) + " request failed";
				// Error code is 1
				case 1:
					return (args?.FirstOrDefault() ?? string.Empty) + " called with no callback method";
				// Error Code is 2
				case 2:
					return (args?.FirstOrDefault() ?? string.Empty) + " called with no " + (args != null ? args[1] : string.Empty);
				// Error code is 10
				case 10:
					return (args?.FirstOrDefault() ?? string.Empty) + " called with an unsupported object: " + (args != null ? args[1] : string.Empty);
				// Error code is 11
				case 11:
					return (args?.FirstOrDefault() ?? string.Empty) + " called with an object that cannot be accessed: " + (args != null ? args[1] : string.Empty);
				// Error code is 21
				case 21:
					return (args?.FirstOrDefault() ?? string.Empty) + " called with fields that cannot be accessed: " + (args != null ? args[1] : string.Empty);
				// Error code is 4
				case 4:
					return "Timeout value exceeded";
				case 5:
					return $"{args[0]} called with invalid parameter {args[1]}: {args[2]}";
				case 1703://zqJS SDL error
					return args[0] ?? "";
				case 1102://getDataForObject called with no object:
					return "getDataForObject called with no object: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1110://getDataForObject called with an unsupported object:
					return "getDataForObject called with an unsupported object: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1111://getDataForObject called with an object that cannot be accessed:
					return "getDataForObject called with an object that cannot be accessed: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1112://getDataForObject called with object which is not available in preview mode: 
					return "getDataForObject called with object which is not available in preview mode: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1121://getDataForObject called with field that cannot be accessed
					return "getDataForObject called with field that cannot be accessed: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1122://getDataForObject called with field that is not of type date or datetime:
					return "getDataForObject called with field that is not of type date or datetime: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1131://getDataForObject called with an record ID that cannot be accessed:
					return "getDataForObject called with an record ID that cannot be accessed: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 200://Stop running the callback and return a new error code and message.
					return "saveObject called with field(s) that cannot be accessed: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1200: //saveObject request [object] failed: [error] (ex. updateCurrentRecord failed: make sure there is a current record)
					return "saveObject request " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1201://saveObject called with no callback method:
					return "saveObject called with no callback method: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1202://saveObject called with no object:
					return "saveObject called with no object: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1210://saveObject called with an unsupported object:
					return "saveObject called with an unsupported object: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1211://saveObject called with an object that cannot be accessed:
					return "saveObject called with an object that cannot be accessed: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1221://saveObject called with an object that has no current record:
					return "saveObject called with an object that has no current record: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1231:
					return "saveObject called with an IdNumber that cannot be accessed: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1262://saveObject attempted to create attachment file larger than 1.2MB
					return "Cannot create attachment file larger than 1.2MB: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 6://queryObject, duplicated field names paseed by user
					return "Duplicate field names: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1001://Callback is missing
					return "Callback is missing: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1002://Object name is missing
					return "Object name is missing: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1011://queryObject called with an object that cannot be accessed
					return "queryObject called with an object that cannot be accessed: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1021:
					return "Field(s) cannot be accessed: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1030://queryObject called with an invalid where clause
					return "Invalid WHERE clause: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1031://file for attachment field cannot be downloaded due to restrictions
					return "file for attachment field cannot be downloaded due to restrictions: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1041://queryObject called with an sort field that cannot be accessed
					return "Sort field cannot be accessed: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1042://queryObject called with an invalid sort order
					return "queryObject called with an invalid sort order: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1051:
					return "Non integer limit: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1061: //file for attachment field cannot be downloaded because the file is not a .txt 
					return "file for attachment field cannot be downloaded because file is not .txt: Id:" + (args != null ? args[1] : string.Empty) + " Request:" + (args != null ? args[0] : string.Empty);
				case 1062: //file for attachment field cannot be downloaded because the file is too big 
					return "file for attachment field cannot be downloaded because file is too large: Id:" + (args != null ? args[1] : string.Empty) + " Request:" + (args != null ? args[0] : string.Empty);
				case 1000:
					return (args?.FirstOrDefault() ?? string.Empty) + " request (" + (args != null ? args.LastOrDefault() : string.Empty) + ") failed";
				case 2000://Launch Approved Email called with no callback method
					return "Callback is missing: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 2001://Launch Approved Email callback is not a javascript function
					return "Callback is not a javascript function: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 2002://Launch Approved Email called with no email template parameter
					return "Object name is missing / Fields are missing: " + (args != null ? args.FirstOrDefault() : string.Empty);
				case 1302://Launch Approved Email failed
					// The string array binds as the format argument list, so {0} is the first
					// argument.
					return string.Format("launchApprovedEmail called with no account: {0}", args);
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// Looks the field up, ignoring case, in the cached describe of the object. A missing
		/// describe gives ObjectNotFound and a missing field gives FieldNotFound; the returned info
		/// carries the metadata spelling of the name.
		/// </summary>
		public async Task<FieldInfo> GetField(string objectName, string fieldName)
		{
			var describeObject = await _vaultMetadataLocalService.DescribeAsyncCached(objectName); // The cached one
			if (describeObject != null)
			{
				var field = describeObject.Fields?.FirstOrDefault(x => string.Compare(x.Name, fieldName, true) == 0);
				if (field != null)
				{
					return new FieldInfo(field);
				}
				return new FieldInfo(FieldInfo.FieldInfoStatus.FieldNotFound);
			}
			return new FieldInfo(FieldInfo.FieldInfoStatus.ObjectNotFound);
		}

		public void CleanUp()
		{
			GoToNextSlide = null;
			GoToPrevSlide = null;
			GoToSlide = null;
		}

		/// <summary>
		/// Wraps a metadata field together with a lookup status. Every accessor checks IsSuccess
		/// first, so a failed lookup yields a null Name and false flags instead of throwing.
		/// </summary>
		public class FieldInfo
		{
			private Field _field;
			private FieldInfoStatus _status = FieldInfoStatus.ObjectNotFound;

			public FieldInfo(Field fieldSync)
			{
				_status = FieldInfoStatus.Success;
				_field = fieldSync;
			}

			public FieldInfo(FieldInfoStatus status = FieldInfoStatus.ObjectNotFound)
			{
				// a status-only instance never represents a found field
				if (status == FieldInfoStatus.Success)
				{
					status = FieldInfoStatus.ObjectNotFound;
				}
				_status = status;
			}

			public FieldInfoStatus Status => _status;

			public string Name => IsSuccess && _field != null ? _field.Name : null;

			public bool IsNumberFieldType => IsSuccess && _field != null && _field.IsNumberFieldType;

			public bool IsDateRelatedType => IsSuccess && _field != null && _field.IsDateRelatedType;

			public bool IsPicklistFieldType => IsSuccess && _field != null && _field.Type == FieldType.Picklist;

			public bool IsSuccess => Status == FieldInfoStatus.Success;

			public bool Editable => IsSuccess && _field != null && _field.Editable;

			public bool Creatable => IsSuccess && _field != null && _field.Creatable;

			public Field Field => _field;

			public enum FieldInfoStatus
			{
				Success,
				ObjectNotFound,
				FieldNotFound
			}
		}

		/// <summary>
		/// gotoSlide uses KeyMessage and PresentationId; gotoSlideV2 uses Slide and
		/// PresentationVaultExternalId. IsValidParams needs the first argument, and IsSingleParam
		/// is true when the second is empty.
		/// </summary>
		public class GotoSlideParams
		{
			private GoToSlideType _type;

			public GoToSlideType Type => _type;

			public string KeyMessage { get; set; }

			public string PresentationId { get; set; }

			public string PresentationVaultExternalId { get; set; }

			public string Slide { get; set; }

			public bool IsValidParams
			{
				get
				{
					switch (_type)
					{
						case GoToSlideType.gotoSlide:
							return !string.IsNullOrEmpty(KeyMessage);
						case GoToSlideType.gotoSlideV2:
							return !string.IsNullOrEmpty(Slide);
						default:
							return false;
					}
				}
			}

			public bool IsSingleParam
			{
				get
				{
					if (_type != GoToSlideType.gotoSlide)
					{
						return string.IsNullOrEmpty(PresentationVaultExternalId);
					}
					return string.IsNullOrEmpty(PresentationId);
				}
			}

			public GotoSlideParams(GoToSlideType type)
			{
				_type = type;
			}

			public enum GoToSlideType
			{
				gotoSlide,
				gotoSlideV2
			}
		}

		/// <summary>
		/// Holds getDataForObjectV2 arguments and their translation history. Each *Before* getter
		/// returns the current value until a translation stores the original, so replies can use
		/// these getters in every case.
		/// </summary>
		public class GetDataForObjectParams
		{
			private string _objectBeforeCcmConvertion;
			private string _objectBeforeDocModelConvertion;
			private string _fieldNameBeforeCcmConvertion;
			private string _fieldNameBeforeDocModelConvertion;
			private IVMTortenexApiHelper _vmTortenexApi;
			private string _callBack;

			public GetDataForObjectParams(IVMTortenexApiHelper vmTortenexApi, string callBack)
			{
				_vmTortenexApi = vmTortenexApi;
				_callBack = callBack;
			}

			public bool WasErrorHandled { get; set; }

			public string Object { get; set; }

			public string ObjectBeforeCcmConvertion
			{
				get => string.IsNullOrWhiteSpace(_objectBeforeCcmConvertion) ? Object : _objectBeforeCcmConvertion;
				set => _objectBeforeCcmConvertion = value;
			}

			public string ObjectBeforeDocModelConvertion
			{
				get => string.IsNullOrWhiteSpace(_objectBeforeDocModelConvertion) ? Object : _objectBeforeDocModelConvertion;
				set => _objectBeforeDocModelConvertion = value;
			}

			public string ObjectId { get; set; }

			public string FieldName { get; set; }

			public string FieldNameBeforeCcmConvertion
			{
				get => string.IsNullOrWhiteSpace(_fieldNameBeforeCcmConvertion) ? FieldName : _fieldNameBeforeCcmConvertion;
				set => _fieldNameBeforeCcmConvertion = value;
			}

			public string FieldNameBeforeDocModelConvertion
			{
				get => string.IsNullOrWhiteSpace(_fieldNameBeforeDocModelConvertion) ? FieldName : _fieldNameBeforeDocModelConvertion;
				set => _fieldNameBeforeDocModelConvertion = value;
			}

			/// <summary>
			/// Document model translation is skipped in four cases: the model is off; the object is
			/// empty or unsupported; a custom-field-only object has no translatable field; or a key
			/// message or presentation is addressed by an id that MDocument.IsDocumentId does not
			/// accept.
			/// </summary>
			public bool IsSkipClmDocModelTranslation
			{
				get
				{
					var docModelObjectName = ObjectKeywordToObjectName(Object);
					if (!ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled()
						|| string.IsNullOrWhiteSpace(Object)
						|| !ServiceLocator.Current.GetInstance<IClmDocModelTranslator>().IsSupportedObject(docModelObjectName))
					{
						return true;
					}

					if (SkipCustomOnlyObjectWithoutTranslatableField(docModelObjectName, new string[] { FieldName }))
					{
						return true;
					}

					if (docModelObjectName == "key_message__v" || docModelObjectName == "clm_presentation__v")
					{
						if (!string.IsNullOrWhiteSpace(ObjectId) && !MDocument.IsDocumentId(ObjectId))
						{
							return true;
						}
					}
					return false;
				}
			}

			/// <summary>
			/// The field is translated against the keyword-mapped original object, because Object
			/// has already been replaced by this point.
			/// </summary>
			internal void ClmDocModelTranslate()
			{
				if (IsSkipClmDocModelTranslation)
				{
					return;
				}
				ObjectBeforeDocModelConvertion = Object;
				Object = _vmTortenexApi.ClmDocModelTranslator.ObjectToDocModel(ObjectKeywordToObjectName(Object));
				FieldNameBeforeDocModelConvertion = FieldName;
				FieldName = _vmTortenexApi.ClmDocModelTranslator.FieldToDocModel(ObjectKeywordToObjectName(ObjectBeforeDocModelConvertion), FieldName);
			}

			/// <summary>
			/// True when the object or the field name changed during document model translation.
			/// ReverseDocModelTranslate does nothing otherwise.
			/// </summary>
			internal bool HasDocModelTranslationDelta =>
				!string.Equals(Object, ObjectBeforeDocModelConvertion, StringComparison.Ordinal)
				|| !string.Equals(FieldName, FieldNameBeforeDocModelConvertion, StringComparison.Ordinal);

			/// <summary>
			/// Restores Object and FieldName to their pre-document-model values, then maps the
			/// value with FieldValueToObjectModel. NoOp or a null translation keeps the value and
			/// Success replaces it. Any other status logs, sends error 0 and sets WasErrorHandled
			/// so the caller stops.
			/// </summary>
			internal string ReverseDocModelTranslate(FieldInfo field, string fieldValue)
			{
				if (!_vmTortenexApi.IsClmDocModelEnabled || !HasDocModelTranslationDelta)
				{
					return fieldValue;
				}

				Object = ObjectBeforeDocModelConvertion;
				FieldName = FieldNameBeforeDocModelConvertion;
				if (fieldValue != null)
				{
					var translationResult = _vmTortenexApi.ClmDocModelTranslator.FieldValueToObjectModel(ObjectKeywordToObjectName(Object), FieldName, fieldValue);
					if (translationResult != null)
					{
						switch (translationResult.Status)
						{
							case FieldValueToObjectModelStatus.NoOp:
								break;
							case FieldValueToObjectModelStatus.Success:
								fieldValue = translationResult.FieldValue;
								break;
							default:
								_vmTortenexApi.Logger.Error($"Reverse Document Model Field Value translation failed: value - {fieldValue}, error - {translationResult.Status}");
								_vmTortenexApi.runErrorCallBack(_callBack, 0);
								WasErrorHandled = true;
								return fieldValue;
						}
					}
				}
				return fieldValue;
			}
		}

		/// <summary>
		/// Holds saveObjectV2 arguments (target object, optional id and field values) and keeps the
		/// original names across Ccm and document model translation.
		/// </summary>
		public class SaveObjectParams
		{
			private string _objectBeforeCcmConvertion;
			private string _objectBeforeDocModelConvertion;
			private IVMTortenexApiHelper _vmTortenexApi;
			private string _callBack;

			public string Object { get; set; }

			public string ObjectBeforeCcmConvertion
			{
				get => string.IsNullOrWhiteSpace(_objectBeforeCcmConvertion) ? Object : _objectBeforeCcmConvertion;
				set => _objectBeforeCcmConvertion = value;
			}

			public string ObjectBeforeDocModelConvertion
			{
				get => string.IsNullOrWhiteSpace(_objectBeforeDocModelConvertion) ? Object : _objectBeforeDocModelConvertion;
				set => _objectBeforeDocModelConvertion = value;
			}

			public string ObjectId { get; set; }

			public Dictionary<string, object> Values { get; set; }

			public SaveObjectType SaveType { get; }

			public bool WasErrorHandled { get; set; }

			/// <summary>
			/// Skips translation by the same rules as GetDataForObjectParams, but checks every
			/// value key. For key_message__v, an Update whose id is not a document id stays on the
			/// object model. The UpdateCurrent case returns the negated enabled flag; the first
			/// check has already found that flag true, so UpdateCurrent key messages are
			/// translated.
			/// </summary>
			public bool IsSkipClmDocModelTranslation
			{
				get
				{
					var docModelObjectName = ObjectKeywordToObjectName(Object);
					if (!ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled()
						|| string.IsNullOrWhiteSpace(Object)
						|| !ServiceLocator.Current.GetInstance<IClmDocModelTranslator>().IsSupportedObject(docModelObjectName))
					{
						return true;
					}

					if (SkipCustomOnlyObjectWithoutTranslatableField(docModelObjectName, Values?.Keys))
					{
						return true;
					}

					if (docModelObjectName == "key_message__v")
					{
						switch (SaveType)
						{
							case SaveObjectType.Update:
								if (!string.IsNullOrWhiteSpace(ObjectId) && !MDocument.IsDocumentId(ObjectId))
								{
									return true;
								}
								break;
							case SaveObjectType.UpdateCurrent:
								return !ServiceLocator.Current.GetInstance<IClmConfigService>().IsClmDocumentModelEnabled();
						}
					}
					return false;
				}
			}

			/// <summary>
			/// Used for updateCurrentRecord(): the save type is given, and any id or IdNumber in
			/// the values becomes ObjectId and is removed from Values.
			/// </summary>
			public SaveObjectParams(IVMTortenexApiHelper vmTortenexApi, string callBack, string objectName, Dictionary<string, object> values, SaveObjectType saveType)
			{
				_vmTortenexApi = vmTortenexApi;
				_callBack = callBack;
				Object = objectName;
				ObjectId = getIdNumber(values);
				Values = getValues(values);
				SaveType = saveType;
			}

			/// <summary>
			/// Infers the type: Create when the values carry no id or IdNumber, otherwise Update.
			/// </summary>
			public SaveObjectParams(IVMTortenexApiHelper vmTortenexApi, string callBack, string objectName, Dictionary<string, object> values)
			{
				_vmTortenexApi = vmTortenexApi;
				_callBack = callBack;
				Object = objectName;
				ObjectId = getIdNumber(values);
				Values = getValues(values);
				SaveType = string.IsNullOrEmpty(ObjectId) ? SaveObjectType.Create : SaveObjectType.Update;
			}

			/// <summary>
			/// The first id-like key in dictionary order wins, and getValues removes every id-like
			/// key. If both id and IdNumber are sent, only one becomes ObjectId.
			/// </summary>
			private string getIdNumber(Dictionary<string, object> values)
			{
				if (values != null)
				{
					foreach (var value in values)
					{
						if (isIdNumber(value.Key))
						{
							return value.Value?.ToString();
						}
					}
				}
				return null;
			}

			/// <summary>
			/// Returns a dictionary even for null input, so both constructors leave Values
			/// non-null.
			/// </summary>
			private Dictionary<string, object> getValues(Dictionary<string, object> values)
			{
				var result = new Dictionary<string, object>();
				if (values != null)
				{
					foreach (var value in values.Where(x => !isIdNumber(x.Key)))
					{
						result.Add(value.Key, value.Value);
					}
				}
				return result;
			}

			/// <summary>
			/// Case-insensitive, so "ID", "id", "idnumber" and "IdNumber" all count.
			/// </summary>
			private bool isIdNumber(string val)
			{
				return !string.IsNullOrEmpty(val)
					&& (string.Compare(val, _getSessionIdResponseParamName, true) == 0 || string.Compare(val, _saveObjectIdNumberParamName, true) == 0);
			}

			/// <summary>
			/// Renames value keys to the metadata spelling. The comparison is case-sensitive, so
			/// "Name" is renamed to "name". If the target name already exists in Values, Add
			/// throws, and saveObjectV2's handler reports error 0.
			/// </summary>
			public void UpdateValueNames(Dictionary<string, string> sfdcFieldNames)
			{
				foreach (var fieldName in sfdcFieldNames.Where(x => !x.Key.Equals(x.Value)))
				{
					var value = Values[fieldName.Key];
					Values.Remove(fieldName.Key);
					Values.Add(fieldName.Value, value);
				}
			}

			/// <summary>
			/// Replies through the success callback, not the error callback, with
			/// {"success":false,"operation":"new" or "update","objectId":current id or
			/// "","code":"0200","message":...}. The code is the string "0200", while the message
			/// comes from getErrorMsg(200).
			/// </summary>
			public async Task SaveObjectFieldNotAvailableError(string vaultObjType, string objNameBeforeDocModeConversion, string originalFieldName)
			{
				var json = new Dictionary<string, object>
				{
					{ _successResponseParamName, false },
					{ _saveObjectOperationTypeResponseParamName, SaveType == SaveObjectType.Create ? "new" : "update" }
				};
				var currentObjectId = await _vmTortenexApi.GetCurrentObjectId(vaultObjType, objNameBeforeDocModeConversion);
				json.Add(_saveObjectObjectIdResponseParamName, currentObjectId ?? string.Empty);
				json.Add(_errorCodeResponseParamName, "0200");
				json.Add(_errorMessageResponseParamName, getErrorMsg(200, new string[] { originalFieldName }));
				_vmTortenexApi.runCallBack(_callBack, JsonConvert.SerializeObject(json));
			}

			/// <summary>
			/// Maps the object keyword and Ccm-translates object and field names, keeping the
			/// originals. Each translated field must exist in metadata: FieldNotFound gets the 0200
			/// response and other failures get error 1211, both with WasErrorHandled set. Picklist
			/// values are mapped using the original object and field names, and the page's value is
			/// kept when no mapping exists.
			/// </summary>
			internal async Task CcmTranslate()
			{
				ObjectBeforeCcmConvertion = Object;
				var translatedObjectType = _vmTortenexApi.CcmTranslator.ObjectToVault(ObjectKeywordToObjectName(Object));
				Object = translatedObjectType;
				var translatedValues = new Dictionary<string, object>();
				foreach (var kvField in Values)
				{
					var translatedFieldName = _vmTortenexApi.CcmTranslator.FieldToVault(translatedObjectType, kvField.Key) ?? kvField.Key;
					var fieldInfo = await _vmTortenexApi.GetField(translatedObjectType, translatedFieldName);
					if (!fieldInfo.IsSuccess)
					{
						WasErrorHandled = true;
						if (fieldInfo.Status == FieldInfo.FieldInfoStatus.FieldNotFound)
						{
							await SaveObjectFieldNotAvailableError(translatedObjectType, ObjectBeforeDocModelConvertion, kvField.Key);
							return;
						}
						_vmTortenexApi.runErrorCallBack(_callBack, 1211, new string[] { ObjectBeforeCcmConvertion });
						return;
					}

					object value = kvField.Value;
					if (fieldInfo.IsPicklistFieldType)
					{
						value = _vmTortenexApi.CcmTranslator.PicklistValueToVault(ObjectBeforeCcmConvertion, kvField.Key, kvField.Value?.ToString() ?? string.Empty) ?? kvField.Value;
					}
					translatedValues.Add(translatedFieldName, value);
				}
				Values = translatedValues;
			}

			/// <summary>
			/// Same loop for the document model, without value mapping. Fields are translated
			/// against the keyword-mapped pre-translation object and checked on the translated
			/// object.
			/// </summary>
			public async Task ClmDocModelTranslate()
			{
				if (IsSkipClmDocModelTranslation || !_vmTortenexApi.IsClmDocModelEnabled || string.IsNullOrWhiteSpace(Object))
				{
					return;
				}

				ObjectBeforeDocModelConvertion = Object;
				var translatedObjectType = _vmTortenexApi.ClmDocModelTranslator.ObjectToDocModel(ObjectKeywordToObjectName(Object));
				Object = translatedObjectType;
				var translatedValues = new Dictionary<string, object>();
				foreach (var kvField in Values)
				{
					var translatedFieldName = _vmTortenexApi.ClmDocModelTranslator.FieldToDocModel(ObjectKeywordToObjectName(ObjectBeforeDocModelConvertion), kvField.Key) ?? kvField.Key;
					var fieldInfo = await _vmTortenexApi.GetField(translatedObjectType, translatedFieldName);
					if (!fieldInfo.IsSuccess)
					{
						WasErrorHandled = true;
						if (fieldInfo.Status == FieldInfo.FieldInfoStatus.FieldNotFound)
						{
							await SaveObjectFieldNotAvailableError(translatedObjectType, ObjectBeforeDocModelConvertion, kvField.Key);
							return;
						}
						_vmTortenexApi.runErrorCallBack(_callBack, 1211, new string[] { ObjectBeforeCcmConvertion });
						return;
					}
					translatedValues.Add(translatedFieldName, kvField.Value);
				}
				Values = translatedValues;
			}

			public enum SaveObjectType
			{
				Create,
				Update,
				UpdateCurrent
			}
		}

		/// <summary>
		/// Holds queryObject arguments and records every name translation, so that
		/// ReverseCcmTranslate and ReverseDocModelTranslate can rebuild the result under the names
		/// the page used.
		/// </summary>
		public class QueryRecordParams
		{
			private static readonly string _listSeparator = ",";

			private int _limit;
			private string _objectBeforeCcmConvertion;
			private string _objectBeforeDocModelConvertion;
			private string _whereStringBeforeCcmConvertion;
			private string _whereStringBeforeDocModelConvertion;
			private IVMTortenexApiHelper _vmTortenexApi;
			private string _callBack;
			/// <summary>
			/// Maps each translated name back to its original, one map per translation step. TryAdd
			/// keeps the first original when two page names translate to the same name.
			/// </summary>
			private readonly Dictionary<string, string> _ccmTranslatedFieldNames = new Dictionary<string, string>();
			private readonly Dictionary<string, string> _docModelTranslatedFieldNames = new Dictionary<string, string>();

			public List<string> FieldNames { get; set; } = new List<string>();

			public List<SortItem> SortFields { get; set; } = new List<SortItem>();

			public QueryRecordParams(IVMTortenexApiHelper vmTortenexApi, string callBack)
			{
				_vmTortenexApi = vmTortenexApi;
				_callBack = callBack;
			}

			public string Object { get; set; }

			public string ObjectBeforeCcmConvertion
			{
				get => string.IsNullOrWhiteSpace(_objectBeforeCcmConvertion) ? Object : _objectBeforeCcmConvertion;
				set => _objectBeforeCcmConvertion = value;
			}

			public string ObjectBeforeDocModelConvertion
			{
				get => string.IsNullOrWhiteSpace(_objectBeforeDocModelConvertion) ? Object : _objectBeforeDocModelConvertion;
				set => _objectBeforeDocModelConvertion = value;
			}

			public string ObjectId { get; set; }

			public string FieldsString => string.Join(_listSeparator, FieldNames);

			/// <summary>
			/// Splits on commas, trimming and dropping empty entries: " name__v, id ,,x" gives
			/// [name__v, id, x].
			/// </summary>
			public void SetFieldNames(string fieldsString)
			{
				FieldNames = fieldsString.Trim().Split(_listSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
			}

			public string SortFieldsString => string.Join(_listSeparator, SortFields);

			/// <summary>
			/// Accepts a JSON list of "field,order" strings, so ["name__v,ASC","id,DESC"] gives two
			/// items. Text that is not JSON, such as "name__v,DESC", is read as a single pair. Any
			/// entry that does not split into exactly two parts returns false; an empty string
			/// returns true with no sort fields.
			/// </summary>
			public bool SetSortFields(string sortString)
			{
				SortFields = new List<SortItem>();
				try
				{
					if (!string.IsNullOrEmpty(sortString))
					{
						var sortTuples = JsonConvert.DeserializeObject<List<string>>(sortString);
						if (sortTuples != null)
						{
							foreach (var sortTuple in sortTuples)
							{
								if (!SetSortField(sortTuple))
								{
									return false;
								}
							}
						}
					}
				}
				catch (Exception)
				{
					// not a JSON list, treat it as a single "field, order" pair
					return SetSortField(sortString);
				}
				return true;
			}

			private bool SetSortField(string sortFieldTuple)
			{
				if (!string.IsNullOrWhiteSpace(sortFieldTuple))
				{
					var parts = sortFieldTuple.Split(_listSeparator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToArray();
					if (parts.Length == 2)
					{
						SortFields.Add(new SortItem { FieldName = parts[0], Sort = parts[1] });
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Parses LimitString on every read and keeps the last successful value. A missing or
			/// unparsable limit leaves 0.
			/// </summary>
			public int Limit
			{
				get
				{
					if (!string.IsNullOrEmpty(LimitString) && int.TryParse(LimitString, out var limit))
					{
						_limit = limit;
					}
					return _limit;
				}
			}

			public string WhereString { get; set; }

			public string WhereStringBeforeCcmConvertion
			{
				get => string.IsNullOrWhiteSpace(_whereStringBeforeCcmConvertion) ? WhereString : _whereStringBeforeCcmConvertion;
				set => _whereStringBeforeCcmConvertion = value;
			}

			public string WhereStringBeforeDocModelConvertion
			{
				get => string.IsNullOrWhiteSpace(_whereStringBeforeDocModelConvertion) ? WhereString : _whereStringBeforeDocModelConvertion;
				set => _whereStringBeforeDocModelConvertion = value;
			}

			public string LimitString { get; set; }

			public bool WasErrorHandled { get; set; }

			/// <summary>
			/// Async because collecting where-clause field names runs the tokenizer, which may look
			/// up fields. Translation is skipped when the model is off or the object is empty or
			/// unsupported. It is also skipped for a custom-field-only object when no selected,
			/// where or sort field translates to a different name. For key_message__v it is skipped
			/// when neither the selected nor the where fields include one of
			/// _clmKeyMessageSpecificFields; sort fields are not considered.
			/// </summary>
			public async Task<bool> GetIsSkipClmDocModelTranslation()
			{
				var docModelObjectName = ObjectKeywordToObjectName(Object);
				if (!_vmTortenexApi.IsClmDocModelEnabled
					|| string.IsNullOrWhiteSpace(Object)
					|| !ServiceLocator.Current.GetInstance<IClmDocModelTranslator>().IsSupportedObject(docModelObjectName))
				{
					return true;
				}

				var docModelTranslator = ServiceLocator.Current.GetInstance<IClmDocModelTranslator>();
				if (docModelTranslator.IsSupportedViaCustomFieldOnly(docModelObjectName))
				{
					var whereClauseFieldNames = await GetWhereClauseFieldNames();
					if (!FieldNames.Concat(whereClauseFieldNames).Concat(SortFields.Select(sortItem => sortItem.FieldName))
						.Any(fieldName => !string.IsNullOrEmpty(fieldName)
							&& !string.Equals(docModelTranslator.FieldToDocModel(docModelObjectName, fieldName), fieldName, StringComparison.Ordinal)))
					{
						return true;
					}
				}

				if (docModelObjectName == "key_message__v")
				{
					var noKeyMessageSpecificFields = !FieldNames.Any(_clmKeyMessageSpecificFields.Contains);
					if (noKeyMessageSpecificFields)
					{
						noKeyMessageSpecificFields = !(await GetWhereClauseFieldNames()).Any(_clmKeyMessageSpecificFields.Contains);
					}
					if (noKeyMessageSpecificFields)
					{
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Ccm-translates the object, selected fields, sort fields and where clause, recording
			/// translated-to-original field names for the reverse step. Field names without a
			/// translation keep their original spelling.
			/// </summary>
			public async Task CcmTranslate()
			{
				if (string.IsNullOrWhiteSpace(Object))
				{
					return;
				}

				ObjectBeforeCcmConvertion = Object;
				var translatedObjectType = _vmTortenexApi.CcmTranslator.ObjectToVault(ObjectKeywordToObjectName(Object));
				Object = translatedObjectType;
				_ccmTranslatedFieldNames.Clear();
				var translatedFieldNames = new List<string>();
				foreach (var fieldName in FieldNames)
				{
					var translatedFieldName = _vmTortenexApi.CcmTranslator.FieldToVault(translatedObjectType, fieldName) ?? fieldName;
					_ccmTranslatedFieldNames.TryAdd(translatedFieldName, fieldName);
					translatedFieldNames.Add(translatedFieldName);
				}
				FieldNames = translatedFieldNames;

				foreach (var sortItem in SortFields)
				{
					sortItem.FieldName = _vmTortenexApi.CcmTranslator.FieldToVault(translatedObjectType, sortItem.FieldName) ?? sortItem.FieldName;
				}
				await CcmTranslateWhereClause();
			}

			/// <summary>
			/// Translates field names, picklist values and object_name__v values in the clause. An
			/// empty result leaves WhereString as it was.
			/// </summary>
			private async Task CcmTranslateWhereClause()
			{
				if (string.IsNullOrWhiteSpace(WhereString) || string.IsNullOrWhiteSpace(Object))
				{
					return;
				}

				var translatedWhere = await TokenizeWhereClauseWithFieldInfo(Object, WhereString,
					objectValue => _vmTortenexApi.CcmTranslator.ObjectToVault(objectValue),
					fieldName => _vmTortenexApi.CcmTranslator.FieldToVault(Object, fieldName) ?? fieldName,
					(fieldName, fieldValue) => _vmTortenexApi.CcmTranslator.PicklistValueToVault(Object, fieldName, fieldValue));
				if (!string.IsNullOrWhiteSpace(translatedWhere))
				{
					WhereStringBeforeCcmConvertion = WhereString;
					WhereString = translatedWhere;
				}
			}

			/// <summary>
			/// Returns the result's property named objectName when it has rows, or, with
			/// testZeroRecords, when its array is empty; otherwise null. resultJObject is the
			/// parsed whole result, which the caller then modifies.
			/// </summary>
			private JProperty ParseQueryRecordResult(string queryRecordResult, string objectName, out JObject resultJObject, bool testZeroRecords = false)
			{
				resultJObject = JObject.Parse(queryRecordResult);
				var objectJProperty = resultJObject.Property(objectName);
				if (objectJProperty != null && objectJProperty.HasValues)
				{
					if ((!testZeroRecords && objectJProperty.Value.HasValues) || (testZeroRecords && !objectJProperty.Value.HasValues))
					{
						return objectJProperty;
					}
				}
				return null;
			}

			/// <summary>
			/// For legacy content, rebuilds each row under the original field names (looked up in
			/// _ccmTranslatedFieldNames) with reverse-translated values, and moves the array under
			/// ObjectBeforeCcmConvertion so the page sees the names it sent. An empty array is only
			/// renamed. Values are rebuilt from their string form.
			/// </summary>
			public async Task<bool> ReverseCcmTranslate(QueryRecordResult queryRecordResult)
			{
				if (_vmTortenexApi.IsLegacyCRMContent)
				{
					var objectJProperty = ParseQueryRecordResult(queryRecordResult.Result, Object, out var resultJObject);
					if (objectJProperty != null)
					{
						var originalObjectJProperty = new JProperty(ObjectBeforeCcmConvertion, new JArray());
						if (objectJProperty.HasValues && objectJProperty.Value.HasValues && originalObjectJProperty.Value is JArray originalObjectValueArray)
						{
							foreach (var row in objectJProperty.Value.Children())
							{
								var originalRow = new JObject();
								foreach (var child in row.Children())
								{
									if (child is JProperty fieldJProp)
									{
										var fieldName = fieldJProp.Name;
										var originalFieldName = getBeforeCcmTranslationFieldName(fieldName);
										var fieldInfo = await _vmTortenexApi.GetField(Object, fieldName);
										if (!fieldInfo.IsSuccess)
										{
											if (fieldInfo.Status == FieldInfo.FieldInfoStatus.FieldNotFound)
											{
												_vmTortenexApi.runErrorCallBack(_callBack, 1021, new string[] { originalFieldName });
												return false;
											}
											_vmTortenexApi.runErrorCallBack(_callBack, 1211, new string[] { ObjectBeforeCcmConvertion });
											return false;
										}

										// Skip here means error 0 has already been sent.
										var (skip, translatedValue) = _vmTortenexApi.TryReverseCcmTranslateValue(Object, fieldInfo, fieldJProp.Value.ToString(), _callBack);
										if (skip)
										{
											WasErrorHandled = true;
											return false;
										}
										originalRow.Add(originalFieldName, new JValue(translatedValue));
									}
								}
								originalObjectValueArray.Add(originalRow);
							}
							objectJProperty.Remove();
							resultJObject.Add(originalObjectJProperty);
							queryRecordResult.Result = resultJObject.ToString();
						}
					}
					else
					{
						var emptyObjectJProperty = ParseQueryRecordResult(queryRecordResult.Result, Object, out var emptyResultJObject, true);
						if (emptyObjectJProperty != null)
						{
							var originalObjectJProperty = new JProperty(ObjectBeforeCcmConvertion, new JArray());
							emptyObjectJProperty.Remove();
							emptyResultJObject.Add(originalObjectJProperty);
							queryRecordResult.Result = emptyResultJObject.ToString();
						}
					}
				}
				return true;
			}

			/// <summary>
			/// Supplies the field lookup for the tokenizer. An unknown object sends error 11, and
			/// an unknown field sends error 1121 as "original-&gt;translated". Both set
			/// WasErrorHandled and return null, which stops translation of that value.
			/// </summary>
			private async Task<string> TokenizeWhereClauseWithFieldInfo(string objectName, string whereClause, Func<string, string> processObjectValue, Func<string, string> processField, Func<string, string, string> processPicklistValue)
			{
				return await TokenizeWhereClause(objectName, whereClause, processObjectValue, processField, processPicklistValue, async (fieldName, originalFieldName) =>
				{
					var fieldInfo = await _vmTortenexApi.GetField(Object, fieldName);
					if (fieldInfo.Status == FieldInfo.FieldInfoStatus.ObjectNotFound)
					{
						WasErrorHandled = true;
						_vmTortenexApi.runErrorCallBack(_callBack, 11, new string[] { _queryObjectFunctionName, Object });
						return null;
					}
					if (fieldInfo.Status == FieldInfo.FieldInfoStatus.FieldNotFound || string.IsNullOrEmpty(fieldInfo.Name))
					{
						WasErrorHandled = true;
						_vmTortenexApi.runErrorCallBack(_callBack, 1121, new string[] { originalFieldName + "->" + fieldName });
						return null;
					}
					return fieldInfo;
				});
			}

			/// <summary>
			/// Rewrites a where clause token by token. Letters, digits, quotes and underscores
			/// build a token, and once a token opens with a quote every character joins it until
			/// the closing quote, so spaces inside quoted values stay together. Any other character
			/// ends the token and is copied as is. "WHERE status__v = 'Active' and x = 5" gives
			/// tokens WHERE, status__v, 'Active', and, x, 5; status__v goes through processField,
			/// and 'Active' may be mapped as a picklist value of that field.
			/// </summary>
			private static async Task<string> TokenizeWhereClause(string objectName, string whereClause, Func<string, string> processObjectValue, Func<string, string> processField, Func<string, string, string> processPicklistValue, Func<string, string, Task<FieldInfo>> getFieldInfo)
			{
				if (string.IsNullOrWhiteSpace(whereClause) || string.IsNullOrWhiteSpace(objectName))
				{
					return "";
				}

				var translatedWhereSB = new StringBuilder();
				var currentTokenSB = new StringBuilder();
				var lastField = string.Empty;
				var lastTranslatedField = string.Empty;

				foreach (var ch in whereClause)
				{
					if (IsTokenChar(ch) || IsOpenQuotedToken(currentTokenSB.ToString()))
					{
						currentTokenSB.Append(ch);
					}
					else
					{
						await ProcessToken();
						translatedWhereSB.Append(ch);
					}
				}
				// Flushes a token that runs to the end of the clause.
				await ProcessToken();

				return translatedWhereSB.Length > 0 ? translatedWhereSB.ToString() : "";

				async Task ProcessToken()
				{
					if (currentTokenSB.Length == 0)
					{
						return;
					}

					var token = currentTokenSB.ToString();
					// Keywords are checked first because they would also pass IsFieldToken.
					if (IsReservedKeyword(token))
					{
						translatedWhereSB.Append(token);
					}
					else if (IsFieldToken(token))
					{
						lastField = token;
						var translatedField = processField(token);
						translatedWhereSB.Append(translatedField);
						lastTranslatedField = translatedField;
					}
					else if (IsQuotedValue(token))
					{
						// A quoted value is translated only against the most recent field token,
						// and only when that field is a picklist or object_name__v. The quotes are
						// stripped for translation and put back afterwards; a null translation
						// keeps the original quoted text.
						var fieldValue = token;
						if (!string.IsNullOrWhiteSpace(lastTranslatedField))
						{
							var fieldInfo = await getFieldInfo(lastTranslatedField, lastField);
							// A null lookup means an error has already been sent, so the value is
							// not written.
							if (fieldInfo == null)
							{
								return;
							}

							if (fieldInfo.IsSuccess && TryGetTranslationType(fieldInfo, out var translationType))
							{
								var quotedValue = fieldValue;
								fieldValue = token.Trim('\'', '"');
								switch (translationType)
								{
									case FieldTranslationType.Picklist:
										fieldValue = processPicklistValue(lastTranslatedField, fieldValue);
										break;
									case FieldTranslationType.Object:
										fieldValue = processObjectValue(fieldValue);
										break;
									default:
										ServiceLocator.Current.GetInstance<ILogWrapper>().Error($"Unsupported translation type {translationType}", false);
										break;
								}
								fieldValue = fieldValue != null ? "'" + fieldValue + "'" : quotedValue;
							}
						}
						translatedWhereSB.Append(fieldValue);
					}
					else
					{
						translatedWhereSB.Append(token);
					}
					currentTokenSB.Clear();
				}

				static bool IsTokenChar(char ch) => char.IsLetterOrDigit(ch) || IsQuote(ch) || ch == '_';

				static bool IsReservedKeyword(string str) =>
					str.IsSameAs(QR_WHERE) || str.IsSameAs("and") || str.IsSameAs("or") || str.IsSameAs("between")
					|| str.IsSameAs("like") || str.IsSameAs("in") || str.IsSameAs("contains") || str.IsSameAs("null");

				// Numbers such as 5 contain no letter, so they are copied unchanged.
				static bool IsFieldToken(string token) =>
					token.All(ch => char.IsLetterOrDigit(ch) || ch == '_') && token.Any(char.IsLetter);

				// Needs more than two characters, so an empty '' is copied unchanged.
				static bool IsQuotedValue(string token) =>
					token.Length > 2 && IsQuote(token.First()) && IsQuote(token.Last());

				// True while the token starts with a quote and contains only that one quote.
				static bool IsOpenQuotedToken(string token) =>
					token.Length > 0 && IsQuote(token.First()) && token.Where(IsQuote).Count() == 1;

				static bool IsQuote(char ch) => ch == '"' || ch == '\'';
			}

			/// <summary>
			/// Picklists are tested before the object_name__v name check.
			/// </summary>
			private static bool TryGetTranslationType(FieldInfo field, out FieldTranslationType translationType)
			{
				translationType = FieldTranslationType.Picklist;
				if (field != null)
				{
					if (field.IsPicklistFieldType)
					{
						translationType = FieldTranslationType.Picklist;
						return true;
					}
					if (field.Name.IsSameAs("object_name__v"))
					{
						translationType = FieldTranslationType.Object;
						return true;
					}
				}
				return false;
			}

			private string getBeforeCcmTranslationFieldName(string fieldName)
			{
				return _ccmTranslatedFieldNames.TryGetValue(fieldName, out var originalFieldName) ? originalFieldName : fieldName;
			}

			private string getBeforeDocModelTranslationFieldName(string fieldName)
			{
				return _docModelTranslatedFieldNames.TryGetValue(fieldName, out var originalFieldName) ? originalFieldName : fieldName;
			}

			/// <summary>
			/// Mirrors CcmTranslate for the document model. Field names are translated against the
			/// keyword-mapped pre-translation object, and translated-to-original names are
			/// recorded.
			/// </summary>
			public async Task ClmDocModelTranslate()
			{
				if (await GetIsSkipClmDocModelTranslation() || !_vmTortenexApi.IsClmDocModelEnabled || string.IsNullOrWhiteSpace(Object))
				{
					return;
				}

				ObjectBeforeDocModelConvertion = Object;
				var translatedObjectType = _vmTortenexApi.ClmDocModelTranslator.ObjectToDocModel(ObjectKeywordToObjectName(Object));
				Object = translatedObjectType;
				_docModelTranslatedFieldNames.Clear();
				var translatedFieldNames = new List<string>();
				foreach (var fieldName in FieldNames)
				{
					var translatedFieldName = _vmTortenexApi.ClmDocModelTranslator.FieldToDocModel(ObjectKeywordToObjectName(ObjectBeforeDocModelConvertion), fieldName) ?? fieldName;
					_docModelTranslatedFieldNames.TryAdd(translatedFieldName, fieldName);
					translatedFieldNames.Add(translatedFieldName);
				}
				FieldNames = translatedFieldNames;

				foreach (var sortItem in SortFields)
				{
					sortItem.FieldName = _vmTortenexApi.ClmDocModelTranslator.FieldToDocModel(ObjectKeywordToObjectName(ObjectBeforeDocModelConvertion), sortItem.FieldName) ?? sortItem.FieldName;
				}
				await DocModelTranslateWhereClause();
			}

			/// <summary>
			/// Translates only field names in the where clause, then adds a type__v filter so that
			/// clm_presentation__v queries read presentation documents and key_message__v queries
			/// read slide documents.
			/// </summary>
			private async Task DocModelTranslateWhereClause()
			{
				if (!_vmTortenexApi.IsClmDocModelEnabled || string.IsNullOrWhiteSpace(Object))
				{
					return;
				}

				var translatedWhere = await TokenizeWhereClauseWithFieldInfo(Object, WhereString,
					objectValue => objectValue,
					fieldName => _vmTortenexApi.ClmDocModelTranslator.FieldToDocModel(ObjectKeywordToObjectName(ObjectBeforeDocModelConvertion), fieldName),
					(translatedField, fieldValue) => fieldValue);
				if (!string.IsNullOrWhiteSpace(translatedWhere))
				{
					WhereStringBeforeDocModelConvertion = WhereString;
					WhereString = translatedWhere;
				}

				if (string.Equals(ObjectBeforeDocModelConvertion, "clm_presentation__v", StringComparison.OrdinalIgnoreCase))
				{
					AppendDocumentTypeFilter("presentation__v");
				}
				else if (string.Equals(ObjectBeforeDocModelConvertion, "key_message__v", StringComparison.OrdinalIgnoreCase))
				{
					AppendDocumentTypeFilter("slide__v");
				}
			}

			/// <summary>
			/// An empty clause gives "WHERE type__v = 'slide__v'", and "WHERE a = 1" gives "WHERE
			/// (a = 1) and type__v = 'slide__v'".
			/// </summary>
			private void AppendDocumentTypeFilter(string documentType)
			{
				var typeCondition = "type__v = '" + documentType + "'";
				if (string.IsNullOrWhiteSpace(WhereString))
				{
					WhereString = "WHERE " + typeCondition;
					return;
				}

				var trimmedWhere = WhereString.TrimStart();
				var existingCondition = trimmedWhere.StartsWith("WHERE", StringComparison.OrdinalIgnoreCase)
					? trimmedWhere.Substring("WHERE".Length).Trim()
					: trimmedWhere.Trim();
				WhereString = string.IsNullOrEmpty(existingCondition)
					? "WHERE " + typeCondition
					: "WHERE (" + existingCondition + ") and " + typeCondition;
			}

			/// <summary>
			/// True when the object changed or any recorded field name differs from its original.
			/// </summary>
			private bool HasDocModelTranslationDelta
			{
				get
				{
					if (string.Equals(Object, ObjectBeforeDocModelConvertion, StringComparison.Ordinal))
					{
						return _docModelTranslatedFieldNames.Any(kv => !string.Equals(kv.Key, kv.Value, StringComparison.Ordinal));
					}
					return true;
				}
			}

			/// <summary>
			/// Rebuilds rows under the pre-document-model object and field names, mapping each
			/// value with FieldValueToObjectModel against the original object and field. Unlike the
			/// Ccm step, values keep their JSON type. Object is reset to its pre-document-model
			/// name at the end, and ReverseCcmTranslate relies on that to find the result. Failures
			/// send an error and return false.
			/// </summary>
			public async Task<bool> ReverseDocModelTranslate(QueryRecordResult queryRecordResult)
			{
				if (!_vmTortenexApi.IsClmDocModelEnabled)
				{
					return true;
				}
				if (!HasDocModelTranslationDelta)
				{
					return true;
				}

				var objectJProperty = ParseQueryRecordResult(queryRecordResult.Result, Object, out var resultJObject);
				if (objectJProperty != null)
				{
					var originalObjectJProperty = new JProperty(ObjectBeforeDocModelConvertion, new JArray());
					if (objectJProperty.HasValues && objectJProperty.Value.HasValues && originalObjectJProperty.Value is JArray originalObjectValueArray)
					{
						foreach (var row in objectJProperty.Value.Children())
						{
							var originalRow = new JObject();
							foreach (var child in row.Children())
							{
								if (child is JProperty fieldJProp)
								{
									var fieldName = fieldJProp.Name;
									var originalFieldName = getBeforeDocModelTranslationFieldName(fieldName);
									var fieldInfo = await _vmTortenexApi.GetField(Object, fieldName);
									if (!fieldInfo.IsSuccess)
									{
										if (fieldInfo.Status == FieldInfo.FieldInfoStatus.FieldNotFound)
										{
											_vmTortenexApi.runErrorCallBack(_callBack, 1021, new string[] { originalFieldName });
											return false;
										}
										_vmTortenexApi.runErrorCallBack(_callBack, 1211, new string[] { ObjectBeforeDocModelConvertion });
										return false;
									}

									var fieldValue = fieldJProp.Value;
									if (fieldValue != null)
									{
										var translationResult = _vmTortenexApi.ClmDocModelTranslator.FieldValueToObjectModel(ObjectKeywordToObjectName(ObjectBeforeDocModelConvertion), originalFieldName, fieldValue.ToString());
										if (translationResult != null)
										{
											switch (translationResult.Status)
											{
												case FieldValueToObjectModelStatus.NoOp:
													break;
												case FieldValueToObjectModelStatus.Success:
													fieldValue = translationResult.FieldValue;
													break;
												default:
													_vmTortenexApi.Logger.Error($"Reverse Document Model Field Value translation failed: value - {fieldValue}, error - {translationResult.Status}");
													_vmTortenexApi.runErrorCallBack(_callBack, 0);
													WasErrorHandled = true;
													return false;
											}
										}
									}
									originalRow.Add(originalFieldName, fieldValue);
								}
							}
							originalObjectValueArray.Add(originalRow);
						}
						objectJProperty.Remove();
						resultJObject.Add(originalObjectJProperty);
						queryRecordResult.Result = resultJObject.ToString();
					}
				}
				else
				{
					var emptyObjectJProperty = ParseQueryRecordResult(queryRecordResult.Result, Object, out var emptyResultJObject, true);
					if (emptyObjectJProperty != null)
					{
						var originalObjectJProperty = new JProperty(ObjectBeforeDocModelConvertion, new JArray());
						emptyObjectJProperty.Remove();
						emptyResultJObject.Add(originalObjectJProperty);
						queryRecordResult.Result = emptyResultJObject.ToString();
					}
				}

				Object = ObjectBeforeDocModelConvertion;
				return true;
			}

			/// <summary>
			/// Collects field tokens by running the tokenizer with identity transforms. It uses the
			/// same field lookup, so an unknown field before a quoted value already sends an error
			/// and sets WasErrorHandled.
			/// </summary>
			public async Task<HashSet<string>> GetWhereClauseFieldNames()
			{
				var whereClauseFieldNames = new HashSet<string>();
				await TokenizeWhereClauseWithFieldInfo(Object, WhereString,
					objectValue => objectValue,
					fieldName =>
					{
						whereClauseFieldNames.Add(fieldName);
						return fieldName;
					},
					(translatedField, fieldValue) => fieldValue);
				return whereClauseFieldNames;
			}

			private enum FieldTranslationType
			{
				Picklist,
				Object
			}
		}

		public class SortItem
		{
			public string FieldName { get; set; }

			public string Sort { get; set; }

			/// <summary>
			/// Empty when either part is missing. FieldName "name__v" with Sort "ASC" gives
			/// "name__v ASC".
			/// </summary>
			public string SortClause => !string.IsNullOrEmpty(FieldName) && !string.IsNullOrEmpty(Sort) ? FieldName + " " + Sort : string.Empty;

			public override string ToString()
			{
				return SortClause;
			}
		}

		/// <summary>
		/// Carries either the JSON text in Result together with NumRecords, or an ErrorCode and
		/// ErrorArgs for runErrorCallBack.
		/// </summary>
		public class QueryRecordResult
		{
			public QueryRecordResult()
			{
			}

			public QueryRecordResult(bool success, int errorCode, string[] errorArgs)
			{
				Success = success;
				ErrorCode = errorCode;
				ErrorArgs = errorArgs;
			}

			public bool Success { get; set; }

			public string Result { get; set; }

			public int NumRecords { get; set; }

			public int ErrorCode { get; set; }

			public string[] ErrorArgs { get; set; }
		}
	}
}
