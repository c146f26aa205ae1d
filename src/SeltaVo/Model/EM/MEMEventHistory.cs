
/*
 * Models an event history entry with three string fields: a comment, a next approver and a next
 * approver group. Each starts empty and is written through the inherited SetProperty. The
 * constructor binds it to em_event_history__v.
 */
namespace SeltaVo.Model.EM
{
    public class MEMEventHistory : MEMObject
    {
        public MEMEventHistory()
        {
            this.SObjName = "em_event_history__v";
        }

        public string comment__v
        {
            get { return _comment__v; }
            set { SetProperty(ref _comment__v, value); }
        }

        public string next_approver__v
        {
            get { return _next_approver__v; }
            set { SetProperty(ref _next_approver__v, value); }
        }

        public string next_approver_group__v
        {
            get { return _next_approver_group__v; }
            set { SetProperty(ref _next_approver_group__v, value); }
        }

        private string _comment__v = string.Empty;
        private string _next_approver__v = string.Empty;
        private string _next_approver_group__v = string.Empty;
    }
}
