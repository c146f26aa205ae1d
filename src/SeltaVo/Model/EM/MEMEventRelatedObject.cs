/*
 * Base for event-linked models. It adds an event__v string that starts empty and names the
 * matching relationship event__vr as an enum member.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Newtonsoft.Json;

namespace SeltaVo.Model.EM
{
    public class MEMEventRelatedObject : MEMObject
    {
        public enum Relationship
        {
            event__vr
        }

        public string event__v
        {
            get { return _event__v; }
            set { SetProperty(ref _event__v, value); }
        }

        private string _event__v = string.Empty;
    }
}
