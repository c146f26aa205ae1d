/*
 * Decides whether a call record shown in a related list can be deleted or edited from there. Both
 * checks start from the base class answer and can only narrow it. When the base allows the action,
 * the record is reloaded from the data service as a full MCall, and that object's IsDeleteable or
 * IsEditable result is used. Deletion also needs a delete__v item in a buttons__c section of the
 * record type's layout. If the record is not an MCall, or the reload does not return exactly one
 * row, the base answer stands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Metadata.SeltaVo.Metadata.VaultLayout;
using SeltaVo.Common;
using SeltaVo.Model;
using SeltaVo.Repository;

namespace SeltaVo.View.Call;

class CallRelatedList : TortenexRelatedList
{
    readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

    protected override bool IsDeleteablefromRL(SObject sObject)
    {
        var res = base.IsDeleteablefromRL(sObject);

        if (res)
        {
            // The layout check runs before the reload, so a layout without a delete button skips
            // the query.
            if (!HasDeleteAction(sObject.object_type__v))
                return false;

            var mCall = GetMCall(sObject);
            if (mCall != null)
            {
                res = mCall.IsDeleteable();
            }
        }

        return res;
    }

    protected override bool IsEditablefromRL(SObject sObject)
    {
        var res = base.IsEditablefromRL(sObject);
        if (res)
        {
            var mCall = GetMCall(sObject);
            if (mCall != null)
            {
                res = mCall.IsEditable();
            }
        }

        return res;
    }

    /// <summary>
    /// Returns null when sobj is not an MCall or the query matches zero or several rows; callers
    /// then keep the base result.
    /// </summary>
    MCall? GetMCall(SObject sobj)
    {
        if (sobj is MCall)
        {
            var dataService = DataServiceFactory.GetInstance();

            dataService.ObjectName = MCall.GetObjectName;
            // Selects every property declared directly on MCall plus the owner field, so the
            // reloaded object has MCall's own fields and its owner filled.
            dataService.SelectFields = new HashSet<string>();
            foreach (var propertyInfo in typeof(MCall).GetTypeInfo().DeclaredProperties)
            {
                dataService.SelectFields.Add(propertyInfo.Name);
            }
            dataService.SelectFields.Add(MSObjectCommon.ownerid__v_Constant);

            // Single quotes are doubled so the id can sit inside a quoted literal in the where
            // clause, e.g. ab'c becomes ab''c.
            var id = sobj.id?.Replace("'", "''");
            // Ids longer than 20 characters are also matched against the mobile id field, but only
            // if that field exists on the object; otherwise only id is compared.
            if (!string.IsNullOrEmpty(sobj.id)  &&  sobj.id.Length > 20  &&  _metadataProvider.DoesFieldExist(MCall.GetObjectName, MRepository.mobile_id__v_Constant))
            {
                dataService.WhereClause = $"id = '{id}' or {MRepository.mobile_id__v_Constant} = '{id}'";
            }
            else
            {
                dataService.WhereClause = "id = '" + id + "'";
            }
            dataService.Execute();
            if (dataService.GetSObjects().Count == 1)
            {
                return dataService.GetSObjects()[0] as MCall;
            }
        }
        return null;
    }

    bool HasDeleteAction(string recordType)
    {
        var res = false;
        try
        {
            if (string.IsNullOrEmpty(recordType)) // if no picklist offer (may be because no picklist or no recordtype access to it) - get default type to have still delete action if exist!
            {
                recordType = _metadataProvider.GetDefaultObjectTypeId(MCall.GetObjectName);
            }
            var layout = _metadataProvider.GetDescribeLayout(MCall.GetObjectName, recordType);
            if (layout != null)
            {
                // Scans each section whose name starts with buttons__c, and any item whose field
                // is delete__v enables deletion. An exception from the metadata calls leaves the
                // result false.
                res = layout.DetailSections.Where(section => section.Name.StartsWith("buttons__c")).SelectMany(section => section.Items).Any(i => i.Field == "delete__v");
            }
        }
        catch
        {
        }
        return res;
    }
}
