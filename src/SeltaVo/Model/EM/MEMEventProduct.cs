
/*
 * Minimal model bound to em_event_product__v; adds nothing beyond MEMObject.
 */
namespace SeltaVo.Model.EM
{
    public class MEMEventProduct : MEMObject
    {
        public MEMEventProduct()
        {
            this.SObjName = "em_event_product__v";
        }
    }
}
