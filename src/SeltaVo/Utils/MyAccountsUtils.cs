using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using SeltaVo.Repository;

namespace SeltaVo.Utils;

/// <summary>
/// The loop runs until no "= null" is left; each pass rewrites every copy of the matched substring.
/// </summary>
public class MyAccountsUtils
{
    /// <summary>
    /// Replace the = null string with an IS NULL or = '' string in the given where clause, in SQL, null is not equal to an empty string
    /// </summary>
    /// <returns>The where clause with the replaced string</returns>
    public static string ReplaceEqualNullStringInWhereClause(string whereClause)
    {
        string finalWhereClause = whereClause;
        while (finalWhereClause.Contains("= null"))
        {
            string fieldName = string.Empty;
            string substrToReplace = string.Empty;

            // Get the fieldName and the substring that should be removed and changed
            int iIndexOfCriteria = finalWhereClause.IndexOf("= null");
            string preCriteriaClause = finalWhereClause.Substring(0, iIndexOfCriteria);
            if (!string.IsNullOrEmpty(preCriteriaClause))
            {
                // Example: "x = 1 and b = null". The match is at 14, the last space before it is
                // at 9, the field is "b", and 10 characters, "b = null", are replaced.
                int iIndexOfFieldStart = preCriteriaClause.TrimEnd().LastIndexOf(" ");
                if (iIndexOfFieldStart >= 0) // There is a space between the last field name and the = operator
                {
                    fieldName = preCriteriaClause.Substring(iIndexOfFieldStart + 1).Trim();
                    // Adding 6 is the length of "= null", so the operator is included in the text
                    // being replaced.
                    substrToReplace = finalWhereClause.Substring(iIndexOfFieldStart + 1, iIndexOfCriteria - iIndexOfFieldStart - 1 + 6);
                }
                else // The field is the first item on the where clause with no preceding space
                {
                    // Example: "a = null" becomes "(a IS NULL OR a = '')".
                    fieldName = preCriteriaClause.TrimEnd();
                    substrToReplace = finalWhereClause.Substring(0, iIndexOfCriteria + 6);
                }

                if (!string.IsNullOrEmpty(fieldName) && !string.IsNullOrEmpty(substrToReplace))
                {
                    string replaceWithStr = $"({fieldName} IS NULL OR {fieldName} = '{string.Empty}')";
                    finalWhereClause = finalWhereClause.Replace(substrToReplace, replaceWithStr);
                }
            }
        }

        return finalWhereClause;
    }
}
