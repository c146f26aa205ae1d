/*
 * Holds one "mc_cycle_channel__v" record that links a cycle id to a channel object name and its
 * label. Every setter goes through SetProperty with the property's name.
 */
namespace SeltaVo.Model.MCCP
{
    public class MMCCycleChannel : SObject
    {
        /// <summary>The channel_object__v of the call channel (VMSchedulerSidebarAccounts).</summary>
        public const string CALL_CHANNEL = "call2__v";

        public MMCCycleChannel()
            : base()
        {
            this.SObjName = "mc_cycle_channel__v";
        }

        /// <summary>
        /// Starts as an empty string rather than null, so readers get "" until a value is set; the
        /// same holds for the other two fields.
        /// </summary>
        private string _cycle__v = string.Empty;
        public string cycle__v
        {
            get { return _cycle__v; }
            set { SetProperty(ref _cycle__v, value, "cycle__v"); }
        }

        private string _channel_object__v = string.Empty;
        public string channel_object__v
        {
            get { return _channel_object__v; }
            set { SetProperty(ref _channel_object__v, value, "channel_object__v"); }
        }

        private string _channel_label__v = string.Empty;
        public string channel_label__v
        {
            get { return _channel_label__v; }
            set { SetProperty(ref _channel_label__v, value, "channel_label__v"); }
        }
    }
}
