/*
 * Presents one call objective as a list item. It works out on-schedule, overdue and at-risk status
 * from the objective's from and to dates, its completion flag and its recurrence, formats dates
 * and due or overdue texts through the message catalog, and sizes two progress bars. The status
 * getters read DateTime.Now on every access and raise no change notification when the day changes.
 * DueDaysText stores the at-risk fill fraction that OnAtRiskBorderDSizedChanged later multiplies
 * by the bar width, so that text must be read before the size change for the bar to show it. The
 * on-schedule bar works out its own fraction inside its size-change handler.
 */
using System;
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;

using SeltaVo.Settings;
using SeltaVo.Navigation;
using SeltaVo.Model;
using SeltaVo.Utils;
using SeltaVo.Resources;
using SeltaVo.Localization;
using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;

namespace SeltaVo.ViewModel.Account.Overview
{
    public class VMCallObjectiveItem : TortenexObservableObject
    {
        /// <summary>
        /// Resolved from the service locator when the item is constructed, because field
        /// initializers run then; here it is used only for the recurring field label.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        public VMCallObjectiveItem(MCallObjective callObjective)
        {
            this.CallObjectiveModel = callObjective;
        }

        public MCallObjective CallObjectiveModel { get; set; }

        /// <summary>
        /// True when the objective is not completed and today falls inside its date window, where a
        /// missing from date or to date leaves that side open. For example, with neither date set,
        /// any uncompleted objective is on schedule. Dates are compared by day, so the first and
        /// last day both count as inside. Unlike IsOverdue and IsAtRisk, this ignores recurrence.
        /// </summary>
        public bool IsOnSchedule
        {
            get
            {
                if (!CallObjectiveModel.completed_flag__v)
                {
                    if ((CallObjectiveModel.to_date__v.HasValue && DateTime.Now.Date <= CallObjectiveModel.to_date__v.Value.Date) ||
                            !CallObjectiveModel.to_date__v.HasValue)
                    {
                        if ((CallObjectiveModel.from_date__v.HasValue && DateTime.Now.Date >= CallObjectiveModel.from_date__v.Value.Date) ||
                            !CallObjectiveModel.from_date__v.HasValue)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True for an uncompleted objective whose to date is strictly before today. A recurring
        /// objective flagged as having a completed child is never overdue, and neither is one
        /// without a to date.
        /// </summary>
        public bool IsOverdue
        {
            get
            {
                if (!CallObjectiveModel.completed_flag__v)
                {
                    if (!CallObjectiveModel.recurring__v || (CallObjectiveModel.recurring__v && !IsRecurringAndHasCompletedChildCallObjective))
                    {
                        if (CallObjectiveModel.to_date__v.HasValue)
                        {
                            if (DateTime.Now.Date > CallObjectiveModel.to_date__v.Value.Date)
                                return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True for an uncompleted objective, other than a recurring one with a completed child,
        /// that has started, has a to date of today or later, and is due within the threshold. For
        /// example, a threshold of 3 and a to date two days ahead gives 2 &lt;= 3, so the item is
        /// at risk; five days ahead does not. Any at-risk item is also on schedule, because both
        /// need today inside the window.
        /// </summary>
        public bool IsAtRisk
        {
            get
            {
                // When the threshold has no value, the checks below never reach the comparison, so
                // the objective is never reported at risk.
                int? daysToDue = CallObjectiveUtils.GetCallObjectiveAlertThreshold();
                if (!CallObjectiveModel.completed_flag__v)
                {
                    if (!CallObjectiveModel.recurring__v || (CallObjectiveModel.recurring__v && !IsRecurringAndHasCompletedChildCallObjective))
                    {
                        if (CallObjectiveModel.to_date__v.HasValue)
                        {
                            if (DateTime.Now.Date <= CallObjectiveModel.to_date__v.Value.Date)
                            {
                                if ((CallObjectiveModel.from_date__v.HasValue && DateTime.Now.Date >= CallObjectiveModel.from_date__v.Value.Date) ||
                                    !CallObjectiveModel.from_date__v.HasValue)
                                {
                                    if (daysToDue.HasValue)
                                    {
                                        if ((CallObjectiveModel.to_date__v.Value.Date - DateTime.Now.Date).Days <= daysToDue.Value)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Assigned from outside this class; when true on a recurring objective, it suppresses the
        /// overdue and at-risk states.
        /// </summary>
        public bool IsRecurringAndHasCompletedChildCallObjective { get; set; }

        public string ProductName { get; set; }

        public string RecordTypeName { get; set; }

        public string RecurringLabel
        {
            get
            {
                // Looks up the display label of the recurring field on the call objective object,
                // passing an empty string as the third argument.
                return _metadataProvider.GetObjectFieldLabel("recurring__v", "call_objective__v", "");
            }
        }

        /// <summary>
        /// Uses the short date pattern "d". It falls back to the record's created date when there
        /// is no from date, which is the same start date the progress calculations use.
        /// </summary>
        public string FromDate
        {
            get
            {
                if (CallObjectiveModel.from_date__v.HasValue)
                {
                    return LocalizationUtils.DateToString(CallObjectiveModel.from_date__v.Value, "d");
                }
                else
                {
                    return LocalizationUtils.DateToString(CallObjectiveModel.created_date__v, "d");
                }
            }
        }

        public string ToDate
        {
            get
            {
                if (CallObjectiveModel.to_date__v.HasValue)
                {
                    return LocalizationUtils.DateToString(CallObjectiveModel.to_date__v.Value, "d");
                }
                else
                {
                    // An objective without a to date shows no end date.
                    return string.Empty;
                }
            }
        }

        public string TodayText
        {
            get
            {
                return MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_COMMON_TODAY, MessageCatalogConstants.MSG_CAT_TABLET);
            }
        }

        /// <summary>
        /// Returns text only while IsAtRisk holds. Besides returning the text, it records in
        /// _atRiskDueDaysPercentage how much of the window has passed, for the at-risk bar.
        /// </summary>
        public string DueDaysText
        {
            get
            {
                if (IsAtRisk)
                {
                    if (CallObjectiveModel.to_date__v.HasValue)
                    {
                        if (CallObjectiveModel.to_date__v.Value.Date >= DateTime.Now.Date)
                        {
                            int daysLeft = (CallObjectiveModel.to_date__v.Value.Date - DateTime.Now.Date).Days;
                            DateTime fromDate = CallObjectiveModel.from_date__v.HasValue ? CallObjectiveModel.from_date__v.Value.Date : CallObjectiveModel.created_date__v.Date;
                            // Example: a from date ten days ago and a to date two days ahead give
                            // a total of 12 and daysLeft of 2, so the fraction is 1 - 2/12, about
                            // 0.83. A window of zero days leaves the previous fraction in place.
                            int totalCallObjectiveDays = (CallObjectiveModel.to_date__v.Value.Date - fromDate).Days;
                            if (totalCallObjectiveDays > 0)
                            {
                                _atRiskDueDaysPercentage = 1.0 - ((double)daysLeft / (double)totalCallObjectiveDays);
                            }
                            // Two or more days use the plural message; 1 day and 0 days (due
                            // today) both use the singular message, with the number inserted.
                            if (daysLeft > 1)
                            {
                                return MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_DAYS_TILL_DUE_N, MessageCatalogConstants.MSG_CAT_CALLOBJECTIVE, daysLeft.ToString());
                            }
                            else if (daysLeft >= 0)
                            {
                                return MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_DAYS_TILL_DUE_1, MessageCatalogConstants.MSG_CAT_CALLOBJECTIVE, daysLeft.ToString());
                            }
                        }
                    }
                }
                return string.Empty;
            }
        }

        public string OverdueDaysText
        {
            get
            {
                // Counts the days past the to date. For example, due three days ago gives 3 and
                // the plural message, and one day ago gives the singular message. IsOverdue
                // already requires a past to date, so the inner checks repeat that condition.
                if (IsOverdue)
                {
                    if (CallObjectiveModel.to_date__v.HasValue)
                    {
                        if (CallObjectiveModel.to_date__v.Value.Date < DateTime.Now.Date)
                        {
                            int daysLeft = (DateTime.Now.Date - CallObjectiveModel.to_date__v.Value.Date).Days;
                            if (daysLeft > 1)
                            {
                                return MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_DAYS_OVERDUE_N, MessageCatalogConstants.MSG_CAT_CALLOBJECTIVE, daysLeft.ToString());
                            }
                            else if (daysLeft == 1)
                            {
                                return MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_DAYS_OVERDUE_1, MessageCatalogConstants.MSG_CAT_CALLOBJECTIVE, daysLeft.ToString());
                            }
                        }
                    }
                }
                return string.Empty;
            }
        }

        #region AtRiskBorder

        /// <summary>
        /// Fraction of the at-risk window already passed, written by DueDaysText; it stays 0 until
        /// that text is read.
        /// </summary>
        public double _atRiskDueDaysPercentage;
        private double _atRiskDueDaysVBorderWidth;
        /// <summary>
        /// Raises a change notification on every set, even when the value is the same.
        /// </summary>
        public double AtRiskDueDaysVBorderWidth
        {
            get
            {
                return _atRiskDueDaysVBorderWidth;
            }
            set
            {
                _atRiskDueDaysVBorderWidth = value;
                RaisePropertyChanged("AtRiskDueDaysVBorderWidth");
            }
        }

        private RelayCommand<SizeChangedEventArgs> _onAtRiskBorderDSizedChangedCommand;
        /// <summary>
        /// Created on first access and then reused, so every binding gets the same command
        /// instance.
        /// </summary>
        public RelayCommand<SizeChangedEventArgs> OnAtRiskBorderDSizedChangedCommand
        {
            get
            {
                if (_onAtRiskBorderDSizedChangedCommand == null)
                {
                    _onAtRiskBorderDSizedChangedCommand = new RelayCommand<SizeChangedEventArgs>(OnAtRiskBorderDSizedChanged);
                }
                return _onAtRiskBorderDSizedChangedCommand;
            }
        }
        private void OnAtRiskBorderDSizedChanged(SizeChangedEventArgs args)
        {
            if (args != null)
            {
                // Scales the bound element's new width by the stored fraction; for example, a
                // width of 300 and a fraction of 0.83 give about 250.
                AtRiskDueDaysVBorderWidth = args.NewSize.Width * _atRiskDueDaysPercentage;
            }
        }

        #endregion

        #region OnScheduleBorder

        public double _onScheduleDaysPercentage;
        private double _onScheduleDaysBorderWidth;
        public double OnScheduleDaysBorderWidth
        {
            get
            {
                return _onScheduleDaysBorderWidth;
            }
            set
            {
                _onScheduleDaysBorderWidth = value;
                RaisePropertyChanged("OnScheduleDaysBorderWidth");
            }
        }

        private RelayCommand<SizeChangedEventArgs> _onScheduleBorderSizedChangedCommand;
        public RelayCommand<SizeChangedEventArgs> OnScheduleBorderSizedChangedCommand
        {
            get
            {
                if (_onScheduleBorderSizedChangedCommand == null)
                {
                    _onScheduleBorderSizedChangedCommand = new RelayCommand<SizeChangedEventArgs>(OnScheduleBorderSizedChanged);
                }
                return _onScheduleBorderSizedChangedCommand;
            }
        }
        private void OnScheduleBorderSizedChanged(SizeChangedEventArgs args)
        {
            if (args != null)
            {
                // Only an item that is on schedule but neither at risk nor overdue gets this bar;
                // otherwise the width keeps its last value.
                if (IsOnSchedule && !IsAtRisk && !IsOverdue)
                {
                    // The start falls back to the created date, as it does in FromDate.
                    DateTime fromDate = CallObjectiveModel.from_date__v.HasValue ? CallObjectiveModel.from_date__v.Value.Date : CallObjectiveModel.created_date__v.Date;
                    if (DateTime.Now.Date >= fromDate)
                    {
                        if (CallObjectiveModel.to_date__v.HasValue)
                        {
                            if (CallObjectiveModel.to_date__v.HasValue)
                            {
                                // A window of zero or negative length is skipped, which keeps the
                                // division below from dividing by zero.
                                if (CallObjectiveModel.to_date__v.Value.Date > fromDate)
                                {
                                    int daysLeft = (DateTime.Now.Date - fromDate).Days;
                                    // Elapsed days over total days. For example, started four days
                                    // ago and due six days ahead gives 4/10 = 0.4, so a border 200
                                    // wide gets a width of 80.
                                    _onScheduleDaysPercentage = (double)daysLeft / (double)(CallObjectiveModel.to_date__v.Value.Date - fromDate).Days;
                                    OnScheduleDaysBorderWidth = args.NewSize.Width * _onScheduleDaysPercentage;
                                }
                            }
                        }
                    }
                }
            }
        }

        #endregion

        public ObservableCollection<double> _recurringData;
        /// <summary>
        /// Assigned as a whole from outside. Replacing the collection raises a change; edits to the
        /// collection notify through the collection itself.
        /// </summary>
        public ObservableCollection<double> RecurringData
        {
            get
            {
                return _recurringData;
            }
            set
            {
                _recurringData = value;
                RaisePropertyChanged("RecurringData");
            }
        }

        public string _lastCompletedDate;
        public string LastCompletedDate
        {
            get
            {
                return _lastCompletedDate;
            }
            set
            {
                _lastCompletedDate = value;
                RaisePropertyChanged("LastCompletedDate");
            }
        }

        public string LastCompletedDateLabel
        {
            get
            {
                // Empty while LastCompletedDate is null or empty; otherwise inserts that string,
                // already formatted, into the catalog message.
                if (!string.IsNullOrEmpty(LastCompletedDate))
                {
                    return MessageManager.getMessageCatalog(MessageCatalogConstants.MSG_CALLOBJECTIVE_LAST_COMPLETED, MessageCatalogConstants.MSG_CAT_CALLOBJECTIVE, LastCompletedDate);
                }
                return string.Empty;
            }
        }
    }
}
