/*
 * Holds one order line's history row: its date, status, quantity, net amount and the order's
 * culture, and turns each into display text. Each formatted property looks up field metadata on
 * every read. When the metadata is found, the value is converted through VMSourceToViewTarget with
 * the entry's culture. Otherwise the property falls back to a culture-based ToString, or to the
 * raw status.
 */
using System;
using System.Globalization;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.View.Converter;

namespace SeltaVo.View.ProductInformation
{
    // This class has all the necessary information to be displayed as one entry in the histories tab. 

    public class ProductInfoHistoryEntry
    {

        /// <summary>
        /// The metadata provider is resolved once per entry, when the entry is created.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public ProductInfoHistoryEntry(DateTime? orderDate, string status, long quantity , decimal netAmount, CultureInfo culture)
        {
            OrderDate = orderDate;
            Status = status;
            Quantity = quantity;
            NetAmount = netAmount;
            Culture = culture;
        }
        public DateTime? OrderDate { get; set; }
        public long Quantity { get; set; }
        public decimal NetAmount { get; set; }
        public string Status { get; set; }
        public CultureInfo Culture { get; set; }

        public string StatusString 
        {
            get 
            {
                // The field definition is looked up again on every read; nothing is cached.
                Field @field = _metadataProvider.GetFieldDefn("order__v", "order_status__v", true);
                if (@field != null) 
                {
                    // The "as string" cast yields null if the converter returns something other
                    // than a string.
                    return VMSourceToViewTarget.ConvertForView(Status, @field, Culture, null, "order__v") as string;
                }
                return Status;
            }
        }

        public string OrderDateString
        {
            get
            {
                // A missing date shows as empty text, before any metadata lookup.
                if (!OrderDate.HasValue)
                {
                    return string.Empty;
                }
                Field @field = _metadataProvider.GetFieldDefn("order__v", "order_date__v", true);
                if (@field != null)
                {
                    return VMSourceToViewTarget.ConvertForView(OrderDate.Value, @field, Culture, null, "order__v") as string;
                }
                // "d" is the short date pattern of Culture. If Culture is null, the current
                // culture is used.
                return OrderDate.Value.ToString("d", Culture);
            }
        }
        public string NetAmountString
        {
            get
            {
                Field @field = _metadataProvider.GetFieldDefn("order_line__v", "net_amount__v", true);
                if (@field != null)
                {
                    return VMSourceToViewTarget.ConvertForView(NetAmount, @field, Culture, null, "order_line__v") as string;
                }
                // With no metadata, the amount is formatted by Culture, or by the current culture
                // when Culture is null.
                return NetAmount.ToString(Culture);
            }
        }

        public string QuantityString
        {
            get
            {
                Field @field = _metadataProvider.GetFieldDefn("order_line__v", "quantity__v", true);
                if (@field != null)
                {
                    return VMSourceToViewTarget.ConvertForView(Quantity, @field, Culture, null, "order_line__v") as string;
                }
                return Quantity.ToString(Culture);
            }
        }
    }

}
