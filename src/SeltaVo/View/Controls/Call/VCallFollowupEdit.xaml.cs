/*
 * Code-behind for the editable follow-up task list of the call report passed to its constructor.
 * The constructor picks a pair of editable and read-only item templates depending on whether
 * Task.Description is an editable field, and shows or hides the add-line row. Adding builds a new
 * task linked to the call and the first receiver, with a default follow-up template. Removing
 * flags the task as deleted and drops it from FollowUps. The selection and date handlers keep each
 * row's task fields in step with its controls.
 */
using CommonServiceLocator;
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallFollowupEdit : UserControl
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        
        private VMCallReport _callReport;
        
        public VCallFollowupEdit(VMCallReport callReport, bool showAddLine)
        {
            InitializeComponent();
            _callReport = callReport;
            var taskDescriptionField = _metadataProvider.GetFieldDefn("Task", "Description", true);
            // When Task.Description exists and is editable, FollowupItemTemplate1 and
            // CallFollowupItem are used; otherwise the versions ending in 2 are used. The selector
            // then picks within the pair for each item by its CanEdit value.
            if (taskDescriptionField is not null && taskDescriptionField.Editable)
            {
                CallFollowups.ItemTemplateSelector = new FollowupItemTemplateSelector()
                {
                    EditableTemplate = Resources["FollowupItemTemplate1"] as DataTemplate,
                    ReadonlyTemplate = Resources["CallFollowupItem"] as DataTemplate
                };
            }
            else
            {
                CallFollowups.ItemTemplateSelector = new FollowupItemTemplateSelector()
                {
                    EditableTemplate = Resources["FollowupItemTemplate2"] as DataTemplate,
                    ReadonlyTemplate = Resources["CallFollowupItem2"] as DataTemplate
                };
            }

            if (showAddLine)
            {
                AddLineBorder.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
            }
            else
            {
                AddLineBorder.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            }
        }

        private void RemoveFollowup_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            VMFollowup item = b.DataContext as VMFollowup;
            if (item is not null)
            {
                // The task is flagged IsDeleted as well as being removed from FollowUps.
                item.Followup.IsDeleted = true;
                _callReport.FollowUps.Remove(item);
            }
        }

        private void AddLine_Tapped(object sender, RoutedEventArgs e)
        {
            MTask background = SObjectBuilder.CreateNewInstance("Task") as MTask;
            // WhatId links the new task to the call. WhoId is set to the first available receiver
            // only when one exists.
            background.WhatId = _callReport.Call.id;
            if (_callReport.AvailableReceivers.Count > 0)
            {
                background.WhoId = _callReport.AvailableReceivers[0].PersonId;
            }

            // Setting CanEdit to true makes the selector render the new row with its editable
            // template.
            VMFollowup followup = new VMFollowup(background, _callReport)
            {
                CanEdit = true
            };



            // Assign the default followup template and check if we have an admin default
            // to assign
            MCallFollowupTemplate defaultTemplate = _callReport.DefaultFollowupTemplates.FirstOrDefault(x => x.default_task__v);
            // Falls back to the first template when none is flagged default_task__v; with an empty
            // list, the template stays null. Example: A (false) and B (true) gives B, while A and
            // C, both false, gives A.
            if (defaultTemplate is null && _callReport.DefaultFollowupTemplates.Count > 0)
            {
                defaultTemplate = _callReport.DefaultFollowupTemplates[0];
            }

            followup.FollowupTemplate = defaultTemplate;
            followup.SubjectChangeable = true;
            _callReport.FollowUps.Add(followup);
        }

        private void Who_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cb = (sender as ComboBox);
            VMFollowup item = cb.DataContext as VMFollowup;
            if (item is null)
            {
                return;
            }

            // No added item means the combo box has no selection, for example when the current
            // WhoId is not in its list. Setting index 0 picks the first receiver, and with no
            // receivers WhoId is cleared.
            if (e.AddedItems is null || e.AddedItems.Count == 0)
            {
                // If the combobox does not contain the value, select the first one in the combo box list
                if (_callReport.AvailableReceivers.Count > 0)
                {
                    cb.SelectedIndex = 0;
                }
                else
                {
                    item.Followup.WhoId = string.Empty;
                }
            }
        }

        private void ActivityDate_Changed(object sender, EventArgs e)
        {

            TortenexDateTimePicker vusctrl = sender as TortenexDateTimePicker;
            // Senders that are not a TortenexDateTimePicker are ignored; otherwise the picker's
            // Date is copied into the row's task ActivityDate.
            if (vusctrl == null)
            {
                return;
            }
            VMFollowup item = vusctrl.DataContext as VMFollowup;
            if(item is not null)
            {
                item.Followup.ActivityDate = vusctrl.Date;
            }
        }
    }
}
