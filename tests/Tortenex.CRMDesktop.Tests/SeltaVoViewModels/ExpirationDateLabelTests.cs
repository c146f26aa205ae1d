using System;
using SeltaVo.ViewModel.DocumentedInterest;
using Tortenex.CrmDesktop.Common.Features;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// The documented-interest expiration choices: "no change" shows its text as is when there is
    /// no date, "renew" always fills in its date, and "expire today" never does.
    /// </summary>
    public class ExpirationDateLabelTests
    {
        [Fact]
        public void Each_expiration_choice_fills_its_date_by_its_own_rule()
        {
            var date = new DateTime(2031, 5, 17);

            Assert.Equal("Current Expiration at {0}",
                new VMDIExpirationDate(ExpirationDateBehavior.NoChange, null, "Current Expiration at {0}").DateLabel);
            Assert.Contains("2031", new VMDIExpirationDate(ExpirationDateBehavior.NoChange, date, "Current Expiration at {0}").DateLabel);

            var renew = new VMDIExpirationDate(ExpirationDateBehavior.Renew, date, "Renew to {0}");
            Assert.StartsWith("Renew to ", renew.DateLabel);
            Assert.Contains("2031", renew.ToString());
            Assert.Equal("Renew to ", new VMDIExpirationDate(ExpirationDateBehavior.Renew, null, "Renew to {0}").DateLabel);

            Assert.Equal("Expire Today", new VMDIExpirationDate(ExpirationDateBehavior.Expire, date, "Expire Today").DateLabel);
        }
    }
}
