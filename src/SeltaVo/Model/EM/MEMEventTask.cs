
/*
 * Models an event task, bound to em_event_task__v, with a completion flag that starts false and an
 * assigned_to__v string that starts empty, both set through SetProperty.
 */
namespace SeltaVo.Model.EM
{
    public class MEMEventTask : MEMObject
    {
        public MEMEventTask()
        {   
            this.SObjName = "em_event_task__v";
        }

        public bool complete__v
        {
            get { return _complete__v; }
            set { SetProperty(ref _complete__v, value); }
        }

        public string assigned_to__v
        {
            get { return _assigned_to__v; }
            set { SetProperty(ref _assigned_to__v, value); }
        }

        private bool _complete__v = false;
        private string _assigned_to__v = string.Empty;
    }
}
