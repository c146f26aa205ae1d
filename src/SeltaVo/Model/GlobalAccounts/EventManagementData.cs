/*
 * Turns a JSON reply into typed records. CreateFromJSON reads the status and returns early unless
 * it is SUCCESS. Otherwise it builds one AccountRelatedData for the reply's account and fills it
 * with a new T for each entry in the related list. Every JSON property of an entry is first
 * converted by GetValueFromJsonToken and then copied through SetValue. Which list is read depends
 * on whether T is exactly MChildAccountGAB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SeltaVo.Model.GlobalAccounts
{
    /// <summary>
    /// Represents a response containing both child and parent account data
    /// </summary>
    public class GlobalDataResponse<T> where T : SObject, new()
    {
        /// <summary>
        /// List of parent accounts, each with a list of child accounts
        /// </summary>
        public List<AccountRelatedData<T>> Data { get; set; }

        /// <summary>
        /// The response status (is it SUCCESS?)
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Helper property, is the response status SUCCESS?
        /// </summary>
        public bool IsSuccess => this.Status == "SUCCESS";

        /// <summary>
        /// Data starts as an empty list, so a reply that is not SUCCESS still returns an empty,
        /// usable Data.
        /// </summary>
        public GlobalDataResponse()  {
            this.Data = new List<AccountRelatedData<T>>();
        }

        /// <summary>
        /// Create a data response from JSON response of GAB API
        /// </summary>
        /// <param name="jObject"></param>
        /// <returns>A Global response</returns>
        public static GlobalDataResponse<T> CreateFromJSON(JObject jObject)
        {
            var response = new GlobalDataResponse<T>();
            // responseStatus must be present: the indexer gives null for a missing key, and
            // calling ToString on null throws.
            response.Status = jObject["responseStatus"].ToString();
            if (!response.IsSuccess)
                return response;

            // This is an exact type check. A subclass of MChildAccountGAB does not count, so it
            // reads affiliations instead of relatedAccounts.
            bool isChildAccount = (typeof(T) == typeof(MChildAccountGAB));

            string relatedDataKey = isChildAccount ? "relatedAccounts" : "affiliations";

            var responseData = jObject["data"];
            // Only one parent entry is built per reply. accountId is read with ?., so a missing id
            // gives null rather than throwing.
            var toAdd = new AccountRelatedData<T>() { Account_id = responseData["accountId"]?.ToString() };
            response.Data.Add(toAdd);

            foreach (var relatedAccount in responseData[relatedDataKey])
            {
                var newObject = new T();
                // Iterating a JSON object yields its properties. Each one is copied onto the new
                // object under its JSON key name.
                foreach (var property in relatedAccount)
                {
                    var propText = property.ToObject<JProperty>();
                    newObject.SetValue(propText.Name.ToString(), GetValueFromJsonToken(propText.Value));
                }

                // We need to set this to false, as this field will not be populated from GAB
                if (isChildAccount)
                {
                    // This runs after the property loop, so it overrides any IsInsideTerritory
                    // value the JSON carried.
                    newObject.SetValue("IsInsideTerritory", false);
                }

                toAdd.RelatedData.Add(newObject);
            }

            return response;
        }

        /// <summary>
        /// Converts a token according to its JSON type. A null token or JSON null gives null, and
        /// objects stay as JObject. Arrays become one ';'-joined string built recursively, e.g.
        /// ["A",["B","C"]] gives "A;B;C" and ["A",null] gives "A;".
        /// </summary>
        private static object GetValueFromJsonToken(JToken token)
        {
            object theValue = null;

            if (token != null)
            {
                switch (token.Type)
                {
                    case JTokenType.Boolean:
                        theValue = token.Value<bool>();
                        break;
                    case JTokenType.Object:
                        theValue = (JObject)token;
                        break;
                    case JTokenType.Integer:
                        // Integers are read as int and other numbers as float, so fractional
                        // values keep only float precision.
                        theValue = token.Value<int>();
                        break;
                    case JTokenType.Float:
                        theValue = token.Value<float>();
                        break;
                    case JTokenType.Date:
                        theValue = token.Value<DateTime>();
                        break;
                    case JTokenType.Null:
                        theValue = null;
                        break;
                    case JTokenType.Array:
                        var arrayToken = token.Value<JArray>();
                        theValue = String.Join(";", arrayToken.Select(GetValueFromJsonToken));
                        break;
                    // Strings and any other token types fall back to their text form.
                    default:
                        theValue = token.Value<string>();
                        break;
                }
            }

            return theValue;
        }

    }

    /// <summary>
    /// Pairs one account id with its related records. The constructor creates the list, so callers
    /// can Add without a null check.
    /// </summary>
    public class AccountRelatedData<T> where T : SObject
    {
        public AccountRelatedData()
        {
            RelatedData = new List<T>();
        }

        public String Account_id { get; set; }

        public List<T> RelatedData { get; set; }
    }
}
