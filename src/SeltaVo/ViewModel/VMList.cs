using System.Collections.Generic;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// A list made from the items given (e.g. the one login failure message the record error list
    /// shows).
    /// </summary>
    public class VMList<T> : List<T>
    {
        public VMList(params T[] items) : base(items ?? new T[0])
        {
        }
    }
}
