/*
 * Exception naming the boolean operator that failed; the message is built from Operation on each
 * read instead of being passed to the base constructor.
 */
using System;
using System.Text;

namespace SeltaVo.Validation.SearchFilter
{
    public class FilterHearderOperatorExecption : Exception
    {
        public FilterHearderOperatorExecption(FilterHeaderOperators operation)
            : base()
        {
            Operation = operation;
        }

        public FilterHeaderOperators Operation
        {
            get; private set;
        }

        public override string Message
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("\"{0}\" operation failed", Operation.ToString());

                return sb.ToString(); ;
            }
        }
    }
}
