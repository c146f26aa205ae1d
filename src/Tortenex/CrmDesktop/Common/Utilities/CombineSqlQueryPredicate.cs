/*
 * Joins SQL filter fragments with AND, either as a standalone predicate or inside an existing
 * SELECT statement's WHERE clause. For a statement, it finds the top-level WHERE, GROUP and ORDER
 * keywords with a scan that skips quoted text and parenthesised text. It then rebuilds the query
 * with the old condition and the new predicate each in parentheses, keeping any GROUP/ORDER tail
 * after them.
 */
using System;
using System.Linq;

namespace Tortenex.CrmDesktop.Common.Utilities;

public static class CombineSqlQueryPredicate
{

    /// <summary>
    /// 复合谓词
    /// </summary>
    public static string CombinePredicates(params string[] predicates)
    {
        // A null array, or one holding only blank entries, leaves the list empty, so an empty
        // string is returned.
        var nonEmptyPredicates = predicates?.Where(x => !string.IsNullOrWhiteSpace(x)).ToList() ?? [];
        if (nonEmptyPredicates.Count == 0)
            return string.Empty;
        if (nonEmptyPredicates.Count == 1)
            return nonEmptyPredicates[0];
        // Example: ("a=1", " ", "b=2 OR c=3") gives "(a=1) AND (b=2 OR c=3)".
        return string.Join(" AND ", nonEmptyPredicates.ConvertAll(item => $"({item})"));
    }

    

    /// <summary>
    /// 向给定的 SQL WHERE 查询添加谓词（AND 连接）。
    /// </summary>
    /// <param name="whereQuery">原始 SQL 查询。</param>
    /// <param name="predicate">要添加的谓词。</param>
    /// <returns>合并谓词后的 SQL 查询。</returns>

    public static string CombineWhereQueryWithPredicate(this string whereQuery, string predicate)
    {
        if (string.IsNullOrWhiteSpace(predicate))
        {
            return whereQuery;
        }

        whereQuery = whereQuery.Trim();
        // 检查是否以 SELECT 开头（不区分大小写）
        if (!whereQuery.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
        {
            // Input that doesn't start with SELECT comes back trimmed but otherwise unchanged.
            return whereQuery;
        }

        var whereIndex = FindTopLevelKeyword(whereQuery, "WHERE", 0);
        var searchFrom = whereIndex == -1 ? 0 : whereIndex;
        // The tail starts at the earliest top-level GROUP or ORDER. When neither is found, it
        // starts at the end of the string.
        var tailIndex = new[] { FindTopLevelKeyword(whereQuery, "GROUP", searchFrom), FindTopLevelKeyword(whereQuery, "ORDER", searchFrom) }
            .Where(x => x >= 0).DefaultIfEmpty(whereQuery.Length).Min();
        var tail = tailIndex < whereQuery.Length ? " " + whereQuery.Substring(tailIndex) : string.Empty;
        if (whereIndex == -1)
        {
            // Example: "SELECT * FROM t ORDER BY x" with "a=1" gives "SELECT * FROM t WHERE a=1
            // ORDER BY x".
            return whereQuery.Substring(0, tailIndex).TrimEnd() + " WHERE " + predicate + tail;
        }

        var selectFromPart = whereQuery.Substring(0, whereIndex).Trim();
        var originalCondition = whereQuery.Substring(whereIndex + "WHERE".Length, tailIndex - whereIndex - "WHERE".Length).Trim();
        return $"{selectFromPart} WHERE ({originalCondition}) AND ({predicate}){tail}";
    }

    private static int FindTopLevelKeyword(string sql, string keyword, int start)
    {
        var depth = 0;
        var inQuote = false;
        for (var i = start; i < sql.Length; i++)
        {
            var c = sql[i];
            // Each quote flips the state, so a doubled quote inside a literal leaves it unchanged.
            if (c == '\'') inQuote = !inQuote;
            else if (inQuote) continue;
            else if (c == '(') depth++;
            else if (c == ')') depth--;
            else if (depth == 0
                && string.Compare(sql, i, keyword, 0, keyword.Length, StringComparison.OrdinalIgnoreCase) == 0
                && (i == 0 || (!char.IsLetterOrDigit(sql[i - 1]) && sql[i - 1] != '_'))
                && (i + keyword.Length == sql.Length || (!char.IsLetterOrDigit(sql[i + keyword.Length]) && sql[i + keyword.Length] != '_')))
                return i;
        }
        // The keyword must stand alone, so "ORDERS" or "my_where" never match.
        return -1;
    }
}
