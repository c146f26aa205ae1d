/*
 * Adjusts the read-only contract line list. For a contract with ForSign set, lines sort ascending
 * and the product column becomes plain text. Otherwise the product column keeps the base control,
 * but its displayed value is bound to the product reference name. Both paths pass through the same
 * total-order converter.
 */
using System;
using System.Linq;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Controls;
using System.Xml.Linq;
using SQLite;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Contracts;
using SeltaVo.View.Utility;
using Microsoft.UI.Xaml;
using SeltaVo.Helper;
using SeltaVo.Model;
using SeltaVo.View.Metadata;
using Tortenex.CrmDesktop.Common.Features;

namespace SeltaVo.View.Contract
{
    class ContractLineRelatedList : TortenexRelatedList
    {
        public ContractLineRelatedList()
        {
            ToSetHeight = false;
        }

        /// <summary>
        /// Only ascending order is forced. In every other case the base column and direction are
        /// kept.
        /// </summary>
        protected override RelatedlistSortCmdParam GetDefaultSortColumn()
        {
            var param = base.GetDefaultSortColumn();
            var contract = this.DataContext.BaseDataContext as VMContract;
            if(contract != null && contract.ForSign)
            {
                param.Ascending = true;
            }

            return param;
        }

        internal override XElement CreateElement(DescribeFieldConfig field, int count)
        {
            XElement element = base.CreateElement(field, count);

            // Only the product field is rewritten. Every other field keeps the element built by
            // the base class.
            if (field.DefnField.Name == "product__v")
            {
                var contract = DataContext.BaseDataContext as VMContract;
                if(contract != null && contract.ForSign)
                {
                    // The base element is replaced whole, so the signing layout shows no link.
                    element = CreateTextBlockElement(field, count);
                    element.SetAttributeValue("Text",
                        "{Binding References[product__vr].Name, Converter={StaticResource ContractLineTotalOrderConverter}}");
                }
                else
                {
                    XElement hyperText = element.Elements().FirstOrDefault(x => x.Name.LocalName.Contains("HyperLinkButton"));
                    if (hyperText != null)
                    {
                        hyperText.SetAttributeValue("Content", "{Binding References[product__vr].Name, Converter={StaticResource ContractLineTotalOrderConverter}}");
                        // The name is also fed through a separate converter into IsHitTestVisible,
                        // so that converter decides whether the link reacts to taps.
                        hyperText.SetAttributeValue("IsHitTestVisible", "{Binding References[product__vr].Name, Converter={StaticResource ContractLineEnabledConverter}}");
                    }
                    else
                    {
                        // Without a link button, only TextBlocks whose attribute values contain a
                        // binding to this field's own property are repointed to the product name.
                        // Labels and other text blocks are left unchanged.
                        foreach (XElement textBlock in element.Elements().Where(x => x.Name.LocalName.Contains("TextBlock")))
                        {
                            if (textBlock.Attributes().Any(x => x.Value.Contains("{Binding " + field.BindProperty)))
                            {
                                textBlock.SetAttributeValue("Text",
                                    "{Binding References[product__vr].Name, Converter={StaticResource ContractLineTotalOrderConverter}}");
                            }
                        }
                    }
                }
            }

            return element;
        }
    }
}
