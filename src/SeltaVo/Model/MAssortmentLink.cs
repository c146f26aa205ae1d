/*
 * Assortment link record, tagged assortment_link__v, connecting an assortment__v value to an
 * order_campaign__v value with an optional external_id__v. Each setter compares with its backing
 * field first and calls RaisePropertyChanged, passing its own property name, only on a real
 * change.
 */
using SeltaVo.Settings;
namespace SeltaVo.Model
{
   public class MAssortmentLink : SObject
    {
        public MAssortmentLink()
        {
            this.SObjName = "assortment_link__v";
        }

        private string _assortment__v;
        private string _order_campaign__v;
        private string _external_id__v;

        #region Public properties
        public string assortment__v
       {
            get { return _assortment__v; }
            set
            {
                if (_assortment__v != value)
                {
                    _assortment__v = value;
                    RaisePropertyChanged("assortment__v");
                }
            }
        }

        /// <summary>
        /// Assigning the value already stored raises nothing, so listeners see only actual changes
        /// to the campaign reference.
        /// </summary>
        public string order_campaign__v
        {
            get { return _order_campaign__v; }
            set
            {
                if (_order_campaign__v != value)
                {
                    _order_campaign__v = value;
                    RaisePropertyChanged("order_campaign__v");
                }
            }
        }

        public string external_id__v
        {
            get { return _external_id__v; }
            set
            {
                if (_external_id__v != value)
                {
                    _external_id__v = value;
                    RaisePropertyChanged("external_id__v");
                }
            }
        }

        #endregion
    }
}
