/*
 * Asks the Views part's XAML metadata provider for types by the names that markup uses. It then
 * checks what the returned type objects do: parse enum text, create a converter and set and read
 * its listed member, and box a parsed nullable. A single provider instance is also asked for two
 * names to show that both lead to the same type object.
 */
using Tortenex.CrmDesktop.Views.Converters;
using Tortenex.CrmDesktop.Views.Windows;
using Xunit;
using ViewsProvider = Tortenex.CrmDesktop.Views.Views_XamlTypeInfo.XamlMetaDataProvider;

namespace Tortenex.CRMDesktop.Tests.XamlTypeInfo
{
    /// <summary>The Views part's XAML type map, asked by name as the XAML parser asks it.</summary>
    public class ViewsXamlTypeInfoTests
    {
        [Fact]
        public void EnumFromMarkup_ParsesNamesAndFlagsAndRejectsUnknown()
        {
            // The type is asked for by its full CLR name, as markup resolves it.
            var type = new ViewsProvider().GetXamlType("Tortenex.CrmDesktop.Views.Windows.WindowStyle");

            Assert.Equal(typeof(WindowStyle), type.UnderlyingType);
            Assert.Equal("System.Enum", type.BaseType.FullName);
            Assert.Equal(WindowStyle.ToolWindow, type.CreateFromString("ToolWindow"));
            // A numeric string holding the enum's integer value parses to the same member as its
            // name.
            Assert.Equal(WindowStyle.SingleBorderWindow, type.CreateFromString(((int)WindowStyle.SingleBorderWindow).ToString()));
            // Text that is neither a member name nor a number throws ArgumentException.
            Assert.Throws<ArgumentException>(() => type.CreateFromString("NoSuchStyle"));
        }

        [Fact]
        public void ConverterFromMarkup_IsCreatedAndItsListedMemberSet_UnderItsOldNameToo()
        {
            var provider = new ViewsProvider();
            // The map's comment still names the converter's former namespace; both names reach the same type.
            var type = provider.GetXamlType("Tortenex.CrmDesktop.Views.MediaLibrary.ThumbnailConverter");
            // Assert.Same requires the very same type object from both names, not just equal ones.
            Assert.Same(type, provider.GetXamlType("Tortenex.CrmDesktop.Views.Converters.ThumbnailConverter"));
            Assert.True(type.IsConstructible);

            var converter = (ThumbnailConverter)type.ActivateInstance();
            var member = type.GetMember("RenderHeight");
            // Setting through the member object writes the converter's own property; GetValue
            // reads it back.
            member.SetValue(converter, ThumbnailConverter.THUMB_LARGE_RENDER_HEIGHT);

            Assert.Equal(ThumbnailConverter.THUMB_LARGE_RENDER_HEIGHT, converter.RenderHeight);
            Assert.Equal(ThumbnailConverter.THUMB_LARGE_RENDER_HEIGHT, member.GetValue(converter));
            Assert.Equal(typeof(int), member.Type.UnderlyingType);
            // A member not listed in the map gives null rather than an exception.
            Assert.Null(type.GetMember("NotListed"));
        }

        [Fact]
        public void NullableFromMarkup_BoxesTheParsedValue()
        {
            // "System.Nullable`1<Int32>" is the map's name for int?; CreateFromString parses "42"
            // and returns it boxed as an int? holding 42.
            var type = new ViewsProvider().GetXamlType("System.Nullable`1<Int32>");

            Assert.Equal(typeof(int?), type.UnderlyingType);
            Assert.Equal((int?)42, type.CreateFromString("42"));
        }
    }
}
