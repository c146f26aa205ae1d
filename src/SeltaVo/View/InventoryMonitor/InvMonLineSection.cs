/*
 * Section builder for inventory monitoring lines that uses a dedicated page field for inventory__v
 * and leaves every other field to the base section.
 */
using SeltaVo.View.Metadata;

namespace SeltaVo.View.InventoryMonitor
{
    class InvMonLineSection : TortenexSection
    {
        public InvMonLineSection(TortenexPage parentPage, DescribeSectionConfig descr) : base(parentPage, descr) { }

        protected override TortenexPageField CreateTortenexPageField(DescribeFieldConfig descrField)
        {
            TortenexPageField field = null;
            // Matching is on the exact field definition name.
            if (descrField.DescribeField.DefnField.Name == "inventory__v")
                field = new InvMonLineInventoryPageField(descrField);
            else
                field = base.CreateTortenexPageField(descrField);

            return field;
        }
    }
}
