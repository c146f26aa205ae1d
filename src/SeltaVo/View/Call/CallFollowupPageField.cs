/*
 * Field that shows a call's follow-up tasks without a label. It fills owner and "who" display
 * names from each task's parents and marks the task unchanged. In READ state it returns a view
 * list, or nothing when there are no tasks. In edit states it loads the default follow-up
 * templates and wraps each non-deleted task in a follow-up view model on the call report before
 * returning the edit control.
 */
using Microsoft.UI.Xaml;
using Tortenex.CrmDesktop.Common;
using SeltaVo.Metadata;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.View.Controls.Call;
using SeltaVo.View.Metadata;
using SeltaVo.View.Metadata.Call;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Call
{
    internal class CallFollowupPageField : TortenexPageField
    {
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public CallFollowupPageField(DescribeFieldConfig ctrl) : base(ctrl)
        {
        }

        public override FrameworkElement CreateLabel()
        {
            return null;
        }

        public override FrameworkElement CreateControl()
        {
            // update the model
            var callReport = Parent.ParentPage.DataContext as VMCallReport;
            // Assumes the page's DataContext is a VMCallReport; any other context causes a null
            // dereference.
            var followUpTasks = callReport.Call.GetChild("Tasks");

            foreach (var follow in followUpTasks)
            {
                var followup = follow as MTask;
                // Assigned To
                var to = followup.GetParent("Owner");
                if (to != null)
                {
                    followup.OwnerName = to.name__v;
                }

                //Assign Nme
                var who = followup.GetParent("Who");
                if (who != null)
                {
                    followup.WhoName = who.name__v;
                }

                // Filling in the display names above must not count as a user edit, so the change
                // flag is reset.
                followup.IsChanged_vod = false;

            }

            if (callReport.VMState == eObjectState.READ)
            {
                if (followUpTasks.Count == 0)
                    return null;
                return new VCallFollowupView(followUpTasks);
            }

            // The templates must be loaded before the loop, which uses them to pick each task's
            // template and decide whether its subject can be changed.
            callReport.DefaultFollowupTemplates = RepoCallReports.LoadDefaultFollowupTemplates();
            foreach (var follow in followUpTasks)
            {
                if (!follow.IsDeleted)
                {
                    var task = follow as MTask;

                    // Only the task's owner can edit it, judged by comparing the owner id with the
                    // current user's id.
                    var followup = new VMFollowup(task, callReport) 
                    { 
                        CanEdit = follow.ownerid__v == _metadataProvider.GetUserInfo().userId
                    };

                    followup.FollowupTemplate = callReport.DefaultFollowupTemplates.FirstOrDefault(x => x.id == task.followup_activity_type__v);
                    // A task whose id is already listed is not added again, so rebuilding the
                    // control does not duplicate follow-ups.
                    if (callReport.FollowUps.FirstOrDefault(x => x.Model.id == task.id) == null)
                    {
                        callReport.FollowUps.Add(followup);
                    }
                    // The subject is changeable only when it exactly matches the name of a default
                    // template; a null subject becomes an empty string and so matches no template
                    // unless one has an empty name.
                    followup.SubjectChangeable = false;
                    followup.Subject = task.Subject;
                    if (followup.Subject == null || followup.Subject == string.Empty)
                    {
                        followup.Subject = string.Empty;
                    }
                    foreach (MCallFollowupTemplate template in callReport.DefaultFollowupTemplates)
                    {
                        if (task.Subject == template.name__v)
                        {
                            followup.SubjectChangeable = true;
                            break;
                        }
                    }
                }
            }

            bool showAddLine = false;
            // The add-line button shows only when the describe is a DescribeZvodField with
            // ShowAddLine set.
            if (GetDescribe() is DescribeZvodField zvodField)
            {
                showAddLine = zvodField.ShowAddLine;
            }
            return new VCallFollowupEdit(callReport, showAddLine);
        }
    }
}
