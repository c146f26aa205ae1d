using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using SeltaVo.Model;
using SeltaVo.Utils;
using SeltaVo.View.Controls.Email;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.View
{
    /// <summary>
    /// The email language filter is rebuilt when the recipients come back from the address tab
    /// changed.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class EmailFilterLanguageExpanderTests
    {
        [Fact]
        public void Other_recipients_of_the_same_number_rebuild_the_language_box()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Fake<IMetadataProvider>.Create().Service).As<IMetadataProvider>();
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            // The account is set directly, as loading an account's addresses needs the app's theme.
            AccountEmailInfo Recipient(string id)
            {
                var info = new AccountEmailInfo();
                typeof(AccountEmailInfo).GetProperty(nameof(AccountEmailInfo.Account))!.SetValue(info, new MAccount { id = id });
                return info;
            }
            var expander = new EmailFilterLanguageExpander(new[] { Recipient("A1") }, null, null, null);

            Assert.False(expander.RebuildLanguageBox(new[] { Recipient("A1") }));
            Assert.True(expander.RebuildLanguageBox(new[] { Recipient("A2") }));
        }
    }
}
