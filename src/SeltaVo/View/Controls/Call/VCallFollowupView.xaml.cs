/*
 * Read-only follow-up list built from task records. Each SObject is wrapped in a VMFollowup whose
 * Followup is the record cast to MTask, and the wrappers become the ItemsSource. The item template
 * is CallFollowupItem when Task.Description exists and is editable, and CallFollowupItem2
 * otherwise.
 */
using AutoMapper;
using System.Collections.Generic;
using System.Runtime.InteropServices.WindowsRuntime;
using CommonServiceLocator;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using SeltaVo.Model;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallFollowupView
    {
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        
        public VCallFollowupView(List<SObject> followups)
        {
            List<VMFollowup> followupCynoTec = new List<VMFollowup>();
            foreach (SObject task in followups)
            {
                // The as cast leaves Followup null for any record that is not an MTask, and these
                // view models get no call report.
                VMFollowup followup = new VMFollowup
                {
                    Followup = task as MTask
                };
                followupCynoTec.Add(followup);
            }

            // The wrappers are built before InitializeComponent, but ItemsSource is set only
            // afterwards, once Followups exists.
            InitializeComponent();
            Followups.ItemsSource = followupCynoTec;

            var taskDescriptionField = _metadataProvider.GetFieldDefn("Task", "Description", true);
            if (taskDescriptionField is not null && taskDescriptionField.Editable)
            {
                Followups.ItemTemplate = Resources["CallFollowupItem"] as DataTemplate;
            }
            else
            {
                Followups.ItemTemplate = Resources["CallFollowupItem2"] as DataTemplate;
            }
        }
    }
}
