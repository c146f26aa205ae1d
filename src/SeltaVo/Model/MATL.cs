/*
 * Holds one account__v and territory__v pair, tagged with the account_territory_loader__v object
 * name.
 */
namespace SeltaVo.Model {
    
    
    public class MATL : SObject {
        public MATL() {
            this.SObjName = "account_territory_loader__v";
        }
        public string account__v { get; set; }

        public string territory__v { get; set; }
    
    }
    
}
