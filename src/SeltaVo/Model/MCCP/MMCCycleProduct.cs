/*
 * A data object whose SObjName is "mc_cycle_product__v", holding six string properties. Only
 * channel_label__v checks for a change before storing and notifying. The other five setters store
 * the value and raise a change notification on every assignment, even when the value is the same.
 */
namespace SeltaVo.Model.MCCP
{
    public class MMCCycleProduct : SObject
    {
        private string _channel_label__v;

        private string _mc_cycle__v;

        private string _cycle__v;

        private string _cycle_channel__v;

        private string _detail_group__v;

        private string _product__v;

        public MMCCycleProduct()
        {
            SObjName = "mc_cycle_product__v";
        }

        public string channel_label__v
        {
            get { return _channel_label__v; }
            set
            {
                // Assigning identical text raises no notification.
                if (_channel_label__v != value)
                {
                    _channel_label__v = value;
                    RaisePropertyChanged(nameof(channel_label__v));
                }
            }
        }

        public string mc_cycle__v
        {
            get { return _mc_cycle__v; }
            // With no equality check, assigning the same value still raises a notification; this
            // also holds for the four setters below.
            set { _mc_cycle__v = value; RaisePropertyChanged(nameof(mc_cycle__v)); }
        }

        public string cycle__v
        {
            get { return _cycle__v; }
            set { _cycle__v = value; RaisePropertyChanged(nameof(cycle__v)); }
        }

        public string cycle_channel__v
        {
            get { return _cycle_channel__v; }
            set { _cycle_channel__v = value; RaisePropertyChanged(nameof(cycle_channel__v)); }
        }

        public string detail_group__v
        {
            get { return _detail_group__v; }
            set { _detail_group__v = value; RaisePropertyChanged(nameof(detail_group__v)); }
        }

        public string product__v
        {
            get { return _product__v; }
            set { _product__v = value; RaisePropertyChanged(nameof(product__v)); }
        }
    }
}
