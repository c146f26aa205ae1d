/*
 * Turns a filter header string into a tree of CoreFilterFunction groups and numbered
 * FilterFunctionItemResult leaves, in one left-to-right pass over its characters.
 */
using System;
using System.Linq;
using System.Text;

namespace SeltaVo.Validation.SearchFilter
{
    public class FilterHeaderParsingEngine
    {

        /// <summary>
        /// Example: "(1 AND 2) OR 3" yields a root holding a group with leaves 1 and 2 and the op
        /// AND, then leaf 3, with the op OR on the root. Whitespace and braces are skipped; any
        /// other unlisted character throws ParsingExecption.
        /// </summary>
        public static BaseFilterFunction ParseFilterHeaderString(String FilterString)
        {
            CoreFilterFunction rootFunction = new CoreFilterFunction();
            CoreFilterFunction CurrentFunction = rootFunction;

            char[] charArray = FilterString.ToCharArray();
            for (int i = 0; i < charArray.Length; i++)
            {
                String testChar = charArray[i].ToString();
                if (!String.IsNullOrWhiteSpace(testChar.ToString()))
                {
                    if (testChar == "(")
                    {
                        CoreFilterFunction thisFunction = new CoreFilterFunction();
                        CurrentFunction.AddFunction(thisFunction);                        
                        CurrentFunction = thisFunction;
                    }
                    else if (testChar == ")")
                    {
                        // Closing a group returns to its parent, so later parts and operators
                        // attach to the enclosing group.
                        CurrentFunction= (CoreFilterFunction)CurrentFunction.Parent;
                    }
                    else if (testChar == "A")
                    {
                        // Only the first letter of an operator word is checked; these two steps
                        // plus the loop's own increment skip a three-letter word, while "O" skips
                        // one for a two-letter word.
                        i++; i++;
                        CurrentFunction.Ops.Add(FilterHeaderOperators.AND);
                    }
                    else if (testChar == "N")
                    {
                        i++; i++;
                        CurrentFunction.Ops.Add(FilterHeaderOperators.NOT);
                    }
                    else if (testChar == "O")
                    {
                        i++;
                        CurrentFunction.Ops.Add(FilterHeaderOperators.OR);
                    }
                    else if ("0123456789".Contains(testChar))
                    {
                        StringBuilder partIndex = new StringBuilder(testChar);
                        // Consumes consecutive digits so "12" becomes part 12 rather than parts 1
                        // and 2.
                        while (i < charArray.Length - 1 && "0123456789".Contains(charArray[i+1]))
                        {
                            partIndex.Append(charArray[i+1]);
                            i++;
                        }
                        int intIndex = int.Parse(partIndex.ToString());
                        FilterFunctionItemResult result = new FilterFunctionItemResult() { PartID = intIndex };
                        CurrentFunction.AddFunction(result);
                    }
                    else if (testChar == "{" || testChar == "}")
                    {
                        //- Ignore these
                    }
                    else 
                    {
                        throw new SeltaVo.Validation.ParsingExecption(String.Format("Unknown Character {0}", testChar)); 
                    }
                }
            }

            return rootFunction;
        }
        
    }
}
