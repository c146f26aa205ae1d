/*
 * Builds the dynamic attribute sections of the account detail page and collects their field view
 * models. Output comes only for a VAccountDetailPage with non-null VDASections; otherwise the
 * result is an empty list. For each visible section it builds a toggle section, records the
 * section's VMFields and AddedVMFields in the caller's dictionary by field name, and adds the
 * element to the result. View mode and edit mode differ in margins, borders and header style. In
 * edit mode each element also gets a white background and a 16-pixel bottom margin.
 */
using System.Collections.Generic;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.View.Controls;
using SeltaVo.View.Controls.AccountDetail;
using SeltaVo.View.Converter;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.Account;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Account.AccountDetail;
using Color = Microsoft.UI.Colors;

namespace SeltaVo.View.AccountDetail
{
    public class DynamicAttributeSections
    {
        /// <summary>
        /// vmFields is filled in place as a second output. A later section's field with the same
        /// name replaces an earlier one, and AddedVMFields are written after VMFields, so they win.
        /// </summary>
        public static List<UIElement> BuildDyanmicAttributeSections(Dictionary<string, VMField> vmFields,
            TortenexPage tortenexPage, bool viewMode, VMBase viewModel = null)
        {
            List<UIElement> renderDynamicAttributeSections = new List<UIElement>();

            if (tortenexPage is VAccountDetailPage && (tortenexPage as VAccountDetailPage).VDASections != null)
            {
                // View mode uses a 16-pixel margin on the left, right and bottom with none on top,
                // no borders, and a tertiary title.
                if(viewMode == true)
                {
                    foreach (DynamicAttributeSection vDAttributeSections in (tortenexPage as VAccountDetailPage).VDASections)
                    {
                        if (vDAttributeSections.ToRender() == Visibility.Visible)
                        {
                            UIElement daElement = vDAttributeSections.BuildToggleSection(new Thickness(16, 0, 16, 16), viewModel, false, TypographyThemeResourceKey.Title_Tertiary);

                            // When a section builds nothing, it is skipped and its fields are not
                            // recorded.
                            if (daElement == null) continue;

                            // store the vmFields in a dictionary
                            foreach (VMField vmField in vDAttributeSections.VMFields)
                            {
                                // Index assignment replaces duplicate names instead of throwing,
                                // unlike Add.
                                vmFields[vmField.DescribeControl.DefnField.Name] = vmField;
                            }

                            foreach (VMField vmField in vDAttributeSections.AddedVMFields)
                            {
                                vmFields[vmField.DescribeControl.DefnField.Name] = vmField;
                            }

                            renderDynamicAttributeSections.Add(daElement);
                        }
                    }   
                }
                else
                {
                    foreach (DynamicAttributeSection vSection in (tortenexPage as VAccountDetailPage).VDASections)
                    {
                        if (vSection.ToRender() == Visibility.Visible)
                        {
                            // This bottom gap is applied below by changing the expander's margin
                            // or by wrapping a Grid.
                            int marginBottom = 16;

                            // Edit mode uses a 16-pixel margin on the left, right and top with
                            // none on the bottom, shows borders, and uses a secondary title.
                            UIElement daElement = vSection.BuildToggleSection(new Thickness(16, 16, 16, 0), viewModel, true, TypographyThemeResourceKey.Title_Secondary);

                            if (daElement == null) continue;

                            SeltaVo.View.Controls.Expander expander = daElement as SeltaVo.View.Controls.Expander;

                            if (expander != null)
                            {
                                expander.Background = new SolidColorBrush(Color.White);
                                
                                // Only Bottom changes, so the expander keeps the left, right and
                                // top margins it already has.
                                var currentMargin = expander.Margin;
                                currentMargin.Bottom = marginBottom;
                                expander.Margin = currentMargin;
                            }
                            else if (daElement is Grid)
                            {
                                // A Grid is wrapped in a new white Grid that carries the bottom
                                // margin, and the wrapper is what gets returned. Any other element
                                // type is added unchanged.
                                daElement = new Grid
                                {
                                    Margin = new Thickness(0, 0, 0, marginBottom),
                                    Background = new SolidColorBrush(Color.White),
                                    Children = { daElement }
                                };
                            }

                            // store the vmFields in a dictionary
                            foreach (VMField vmField in vSection.VMFields)
                            {
                                vmFields[vmField.DescribeControl.DefnField.Name] = vmField;
                            }

                            foreach (VMField vmField in vSection.AddedVMFields)
                            {
                                vmFields[vmField.DescribeControl.DefnField.Name] = vmField;
                            }

                            renderDynamicAttributeSections.Add(daElement);
                        }
                    }   
                }
            }

            return renderDynamicAttributeSections;
        }
    }
}
