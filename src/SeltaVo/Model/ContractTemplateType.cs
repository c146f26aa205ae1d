/*
 * Kinds of contract template, each tied by DescriptionEnumValue to a text value; All is the zero
 * member.
 */
using System.Linq.Expressions;
using Tortenex.CrmDesktop.Common.Extensions;

namespace SeltaVo.Model
{
    public enum ContractTemplateType
    {
        [DescriptionEnumValue("All__sys")]
        All,
        [DescriptionEnumValue("Product_Bound__sys")]
        ProductBound,
        [DescriptionEnumValue("Account_Specific_Template__sys")]
        AccountSpecificTemplate
    }
}
