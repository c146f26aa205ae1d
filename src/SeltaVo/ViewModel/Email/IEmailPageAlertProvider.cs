using System.Collections.Generic;
using SeltaVo.View.Controls.Email;

namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// Runs the checks of one email recipient and gives the alerts to show for it.
    /// </summary>
    public interface IEmailPageAlertProvider
    {
        IEnumerable<EmailPageAlert> Alerts();
    }
}
