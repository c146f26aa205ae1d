/*
 * Turns the token list from the VQL analyzer into a SQLite WHERE fragment.
 * ConstructSqliteExpression walks the tokens with one index, and the helpers advance it by ref
 * past each token they use. An identifier goes to AppendVqlIdentifier, which writes a column, or
 * an "id IN" subquery for a dotted name, and then calls AppendOperator. That method handles
 * comparisons, CONTAINS or BETWEEN, and each of these ends in AppendValue. Each helper returns an
 * empty string on success or an error message; the first error stops the walk and the partial
 * predicate is dropped. Dynamic references are looked up on a given record and written as SQL
 * literals.
 */
using System.Globalization;
using System.Text;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.VqlAnalyzers;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Validation;
using SeltaVo.Validation.SearchFilter;

namespace SeltaVo.LookupCriteriaFilter;

/// <summary>
/// The metadata provider checks that fields exist and reads their type, scale and precision;
/// CheckFlsChain treats a null provider as allowing the chain.
/// </summary>
public class CriteriaVqlTokensToPredicate(IMetadataProvider metadataProvider)
{
    private readonly IMetadataProvider _metadataProvider = metadataProvider;

    public (string predicate, string errorMessage) ConstructSqliteExpression(VqlTokenDataList vqlTokenDataList, string parentObjectName, SObject objectForDynamicToken)
    {
        // An empty token list gives an empty predicate and no error.
        var tokenAndValues = vqlTokenDataList.GetTokenAndValue();
        if (tokenAndValues.Any() == false)
        {
            return (string.Empty, string.Empty);
        }

        var predicateBuilder = new StringBuilder();
        var index = 0;
        // The index only moves inside the branches. A default token with an empty value is
        // skipped without adding anything to the predicate.
        while (index < tokenAndValues.Count)
        {
            var vqlTokenKeyValue = tokenAndValues[index];
            // Any tokens after EOF are ignored.
            if (vqlTokenKeyValue.Key == "EOF") // end of the VQL statement
            {
                break;
            }
            switch (vqlTokenKeyValue.Key)
            {
                case "VQL_Identifier":
                {
                    // On return the index points past the identifier, its operator and all its
                    // values.
                    var identifierErrorMessage = AppendVqlIdentifier(tokenAndValues, parentObjectName, objectForDynamicToken, ref index, predicateBuilder);
                    if (string.IsNullOrEmpty(identifierErrorMessage) == false)
                    {
                        // The predicate built so far is dropped; only the error is returned.
                        return (string.Empty, identifierErrorMessage);   
                    }
                    break;
                }
                case "AND":
                {
                    predicateBuilder.Append(" AND ");
                    ++index;
                    break;
                }
                // Parentheses are copied as they are, with no spaces, e.g. "(", then "a = 1", then
                // ")".
                case "Left_Paren":
                case "Right_Paren":
                {
                    predicateBuilder.Append(vqlTokenKeyValue.Value);
                    ++index;
                    break;
                }
                // Any other token, for example another joining keyword, is copied padded by
                // spaces, and a token with no value adds nothing.
                default:
                {
                    if (string.IsNullOrEmpty(vqlTokenKeyValue.Value) == false)
                    {
                        predicateBuilder.Append(" ");
                        predicateBuilder.Append(vqlTokenKeyValue.Value);
                        predicateBuilder.Append(" ");   
                    }
                    ++index;
                    break;
                }
            }
        }

        return (predicateBuilder.ToString(), string.Empty);
    }

    private string AppendVqlIdentifier(List<KeyValuePair<string, string>> tokens, string parentObjectName, SObject objectForDynamicToken, ref int index, StringBuilder predicateBuilder)
    {
        var vqlValue = tokens[index].Value;
        if (string.IsNullOrEmpty(vqlValue))
        {
            return "field name is empty";
        }

        // Empty parts are removed, so "name__v" gives one part, "level_of_interest__c.name" gives
        // two and "a..b" also gives two.
        var splitStrings = vqlValue.Split('.', StringSplitOptions.RemoveEmptyEntries);
        if (splitStrings.Length == 1) // field name without reference object
        {
            if (_metadataProvider.DoesFieldExist(parentObjectName, splitStrings[0]) == false)
            {
                return $"cannot access field {parentObjectName}.{splitStrings[0]}";
            }

            var fieldDefn = _metadataProvider.GetFieldDefn(parentObjectName, splitStrings[0]);
            // A Number field with scale above 0 and precision above 15 is compared through
            // CAST(... as DECIMAL); all other fields use the raw column name.
            if(fieldDefn.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Number && fieldDefn.Scale > 0 && fieldDefn.Precision > 15)
            {
                predicateBuilder.Append($"CAST({splitStrings[0]} as DECIMAL)");
            }
            else
            {
                predicateBuilder.Append(splitStrings[0]);
            }

            // Moves past the identifier so the operator token is current.
            ++index;
                
            // A plain field needs no closing text, so the operator's result is returned as is.
            return AppendOperator(tokens, objectForDynamicToken, ref index, predicateBuilder);
        }

        if (splitStrings.Length == 2) // field name with reference object, Ex: level_of_interest__c.name
        {
            // check reference object
            var referenceField = ValidationHelpers.FindReferenceField(parentObjectName, splitStrings[0]);
            // The field found on the parent names the joined object through ReferenceTo and gives
            // the join column through Name.
            var referenceObjectName = referenceField?.ReferenceTo;
            var referenceFieldName = referenceField?.Name;
            if (string.IsNullOrEmpty(referenceObjectName))
            {
                return $"cannot find reference object {splitStrings[0]}";
            }
            if (string.IsNullOrEmpty(referenceFieldName))
            {
                return $"meta data field name is empty {splitStrings[0]}";
            }
            
            // check reference object's field
            var referenceObjFieldName = splitStrings[1];
            if (_metadataProvider.DoesFieldExist(referenceObjectName, referenceObjFieldName) == false)
            {
                return $"cannot access field {vqlValue}";
            }
            var fieldDefn = _metadataProvider.GetFieldDefn(referenceObjectName, referenceObjFieldName);
            
            // For Ex: level_of_interest__c.name (level_of_interest__c is object customer_attendee__v's field and its reference object is lookup__v)
            // will be generated as: ([object_name].[referenceField] = subquery.id) AND (subquery.name = vql value)
            if (string.IsNullOrEmpty(parentObjectName))
            {
                return "cannot generate subquery because parent object name is empty";
            }
            
            // With the names from the note above and "= 'x'", this gives "id IN (SELECT p.id FROM
            // customer_attendee__v AS p JOIN lookup__v AS c ON p.level_of_interest__c = c.id WHERE
            // c.name = 'x')".
            predicateBuilder.Append("id IN (");
            // Uses the same CAST rule as a plain field, applied to the referenced object's field.
            if (fieldDefn.Type == global::Metadata.SeltaVo.Metadata.VaultObject.FieldType.Number && fieldDefn.Scale > 0 && fieldDefn.Precision > 15)
            {
                predicateBuilder.Append($"SELECT p.id FROM {parentObjectName} AS p JOIN {referenceObjectName} AS c ON p.{referenceFieldName} = c.id WHERE CAST(c.{referenceObjFieldName} AS DECIMAL)");
            }
            else
            {
                predicateBuilder.Append($"SELECT p.id FROM {parentObjectName} AS p JOIN {referenceObjectName} AS c ON p.{referenceFieldName} = c.id WHERE c.{referenceObjFieldName}");
            }
            
            ++index;
            var operatorErrMsg = AppendOperator(tokens, objectForDynamicToken, ref index, predicateBuilder);
            if (string.IsNullOrEmpty(operatorErrMsg) == false)
            {
                return operatorErrMsg;
            }
            // Closes the subquery, but only once the operator and its values were appended without
            // error.
            predicateBuilder.Append(")");
            return string.Empty;
        }

        // Three or more dotted parts, e.g. "a.b.c", are rejected.
        return $"{vqlValue} not supported";
    }

    private string AppendOperator(List<KeyValuePair<string, string>> tokens, SObject objectForDynamicToken, ref int index, StringBuilder predicateBuilder)
    {
        // There must be at least one token after the operator; if the index is at the last token,
        // e.g. a trailing "=", this fails.
        if (index >= tokens.Count-1) // operator should not be the last element
        {
            return "operator should not be the last element";
        }

        var errMsg = string.Empty;
        var kvp = tokens[index];

        switch (kvp.Key)
        {
            // CONTAINS and BETWEEN consume their own keyword through SkipToken, so the index is
            // not moved here.
            case "CONTAINS":
            {
                predicateBuilder.Append(" ");
                errMsg = AppendOperatorContains(tokens, objectForDynamicToken, ref index, predicateBuilder);
                break;
            }
            case "BETWEEN":
            {
                predicateBuilder.Append(" ");
                errMsg = AppendOperatorBetween(tokens, objectForDynamicToken, ref index, predicateBuilder);
                break;
            }
            case "Greater_Equals_Than_Operator":
            {
                // Each comparison moves past its operator token before writing exactly one value.
                index++;
                predicateBuilder.Append(" >= ");
                errMsg = AppendValue(tokens, objectForDynamicToken, ref index, predicateBuilder);
                break;
            }
            case "Greater_Than_Operator":
            {
                index++;
                predicateBuilder.Append(" > ");
                errMsg = AppendValue(tokens, objectForDynamicToken, ref index, predicateBuilder);
                break;
            }
            case "Less_Equals_Than_Operator":
            {
                index++;
                predicateBuilder.Append(" <= ");
                errMsg = AppendValue(tokens, objectForDynamicToken, ref index, predicateBuilder);
                break;
            }
            case "Less_Than_Operator":
            {
                index++;
                predicateBuilder.Append(" < ");
                errMsg = AppendValue(tokens, objectForDynamicToken, ref index, predicateBuilder);
                break;
            }
            case "Equals_Operator":
            {
                index++;
                predicateBuilder.Append(" = ");
                errMsg = AppendValue(tokens, objectForDynamicToken, ref index, predicateBuilder);
                break;
            }
            case "Not_Equals_Operator":
            {
                index++;
                predicateBuilder.Append(" != ");
                errMsg = AppendValue(tokens, objectForDynamicToken, ref index, predicateBuilder);
                break;
            }
            default:
            {
                // The message text is returned as written.
                errMsg = "opeartor " +  kvp.Value + " not supported";
                break;
            }
        }

        return errMsg;
    }

    private string AppendOperatorBetween(List<KeyValuePair<string, string>> tokens, SObject objectForDynamicToken, ref int index, StringBuilder predicateBuilder)
    {
        if (index >= tokens.Count) // it cannot be the last element
        {
            return "field name cannot be the last element";
        }

        // Consumes the BETWEEN keyword so the index lands on the first bound.
        var errMsg = SkipToken(tokens, ref index, "BETWEEN");
        if(string.IsNullOrEmpty(errMsg) == false)
        {
            return errMsg;
        }

        // Expects the layout value, separator, value. It reads the tokens at index and index + 2
        // and does not inspect the token between them. Copies of the index are used so the real
        // index stays put until the end.
        var minFirstIndex = index;
        var minSecondIndex = index + 2;
        // For "BETWEEN 5 and 1" this writes "BETWEEN MIN(5, 1) AND MAX(5, 1)", so the order of the
        // bounds does not matter.
        predicateBuilder.Append($"BETWEEN MIN(");
        errMsg = AppendValue(tokens, objectForDynamicToken, ref minFirstIndex, predicateBuilder);
        if(string.IsNullOrEmpty(errMsg) == false)
        {
            return errMsg;
        }
        predicateBuilder.Append(", ");
        errMsg = AppendValue(tokens, objectForDynamicToken, ref minSecondIndex, predicateBuilder);
        if(string.IsNullOrEmpty(errMsg) == false)
        {
            return errMsg;
        }
        
        predicateBuilder.Append(") AND MAX(");
        // Fresh copies are needed because the first pair of AppendValue calls moved their own
        // copies forward.
        var maxFirstIndex = index;
        var maxSecondIndex = index + 2;
        errMsg = AppendValue(tokens, objectForDynamicToken, ref maxFirstIndex, predicateBuilder);
        if(string.IsNullOrEmpty(errMsg) == false)
        {
            return errMsg;
        }
        predicateBuilder.Append(", ");
        errMsg = AppendValue(tokens, objectForDynamicToken, ref maxSecondIndex, predicateBuilder);
        if(string.IsNullOrEmpty(errMsg) == false)
        {
            return errMsg;
        }
        predicateBuilder.Append(")");

        // Skips the three tokens: value, separator and value.
        index += 3;
            
        return string.Empty;
    }

    private string AppendOperatorContains(List<KeyValuePair<string, string>> tokens, SObject objectForDynamicToken, ref int index, StringBuilder predicateBuilder)
    {
        if (index >= tokens.Count) // it cannot be the last element
        {
            return "field name cannot be the last element";
        }
            
        var errorMessage = SkipToken(tokens, ref index, "CONTAINS");
        if(string.IsNullOrEmpty(errorMessage) == false)
        {
            return errorMessage;
        }
            
        // Accepts either a list in parentheses or a single value. "CONTAINS ('a', 'b')" becomes
        // "IN ('a', 'b')" and "CONTAINS 'a'" becomes "IN ('a')".
        predicateBuilder.Append("IN (");
        if(tokens[index].Key == "Left_Paren")
        {
            ++index;
            var firstValue = true;
            // After the first value, each further value must be preceded by a Comma token, or an
            // error is returned.
            while (tokens[index].Key != "Right_Paren")
            {
                if (firstValue == false)
                {
                    errorMessage = SkipToken(tokens, ref index, "Comma");
                    if(string.IsNullOrEmpty(errorMessage) == false)
                    {
                        return errorMessage;
                    }
                    predicateBuilder.Append(", ");
                }
                
                errorMessage = AppendValue(tokens, objectForDynamicToken, ref index, predicateBuilder);
                if(string.IsNullOrEmpty(errorMessage) == false)
                {
                    return errorMessage;
                }   
                firstValue = false;
            }
            
            // Consumes the closing parenthesis so the index lands after the list.
            errorMessage = SkipToken(tokens, ref index, "Right_Paren");
            if(string.IsNullOrEmpty(errorMessage) == false)
            {
                return errorMessage;
            }
        }
        else
        {
            errorMessage = AppendValue(tokens, objectForDynamicToken, ref index, predicateBuilder);
            if(string.IsNullOrEmpty(errorMessage) == false)
            {
                return errorMessage;
            }
        }
        predicateBuilder.Append(")");
        return string.Empty;
    }

    private string AppendValue(List<KeyValuePair<string, string>> tokens, SObject objectForDynamicToken, ref int index, StringBuilder predicateBuilder)
    {
        var kvp = tokens[index];
        // Dynamic references are resolved on the record instead of being copied as text.
        if(kvp.Key == "VQL_Dynamic_Reference")
        {
            return AppendDynamicReferenceToken(tokens, objectForDynamicToken, ref index, predicateBuilder);
        }
        
        // TRUE and FALSE are written as the quoted strings 'true' and 'false', the same form used
        // for resolved bool values.
        if (kvp.Key == "TRUE")
        {
            predicateBuilder.Append("'true'");
        }
        else if (kvp.Key == "FALSE")
        {
            predicateBuilder.Append("'false'");
        }
        else
        {
            // Any other value, such as a quoted literal or a number, is copied exactly as the
            // analyzer gave it.
            predicateBuilder.Append(tokens[index].Value);
        }
        // Each plain value uses exactly one token.
        ++index;
            
        return string.Empty;
    }

    private string SkipToken(List<KeyValuePair<string, string>> tokens, ref int index, string expectedVqlTokenKey)
    {
        if (index >= tokens.Count) // reach the end of the list and skip whitespaces
        {
            return "reached the vql token end";
        }
        
        // Consumes one token only if its key matches; otherwise the index is left unchanged and an
        // error naming the expected key is returned.
        if (tokens[index].Key == expectedVqlTokenKey)
        {
            ++index;
            return string.Empty;
        }
        
        return $"expect vql identifier {expectedVqlTokenKey}";
    }


    private string AppendDynamicReferenceToken(List<KeyValuePair<string, string>> tokens, SObject objectForDynamicToken, ref int index, StringBuilder predicateBuilder)
    {
        var tokenVal = tokens[index].Value;
        var errMsg = ResolveDynamicReference(tokenVal, objectForDynamicToken, predicateBuilder);
        // The index moves only on success; on failure the caller stops at once.
        if (string.IsNullOrEmpty(errMsg))
        {
            ++index;
        }
        return errMsg;
    }

    private string ResolveDynamicReference(string tokenValue, SObject objectForDynamicToken, StringBuilder predicateBuilder)
    {
        // The record's object name replaces "this.", so an empty name is reported as an error
        // before any lookup.
        var objectName = objectForDynamicToken.SObjName ?? string.Empty;
        if (string.IsNullOrEmpty(objectName))
        {
            return "object name for dynamic token " + tokenValue + " is empty";
        }
            
        // replace 'this' with the current object name
        var dynamicRefData = tokenValue
            ?.Replace("this.", objectName + ".")
            .Trim('{', '}');
            
        // if it's 'this' and the next token is ')' return null and replaces this.{ or {
        if (string.IsNullOrEmpty(dynamicRefData))
        {
            // A null token value, or one made only of braces such as "{}", leaves nothing to look
            // up and is written as " null".
            predicateBuilder.Append(" ");
            predicateBuilder.Append("null");
            return string.Empty;
        }
            
        // For "{this.a.b}" on object X the path is "X.a.b". Looking up "a" on X must find a field,
        // then looking up "b" on the object that field refers to must also find one. A path with
        // fewer than two parts, e.g. "X", fails.
        if(CheckFlsChain(dynamicRefData) == false)
        {
            return "cannot access object " + dynamicRefData;
        }

        // get the value for the criteria
        try
        {
            // The search-filter helper service reads the value at the path from the record.
            var expValue = ServiceLocator.Current.GetInstance<ISearchFilterHelpers>().GetExpressionValue(null, objectForDynamicToken, dynamicRefData, false);
            // A missing value becomes SQL null.
            if (expValue == null)
            {
                predicateBuilder.Append("null");
                return string.Empty;
            }

            if (expValue is bool valueIsBool)
            {
                predicateBuilder.Append(valueIsBool ? "'true'" : "'false'");
                return string.Empty;
            }
                
            if (expValue is DateTime valIsDateTime)
            {
                // if it's DateTime save as datetime value , which is UTC                
                var sqlString = "'" + LocalizationUtils.convertSourceDatetimeToDBString(valIsDateTime) + "'";
                // The DateTime is turned into its database string by LocalizationUtils and wrapped
                // in single quotes.
                predicateBuilder.Append(sqlString);
                return string.Empty;
            }
                
            // Strings are quoted with embedded quotes doubled, so O'Neil becomes 'O''Neil'. Other
            // values use the invariant culture, so 1.5 is written as "1.5" and not "1,5".
            predicateBuilder.Append(expValue is string stringValue ? @$"'{stringValue.Replace("'", "''")}'" : Convert.ToString(expValue, CultureInfo.InvariantCulture));
            return string.Empty;
        }
        catch (Exception exception)
        {
            // The full exception text becomes the error message, so the whole predicate is
            // dropped.
            return exception.ToString();
        }
    }
    private bool CheckFlsChain(string dynamicRefData)
    {
        // Without a provider the chain is not checked and any path is allowed.
        if (_metadataProvider == null)
        {
            return true;
        }

        var segments = dynamicRefData.Split('.');
        if (segments.Length < 2)
        {
            return false;
        }

        var currentObj = segments[0];
        // Each later part of the path must be found by FindReferenceField on the object reached so
        // far; one miss fails the whole chain.
        foreach (var segment in segments.Skip(1))
        {
            var field = ValidationHelpers.FindReferenceField(currentObj, segment);
            if (field == null)
            {
                return false;
            }
            currentObj = field.ReferenceTo;
        }
        return true;
    }
}
