/*
 * Subclass of MSentMessage that adds nothing beyond calling the base constructor.
 */
using SeltaVo.Model;

namespace MelneDor.Common.Applications.Models
{
    public class sent_message__v : MSentMessage
    {
        public sent_message__v() : base()
        {

        }
    }
}
