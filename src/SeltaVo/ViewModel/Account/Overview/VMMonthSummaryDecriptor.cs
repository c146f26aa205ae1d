/*
 * Counts a list of activity records by kind and exposes one summary item per kind, ordered by
 * display name, for a single month in the account overview. BuildSummaryItems is the only place
 * the list is filled: it clears the old items and then refills the same ObservableCollection, so a
 * view bound to SummaryItems stays attached across rebuilds. Display names come from the metadata
 * provider's plural label, or from the raw object name in design mode. CurrentMonth and IsOnRight
 * are plain flags for the view, and MaxSize is recomputed from the window size on every read.
 */
using System.Collections.ObjectModel;
using Metadata;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Interfaces.Providers;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.VqlAnalyzer.Ast;
using SeltaVo.Base;
using SeltaVo.Model;
using SeltaVo.Model.ClinicalTrials;
using SeltaVo.Model.OrderManagement;
using SeltaVo.Settings;
using SeltaVo.Utilities;
using Windows.ApplicationModel;

namespace SeltaVo.ViewModel.Account.Overview
{
    public class VMMonthSummaryDecriptor : TortenexObservableObject
    {
        private bool _currentMonth;
        private bool _isOnRight;
        /// <summary>
        /// Resolved through the service locator as each instance is created, before either
        /// constructor body runs, so it is set even in design mode.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMetadataProvider>();

        //Construtor for abnormal path
        public VMMonthSummaryDecriptor()
        {
            //Only for testing
            if (DesignMode.DesignModeEnabled)
            {
                // Fills sample data only when the designer is running; at run time this
                // constructor leaves SummaryItems empty.
                var activities = new List<SObject>();
                activities.Add(new MCall());
                activities.Add(new MSentEmail());
                activities.Add(new MMedicalInquiry());
                activities.Add(new MMedicalEvent());
                activities.Add(new MOrder());
                activities.Add(new MInventoryMonitoring());
                activities.Add(new MCall());
                activities.Add(new MSentEmail());
                activities.Add(new MMedicalInquiry());
                activities.Add(new MCall());
                activities.Add(new MSentEmail());
                activities.Add(new MMedicalInquiry());
                activities.Add(new MOrder());
                activities.Add(new MClinicalTrial());
                activities.Add(new MPublication());
                activities.Add(new MClinicalTrial());
                activities.Add(new MPublication());
                activities.Add(new MClinicalTrial());
                activities.Add(new MPublication());
                activities.Add(new MInventoryMonitoring());
                activities.Add(new MOrder());
                activities.Add(new MInventoryMonitoring());
                activities.Add(new MOrder());
                activities.Add(new MInventoryMonitoring());
                activities.Add(new MOrder());
                activities.Add(new MInventoryMonitoring());
                activities.Add(new MOrder());
                activities.Add(new MInventoryMonitoring());
                activities.Add(new MOrder());
                activities.Add(new MInventoryMonitoring());
                BuildSummaryItems(activities);
            }
        }

        public VMMonthSummaryDecriptor(IList<SObject> actvities)
        {
            // Builds the summary right away, so the collection is ready before any binding reads
            // it.
            BuildSummaryItems(actvities);
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // Each child item is cleaned up after the base cleanup; the collection itself is not
            // cleared here.
            foreach (var item in _summaryItems)
            {
                item.Cleanup();
            }
        }

        public void BuildSummaryItems(IList<SObject> actvities)
        {
            // Old items are cleaned up before Clear so none stay alive after they leave the
            // collection.
            foreach (var item in _summaryItems)
            {
                item.Cleanup();
            }
            _summaryItems.Clear();

            // Counting happens in this local list first, so the bound collection only ever gets
            // the final items, added in sorted order.
            var SummaryList = new List<VMMonthSummaryItem>();

            foreach (var item in actvities)
            {
                // The first matching type check wins; an object matching none stays Blank and is
                // skipped below.
                var actType = ActivityType.Blank;
                if (item is MCall)
                {
                    actType = ActivityType.Call;
                }
                else if (item is MSentEmail)
                {
                    actType = ActivityType.ApprovedEmail;
                }
                else if (item is MMedicalInquiry)
                {
                    actType = ActivityType.MedicalInquiry;
                }
                else if (item is MMedicalEvent)
                {
                    actType = ActivityType.MedicalEvent;
                }
                else if (item is MOrder)
                {
                    actType = ActivityType.Order;
                }
                else if (item is MInventoryMonitoring)
                {
                    actType = ActivityType.InventoryMonitoring;
                }
                else if (item is MMultiChannelActivity)
                {
                    actType = ActivityType.MultiChannel;
                }
                else if (item is MPublication)
                {
                    actType = ActivityType.Publication;
                }
                else if (item is MClinicalTrial)
                {
                    actType = ActivityType.ClinicalTrial;
                }
                else if (item is MCase)
                {
                    actType = ActivityType.Case;
                }
                else if (item is MOutboundTargetActivity)
                {
                    actType = ActivityType.OutboundAttempt;
                }

                if (actType != ActivityType.Blank)
                {
                    // A linear search keeps one entry per activity type. For example, [MCall,
                    // MSentEmail, MCall] gives a Call entry with Count 2 and an ApprovedEmail
                    // entry with Count 1.
                    var summaryItem = SummaryList.FirstOrDefault(x => x.ActivityType == actType);
                    if (summaryItem == null)
                    {
                        // The name is taken from the first object of each type; later objects of
                        // the same type only raise the count.
                        VMMonthSummaryItem newItem = new VMMonthSummaryItem
                        {
                            ActivityType = actType,
                            Name = GetActivityName(item),
                            Count = 1
                        };
                        SummaryList.Add(newItem);
                    }
                    else
                    {
                        summaryItem.Count++;
                    }
                }
            }

            // sort list by Name
            foreach (var summaryEntry in SummaryList.OrderBy(x => x.Name))
            {
                // Items are appended one by one in name order, and each add raises its own change
                // notification on the bound collection.
                _summaryItems.Add(summaryEntry);
            }
        }

        public bool CurrentMonth
        {
            get { return _currentMonth; }
            set
            {
                if (_currentMonth != value)
                {
                    _currentMonth = value;
                    RaisePropertyChanged(nameof(CurrentMonth));
                }
            }
        }

        public bool IsOnRight
        {
            get { return _isOnRight; }
            set
            {
                if (_isOnRight != value)
                {
                    _isOnRight = value;
                    RaisePropertyChanged(nameof(IsOnRight));
                }
            }
        }

        public string NoActivities
        {
            // Looks up the catalog text and passes "No activities" as the default text.
            get { return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_ACCOUNT_NO_ACTIVITIES, MessageCatalogConstants.MSG_CAT_ACCOUNT, "No activities"); }
        }

        private ObservableCollection<VMMonthSummaryItem> _summaryItems = new();
        public ObservableCollection<VMMonthSummaryItem> SummaryItems
        {
            get { return _summaryItems; }
        }

        /// <summary>
        /// Same expression as VMOverviewDayDetails.MaxWidth. For a 1000 by 800 window: 300 - 24 +
        /// 59 = 335, times 2 = 670, plus 15 = 685.
        /// </summary>
        public double MaxSize => ((App.Window.Bounds.Width * 0.30) - (App.Window.Bounds.Height * 0.03) + 59) * 2 + 15;

        private string GetActivityName(SObject sobj)
        {
            // In design mode there is no metadata to ask, so the object name is used as is.
            if (DesignMode.DesignModeEnabled)
            {
                return sobj.SObjName;
            }
            else
            {
                var resultDesObj = _metadataProvider.GetDescribeObjectResult(sobj.SObjName);
                // If the provider returns no describe result, the name is null.
                return resultDesObj?.LabelPlural;
            }
        }
    }
}
