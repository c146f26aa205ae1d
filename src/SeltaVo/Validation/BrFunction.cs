using SeltaVo.Model;

namespace SeltaVo.Validation
{
    /// <summary>
    /// Br Function adds a Line Break
    /// </summary>
    public class BrFunction : FunctionBase
    {
        /// <summary>
        /// Br Function adds a Line Break
        /// </summary>
        public BrFunction() : base(0) { }

        /// <summary>
        /// FunctionName returns Br
        /// </summary>
        public override string FunctionName
        {
            get { return "Br"; }
        }

        /// <summary>
        /// Result replaces BR tag with environment newline.
        /// </summary>
        /// <param name="sobj">SObject providing context.</param>
        /// <param name="blankAsBlank">True if the value to be treated is blank</param>
        /// <returns></returns>
        public override Object Result(SObject sobj, bool blankAsBlank = false)
        {
            // The line break depends on the platform, so "\r\n" on Windows.
            return Environment.NewLine;
        }
    }
}
