/*
 * Reuses the account link label field unchanged, passing its field description straight to the
 * base.
 */
using SeltaVo.View.Controls.GenericView.Lookup.Account;
using SeltaVo.View.Metadata;

namespace SeltaVo.View.InventoryMonitor
{
    class InvMonAccountPageField(DescribeFieldConfig descr) : AccountLinkLabelMVVM(descr)
    { }
}
