/*
 * Queries medical inquiry fulfillment records and their responses through data service instances
 * from the factory. Each query gets an object name, fields and a where or order clause, then runs
 * Execute and is read back with GetSObjects. The current user's id from the metadata provider
 * limits the open list and the per-account list. Single quotes in values are doubled by
 * EscapeQuotes before those values are joined into where clauses. Checks on field metadata decide
 * whether a mobile id is matched as well. No state is kept between calls.
 */
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using SeltaVo.Model;
using System;
using System.Reflection;
using System.Collections.Generic;
using CommonServiceLocator;

namespace SeltaVo.Repository
{
    public class RepoMedicalInqFF
    {
        /// <summary>
        /// Resolved from the service locator on every access, so nothing is held here.
        /// </summary>
        private static IMetadataProvider MetadataProvider { get { return ServiceLocator.Current.GetInstance<IMetadataProvider>(); } }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted literal, e.g. O'Neil becomes
        /// O''Neil; null stays null, and string concatenation then turns it into an empty literal
        /// ''.
        /// </summary>
        private static string EscapeQuotes(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// With isOpen true, only the current user's fulfillments that are not completed are
        /// queried; otherwise all are loaded, ordered by name. The user and account are attached as
        /// parents and the responses as children, and the results are then filtered by account.
        /// </summary>
        public static List<MMedicalInquiryFulfillment> getMedicalInqFFs(bool isOpen = false)
        {
            List<MMedicalInquiryFulfillment> fulfillmentRequests = new List<MMedicalInquiryFulfillment>();
            IDataService mif = DataServiceFactory.GetInstance();
            mif.ObjectName = "medical_inquiry_fulfillment__v";
            mif.SelectFields = new HashSet<string> { "id", "name__v", "ownerid__v" };
            // Every declared property of the model is selected as a field, so the model's property
            // names must match field names on the object.
            foreach (PropertyInfo pi in typeof(MMedicalInquiryFulfillment).GetTypeInfo().DeclaredProperties)
            {
                mif.SelectFields.Add(pi.Name);
            }

            var currentUserId = MetadataProvider.GetUserInfo()?.userId;
            if (isOpen)
            {
                mif.WhereClause = "ownerid__v='" + EscapeQuotes(currentUserId) + "' and medical_inquiry_fulfillment_status__v != 'completed__v' order by name__v";
            }
            else
            {
                mif.OrderByClause = " Order by name__v";
            }

            IDataService user = DataServiceFactory.GetInstance();
            user.ObjectName = "user__sys";
            user.SelectFields = new HashSet<string> { "id", "name__v" };
            mif.AddParent("initiated_by__vr", user);

            IDataService account = DataServiceFactory.GetInstance();
            account.ObjectName = "account__v";
            account.SelectFields = new HashSet<string> { "id", "name__v" };
            mif.AddParent("account__vr", account);

            IDataService mifr = DataServiceFactory.GetInstance();
            mifr.ObjectName = "medical_inquiry_fulfillment_response__v";
            mifr.SelectFields = new HashSet<string> { "id", "name__v", "ownerid__v" };
            // Response fields come from metadata rather than from a model type, so every field the
            // response object defines is selected.
            foreach (var field in MetadataProvider.GetObjectFields("medical_inquiry_fulfillment_response__v"))
            {
                mifr.SelectFields.Add(field.Name);
            }
            mif.AddChild("medical_inquiry_fulfillment_response__vr", mifr);
            mif.Execute(true);
            foreach (MMedicalInquiryFulfillment request in mif.GetSObjects())
            {
                // Records whose account reference is absent, null or has an empty id are dropped;
                // the account overload below does no such filtering.
                if (request.References.ContainsKey("account__vr") && request.References["account__vr"] != null && !string.IsNullOrEmpty(request.References["account__vr"].id))
                { 
                   fulfillmentRequests.Add(request);
                }
            }
            return fulfillmentRequests;
        }

        /// <summary>
        /// Lists the current user's fulfillments that are not completed for one account, with only
        /// the account attached as a parent; it loads no user parent and no response children.
        /// </summary>
        public static List<MMedicalInquiryFulfillment> getMedicalInqFFs(string accountId)
        {
            List<MMedicalInquiryFulfillment> fulfillmentRequests = new List<MMedicalInquiryFulfillment>();
            IDataService mif = DataServiceFactory.GetInstance();
            mif.ObjectName = "medical_inquiry_fulfillment__v";
            mif.SelectFields = new HashSet<string> { "id", "name__v", "ownerid__v" };
            foreach (PropertyInfo pi in typeof(MMedicalInquiryFulfillment).GetTypeInfo().DeclaredProperties)
            {
                mif.SelectFields.Add(pi.Name);
            }
            var currentUserId = MetadataProvider.GetUserInfo()?.userId;
            mif.WhereClause = "ownerid__v='" + EscapeQuotes(currentUserId) + "' and medical_inquiry_fulfillment_status__v != 'completed__v' and account__v = '" + EscapeQuotes(accountId) + "'";
            
            IDataService account = DataServiceFactory.GetInstance();
            account.ObjectName = "account__v";
            account.SelectFields = new HashSet<string> { "id", "name__v" };
            mif.AddParent("account__vr", account);
            
            mif.Execute(true);
            foreach (MMedicalInquiryFulfillment request in mif.GetSObjects())
            {
                fulfillmentRequests.Add(request);
            }
            return fulfillmentRequests;
        }

        /// <summary>
        /// Returns the status of the response matching id, or an empty string when no row matches;
        /// if several rows match, the last one read wins.
        /// </summary>
        public static string GetMIFResponseStatus(string id)
        {
            string status = string.Empty;
            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "medical_inquiry_fulfillment_response__v";
            dataService.SelectFields = new HashSet<string>() { "id", "medical_inquiry_fulfillment_respo_status__v" };
            // Ids longer than 20 characters are also matched against mobile_id__v when that field
            // exists, so the record is found by either column.
            if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist("medical_inquiry_fulfillment_response__v", "mobile_id__v"))
            {
                dataService.WhereClause = $"id = '{EscapeQuotes(id)}' or mobile_id__v = '{EscapeQuotes(id)}'";
            }
            else
            {
                dataService.WhereClause = "id = '" + EscapeQuotes(id) + "'";
            }
            
            dataService.Execute(true);
            foreach (MMIFulfillmentResponse fr in dataService.GetSObjects())
            {
                status = fr.medical_inquiry_fulfillment_respo_status__v;
            }
            return status;
        }

        /// <summary>
        /// Returns the responses whose interaction__v equals the call id, and also the call's
        /// mobile id when that applies; a null or empty callId gives an empty list without
        /// querying.
        /// </summary>
        public static List<MMIFulfillmentResponse> GetMIFRs(string callId, string callMobileId)
        {
            if (string.IsNullOrEmpty(callId))
            {
                return new List<MMIFulfillmentResponse>();
            }
            var list = new List<MMIFulfillmentResponse>();
            var dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "medical_inquiry_fulfillment_response__v";
            dataService.SelectFields = new HashSet<string>(){"id","medical_inquiry_fulfillment_respo_status__v", "interaction__v"};
            // The check for mobile_id__v is made on call2__v, not on the response object, and it
            // also needs a non-empty mobile id.
            if (MetadataProvider.DoesFieldExist("call2__v", "mobile_id__v") && !string.IsNullOrEmpty(callMobileId))
            {
                dataService.WhereClause = "interaction__v='" + EscapeQuotes(callId) + "' or interaction__v='" + EscapeQuotes(callMobileId) + "'";
            }
            else
            {
                dataService.WhereClause = "interaction__v='" + EscapeQuotes(callId) + "'";
            }

            dataService.Execute(true);
            foreach (MMIFulfillmentResponse fr in dataService.GetSObjects())
            {
                list.Add(fr);
            }
            return list;
        }
    }
}
