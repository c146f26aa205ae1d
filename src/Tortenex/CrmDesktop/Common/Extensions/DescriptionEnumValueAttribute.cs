namespace Tortenex.CrmDesktop.Common.Extensions;

/// <summary>
/// Names the server value that an enum member stands for (for example "Business_Review" for a
/// product type).
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class DescriptionEnumValueAttribute : Attribute
{
    public DescriptionEnumValueAttribute(string description)
    {
        Description = description;
    }

    public string Description { get; }
}
