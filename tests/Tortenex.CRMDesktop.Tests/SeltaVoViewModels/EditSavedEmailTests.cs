using System.Collections.ObjectModel;
using Autofac;
using Autofac.Extras.CommonServiceLocator;
using CommonServiceLocator;
using MelneDor.Common.Applications.Services;
using SeltaVo.Model;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Email;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.SeltaVoViewModels
{
    /// <summary>
    /// Opening a saved email for editing: each recipient takes its address from its saved row in
    /// the email group.
    /// </summary>
    [Collection(nameof(ServiceLocatorCollection))]
    public class EditSavedEmailTests
    {
        [Fact]
        public async Task A_recipient_with_no_saved_row_in_the_group_does_not_stop_the_edit_from_loading()
        {
            DispatcherHelper.Initialize(true);
            var saved = new MSentEmail { id = "E1", account__v = "A1", email_group_id__v = "G1" };
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Fake<IMetadataProvider>.Create().Service).As<IMetadataProvider>();
            builder.RegisterInstance(Fake<IDataBaseService>.Create(("Query", _ => new List<MSentEmail> { saved })).Service).As<IDataBaseService>();
            builder.RegisterInstance(new EmailSaveNotificationCoordinator());
            var locator = new AutofacServiceLocator(builder.Build());
            ServiceLocator.SetLocatorProvider(() => locator);
            // A2 was added to the recipients and has no row in the group yet; its addresses are
            // set directly, as loading them needs the app's theme.
            var added = new AccountEmailInfo();
            typeof(AccountEmailInfo).GetProperty(nameof(AccountEmailInfo.Account))!.SetValue(added, new MAccount { id = "A2" });
            typeof(AccountEmailInfo).GetProperty(nameof(AccountEmailInfo.AccountEmails))!.SetValue(added, new List<EmailSource>());
            var vm = new VMPreviewEmail(null) { EmailList = new List<AccountEmailInfo> { added } };
            var summary = new MSentEmailRowViewModel(new SentEmailRowDto { id = "E1", account__v = "A1" },
                null, null, null, null, null, null, null, null, null, null, new ObservableCollection<RecipientInfo>());

            Assert.Null(await Record.ExceptionAsync(() => vm.LoadEditSavedContextAsync(saved, summary)));
        }
    }
}
