/*
 * Binds a bare model object to the em_business_rule_configuration__v object name.
 */
namespace SeltaVo.Model.EM
{
    public class MEMBusinessRuleConfiguration : MEMObject
    {
        public MEMBusinessRuleConfiguration() : base()
        {
            SObjName = "em_business_rule_configuration__v";
        }
    }
}
