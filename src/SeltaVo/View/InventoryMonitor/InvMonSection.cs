/*
 * Section builder for the inventory monitoring header. It gives account, contract, date,
 * assortment and object type their own page fields and sends every other field to the base
 * section. The record type gets its custom field only in edit mode, where it is read-only while a
 * related order is recorded and uses a two-way binding.
 */
using Microsoft.UI.Xaml.Data;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.InventoryMonitor;

namespace SeltaVo.View.InventoryMonitor
{
    class InvMonSection : TortenexSection
    {
        public InvMonSection(TortenexPage parent, DescribeSectionConfig section) : base(parent, section){ }

        protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {
            TortenexPageField field = null;
            switch (descrField.DescribeField.DefnField.Name)
            {
                case "account__v":
                    field = new InvMonAccountPageField(descrField);
                    break;
                case "contract__v":
                    field = new InvMonContractPageField(descrField);
                    break;
                case "inventory_monitoring_date__v":
                    field = new InvMonDatePageField(descrField);
                    break;
                case "assortment__v":
                    field = new InvMonAssortmentPageField(descrField);
                    break;
                case "object_type__v":
                    var vmInvMon = ParentPage.DataContext as VMInvMon;
                    // Outside edit mode the field stays null, so the base factory builds
                    // object_type__v.
                    if (vmInvMon.IsEditMode())
                    {
                        field = new InvMonRecordTypePageField(descrField);
                        // An empty related_order__v makes the field editable again, so ReadOnly is
                        // set both ways.
                        if (!string.IsNullOrEmpty(vmInvMon.InvMon.related_order__v))
                            field.VMField.ReadOnly = true;
                        else
                            field.VMField.ReadOnly = false;

                        field.PageFieldBinding.Mode = BindingMode.TwoWay;
                    }
                    break;
            }

            // Fields that no case matched, and object_type__v outside edit mode, end up here.
            if (field == null)
                field = base.CreateTortenexPageField(descrField);

            return field;
        }
    }
}
