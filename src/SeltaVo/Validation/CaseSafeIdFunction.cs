using SeltaVo.Model;

namespace SeltaVo.Validation
{
    /// <summary>
    /// CaseSafeId returns the 18-character format of a Salesforce ID, which is case-insensitive. 
    /// The 15-character ID is case-sensitive. The 18-character format is the same ID supplemented with 
    /// three characters that indicate the case of the ID.
    /// </summary>
    public class CaseSafeIdFunction : FunctionBase
    {
        /// <summary>
        /// CaseSafeId Function contructor
        /// </summary>
        public CaseSafeIdFunction() : base(1) { }

        /// <summary>
        /// FunctionsName returns CaseSafeId
        /// </summary>
        public override string FunctionName
        {
            get { return "CaseSafeId"; }
        }

        /// <summary>
        /// Result evaluates the ID and appends a 3-digit checksum to the end of the ID.
        /// </summary>
        /// <param name="sobj">An instance of a SObject providing the context.</param>
        /// <param name="blankAsBlank">True if the value to be treated is blank</param>
        /// <returns>An 18-character string containing the original ID and the checskum.</returns>
        public override Object Result(SObject sobj, bool blankAsBlank = false)
        {
            (String[] obj, bool isBlank) res = EvaluateRefParams<String>(sobj, blankAsBlank);
            
            if (res.isBlank) return null;

            string lID = res.obj[0];
            // An ID that is already 18 characters is returned unchanged and is not checked.
            if (lID.Length == 18) {
                return lID;
            } else if (lID.Length != 15)  {
                throw new FunctionExecption(String.Format("{0} id has the wrong number of digits {1}", FunctionName,
                                                          lID.Length));
            }

            string lSuffix = "";
            // Each 5-character block gives a 5-bit mask, with bit i set when character i is an
            // uppercase A–Z. The value is 0–31.
            for (int lChunkIndex = 0; lChunkIndex < 3; lChunkIndex++)
            {
                int lChunkValue = 0;
                for (int lCharIndex = 0; lCharIndex < 5; lCharIndex++)
                {
                    string lChar = lID.Substring(lChunkIndex * 5 + lCharIndex, 1);
                    // Ordinal-looking CompareTo is culture-sensitive here, so the A–Z range test
                    // depends on the current culture.
                    if (lChar.CompareTo("A") >= 0 && lChar.CompareTo("Z") <= 0)
                    {
                        lChunkValue += (1 << lCharIndex);
                    }
                }
                // 0–25 map to A–Z and 26–31 map to 0–5. For example, block "aBcDe" has bits 1 and
                // 3 set, giving 10, which maps to "K".
                if (lChunkValue <= 25)
                {
                    lSuffix += "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Substring(lChunkValue, 1);
                }
                else
                {
                    lSuffix += "012345".Substring(lChunkValue - 26, 1);
                }

            }

            return (lID + lSuffix);
        }
    }
}
