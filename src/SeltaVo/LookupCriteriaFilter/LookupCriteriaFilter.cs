/*
 * Builds the SQL predicate that limits the choices offered for a lookup field on a parent record.
 * GetCriteriaPredicate takes the VQL criteria from metadata, preferring the object-type level over
 * the field level. It tokenizes the criteria with VqlAnalyzer and passes the tokens to
 * CriteriaVqlTokensToPredicate, using ReferencingTable as the queried table. Any failure returns
 * an empty predicate and stores the messages, which HasError and GetErrorMessages expose and which
 * are also logged unless logging is off.
 */
using System.Text;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.VqlAnalyzers;
using SeltaVo.Model;
using SeltaVo.Service;
using SeltaVo.Utils;

namespace SeltaVo.LookupCriteriaFilter;

public class LookupCriteriaFilter : ILookupCriteriaFilter
{
    public SObject ParentSObject { get; }
    public string FieldName { get; }
    public string ReferencingTable { get; }
    
    public bool HasError => _errors.Any();

    private readonly List<string> _errors = [];
    /// <summary>
    /// The metadata provider is resolved from the service locator when the filter is created, so a
    /// locator must be set up by then.
    /// </summary>
    private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
    private readonly bool _logging;

    public LookupCriteriaFilter(SObject parentSObject, string fieldName, string referencingTable, bool logging = true)
    {
        ParentSObject = parentSObject;
        FieldName = fieldName;
        ReferencingTable = referencingTable;
        _logging = logging;
    }

    public virtual string GetCriteriaPredicate()
    {
        // Errors are reset on each call, so HasError reflects only the latest call.
        _errors.Clear();
        // An excluded parent or an empty field name gives no predicate and no error.
        if (IsExcludedParentObject(ParentSObject?.SObjName) || string.IsNullOrEmpty(FieldName))
        {
            return string.Empty;
        }
        
        var missingFls = false;
        var vqlContent = ObjectTypeLevelCriteria();
        // Field-level criteria are read only when the object-type level gives none.
        if (StringExtensions.IsNothing(vqlContent))
        {
            vqlContent = FieldLevelCriteria(out missingFls);
        }
        // missingFls can be set only when the field-level lookup ran and the field was not found
        // on the parent object.
        if (missingFls)
        {
            LoggingErrors([ $"Cannot access {ParentSObject?.SObjName}.{FieldName}" ], string.Empty);
            return string.Empty;
        }
        if (StringExtensions.IsNothing(vqlContent))
        {
            return string.Empty;
        }

        var analyzer = new VqlAnalyzer(vqlContent!);
        analyzer.Analyze();
        var tokenDataList = analyzer.GetTokenDataList();
        if (analyzer.HasError)
        {
            LoggingErrors(analyzer.GetErrorMessages(), vqlContent ?? string.Empty);
            return string.Empty;
        }

        if (tokenDataList == null)
        {
            LoggingErrors(["no token data"], vqlContent ?? string.Empty);
            return string.Empty;
        }
        
        var generator = new CriteriaVqlTokensToPredicate(_metadataProvider);
        // ReferencingTable is the parent object in subqueries, and ParentSObject is the record
        // that dynamic tokens are read from.
        var (predicate, errorMessage)= generator.ConstructSqliteExpression(tokenDataList, ReferencingTable ?? string.Empty, ParentSObject);
        if (string.IsNullOrEmpty(errorMessage) == false)
        {
            LoggingErrors([errorMessage], vqlContent ?? string.Empty);
            return string.Empty;
        }
        
        return predicate;
    }

    public virtual bool IsExcludedParentObject(string? sObjectName)
    {
        // A null or empty name, or any name in FilterInValidParentObjects, is excluded.
        return string.IsNullOrEmpty(sObjectName) || SearchLayoutUtils.FilterInValidParentObjects.Contains(sObjectName);
    }

    public List<string> GetErrorMessages()
    {
        // Returns the live list, which the next GetCriteriaPredicate call clears.
        return _errors;
    }

    private string? ObjectTypeLevelCriteria()
    {
        if (ParentSObject == null)
        {
            return string.Empty;
        }
        // Any value IsNothing accepts, such as null or empty, makes the caller fall back to the
        // field level.
        return _metadataProvider.GetObjectTypeFieldRelationshipCriteria(FieldName, ParentSObject.SObjName, ParentSObject.object_type__v);
    }
    
    private string? FieldLevelCriteria(out bool missingFls)
    {
        missingFls = false;
        if (ParentSObject == null)
        {
            return string.Empty;
        }
        if (_metadataProvider.GetObjectField(FieldName, ParentSObject.SObjName) == null)
        {
            missingFls = true;
            return string.Empty;
        }
        return _metadataProvider.GetFieldRelationshipCriteria(FieldName, ParentSObject.SObjName);
    }

    private void LoggingErrors(List<string> errors, string vqlContent)
    {
        // Errors are stored even when logging is off, so HasError still works.
        _errors.AddRange(errors);
        if (_logging == false)
        {
            return;
        }
            
        var sb = new StringBuilder();
        foreach (var error in errors)
        {
            // Each message is wrapped in brackets, so ["a", "b"] is logged as "[a][b]".
            sb.Append("[");
            sb.Append(error);
            sb.Append("]");
        }
        var errorString = sb.ToString();
        ActivityLog.updateActionLog("LookupFilter", "Criteria=" + vqlContent, "Error - " + errorString);
    }
}
