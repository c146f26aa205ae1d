/*
 * Builds and runs data-service queries for medical inquiry fulfillments and their responses, and
 * returns typed model objects. Each public method gets a fresh IDataService from
 * DataServiceFactory, sets the object name, select fields and where clause, and optionally
 * attaches parent or child services for related records. It then calls Execute and reads the
 * results with GetSObjects. The metadata provider supplies the current user id for owner filters
 * and reports whether optional fields such as mobile_id__v exist, which decides how wide a filter
 * is.
 */
namespace SeltaVo.Repository
{
    using CommonServiceLocator;
    using System.Collections.Generic;
    using System.Reflection;
    using Tortenex.CrmDesktop.Common.Interfaces.Core;
    using SeltaVo.Model;

    internal class RepoMedicalInqFF
    {
        /// <summary>
        /// Resolved through the service locator each time it is read, so this class holds no
        /// instance of its own.
        /// </summary>
        private static IMetadataProvider MetadataProvider
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IMetadataProvider>();
            }
        }

        /// <summary>
        /// Returns fulfillments with their initiating user, account and child responses. When
        /// isOpen is true, only the current user's records whose status is not completed__v are
        /// loaded. Otherwise all records are loaded, ordered by name. Records without a populated
        /// account reference are dropped from the result.
        /// </summary>
        public static List<MMedicalInquiryFulfillment> getMedicalInqFFs(bool isOpen = false)
        {
            List<MMedicalInquiryFulfillment> listresult = new List<MMedicalInquiryFulfillment>();

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "medical_inquiry_fulfillment__v";
            dataService.SelectFields = new HashSet<string>();
            dataService.SelectFields.Add("id");
            dataService.SelectFields.Add("name__v");
            dataService.SelectFields.Add("ownerid__v");

            // Every property declared directly on the model type is requested as a field, so
            // adding a property to MMedicalInquiryFulfillment adds it to the query. Inherited
            // properties are not returned by DeclaredProperties.
            foreach (PropertyInfo p in typeof(MMedicalInquiryFulfillment).GetTypeInfo().DeclaredProperties)
            {
                dataService.SelectFields.Add(p.Name);
            }

            // Logged In User
            string currentUserId = MetadataProvider.GetUserInfo()?.userId;
            // In the open case the ordering is written into the where clause itself and
            // OrderByClause is not set here. The other branch sets no where clause at all.
            if (isOpen)
            {
                dataService.WhereClause = "ownerid__v='" + currentUserId + "' and medical_inquiry_fulfillment_status__v != 'completed__v' order by name__v";
            }
            else
            {
                dataService.OrderByClause = " Order by name__v";
            }
            // The parent lookup through initiated_by__vr brings the initiating user's id and name
            // into each record's references.
            IDataService user_data_service = DataServiceFactory.GetInstance();
            user_data_service.ObjectName = "user__sys";
            user_data_service.SelectFields = new HashSet<string>();
            user_data_service.SelectFields.Add("id");
            user_data_service.SelectFields.Add("name__v");
            dataService.AddParent("initiated_by__vr", user_data_service);

            IDataService acct_data_service = DataServiceFactory.GetInstance();
            acct_data_service.ObjectName = "account__v";
            acct_data_service.SelectFields = new HashSet<string>();
            acct_data_service.SelectFields.Add("id");
            acct_data_service.SelectFields.Add("name__v");
            dataService.AddParent("account__vr", acct_data_service);

            IDataService missionProductDataService = DataServiceFactory.GetInstance();
            missionProductDataService.ObjectName = "medical_inquiry_fulfillment_response__v";
            missionProductDataService.SelectFields = new HashSet<string>();
            missionProductDataService.SelectFields.Add("id");
            missionProductDataService.SelectFields.Add("name__v");
            missionProductDataService.SelectFields.Add("ownerid__v");
            
            // The response child requests every field the metadata reports for its object, on top
            // of the three fixed ones. The HashSet absorbs any duplicates.
            var fields = MetadataProvider.GetObjectFields("medical_inquiry_fulfillment_response__v");
            foreach (global::Metadata.SeltaVo.Metadata.VaultObject.Field field in fields)
            {
                missionProductDataService.SelectFields.Add(field.Name);
            }
            
            // Parents and children have to be attached before Execute, because the query is issued
            // there.
            dataService.AddChild("medical_inquiry_fulfillment_response__vr", missionProductDataService);
            dataService.Execute();

            IList<SObject> objects = dataService.GetSObjects();
            foreach (SObject record in objects)
            {
                MMedicalInquiryFulfillment wrappedObject =  record as MMedicalInquiryFulfillment;

                // Keeps only records whose References map holds account__vr with a non-empty id.
                // For example, a fulfillment whose account reference is present but has an empty
                // id is skipped.
                if (wrappedObject.References.ContainsKey("account__vr") && wrappedObject.References["account__vr"] != null && !string.IsNullOrEmpty(wrappedObject.References["account__vr"].id))
                {
                    listresult.Add(wrappedObject);
                }
            }

            return listresult;
        }

        /// <summary>
        /// Limits the query to the current user's non-completed fulfillments for one account and
        /// joins only the account parent. No initiator or response data is loaded, and no account
        /// check is done after loading.
        /// </summary>
        public static List<MMedicalInquiryFulfillment> getMedicalInqFFs(string accountId)
        {
            List<MMedicalInquiryFulfillment> listresult = new List<MMedicalInquiryFulfillment>();

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "medical_inquiry_fulfillment__v";
            dataService.SelectFields = new HashSet<string>();
            dataService.SelectFields.Add("id");
            dataService.SelectFields.Add("name__v");
            dataService.SelectFields.Add("ownerid__v");

            foreach (PropertyInfo p in typeof(MMedicalInquiryFulfillment).GetTypeInfo().DeclaredProperties)
            {
                dataService.SelectFields.Add(p.Name);
            }

            // Logged In User
            string currentUserId = MetadataProvider.GetUserInfo()?.userId;
            // The account filter is part of the where clause, so every returned record already
            // belongs to accountId. No ordering by name is applied in this overload.
            dataService.WhereClause = "ownerid__v='" + currentUserId + "' and medical_inquiry_fulfillment_status__v != 'completed__v' and account__v = '" + accountId + "'";
           
            IDataService acct_data_service = DataServiceFactory.GetInstance();
            acct_data_service.ObjectName = "account__v";
            acct_data_service.SelectFields = new HashSet<string>();
            acct_data_service.SelectFields.Add("id");
            acct_data_service.SelectFields.Add("name__v");
            dataService.AddParent("account__vr", acct_data_service);

            dataService.Execute();

            IList<SObject> objects = dataService.GetSObjects();
            foreach (SObject record in objects)
            {
                MMedicalInquiryFulfillment wrappedObject = record as MMedicalInquiryFulfillment;
                listresult.Add(wrappedObject);
            }

            return listresult;
        }

        /// <summary>
        /// Returns the status of one fulfillment response, or an empty string when no record
        /// matches.
        /// </summary>
        public static string GetMIFResponseStatus(string id)
        {
            string result = string.Empty;

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "medical_inquiry_fulfillment_response__v";
            dataService.SelectFields = new HashSet<string>();
            dataService.SelectFields.Add("id");
            dataService.SelectFields.Add("medical_inquiry_fulfillment_respo_status__v");

            // When that field exists, an id longer than 20 characters is also matched against
            // mobile_id__v, so a record can be found by either its server id or its mobile id.
            // Shorter or empty ids are matched against id only.
            if (!string.IsNullOrEmpty(id) && id.Length > 20 && MetadataProvider.DoesFieldExist("medical_inquiry_fulfillment_response__v", "mobile_id__v"))
            {
                dataService.WhereClause = $"id = '{id}' or mobile_id__v = '{id}'";
            }
            else
            {
                dataService.WhereClause = "id = '" + id + "'";
            }
            
            dataService.Execute();

            IList<SObject> objects = dataService.GetSObjects();
            // If several records match, the status of the last one returned wins.
            foreach (SObject record in objects)
            {
                result = (record as MMIFulfillmentResponse).medical_inquiry_fulfillment_respo_status__v;
            }

            return result;
        }

        /// <summary>
        /// Returns the responses linked to a call, matched by callId. The mobile id is matched too
        /// when call2__v has a mobile_id__v field and callMobileId is not empty. An empty callId
        /// returns an empty list without querying.
        /// </summary>
        public static List<MMIFulfillmentResponse> GetMIFRs(string callId, string callMobileId)
        {
            if (string.IsNullOrEmpty(callId))
            {
                return new List<MMIFulfillmentResponse>();
            }

            List<MMIFulfillmentResponse> result = new List<MMIFulfillmentResponse>();

            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "medical_inquiry_fulfillment_response__v";
            dataService.SelectFields = new HashSet<string>();
            dataService.SelectFields.Add("id");
            dataService.SelectFields.Add("medical_inquiry_fulfillment_respo_status__v");
            dataService.SelectFields.Add("interaction__v");

            if (MetadataProvider.DoesFieldExist("call2__v", "mobile_id__v") && !string.IsNullOrEmpty(callMobileId))
            {
                dataService.WhereClause = "interaction__v='" + callId + "' or interaction__v='" + callMobileId + "'";
            }
            else
            {
                dataService.WhereClause = "interaction__v='" + callId + "'";
            }
            
            dataService.Execute();

            IList<SObject> objects = dataService.GetSObjects();
            foreach (SObject record in objects)
            {
                MMIFulfillmentResponse wrappedObject = record as MMIFulfillmentResponse;
                result.Add(wrappedObject);
            }

            return result;
        }
    }
}
