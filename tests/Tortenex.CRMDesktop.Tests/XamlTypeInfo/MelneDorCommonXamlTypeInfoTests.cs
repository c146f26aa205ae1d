using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using Xunit;
using CommonProvider = MelneDor.Common.MelneDor_Common_XamlTypeInfo.XamlMetaDataProvider;

namespace Tortenex.CRMDesktop.Tests.XamlTypeInfo
{
    /// <summary>The provider of MelneDor.Common, a part that was an assembly of its own once and whose map is not in
    /// the first commit: it describes the part's types from the types themselves.</summary>
    public class MelneDorCommonXamlTypeInfoTests
    {
        [Fact]
        public void ClassUnderItsNamespace_IsCreatedAndItsPropertiesSetFromMarkup()
        {
            var type = new CommonProvider().GetXamlType(typeof(UpdateProgressStatus));

            Assert.Equal("MelneDor.Common.Applications.Models.UpdateProgressStatus", type.FullName);
            var status = (UpdateProgressStatus)type.ActivateInstance();
            var message = type.GetMember("Message");
            message.SetValue(status, "Updating");
            type.GetMember("IsUpdating").SetValue(status, true);

            Assert.Equal("Updating", status.Message);
            Assert.True(status.IsUpdating);
            Assert.Equal("Updating", message.GetValue(status));
            Assert.False(message.IsReadOnly);
            Assert.Null(type.GetMember("NoSuchMember"));
        }

        [Fact]
        public void EnumUnderItsNamespace_ParsesItsNames()
        {
            var type = new CommonProvider().GetXamlType("MelneDor.Common.Applications.Models.Events.SaveMode");

            Assert.Equal(SaveMode.Staged, type.CreateFromString("Staged"));
            Assert.Throws<ArgumentException>(() => type.CreateFromString("Sometimes"));
        }
    }
}
