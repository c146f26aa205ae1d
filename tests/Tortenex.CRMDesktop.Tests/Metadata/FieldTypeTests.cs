using Metadata.SeltaVo.Metadata.VaultObject;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.Metadata
{
    public class FieldTypeTests
    {
        [Fact]
        public void TextFieldsAreClassifiedByFormatMaskOrSubType()
        {
            Assert.True(new Field { Type = FieldType.String, FormatMask = "EmailFormat(x)" }.IsEmail);
            Assert.True(new Field { Type = FieldType.String, SubType = "Phone" }.IsPhone);
            Assert.True(new Field { Type = FieldType.String, SubType = "Time" }.IsDateRelatedType);
            // A hyperlink formula only makes a link on a formula field.
            Assert.False(new Field { Type = FieldType.String, Formula = "Hyperlink(a)" }.IsUrl);
            Assert.True(new Field { Type = FieldType.String, Formula = "Hyperlink(a)", FormulaField = true }.IsUrl);
            // The same sub type on a non-text field means nothing.
            Assert.False(new Field { Type = FieldType.Picklist, SubType = "Email" }.IsEmail);
        }
    }
}
