/*
 * Binds a bare model object to the em_business_rule__v object name.
 */
namespace SeltaVo.Model.EM
{
    public class MEMBusinessRule : MEMObject
    {
        public MEMBusinessRule() : base()
        {
            SObjName = "em_business_rule__v";
        }
    }
}
