/*
 * Event data that hands a set of email page alerts to handlers, stored as given and exposed
 * read-only.
 */
using System.Collections.Generic;
using SeltaVo.View.Controls.Email;

namespace SeltaVo.ViewModel.Email
{
    public class NewAlertsEventArgs(IEnumerable<EmailPageAlert> alerts) : System.EventArgs
    {
        private IEnumerable<EmailPageAlert> _alerts = alerts;
        public IEnumerable<EmailPageAlert> Alerts => _alerts;
    }
}
