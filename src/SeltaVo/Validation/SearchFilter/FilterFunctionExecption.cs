/*
 * Raised when a part reference node has no index or one past the supplied results.
 */
using System;

namespace SeltaVo.Validation.SearchFilter
{
    public class FilterFunctionExecption : Exception
    {
        public FilterFunctionExecption(String message) : base(message) { }        

        public FilterFunctionExecption(String message, System.Exception inner) : base(message, inner){}
    }
}
