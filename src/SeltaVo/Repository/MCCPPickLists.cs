using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.ViewModel;

namespace SeltaVo.Repository;

/// <summary>
/// Picklist row for a channel.
/// </summary>
public class MCCPChannelPickListItem
{
    public string ChannelId { get; set; }
    public string ChannelName { get; set; }

    //Allows distinction between 'channel' and 'channel_ui' object records when displaying objects picklist
    public string channel_object__v { get; set; }
}

public class MCCPProductPickListItem
{
    private static string _anyProductMessage;
    /// <summary>
    /// Built from the message catalog on first read and kept for the process lifetime, so a catalog
    /// change after first use is not reflected.
    /// </summary>
    public static string AnyProductMessage =>
        _anyProductMessage ?? (_anyProductMessage = MessageManager.getMessageCatalogWithDefault(
        MessageCatalogConstants.MSG_MULTICHANNEL_ANY_PRODUCT, MessageCatalogConstants.MSG_CAT_MULTICHANNEL, "Any Product"));



    //Flag to mark if a picklist item represents a product group name.
    public bool IsGroupName { get; set; }

    //indicates whether this item is seelctable (true for product items, false for product groups
    public bool Enabled { get { return !IsGroupName; } }

    public string GroupId { get; set; }

    public string GroupName { get; set; }

    public string ProductId { get; set; }

    // Will be empty if AllProducts == true.
    public string ProductName { get; set; }

    public bool AllProducts { get; set; }

    // Gets the name of the product, guaranteed to not be empty.
    // If AllProducts == true, it will be a string indicating that
    // all products must be used, else it is the product name.
    public string FormattedProductName
    {
        // Group header rows return ProductName as is, even when empty; only product rows fall back
        // to the "any product" text.
        get
        {
            if (IsGroupName)
                return ProductName;
            if (!string.IsNullOrEmpty(ProductName))
                return ProductName;
            return AnyProductMessage;
        }
    }
}

/// <summary>
/// Enabled raises a change notification so a bound fields grid updates when it is toggled; the
/// other properties do not notify.
/// </summary>
public class MCCPFieldPickListItem : TortenexObservableObject
{
    //flag to mark if a picklist item represents a field group name
    public bool IsGroupName { get; set; }

    //indicates if this item is selected
    bool _Enabled;
    public bool Enabled
    {
        get
        {
            return _Enabled;
        }
        set
        {
            _Enabled = value;
            RaisePropertyChanged("Enabled");
        }
    }

    public string GroupId { get; set; }

    public string GroupName { get; set; }

    public string FieldId { get; set; }

    //the name that will be displayed in the row of the fields datagrid
    public string FieldName { get; set; }

    //the name that will be displayed in the clause
    public string Name { get; set; }

    public string SObjectName { get; set; }

    public FieldType FieldType { get; set; }
    public Field Field { get; set; }

    // Index corresponding to the product in the content plan
    // to which the content must be delivered.
    public int ProductIndex { get; set; }
}

/// <summary>
/// Picklist row for a clause operator; OperatorType decides how the operator is written into the
/// clause.
/// </summary>
public class MCCPOperatorPickListItem
{
    public string OperatorDisplay { get; set; }

    public MCCPExpressionType OperatorType { get; set; }//this property defines the way the operator is being constructed in the clause
}

public class LocationItem
{
    public string location__v { get; set; }
    public string LocationName { get; set; }
}

//New model to store channel_product_detail_priority object records
public class ChannelProductDetailPriority
{
    /// <summary>
    /// Ids default to empty strings rather than null; DetailPriority stays null when no priority is
    /// set.
    /// </summary>
    public string ChannelId { get; set; } = string.Empty;
    public string ProductGroupId { get; set; } = string.Empty;
    public string ProductId { get; set; } = string.Empty;
    public int? DetailPriority { get; set; }
}
