/*
 * Wraps one content acknowledgement item model for display and editing, tied to the parent
 * acknowledgement view model that supplies its state and sort settings. The constructor links the
 * item back to the parent model, and IsEditable reads that link to lock items once the parent is
 * completed. InitSampleInfo builds the label-prefixed display strings, and CompareTo orders items
 * using the parent's current related-list sort.
 */
using System;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.View;
using SeltaVo.Settings;
using SeltaVo.Model.AOC;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.View.Controls;

namespace SeltaVo.ViewModel.AOC
{
    /// <summary>
    /// Line item of acknowledgment of content
    /// </summary>
    public class VMAOCItem : VMBase, IComparable<VMAOCItem>
    {
        /// <summary>
        /// Set only by the main constructor; CompareTo reads the sort settings from it.
        /// </summary>
        private VMAOC Parent;
        public MAOCItem AOCItem
        {
            get
            {
                // Yields null when Model is not an MAOCItem.
                return Model as MAOCItem;
            }
        }
        public MProduct Product { get; set; }
        private string lotLabel;
        /// <summary>
        /// Gets the text to display for the lot number.
        /// </summary>
        public string LotText
        {
            get
            {
                // With the label "Lot" and lot "A12", this returns "Lot #: A12"; with no lot, it
                // returns an empty string.
                if (!AOCItem.lot__v.IsSomething())
                    return string.Empty;
                return lotLabel + " #: " + AOCItem.lot__v;
            }
        }
        public string ManufacturerText { get; private set; }
        public string DistributedByText { get; private set; }
        public string ShipQuantityText { get; private set; }
        public string ReceivedQuantityLabel { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="vmAOC">the view model of parent object</param>
        /// <param name="line">The model</param>
        public VMAOCItem(VMAOC vmAOC, MAOCItem line)
        {
            this.Parent = vmAOC;
            this.VMState = vmAOC.VMState;
            this.SObjectName = "content_acknowledgement_item__v";
            this.Model = line;
            if (line.References.ContainsKey("product__vr"))
            {
                this.Product = line.References["product__vr"] as MProduct;
            }
            // Stores the parent model as a reference on the line so that IsEditable can find the
            // parent status from the item itself.
            line.References["content_acknowledgement__vr"] = vmAOC.Model;
            lotLabel = MessageManager.getMessageCatalogWithDefault("LOT", "SampleReceipt", "lot");
        }

        public VMAOCItem()
        {
        }

        public int CompareTo(VMAOCItem other)
        {
            VMAOC parent = this.Parent;
            // The custom order applies only when the parent's sort targets this item object and
            // names a field; otherwise items sort by name.
            if (parent.RelatedlistSortCmdParam != null && parent.RelatedlistSortCmdParam.SObjectName == "content_acknowledgement_item__v"
                    && !string.IsNullOrEmpty(parent.RelatedlistSortCmdParam.SortFieldName))
            {
                return new RelatedListComparer(SObjectBuilder.GetModelType(parent.RelatedlistSortCmdParam.SObjectName), parent.RelatedlistSortCmdParam.SortFieldName,
                            parent.RelatedlistSortCmdParam.Ascending, parent.RelatedlistSortCmdParam.RefFieldName).Compare(this.Model, other.Model);
            }
            else
            {
                return SObject.CompareByName(this.Model, other.Model);
            }
        }

        protected override void InitDataService()
        {
            base.InitDataService();
            IDataService acParent = this.DataSvc.GetParent("content_acknowledgement__vr");
            // Adds the status field to the parent fetch because IsEditable depends on it; the
            // null-conditional operators skip this when there is no parent service.
            acParent?.SelectFields?.Add("content_acknowledgement_status__v");
        }


        public override bool IsEditable()
        {
            MContentAcknowledgement ContentAcknowledgment = Model.References["content_acknowledgement__vr"] as MContentAcknowledgement;
            // A parent whose status is completed__v locks the item, and a missing parent counts as
            // not completed.
            bool eq = ContentAcknowledgment is not null ? ContentAcknowledgment.content_acknowledgement_status__v == "completed__v" : false;
            return Model is not null && Model.IsEditable() && !eq;
        }

        /// <summary>
        /// The text properties stay null until this runs; each label is prefixed only when its
        /// value is present.
        /// </summary>
        public void InitSampleInfo(string manufacturerLabel, string distributedByLabel, string shipQuantityLabel, string receivedQuantityLabel)
        {
            ManufacturerText = AOCItem.manufacturer__v.IsSomething()
                    ? manufacturerLabel + ": " + AOCItem.manufacturer__v
                    : string.Empty;
            DistributedByText = AOCItem.distributor__v.IsSomething()
                    ? distributedByLabel + ": " + AOCItem.distributor__v
                    : string.Empty;
            // With the label "Shipped" and a quantity of 5, this gives "Shipped: 5" followed by
            // LabelBox.
            ShipQuantityText = AOCItem.ship_quantity__v.HasValue
                   ? $"{shipQuantityLabel}: {AOCItem.ship_quantity__v}{AOCItem.LabelBox}"
                   : string.Empty;
            // Set regardless of data, unlike the other texts.
            ReceivedQuantityLabel = receivedQuantityLabel + ": ";
        }
    }
}
