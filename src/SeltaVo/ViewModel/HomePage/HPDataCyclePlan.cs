/*
 * Builds the view model for the home page cycle plan widget. On construction it reads the green
 * and orange thresholds from settings. It then queries the active, non-deleted cycle_plan__v
 * records ordered by territory and copies the first one whose start and end dates enclose today
 * into bindable properties. Setting the raw counts, dates and territory raises change
 * notifications for the labels, percentages and speedometer angle derived from them, so the view
 * refreshes without further calls. The attainment difference is compared with the thresholds to
 * choose a brush and an attainment category. A separate static method queries the local table
 * directly without needing an instance.
 */
namespace SeltaVo.ViewModel.HomePage
{
    using Tortenex.CrmDesktop.Common.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.Text;
using Windows.UI;
using Microsoft.UI.Xaml.Media;
using SQLite;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Database;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Resources;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.UpdateUI;
using SeltaVo.Utils;
using SeltaVo.View;
using SeltaVo.View.HomePage;
using SeltaVo.View.Utility;
using ServiceLocator = CommonServiceLocator.ServiceLocator;
using CommonServiceLocator;

    /// <summary>
    /// Implements IHomePageVM, so the home page reads its widget, width, data availability and back
    /// name through the members in the last region.
    /// </summary>
    internal class HPDataCyclePlan : TortenexObservableObject, IHomePageVM
    {
        #region End User Messages
        public string LabelTitle
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_HOME_CYCLE_PLAN_TITLE, MessageCatalogConstants.MSG_CAT_TABLET, MessageCatalogConstants.DEFAULT_HOME_CYCLE_PLAN_TITLE);
            }
        }
        /// <summary>
        /// Title followed by territory. Will remove the territory if there's none.
        /// </summary>
        public string LabelTitleWithTerr
        {
            get
            {
                // Territory is only appended when it has text, so a plan without a territory shows
                // the bare title rather than "Title ()".
                if (!String.IsNullOrEmpty(Territory))
                {
                    return LabelTitle + " (" + Territory + ")";
                }
                else
                {
                    return LabelTitle;
                }
            }
        }
        /// <summary>
        /// Returns territory in brackets or nothing if empty. Used in the narrow speedometer widget
        /// </summary>
        public string LabelTitleTerr
        {
            get
            {
                // A null or empty territory is returned unchanged, so a null Territory yields null
                // here rather than an empty string.
                if (String.IsNullOrEmpty(Territory))
                {
                    return Territory;
                }
                else
                {
                    return "(" + Territory + ")";
                }
            }
        }
        public string LabelPlanned
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_HOME_CYCLE_PLAN_PLANNED_TEXT, MessageCatalogConstants.MSG_CAT_TABLET, MessageCatalogConstants.DEFAULT_HOME_CYCLE_PLAN_PLANNED_TEXT);
            }
        }
        public string LabelActual
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_HOME_CYCLE_PLAN_ACTUAL_TEXT, MessageCatalogConstants.MSG_CAT_TABLET, MessageCatalogConstants.DEFAULT_HOME_CYCLE_PLAN_ACTUAL_TEXT);
            }
        }
        public string LabelRemaining
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_HOME_CYCLE_PLAN_REMAINING_TEXT, MessageCatalogConstants.MSG_CAT_TABLET, MessageCatalogConstants.DEFAULT_HOME_CYCLE_PLAN_REMAINING_TEXT);
            }
        }
        public string LabelNone
        {
            get
            {
                // Uses a literal catalog key and fallback text instead of MessageCatalogConstants,
                // unlike the other labels.
                return MessageManager.getMessageCatalogWithDefault("CYCLE_PLAN_NO_DATA_MESSAGE", MessageCatalogConstants.MSG_CAT_TABLET, "No active cycle plan");
            }
        }
        public string LabelLinkGoToMyPlan
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_HOME_CYCLE_PLAN_LINK, MessageCatalogConstants.MSG_CAT_TABLET, MessageCatalogConstants.DEFAULT_HOME_CYCLE_PLAN_LINK);
            }
        }
        #endregion

        #region Custom Settings
        public String MSG_CYCLE_PLAN_THRESHOLD
        {
            get
            {
                // The setting is read on every access and is parsed by ParseThreashold as
                // "green,orange", for example "5,15".
                return TortenexSettings.GetTextWithDefault(TortenexSettings.ConvertMessageNameToSettings(MessageCatalogConstants.MSG_CYCLE_PLAN_THRESHOLD), MessageCatalogConstants.DEFAULT_CYCLE_PLAN_THRESHOLD, "tortenex_settings__v");
            }
        }
        #endregion

        #region Alignment Settings
        public bool ENABLE_CYCLE_PLAN_REMAINING_vod
        {
            // Always true, so the remaining-calls option cannot be switched off through this
            // property.
            get{ return true; }
        }
        #endregion
        /// <summary>
        /// Both thresholds are reset and re-parsed by ParseThreashold at the start of each load,
        /// then compared with attainment_difference__v in LoadData.
        /// </summary>
        int _threasholdGreen = 0;
        int _threasholdOrange = 0;

        /// <summary>
        /// Resolved once per instance through the service locator and used by the territory and
        /// expected-attainment label getters.
        /// </summary>
        private readonly IMetadataProvider _metadataProvider = ServiceLocator.Current.GetInstance<IMetadataProvider>();

        #region Data Members
        string _Id = "";
        public string Id
        {
            get { return _Id; }
            set
            {
                // The equality guard stops change notifications firing when LoadData assigns the
                // same id again.
                if (_Id != value)
                {
                    _Id = value;
                    this.RaisePropertyChanged("id");
                    // ShowCyclePlanLink is computed from Id, so it is notified together with it.
                    this.RaisePropertyChanged("ShowCyclePlanLink");
                }
            }
        }

        public bool ShowCyclePlanLink
        {
            get
            {
                // The link is shown only after LoadData has assigned the id of a matching plan.
                return (!String.IsNullOrEmpty(Id));
            }
        }

        public static string urlOnlineCyclePlan = "/a1MZ0000000bqS4MAI";
        string _dateRangeText = "";
        public string DateRangeText
        {
            get { return _dateRangeText; }
            set
            {
                if (_dateRangeText != value)
                {
                    _dateRangeText = value;
                    this.RaisePropertyChanged("DateRangeText");
                }
            }
        }

        AttainmentType _attainment = AttainmentType.IsBelow;
        public AttainmentType Attainment
        {
            get { return _attainment; }
            set
            {
                if (_attainment != value)
                {
                    _attainment = value;
                    this.RaisePropertyChanged("Attainment");
                }
            }
        }

        /// <summary>
        /// Stays orange only when LoadData finds no plan covering today, because a match always
        /// assigns a brush that starts as red.
        /// </summary>
        Brush _dataColor = Speedometer.brushOrange;
        public Brush DataColor
        {
            get { return _dataColor; }
            set
            {
                if (_dataColor != value)
                {
                    _dataColor = value;
                    this.RaisePropertyChanged("DataColor");
                }
            }
        }

        string _territory = "";
        public string Territory
        {
            get { return _territory; }
            set
            {
                if (_territory != value)
                {
                    _territory = value;
                    this.RaisePropertyChanged("Territory");
                    // These three labels are all built from Territory, so any territory change
                    // must notify them or the bound text would go stale.
                    this.RaisePropertyChanged("LabelTerritory");
                    this.RaisePropertyChanged("LabelTitleWithTerr");
                    this.RaisePropertyChanged("LabelTitleTerr");
                }
            }
        }
        /// <summary>
        /// Return Territory text {Label} and {Territory}.
        /// Use territory__v label for label, if fail, default to "Territory".
        /// </summary>
        public string LabelTerritory
        {
            get
            {
                String territoryLabel = "Territory";
                // Takes the territory field label from the cycle_plan__v metadata and keeps
                // "Territory" when the field is not found.
                global::Metadata.SeltaVo.Metadata.VaultObject.Field territoryField = _metadataProvider.GetObjectField("territory__v", "cycle_plan__v", true);
                if (territoryField != null)
                {
                    territoryLabel = territoryField.Label;
                }
                return territoryLabel + " " + Territory;
            }
        }

        /// <summary>
        ///_metadataProvider will be used to get the object labels.
        /// It will be defaulted to "Expected Attainment" if the label field is not found
        /// </summary>
        public string LabelExpectedAttainment
        {
            get
            {
                String label = "Expected Attainment";
                // ExpectedAttainment is treated as a fraction. For example, 0.75 becomes "75" and
                // is formatted as a percent with zero decimals.
                String value = NumberUtils.formatValue((100 * ExpectedAttainment).ToString(), NumberTypes.Percent, 0, false);
                global::Metadata.SeltaVo.Metadata.VaultObject.Field limitField = _metadataProvider.GetObjectField("expected_attainment__v", "cycle_plan__v", true);
                if (limitField != null)
                {
                    label = limitField.Label;
                }
                return label + ": " + value;
            }
        }

        double _expectedAttainment = 0;
        public double ExpectedAttainment
        {
            get { return _expectedAttainment; }
            set
            {
                if (_expectedAttainment != value)
                {
                    _expectedAttainment = value;
                    this.RaisePropertyChanged("ExpectedAttainment");
                    this.RaisePropertyChanged("LabelExpectedAttainment");
                }
            }
        }

        long _actualCalls = 0;
        public long ActualCalls
        {
            get { return _actualCalls; }
            set
            {
                if (_actualCalls != value)
                {
                    _actualCalls = value;
                    this.RaisePropertyChanged("ActualCalls");
                    // Each listed property is computed from ActualCalls, so all of them are
                    // notified whenever the count changes.
                    this.RaisePropertyChanged("RemainingCalls");
                    this.RaisePropertyChanged("ActualPercentage");
                    this.RaisePropertyChanged("ActualPercentageBraces");
                    this.RaisePropertyChanged("LabelActualCalls");
                    this.RaisePropertyChanged("RotationAngle");
                }
            }
        }

        public string ActualPercentage
        {
            get 
            {
                string percent = "0%";
                if (PlannedCalls != 0)
                {
                    // Casting to decimal avoids integer division. For example, 30 actual and 40
                    // planned gives 0.75 * 100 = 75 before formatting, where long division would
                    // give 0.
                    percent = ((decimal)ActualCalls / (decimal)PlannedCalls * 100).ToString();
                    percent = NumberUtils.formatValue(percent, NumberTypes.Percent, 0, false);
                }
                return percent;
            }
        }

        /// <summary>
        /// Actual percentage with brackets
        /// </summary>
        public string ActualPercentageBraces
        {
            get
            {
                StringBuilder buffer = new StringBuilder(ActualPercentage);
                // Wraps the formatted percentage, for example "75%" becomes "(75%)".
                return buffer.Insert(0, "(").Append(")").ToString();
            }
        }

        /// <summary>
        /// Return Actual Call text as "a (x%)"
        /// </summary>
        public string LabelActualCalls
        {
            get
            {
                // For example, 30 actual calls of 40 planned gives "30 (75%)".
                return ActualCalls.ToString() + " " + ActualPercentageBraces;
            }
        }

        long _plannedCalls = 0;
        public long PlannedCalls
        {
            get { return _plannedCalls; }
            set
            {
                if (_plannedCalls != value)
                {
                    _plannedCalls = value;
                    this.RaisePropertyChanged("PlannedCalls");
                    this.RaisePropertyChanged("RemainingCalls");
                    this.RaisePropertyChanged("ActualPercentage");
                    this.RaisePropertyChanged("ActualPercentageBraces");
                    this.RaisePropertyChanged("LabelActualCalls");
                    this.RaisePropertyChanged("RotationAngle");
                }
            }
        }

        /// <summary>
        /// Returns remaining calls
        /// Negative value if over planned calls
        /// </summary>
        public long RemainingCalls
        {
            // For example, 40 planned and 45 actual gives -5.
            get { return this.PlannedCalls - this.ActualCalls; }
        }

        int _minimumCalls = 0;
        public int MinimumCalls
        {
            get { return _minimumCalls; }
            set
            {
                if (_minimumCalls != value)
                {
                    _minimumCalls = value;
                    this.RaisePropertyChanged("MinimumCalls");
                    this.RaisePropertyChanged("RotationAngle");
                }
            }
        }

        public double RotationAngle
        {
            get
            {
                // Formula: Angle = 180 * (Actual - Min) / (Plan - Min)
                double angle = 0;
                // Worked example: Min 10, Plan 50 and Actual 30 give diffRange 40 and diffActual
                // 20, so the angle is 180 * 20 / 40 = 90 degrees.
                long diffRange = this.PlannedCalls - this.MinimumCalls;
                long diffActual = this.ActualCalls - this.MinimumCalls;
                angle = 180 * ((diffActual * ((double)1/diffRange)));
                
                // Clamps the needle to the 0 to 180 degree half circle when actual calls fall
                // below the minimum or exceed the plan.
                if (angle <= 0)
                {
                    angle = 0;
                }
                else if (angle >= 180)
                {
                    angle = 180;
                }
                else if (this.PlannedCalls == 0)
                {
                    angle = 0;
                }
                return angle;
            }
        }

        bool _validData = false;
        public bool ValidData
        {
            get { return _validData; }
            set
            {
                if (_validData != value)
                {
                    _validData = value;
                    this.RaisePropertyChanged("ValidData");
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// If class initialized, we can always assume that data is available as this control will not appear if data is no available.
        /// </summary>
        public HPDataCyclePlan()
        {
            // Loading runs inside the constructor, so creating the view model queries the data
            // service immediately.
            LoadData();
        }

        void ParseThreashold()
        {
            // Empty entries are dropped. "5,15" sets green to 5 and orange to 15, while "5" leaves
            // orange at 0 until the check below raises it.
            string[] arr = MSG_CYCLE_PLAN_THRESHOLD.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            _threasholdGreen = 0;
            _threasholdOrange = 0;
            if (arr.Length > 0)
            {
                _threasholdGreen = ParseUtilities.VParseInt(arr[0].Trim());
            }
            if (arr.Length > 1)
            {
                _threasholdOrange = ParseUtilities.VParseInt(arr[1].Trim());
            }
            // Keeps orange at or above green. For example, "20,10" becomes green 20 and orange 20,
            // so the orange band is empty rather than inverted.
            if (_threasholdOrange < _threasholdGreen)
            {
                _threasholdOrange = _threasholdGreen;
            }
        }

        /// <summary>
        /// Load The actual data
        /// </summary>
        void LoadData()
        {
            // Must run before the loop, because the threshold fields are read when each plan's
            // attainment band is chosen.
            ParseThreashold();
            IDataService dataService = DataServiceFactory.GetInstance();
            dataService.ObjectName = "cycle_plan__v";
            dataService.SelectFields = new HashSet<string>() { "id", "start_date__v", "end_date__v", "planned_calls__v",
                "actual_calls__v", "attainment_difference__v", "expected_attainment__v", "territory__v"};
            // Ordering by territory decides which plan wins when several active plans cover today,
            // because only the first match is used.
            dataService.WhereClause = "active__v = 'true' AND IsDeleted = 'false' ORDER BY territory__v";
            dataService.Execute(true);
            // Red is the fallback brush when the attainment difference exceeds both thresholds and
            // planned calls are nonzero.
            Brush notify = Speedometer.brushRed;
            bool validData = false;     //Will be used to indicate if there is valid cycle plan to show. If it returns false then speedometer control will not appear
            foreach (MCyclePlan cp in dataService.GetSObjects())
            {
                // Check if the date is today for the start and end date
                if (!cp.start_date__v.HasValue
                    || cp.start_date__v.Value.Date > DateTime.Today
                    || !cp.end_date__v.HasValue
                    || cp.end_date__v.Value.Date < DateTime.Today)
                {
                    continue;
                }

                // Each assignment goes through a property setter, so the bound view and the
                // dependent labels are notified as values arrive.
                this.Id = cp.id;
                this.DateRangeText = String.Format("{0} - {1}",
                    LocalizationUtils.DateToString(cp.start_date__v.Value, "d"),
                    LocalizationUtils.DateToString(cp.end_date__v.Value, "d"));
                // The checks run from green to orange, so a difference equal to the green
                // threshold is on track. For example, with thresholds 5 and 15, a difference of 10
                // is at risk.
                if (cp.attainment_difference__v <= _threasholdGreen)
                {
                    notify = Speedometer.brushGreen;
                    this.Attainment = AttainmentType.OnTrack;
                }
                else if (cp.attainment_difference__v <= _threasholdOrange)
                {
                    notify = Speedometer.brushOrange;
                    this.Attainment = AttainmentType.AtRisk;
                }
                else if (cp.planned_calls__v == 0)                //Planned Call = 0 should be in ON TRACK
                {
                    notify = Speedometer.brushGreen;
                    this.Attainment = AttainmentType.OnTrack;
                }
                // Actual calls are set before planned calls. Each setter raises RotationAngle and
                // the percentage labels, so bindings recompute after both are set.
                this.ActualCalls = cp.actual_calls__v;
                this.PlannedCalls = cp.planned_calls__v;
                this.ExpectedAttainment = cp.expected_attainment__v;
                this.DataColor = notify;
                this.Territory = cp.territory__v;
                validData = true;     // has found a cycle plan with start date < Today  < end date.

                // Stops at the first plan covering today, so the rest of the result set is
                // ignored.
                break;  //only retrieve the first valid cycle plan
            }
            // False when no plan covered today, which leaves the other properties at their
            // defaults and is what IsAnyData reports.
            this.ValidData = validData;

        }

        /// <summary>
        /// To check if there is valid cycle plan data to show HomePageControlVisibile
        /// </summary>
        /// <returns></returns>
        public static bool IsValidCyclePlanData()
        {
            bool isValidData = false;
            // Runs its own SQL against a pooled connection instead of going through the data
            // service, and applies no date filter.
            SQLiteCommand command = DbFunc.NewPooledConn.CreateCommand();
            command.CommandText = "\r\nSELECT *\r\nFROM cycle_plan__v \r\nWHERE \r\nactive__v = 'true' AND\r\nIsDeleted = 'false'\r\n";
            SQLiteDataReader reader = null;
            try
            {
                reader = command.ExecuteReader(false);
                reader.Read();
                // Becomes true as soon as ExecuteReader and Read return without throwing. Any
                // exception is swallowed and leaves the result false.
                isValidData = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                // Placed in finally so it runs on both the success and the exception paths.
                command.VDispose(reader);
            }
            return isValidData;            
        }
        #endregion

        #region IHomePageVM implementation

        IHomePageWidget _hpWidget;

        public IHomePageWidget HomePageWidget
        {
            get { return _hpWidget; }
            // Plain storage for the widget assigned by the home page. The view model itself does
            // not read it.
            set { _hpWidget = value; }
        }
        public double SectionWidth
        {
            get { return 0.3; }
        }

        public bool IsAnyData
        {
            // Mirrors ValidData, so it reflects whether the last LoadData found a plan covering
            // today.
            get { return this.ValidData; }
        }
        public string BackName
        {
            // Casts the located navigation service to the concrete NavigationService to read the
            // current page name.
            get { return (ServiceLocator.Current.GetInstance<INavigationService>() as NavigationService).GetCurrentPageName(); }
        }
        #endregion

    }
}
