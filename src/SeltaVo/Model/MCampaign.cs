/*
 * Ties an SObject to campaign__v and adds no properties.
 */
namespace SeltaVo.Model
{
    public class MCampaign : SObject
    {
        public MCampaign()
        {
            this.SObjName = "campaign__v";
        }

        #region Properties
        #endregion
    }
}
