/*
 * Base node of a boolean filter tree, evaluated against a list of numbered part results.
 */
using System.Collections.Generic;
using SeltaVo.Model;

namespace SeltaVo.Validation.SearchFilter
{
    public abstract class BaseFilterFunction
    {
        public BaseFilterFunction Parent { get; set; }
        public abstract bool Result(List<bool> FunctionItems); 
    }
}
