/*
 * Adds a complete action to the action flyout of a task page and marks the task completed once the
 * user confirms it. InitVMActionFlyout places the action only while the task is open and the page
 * is in view mode. On confirmation, auto-sync merging is switched off while the status changes.
 * The task is then saved and the before and after values of Status and IsChanged_vod are logged
 * through RepoSync. A send is then triggered, and merging is set again from the current
 * navigation's merge status.
 */
using System;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Utilities;
using MelneDor.Common.Wrappers;
using CommonServiceLocator;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Database;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.Sync.AutoSyncMerge;
using SeltaVo.View.Controls;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel;
using Windows.System;
using SQLite;

namespace SeltaVo.View.TortenexTask
{
    class VTaskPage : TortenexPage
    {
        private Button _completeBtn = null;

        public VTaskPage(DescribePageConfigBase descr) : base(descr) { }

        /// <summary>
        /// The base call builds the standard action items first, so the complete action can be
        /// placed among them.
        /// </summary>
        internal override void InitVMActionFlyout()
        {
            base.InitVMActionFlyout();

            // No complete action is offered without a task model or when the task is already
            // completed.
            if (DataContext == null || !(DataContext.Model is MTask) || (DataContext.Model as MTask).IsStatusCompleted)
            {
                return;
            }

            if (DataContext.IsViewMode())
            {
                string btnText = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_HOME_TASKS_COMPLETE_COL, MessageCatalogConstants.MSG_CAT_TABLET,
                                                                             MessageCatalogConstants.DEFAULT_TABLET_HOME_TASKS_COMPLETE_COL);

                var buttonItem = new ActionItem(null)
                {
                    DisplayName = btnText,
                    ActionItemClick = CompleteBtn_Click,
                    DSButtonStyle = DSButtonStyle.Destructive,
                    DSButtonType = DSButtonType.Secondary,
                };

                if (DataContext.ActionFlyoutVM != null && DataContext.ActionFlyoutVM.ActionItems != null)
                {
                    // With three existing items the action becomes the second entry; with zero or
                    // one item it becomes the first.
                    if (DataContext.ActionFlyoutVM.ActionItems.Count > 1)
                    {
                        DataContext.ActionFlyoutVM.ActionItems.Insert(1, buttonItem);
                    }
                    else
                    {
                        DataContext.ActionFlyoutVM.ActionItems.Insert(0, buttonItem);
                    }
                }
            }
        }

        public override void Cleanup()
        {
            // Detaches the click handler only if a button was assigned, before the base cleanup
            // runs.
            if (_completeBtn != null) { _completeBtn.Click -= CompleteBtn_Click; }
            base.Cleanup();
        }

        /// <summary>
        /// Asks for confirmation first; the status change itself happens only in ConfirmedAction.
        /// </summary>
        void CompleteBtn_Click(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            string confMessage = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_HOME_TASKS_CONFIRM_COMPLETE, MessageCatalogConstants.MSG_CAT_TABLET,
                                                                             MessageCatalogConstants.DEFAULT_HOME_TASKS_CONFIRM_COMPLETE);
            TortenexWarningYesNo yesNoWarning = new TortenexWarningYesNo(confMessage, ConfirmedAction);
            yesNoWarning.Show(_completeBtn);
        }

        void ConfirmedAction(object s, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            var mergeManager = ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>();
            mergeManager.SetMergeStatus(false);

            // Status and IsChanged_vod are captured before SetStatusToCompleted so the update log
            // can record both the old and the new values.
            MTask model = DataContext.Model as MTask;
            string origVal = model.Status;
            var origIsChanged = model.IsChanged_vod;
            model.SetStatusToCompleted();
            DataContext.Save(true, false);

            // Both log entries are written under one lock on a pooled connection.
            SQLiteConnectionWithLock conn = DbFunc.NewPooledConn;
            using (conn.Lock())
            {
                AddEntryToUpdateLog(model.id, model.SObjName, "Status", origVal, model.Status, conn);
                // Booleans are logged as lowercase text, for example "false" becoming "true".
                AddEntryToUpdateLog(model.id, model.SObjName, "IsChanged_vod", origIsChanged.ToString().ToLower(), model.IsChanged_vod.ToString().ToLower(), conn);
            }

            // The send is triggered only after the save and the log entries, so the queued change
            // includes them.
            RealTimeSyncUtils.TriggerAutoSend();

            var navHelpers = ServiceLocator.Current.GetInstance<IAutoSyncNavigationHelpers>();
            // Merge status is restored from the navigation helper rather than simply set back to
            // true.
            ServiceLocator.Current.GetInstance<IAutoSyncMergeManager>().SetMergeStatus(navHelpers.CheckCurrentNavMergeStatus());
        }

        private void AddEntryToUpdateLog(string sobjId, string sobjName, string fieldName, string originalValue,
                                         string newValue, SQLite.SQLiteConnection conn)
        {
            // Returns without writing when the value did not change, for example a status that was
            // already completed, or when there is no connection.
            if (originalValue == newValue || conn == null) { return; }
            RepoSync.saveOriginalValue(sobjId, fieldName, sobjName, originalValue, newValue, conn);
        }
    }
}
