/*
 * Product strategy record (SObjName "product_strategy__v") with plain properties that raise no
 * change notifications. It displays as its inherited name__v and sorts by name through
 * SObject.CompareByName, so a list of strategies can be sorted directly.
 */
namespace SeltaVo.Model
{
    public class MProductStrategy : SObject, System.IComparable<MProductStrategy>
    {
        #region Class Members
        private string _product__v;
        #endregion

        public MProductStrategy()
        {
            SObjName = "product_strategy__v";
        }

        #region Calltopic Methods

        public string PlanName { get; set; }

        public bool IsGroup { get; set; }

        public string detail_group__v { get; set; }

        /// <summary>
        /// Unlike most model setters, this one stores the value without comparing it or raising
        /// RaisePropertyChanged.
        /// </summary>
        public string product__v
        {
            get
            {
                return _product__v;
            }

            set
            {
                _product__v = value;
            }
        }

        public override string ToString()
        {
            return this.name__v;
        }

        public int CompareTo(MProductStrategy other)
        {
            return SObject.CompareByName(this, other);
        }

        #endregion
    }
}
