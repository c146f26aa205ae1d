/*
 * Customizes the event attendee related list in two places. Sorting sorts a copy of the rows and
 * then hands it back to the source collection. Cell generation changes the XAML for two fields:
 * the attendee name becomes a hyperlink whose command uses the shared attendee opener, and the
 * attendee status becomes a text block shown through a converter. Every other field gets the base
 * class markup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SeltaVo.ViewModel.MedicalEvent;
using SeltaVo.ViewModel;
using SeltaVo.Model;
using Microsoft.UI.Xaml.Controls;
using CommunityToolkit.WinUI.UI.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Common;
using SeltaVo.Common;
using Tortenex.CrmDesktop.Universal;

using Microsoft.UI.Xaml;
using SeltaVo.ViewModel.Interfaces;

using SeltaVo.Service;
using CommonServiceLocator;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.View.Controls;

namespace SeltaVo.View.MedicalEvent
{
    internal class ManageAttendeeRelatedList : EventAttendeeRelatedList
    {

        /// <summary>
        /// A null parameter or an empty collection returns at once and leaves the rows unchanged.
        /// </summary>
        internal override void Sort(RelatedlistSortCmdParam param)
        {
            if (param == null)
            {
                return;
            }
            if (SourceColl.Count == 0)
            {
                return;
            }

            List<SObject> l = SourceColl.ToList();
            // The comparer gets the negation of param.Ascending as its third argument, so
            // Ascending true passes false.
            l.Sort(new RelatedListComparer(SObjectBuilder.GetModelType(param.SObjectName), 
                param.SortFieldName, 
                !param.Ascending ,
                param.RefFieldName));
            // The sorted copy is handed back through ReplaceForSorting instead of sorting
            // SourceColl in place.
            SourceColl.ReplaceForSorting(l);
        }

        internal override XElement CreateElement(DescribeFieldConfig field, int count)
        {
            if (field.DefnField.Name == "attendee_name__v")
            {
                // The shared opener is stored under this resource key before the markup is
                // returned, because the markup's StaticResource binding looks up this key.
                // GetInstance returns the same object on every call, so storing it again for each
                // column does no harm.
                Application.Current.Resources["ManageAttendeeOpenAttendeeObject"] = ManageAttendeeOpenObj.GetInstance();
                // The content binds one-way to field.BindProperty. CommandParameter {Binding}
                // passes the whole row data context, which the opener accepts only if the row is
                // an MEventAttendee.
                return new XElement(xmlns + "HyperlinkButton",
                                        new XAttribute("Style", "{StaticResource HyperlinkButtonStyle3}"),
                                        new XAttribute("HorizontalAlignment", "Left"),
                                        new XAttribute("VerticalAlignment", "Center"),
                                        new XAttribute("Margin", "15,0,0,0"),
                                        new XAttribute("Content", "{Binding Path=" + field.BindProperty + " ,Mode=OneWay}"),
                                        new XAttribute("Grid.Column", count),
                                        new XAttribute("Command", "{Binding Source={StaticResource ManageAttendeeOpenAttendeeObject}, Path=CommandOpenAttendeeObject}"),
                                        new XAttribute("CommandParameter", "{Binding}")
                                    );
            }else if(field.DefnField.Name == "event_attendee_status__v")
            {
                var field1 = field.DefnField;
                // The text binds to the whole row and passes ObjectName.fieldName to the
                // converter. For example, with ObjectName "event_attendee__v" the parameter is
                // "event_attendee__v.event_attendee_status__v". Number fields are aligned right
                // and also get a right margin of 15.
                return new XElement(xmlns + "TextBlock",
                    new XAttribute("Text", "{Binding Mode=OneWay ," 
                    + "Converter = {StaticResource AttendeeStatusValueConverter} ," 
                    + "ConverterParameter ="
                    + DescribeControl.ObjectName + "." + field1.Name + "}"
                    ), 
                    new XAttribute("Grid.Column", count),
                    new XAttribute("TextWrapping", "Wrap"),
                    new XAttribute("TextTrimming", "WordEllipsis"),
                    new XAttribute("FontSize", "{StaticResource ThirteenPT}"),
                    new XAttribute("HorizontalAlignment", field1.IsNumberFieldType ? "Right" : "Left"),
                    new XAttribute("VerticalAlignment", "Center"),
                    new XAttribute("Margin", field1.IsNumberFieldType ? "15,0,15,0" : "15,0,0,0")
                    );
            }
            else
            {
                // Any other field name uses the base class markup unchanged.
                return base.CreateElement(field,count);
            }
        }
    }
}
