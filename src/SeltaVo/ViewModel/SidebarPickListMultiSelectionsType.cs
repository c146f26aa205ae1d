using Metadata.SeltaVo.Metadata.VaultObject;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel;

/// <summary>
/// Filter type for a picklist field whose labels are looked up by position; the base constructor
/// runs first, so TableName and PropertyName are set before the lookup below.
/// </summary>
public class SidebarPickListMultiSelectionsType :
    SidebarFilterBaseType
{
    private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

    protected bool multipleSelections = true;

    /// <summary>
    /// Keys are positions in the active picklist as text ("0", "1", ...), values are the stored
    /// picklist names.
    /// </summary>
    private Dictionary<string, string> _pickListLabelToValue = [];

    public SidebarPickListMultiSelectionsType(string tableName, string propertyName) :
        base(tableName, propertyName)
    {
        Operators.Add(SidebarFilterConstants.EqualsTo);
        Operators.Add(SidebarFilterConstants.NotEquals);

        Field field = _metadataProvider.GetObjectField(PropertyName, TableName, true);
        if (field != null && field.ActivePicklistValues != null)
        {
            int index = 0;
            foreach (PicklistEntry picklist in field.ActivePicklistValues)
            {
                // The key is the entry's position, which is what PickListSelectedIndex on a filter
                // item holds, so both sides must use the same active list order.
                _pickListLabelToValue[index.ToString()] = picklist.Name;
                index++;
            }
        }
    }

    /// <summary>
    /// This method compare an object's property (mostly TargetAccount's property)
    /// with a given value
    /// </summary>
    /// <param name="propertyValue">An object's property value</param>
    /// <param name="comparedValue">A value to compare with</param>
    /// <param name="oper">An operator used when comparing</param>
    /// <returns>true if comparison is succeeded and vise versa</returns>
    public override bool DoCompare(object propertyValue, string comparedValue, string oper, SidebarFilterItem filterItem)
    {
        // Any null, empty, non-string or unknown-operator input fails the match rather than
        // throwing.
        if (propertyValue == null || string.IsNullOrEmpty(comparedValue) || !Operators.Contains(oper) || !(propertyValue is string))
        {
            return false;
        }

        //  Use picklist index to find out the actual database value
        string actualDatabaseValue = (filterItem != null && filterItem.PickListSelectedIndex >= 0) ? filterItem.PickListSelectedIndex.ToString() : comparedValue;

        string actualPropertyValue = propertyValue as string;

        // With multipleSelections left true this block is skipped and the method returns false.
        if (!multipleSelections)
        {
            // An index or text outside the active list finds no key and falls through to false.
            if (_pickListLabelToValue.ContainsKey(actualDatabaseValue))
            {
                if (oper == SidebarFilterConstants.EqualsTo)
                {
                    return actualPropertyValue == _pickListLabelToValue[actualDatabaseValue];
                }
                else if (oper == SidebarFilterConstants.NotEquals)
                {
                    return actualPropertyValue != _pickListLabelToValue[actualDatabaseValue];
                }
            }
        }

        return false;
    }
}
