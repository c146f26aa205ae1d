/*
 * Parses the call's attendee_list__v JSON into OtherAttendee entries on the call view model, then
 * returns an edit view, a read view, or no control.
 */
using System;
using Windows.Data.Json;
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.ValroNor;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using System.Collections.ObjectModel;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Call
{
    internal class ConcurAttendeeList : TortenexPageField
    {

        public ConcurAttendeeList(DescribeFieldConfig descr) : base(descr) { }

        public override FrameworkElement CreateControl()
        {
            // Without a VMCallReport data context no control is created.
            if (!(GetDataContext() is VMCallReport firstChild))
                return null;
            // The collection is replaced on each call, so attendees from an earlier parse are
            // dropped.
            firstChild.OtherAttendees = new ObservableCollection<OtherAttendee>();
            if (!string.IsNullOrEmpty(firstChild.Call.attendee_list__v))
            {
                try
                {
                    // Expects an array of objects with string members "f", "l" and "d" for first
                    // name, last name and designation; [{"f":"A","l":"B","d":"C"}] gives one
                    // attendee. A parse error or missing member returns null, leaving any
                    // attendees added before it in the collection.
                    JsonArray jsonArray = JsonArray.Parse(firstChild.Call.attendee_list__v);
                    foreach (var attendeeItem in jsonArray)
                    {
                        OtherAttendee item = new OtherAttendee();
                        item.FirstName = attendeeItem.GetObject().GetNamedString("f");
                        item.LastName = attendeeItem.GetObject().GetNamedString("l");
                        item.Designation = attendeeItem.GetObject().GetNamedString("d");

                        firstChild.OtherAttendees.Add(item);
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }

            // Edit mode always gets the edit view, even with no attendees; read mode shows nothing
            // when the list is empty.
            if(firstChild.IsEditMode())
            {
                return new VCallOtherAttendeesEdit(firstChild);
            }
            if(firstChild.OtherAttendees.Count == 0)
            {
                return null;
            }
            return new VCallOtherAttendees(firstChild);
        }


    }
}
