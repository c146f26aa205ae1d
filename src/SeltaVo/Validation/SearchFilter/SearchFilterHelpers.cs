/*
 * Resolves dotted field expressions such as "object.reference.field" for search filters. The first
 * part names the starting object, or "@User" for the logged-in user; each middle part must be a
 * reference field leading to another object, and the last part gives the value. GetExpectedType
 * walks only the metadata to classify the result type, while GetExpressionValue walks the actual
 * records, loading each referenced record by id. Metadata services are fetched from the service
 * locator on every access.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using SQLite;
using SeltaVo.Service;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Common;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common;
using CommonServiceLocator;

namespace SeltaVo.Validation.SearchFilter
{
    public class SearchFilterHelpers : ISearchFilterHelpers
    {
        private const string UserGlobalToken = "@User";

        private IMetadataProvider MetadataProvider
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IMetadataProvider>();
            }
        }

        private IMetadataDbService MetadataDbService
        {
            get
            {
                return ServiceLocator.Current.GetInstance<IMetadataDbService>();
            }
        }

        /// <summary>
        /// Returns Invalid rather than throwing: too few parts, an unknown object or field, a
        /// non-reference in a middle position, or any exception all give Invalid. Example: for
        /// "a.b.c", b must be an Object field whose ReferenceTo names the object where c is looked
        /// up, and c's field type picks the result.
        /// </summary>
        public ExpectedResultType GetExpectedType(string sourceObjName, string FieldExpression)
        {
            try
            {
                string[] parts = FieldExpression.Split('.');
                if (parts.Length < 2)
                {
                    return ExpectedResultType.Invalid;
                }
                String objName = String.Empty;
                if (parts[0].StartsWith(UserGlobalToken))
                {
                    // An "@User" prefix resolves against the "user__sys" object metadata.
                    objName = "user__sys";
                }
                else
                {
                    objName = parts[0];
                }
                Field field = null;
                for (int i = 1; i < parts.Length; i++)
                {
                    DescribeObjectResult obj = MetadataProvider.GetDescribeObjectResult(objName);
                    string nextFldName = parts[i];
                    if (obj == null)
                    {
                        // Role and Profile have no describe result here, so these two paths are
                        // answered directly as strings.
                        if (objName == "Role" && nextFldName == "id")
                        {
                            return ExpectedResultType.String;
                        }
                        if (objName == "Profile" && nextFldName == "Name")
                        {
                            return ExpectedResultType.String;
                        }
                        return ExpectedResultType.Invalid;
                    }
                    
                    field = MetadataProvider.GetFieldDefn(objName, nextFldName, true);
                    if (field == null)
                    {
                        // A part naming a child relationship resolves to that relationship's field
                        // on the current object.
                        ChildRelationship childRel = obj.ChildRelationships.FirstOrDefault(x => x.Name == nextFldName);
                        if (childRel != null)
                        {
                            field = MetadataProvider.GetFieldDefn(objName, childRel.Field, true);
                        }
                        if (field == null && nextFldName == "object_type__v")
                        {
                            field = MetadataProvider.GetFieldDefn(objName, "object_type__v", true);
                        }
                    }
                    
                    if (field == null)
                    {
                        return ExpectedResultType.Invalid;
                    }
                    else if (field.Type != FieldType.Object && i != parts.Length - 1)
                    {
                        return ExpectedResultType.Invalid;
                    }
                    else if (field.Type == FieldType.Object)
                    {
                        objName = field.ReferenceTo; // Gets the next object to check.
                    }
                }
                
                if (field == null)
                {
                    return ExpectedResultType.Invalid;
                }
                else
                {
                    switch (field.Type)
                    {
                        case FieldType.Boolean:
                            return ExpectedResultType.Boolean;
                        case FieldType.Number:
                            return ExpectedResultType.Numerical;
                        case FieldType.Date:
                        case FieldType.DateTime:
                            return ExpectedResultType.Date;
                        case FieldType.Picklist:
                            return ExpectedResultType.PickList;
                        // Any other type, including an Object field in the last position, is
                        // reported as String.
                        default:
                            return ExpectedResultType.String;
                    }
                }
            }
            catch
            {
                return ExpectedResultType.Invalid;
            }
        }

        /// <summary>
        /// Example: "call.account__r.id" becomes "call.account__c", reading the stored id instead
        /// of loading the related record. Replace swaps every "__r.id" in the string, not only the
        /// final one.
        /// </summary>
        public string OptimizeExpression(string expression)
        {
            // the "__r.id" expression has no match in metadata. Internally you should use the id directly because the built-in
            // look up on a reference to an id is very very slow for objects with thousands of relationships
            if (expression.EndsWith("__r.id"))
            {
                return expression.Replace("__r.id", "__c");
            }
            return expression;
        }

        
        /// <summary>
        /// Throws FilterExpressionExecption for fewer than two parts, a missing start record, an
        /// unresolvable or non-reference middle part, or an empty reference value.
        /// </summary>
        public object GetExpressionValue(SObject parent, SObject currentSobj, string FieldExpression, bool IsLoadedLookup, bool extendedLookup=false)
        {
            string[] parts = OptimizeExpression(FieldExpression).Split('.');
            if (parts.Length < 2)
            {
                throw new FilterExpressionExecption("Invalid Expression not enough parts");
            }

            SObject currentObject = null;

            if (parts[0].StartsWith(UserGlobalToken))
            {
                // The "@User" path reads parts[1] from the logged-in user and returns at once, so
                // further parts are not followed.
                MUser user = MUser.LoginUser;
                return ValidationHelpers.GetValueFromSobj(false, user, parts[1], true, false, false);
            }
            else
            {
                currentObject = currentSobj;
            }
            if (currentObject == null) { throw new FilterExpressionExecption("InValidReference"); }

            var metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
            
            for (int i = 1; i < parts.Length; i++)
            {
                if (i == parts.Length -1)
                {
                    // The stored type id is translated into its type label through metadata,
                    // unless extendedLookup asks for the normal read below.
                    if (parts[i] == "object_type__v" && !extendedLookup)
                    {
                        var id = GetObjectValue(false, currentObject, parts[i], IgnoreMemory: true, allowTruncateId: false) as string;
                        if (id == null)
                        {
                            return null;
                        }

                        return metadataProvider.GetObjectTypeLabelById(id, currentObject.SObjName);
                    }

                    bool isOnLayout = false;
                    
                    // isOnLayout can only be true for a field on the starting record (i == 1); for
                    // loaded lookups that is enough, otherwise the field must also be on the edit
                    // layout. It selects how GetValueFromSobj reads the value, and IgnoreMemory is
                    // always its inverse.
                    if (IsLoadedLookup)
                    {
                        isOnLayout = i == 1;
                    }
                    else
                    {
                        isOnLayout = i == 1 && (metadataProvider.IsFieldOnEditLayout( currentObject.SObjName, currentObject.object_type__v, parts[i]));    
                    }
                    
                    return GetObjectValue(isOnLayout, currentObject, parts[i], IgnoreMemory: !isOnLayout, allowTruncateId: false);
                }
                else
                {
                    string fldName = parts[i];
                    var childObj = metadataProvider.GetDescribeObjectResult(currentObject.SObjName);
                    var lk = metadataProvider.GetObjectField(fldName, currentObject.SObjName, true);

                    // Tried in order when the part is not a field name: a child relationship with
                    // that name, the "ObjectType" alias for object_type__v, then a field whose
                    // outbound relationship name equals the part; fldName is switched to the real
                    // field so the read below uses it.
                    if (lk == null)
                    {
                        // we don't process type name correctly yet, otherwise editing this would "break" something:
                        // since the child relationship and type name might be the same it would return the type instead of the record
                        // additionally we add a child relationship element to "Field" although it is not actually a field by definition
                        ChildRelationship childRelationship =
                             childObj.ChildRelationships.FirstOrDefault(x => x.Name == fldName);
                        if (childRelationship != null)
                        {
                            lk = metadataProvider.GetObjectField(childRelationship.Field, currentObject.SObjName, true);
                            fldName = childRelationship.Field;
                        }

                        if (lk == null && fldName == "ObjectType")
                        {
                            lk = metadataProvider.GetObjectField("object_type__v", currentObject.SObjName, true);
                            if (lk != null)
                            {
                                fldName = "object_type__v";
                            }
                        }

                        if (lk == null)
                        {
                            lk = childObj.Fields.FirstOrDefault(x => x.RelationshipOutboundName == fldName); 
                            if (lk != null)
                            {
                                fldName = lk.Name;
                            }
                        }
                    }
                    
                    if (lk == null) { throw new FilterExpressionExecption("InValidReference"); }
                    // A middle part must be a reference with a target object, since its value is
                    // used as the id of the next record.
                    if (lk.Type != FieldType.Object || String.IsNullOrEmpty(lk.ReferenceTo)) { throw new FilterExpressionExecption("InValidReference"); }
                    bool isOnLayout = i == 1 && (metadataProvider.IsFieldOnEditLayout(currentObject.SObjName, currentObject.object_type__v, fldName));
                    object fieldValue = GetObjectValue(isOnLayout, currentObject, fldName, IgnoreMemory: !isOnLayout, allowTruncateId: false);

                    if (fieldValue == null ) { throw new FilterExpressionExecption("Reference Value Missing"); }
                    string fieldValueString = fieldValue.ToString();
                    if (string.IsNullOrEmpty(fieldValueString)) { throw new FilterExpressionExecption("Reference Value Missing"); }

                    if (!String.IsNullOrEmpty(lk.ReferenceTo))
                    {
                        // Only the id column is requested for the referenced record; the next part
                        // is read from it with isOnLayout false and IgnoreMemory true.
                        currentObject = DataServiceUtils.GetObjectFromId(lk.ReferenceTo, fieldValueString, new List<string>{"id"});                        
                    }
                }
                // A reference id that matches no record stops the walk here.
                if (currentObject == null)
                {
                    throw new FunctionExecption(string.Format("Reference Value Missing"));
                }
            }
            
            return null;
        }
        
        /// <summary>
        /// Pass-through to ValidationHelpers.GetValueFromSobj with the same arguments in the same
        /// order.
        /// </summary>
        public object GetObjectValue(bool isOnLayout, SObject sobj, string fieldNameString, bool IgnoreMemory = false, bool allowTruncateId = true, bool noIdOk = false)
        {
            return ValidationHelpers.GetValueFromSobj(isOnLayout, sobj, fieldNameString, IgnoreMemory, allowTruncateId, noIdOk);
        }

        /// <summary>
        /// Thrown by GetExpressionValue when an expression is malformed or a reference in it cannot
        /// be followed.
        /// </summary>
        public class FilterExpressionExecption : Exception
        {
            public FilterExpressionExecption(string message) : base(message) { }

            public FilterExpressionExecption(string message, Exception inner) : base(message, inner) { }
        }
    }

}
