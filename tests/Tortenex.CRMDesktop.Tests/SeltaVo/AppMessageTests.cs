/*
 * Registers one page, sends an event notice, then registers a second page. Only the first page may
 * have received the notice; the messenger must not replay it to a page that registers after it was
 * sent.
 */
using SeltaVo.Utils;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVo
{
    /// <summary>SeltaVo's app-wide messages over the real messenger.</summary>
    public class AppMessageTests
    {
        [Fact]
        public void An_event_notice_already_shown_is_not_shown_again_by_a_page_opened_later()
        {
            var open = new object();
            var later = new object();
            var shown = new List<(object Page, string Message)>();
            AppMessage.EMEventNotificationMessage.Register(open, m => shown.Add((open, m.SuccessMessage)));
            try
            {
                // Anything delivered during registration is cleared, so the single entry asserted
                // below can only come from the Send.
                shown.Clear();
                AppMessage.EMEventNotificationMessage.Send(new EMEventNotificationMessageInfo { SuccessMessage = "Saved" });
                AppMessage.EMEventNotificationMessage.Register(later, m => shown.Add((later, m.SuccessMessage)));

                Assert.Equal((open, "Saved"), Assert.Single(shown));
            }
            finally
            {
                // The messenger is shared across the whole app, so both registrations are removed
                // even when an assertion fails; otherwise they would stay and receive later tests'
                // messages.
                AppMessage.EMEventNotificationMessage.UnRegister(open, null);
                AppMessage.EMEventNotificationMessage.UnRegister(later, null);
            }
            // Keeps the first page object alive until after the test body.
            GC.KeepAlive(open);
        }
    }
}
