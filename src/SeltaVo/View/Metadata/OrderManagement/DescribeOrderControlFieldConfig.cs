/*
 * Chooses the page field class for an order control field by matching the field's name against
 * OrderControlFieldType: zvod_Delivery__c gets an OrderZvodDeliveryPageField, and any other name
 * falls back to the base control field.
 */
using System;
using Metadata.SeltaVo.Metadata.VaultLayout;
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.ViewModel;
using SeltaVo.View.OrderManagement;
using Metadata;

namespace SeltaVo.View.Metadata.OrderManagement
{
    internal sealed class DescribeOrderControlFieldConfig : DescribeControlFieldConfig
    {
        private readonly OrderControlFieldType _orderControlFieldType;

        /// <summary>
        /// The parameterless constructor leaves the control type at the enum's default value.
        /// </summary>
        public DescribeOrderControlFieldConfig() : base()
        {
        }

        public DescribeOrderControlFieldConfig(Field field, DescribeLayoutItem item, DescribeSectionConfig section) : base(field, item, section)
        {
            // Enum.TryParse is case-sensitive here, so a name that differs only in case maps to
            // Unknown.
            _orderControlFieldType = Enum.TryParse(field.Name, out OrderControlFieldType controlFieldType) ? controlFieldType : OrderControlFieldType.Unknown;
        }

            public override TortenexPageField CreateTortenexPageField()
            {
                TortenexPageField ret = null;
                if (_orderControlFieldType == OrderControlFieldType.zvod_Delivery__c)
                {
                    ret = new OrderZvodDeliveryPageField(this);
                }
                else
                {
                    ret = base.CreateTortenexPageField();
                }
                return ret;
        }
    }
}
