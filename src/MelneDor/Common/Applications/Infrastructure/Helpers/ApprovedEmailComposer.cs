/*
 * Builds the web URL that opens the approved-email send page, either to share presentations with
 * an account or to send a template with its fragments. Each public method collects query
 * parameters in a dictionary, always starting with the entry point, and passes them to
 * ComposeVisualForceUrl. That method keeps only the scheme, host and port of the current session's
 * REST endpoint, appends the fixed page path, then appends the query string built by
 * QueryParamBuilder. When no endpoint is known, the methods log an error and return null instead
 * of a URL.
 */
namespace MelneDor.Common.Applications.Infrastructure.Helpers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using CommonServiceLocator;
	using MelneDor.Common.Applications.Interfaces;
	using MelneDor.Common.Applications.Services;
	using MelneDor.Common.Wrappers;

	using Tortenex.CrmDesktop.Common.Features;

	public class ApprovedEmailComposer : IApprovedEmailComposer
	{
		/// <summary>
		/// The route contains '#', so the query string appended after this path lies inside the URL
		/// fragment.
		/// </summary>
		public static string ApprovedEmail_Path_SendPage => "/ui/#app/page/send-email";

		public static string ApprovedEmail_Param_Location => "entryPoint";

		public static string ApprovedEmail_Param_Template => "template";

		public static string ApprovedEmail_ParamValue_Fragments => "fragments";

		public static string ApprovedEmail_ParamValue_TransactionObject => "transactionObject";

		public static string ApprovedEmail_ParamValue_TransactionId => "transactionId";

		public static string ApprovedEmail_ParamValue_SelectedAccount => "recipients";

		public static string ApprovedEmail_ParamValue_Presentations => "presentations";

		public string ComposeApprovedEmail_ShareClmPresentations(
			string accountId,
			IList<string> presentationIds,
			string parentCallId,
			ApprovedEmailLocation location)
		{
			var qs = new Dictionary<string, string>
			{
				{ ApprovedEmail_Param_Location, location.ToString() }
			};

			// A parent call links the email to that call record, so the object name and the call
			// id are always added as a pair.
			if (parentCallId.IsSomething())
			{
				qs.Add (
					ApprovedEmail_ParamValue_TransactionObject,
					"call2__v");
				qs.Add(
					ApprovedEmail_ParamValue_TransactionId,
					parentCallId);
			}

			// Blank or whitespace account ids are skipped rather than sent as an empty recipient.
			if (string.IsNullOrWhiteSpace(accountId) == false)
			{
				qs.Add (
					ApprovedEmail_ParamValue_SelectedAccount,
					accountId);
			}

			// Ids are joined into one comma-separated value, e.g. ["a1","b2"] gives "a1,b2"; a
			// null or empty list adds no parameter.
			if (presentationIds != null && presentationIds.Count > 0)
			{
				qs.Add (
					ApprovedEmail_ParamValue_Presentations,
					string.Join(",", presentationIds));
			}

			return ComposeVisualForceUrl(ApprovedEmail_Path_SendPage, qs);
		}

		/// <summary>
		/// Same flow as the presentation variant, but it carries a template id and fragment ids
		/// instead of a recipient and presentations.
		/// </summary>
		public string ComposeApprovedEmail_JSApi(
			string parentCallId,
			string templateId,
			List<string> fragmentIds,
			ApprovedEmailLocation location)
		{
			var qs = new Dictionary<string, string>
			{
				{ ApprovedEmail_Param_Location, location.ToString() }
			};

			if (parentCallId.IsSomething())
			{
				qs.Add (
					ApprovedEmail_ParamValue_TransactionObject,
					"call2__v");
				qs.Add (
					ApprovedEmail_ParamValue_TransactionId,
					parentCallId);
			}

			if (string.IsNullOrWhiteSpace(templateId) == false)
			{
				qs.Add (
					ApprovedEmail_Param_Template,
					templateId);
			}

			// Fragment ids are joined with commas just like presentation ids; a null or empty list
			// adds nothing.
			if (fragmentIds != null && fragmentIds.Count > 0)
			{
				qs.Add (
					ApprovedEmail_ParamValue_Fragments,
					string.Join(",", fragmentIds));
			}

			return ComposeVisualForceUrl(ApprovedEmail_Path_SendPage, qs);
		}

		/// <summary>
		/// Returns the VF URL based from the endpoint url and passed in parameters.
		/// </summary>
		/// <param name="vfPath">The path to the VF page.</param>
		/// <param name="mapQueryString">The query string parameters.</param>
		/// <returns>A string representing the url.</returns>
		private string ComposeVisualForceUrl(
			string vfPath,
			Dictionary<string, string> mapQueryString)
		{
			// Resolved on every call, so the URL follows whichever session is current when the
			// method runs.
			var sessionContextProvider = ServiceLocator.Current.GetInstance<SessionContextProvider>();

			// Any missing link in this chain yields null, which takes the error path below.
			string endpointUrl = sessionContextProvider?.AuthContext?.RestApiParams?.EndPoint;

			if (string.IsNullOrWhiteSpace(endpointUrl))
			{
				ServiceLocator.Current.GetInstance<ILogWrapper>()
					.Error("endpointUrl is null", true);
				return null;
			}

			var sbUrl = new System.Text.StringBuilder();

			// A non-blank endpoint that is not an absolute URI makes this constructor throw, and
			// nothing in this method catches it.
			var uri = new Uri(endpointUrl);
			// Drops the path of the REST endpoint, keeping scheme, host and a non-default port, so
			// the page path can be appended directly.
			string authority = uri.GetLeftPart(UriPartial.Authority);
			sbUrl.Append(authority);
			sbUrl.Append(vfPath);

			if (mapQueryString != null)
			{
				var queryParamBuilder = QueryParamBuilder.New;
				foreach (var kvp in mapQueryString)
				{
					queryParamBuilder.Add(kvp.Key, kvp.Value);
				}

				if (queryParamBuilder.IsEmpty == false)
					sbUrl.Append(queryParamBuilder.Build());
			}

			return sbUrl.ToString();
		}
	}
}
