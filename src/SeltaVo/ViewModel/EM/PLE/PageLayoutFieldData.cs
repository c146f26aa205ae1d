/*
 * Immutable value holding one page-layout field's name together with its required and read-only
 * flags, all fixed at construction.
 */
namespace SeltaVo.ViewModel.EM.PLE;

public readonly struct PageLayoutFieldData
{
    public string FieldName { get; }
    public bool IsRequired { get; }
    public bool IsReadOnly { get; }

    public PageLayoutFieldData(string fieldName, bool isRequired, bool isReadOnly)
    {
        FieldName = fieldName;
        IsRequired = isRequired;
        IsReadOnly = isReadOnly;
    }
}
