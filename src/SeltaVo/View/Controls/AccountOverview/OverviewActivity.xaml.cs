/*
 * Displays one account-overview activity and lets the user open or close it by tapping. Tapping
 * flips IsOpened on the VMActivityDetails that is the DataContext, while taps on the view-more
 * region and the sub-task link are marked handled so they stop bubbling. An automation peer gives
 * screen readers a name built from the same view model. The converters and template selectors set
 * the column span, the color brush and the icon template. MCActivityImageTemplateSelector reads
 * the activity type from a multichannel model inside the view model, while
 * ActivityImageTemplateSelector is handed an ActivityType value directly.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using System;
using Windows.Foundation;
using Windows.UI;
using Windows.UI.ViewManagement;


namespace SeltaVo.View.Controls.AccountOverview
{
    public sealed partial class OverviewActivity : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        public OverviewActivity()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Toggles the open state of the bound activity. It does nothing when the DataContext is
        /// not a VMActivityDetails, because the `as` cast then yields null.
        /// </summary>
        private void UserControl_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            ViewModel.Account.Overview.VMActivityDetails viewModel = this.DataContext as ViewModel.Account.Overview.VMActivityDetails;
            if(viewModel != null)
                viewModel.IsOpened = !viewModel.IsOpened;            
        }

        /// <summary>
        /// Property Changed Event
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for listeners of INotifyPropertyChanged. With no subscribers
        /// nothing is raised. Only the MaxTextWidth CLR setter calls it, so a value set by a
        /// binding, a style or SetValue on MaxTextWidthProperty goes around the setter and raises
        /// no PropertyChanged.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        public double MaxTextWidth
        {
            get => (double)GetValue(MaxTextWidthProperty);
            set
            {
                this.SetValue(MaxTextWidthProperty, value);

                NotifyPropertyChanged(nameof(MaxTextWidth));
            }
        }
        /// <summary>
        /// The default of Double.MaxValue means there is no width cap until a value is assigned.
        /// </summary>
        public static readonly DependencyProperty MaxTextWidthProperty = DependencyProperty.Register(nameof(MaxTextWidth), typeof(Double), typeof(OverviewActivity), new PropertyMetadata(Double.MaxValue));

        /// <summary>
        /// Before the first layout pass ActualWidth is 0, so a fixed 164 is returned. After layout
        /// it is the sum of the first and third column widths, leaving out the middle column. For
        /// example, columns of 100, 20 and 60 give 160. The grid needs at least three column
        /// definitions. The value is computed on each read and raises no change notification.
        /// </summary>
        public double ActivitySize => ActivityTextPanel.ActualWidth == 0
            ? 164
            : (ActivityTextPanel.ColumnDefinitions[0].ActualWidth + ActivityTextPanel.ColumnDefinitions[2].ActualWidth);

        /// <summary>
        /// Supplies a custom UI Automation peer so assistive tools see this control with a name
        /// taken from its activity.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer() => new OverviewActivityAutomationPeer(this);

        private class OverviewActivityAutomationPeer : FrameworkElementAutomationPeer
        {
            /// <summary>
            /// Holds the owning control so each name request reads whatever DataContext is current
            /// at that moment.
            /// </summary>
            private OverviewActivity _expander;

            public OverviewActivityAutomationPeer(OverviewActivity userControl)
                : base(userControl) => this._expander = userControl;

            /// <summary>
            /// Marks the element as a control, so it appears in the control view of the automation
            /// tree.
            /// </summary>
            protected override bool IsControlElementCore() => true;

            protected override string GetItemTypeCore() => nameof(OverviewActivity);

            /// <summary>
            /// Builds a name of the form "Activity &lt;automation name&gt;", with the activity time
            /// appended when it has one. When the DataContext is not a VMActivityDetails, it
            /// returns a fixed fallback instead.
            /// </summary>
            protected override string GetNameCore()
            {
                ViewModel.Account.Overview.VMActivityDetails vmActivity = this._expander.DataContext as ViewModel.Account.Overview.VMActivityDetails;
                string activityDescription = string.Empty;
                if(vmActivity != null)
                {
                    activityDescription = $"Activity {vmActivity.ActivityAutomationName}";
                    DateTime? activityTime = vmActivity.GetActivityTime();
                    if(activityTime != null)
                        activityDescription += " " + vmActivity.GetActivityTime().Value.ToString("MM/dd/yyyy HH:mm");
                    return activityDescription;
                }
                return "Activity - No View Model";
            }

            
        }

        /// <summary>
        /// Marks the tap handled so it does not bubble on to ordinary Tapped handlers of enclosing
        /// elements.
        /// </summary>
        private void ViewMoreRegion_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Same as the view-more region: stops the tap here so tapping the link is not also taken
        /// as a tap on the surrounding content.
        /// </summary>
        private void SubTaskHyperlinkButton_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// Maps a flag to a Grid column span for one-way bindings. A boxed true gives 1, while false,
    /// null or any non-bool value gives 2.
    /// </summary>
    public class MCCustomColumnSpanConverter : Microsoft.UI.Xaml.Data.IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, string language)
        {
            return (value is bool && (bool)value) ? 1 : 2;
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Chooses the brush for a multichannel activity's image. Every path that cannot yield a usable
    /// color falls back to the "WarmGrey" application resource.
    /// </summary>
    public class MCColorImageConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, System.Type targetType, object parameter, string language)
        {
            // Looked up on every call. If the resource is missing or is not a Brush, the `as` cast
            // makes the fallback null.
            Microsoft.UI.Xaml.Media.Brush defaultBrush = Application.Current.Resources["WarmGrey"] as Microsoft.UI.Xaml.Media.Brush;

            //convert the view model of the grid item to the MultiChannelActivity that is displayed
            if (!(value is ViewModel.Account.Overview.VMActivityDetails))
                return defaultBrush; //return warmgrey, the default color
            ViewModel.Account.Overview.VMActivityDetails vmActivity = (ViewModel.Account.Overview.VMActivityDetails)value;

            // Activities whose model is not an MMultiChannelActivity have no color of their own,
            // so they get the default.
            if (!(vmActivity.Model is Model.MMultiChannelActivity))
                return defaultBrush;
            Model.MMultiChannelActivity multiChannel = (Model.MMultiChannelActivity)vmActivity.Model;

            //for multichannel, if there isn't a color specified, just use default
            if (string.IsNullOrEmpty(multiChannel.color__v) || multiChannel.color__v.ToUpper() == "CLEAR")
                return defaultBrush;
            // Reached only with a non-empty color that is not "clear" in any casing, since ToUpper
            // makes that comparison case-insensitive. The string is then handed to ColorUtils to
            // build the brush.
            return View.Utility.ColorUtils.GetBackgroundBrush(multiChannel.color__v);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, string language)
        {
            throw new System.NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// Picks an icon template from the activity type of a VMActivityDetails item. Each template
    /// property is assigned from markup, and a type whose property was left unset selects null.
    /// </summary>
    public class MCActivityImageTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BlankTemplate
        {
            get;
            set;
        }

        public DataTemplate CallTemplate
        {
            get;
            set;
        }
        public DataTemplate AETemplate
        {
            get;
            set;
        }
        public DataTemplate MCTemplate
        {
            get;
            set;
        }
        public DataTemplate MITemplate
        {
            get;
            set;
        }
        public DataTemplate METemplate
        {
            get;
            set;
        }
        public DataTemplate OrderTemplate
        {
            get;
            set;
        }
        public DataTemplate IMTemplate
        {
            get;
            set;
        }
        public DataTemplate PubTemplate
        {
            get;
            set;
        }
        public DataTemplate ClinicalTemplate
        {
            get;
            set;
        }
        public DataTemplate MarketingTemplate
        {
            get;
            set;
        }

        /// <summary>
        /// Non-view-model items get BlankTemplate. Only an MMultiChannelActivity model supplies a
        /// type; every other model stays at ActivityType.Blank.
        /// </summary>
        protected override DataTemplate SelectTemplateCore(object item)
        {
            if (!(item is ViewModel.Account.Overview.VMActivityDetails))
                return BlankTemplate;
            ViewModel.Account.Overview.VMActivityDetails viewModelActivity = (ViewModel.Account.Overview.VMActivityDetails)item;
            ViewModel.Account.Overview.ActivityType activityType = ViewModel.Account.Overview.ActivityType.Blank;
            if (viewModelActivity.Model is Model.MMultiChannelActivity)
                activityType = ((Model.MMultiChannelActivity)viewModelActivity.Model).ActivityType;

            // Starting from BlankTemplate covers enum values with no case here, such as Case and
            // OutboundAttempt, which this selector does not list.
            DataTemplate template = this.BlankTemplate;
            switch (activityType)
            {
                case ViewModel.Account.Overview.ActivityType.Call:
                    template = this.CallTemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.ApprovedEmail:
                    template = this.AETemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.MultiChannel:
                    template = this.MCTemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.MedicalInquiry:
                    template = this.MITemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.MedicalEvent:
                    template = this.METemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.Order:
                    template = this.OrderTemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.InventoryMonitoring:
                    template = this.IMTemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.Publication:
                    template = this.PubTemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.ClinicalTrial:
                    template = this.ClinicalTemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.Blank:
                    template = this.BlankTemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.Marketing:
                    template = this.MarketingTemplate;
                    break;
            }
            return template;
        }

        /// <summary>
        /// The container overload delegates so both selection paths return the same template for
        /// the same item.
        /// </summary>
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            return SelectTemplateCore(item);
        }
    }


    /// <summary>
    /// Like MCActivityImageTemplateSelector, but it takes an ActivityType value itself as the item
    /// and also maps Case and OutboundAttempt.
    /// </summary>
    public class ActivityImageTemplateSelector : DataTemplateSelector
    {
        public DataTemplate BlankTemplate
        {
            get;
            set;
        }

        public DataTemplate CallTemplate
        {
            get;
            set;
        }
        public DataTemplate AETemplate
        {
            get;
            set;
        }
        public DataTemplate MCTemplate
        {
            get;
            set;
        }
        public DataTemplate MITemplate
        {
            get;
            set;
        }
        public DataTemplate METemplate
        {
            get;
            set;
        }
        public DataTemplate OrderTemplate
        {
            get;
            set;
        }
        public DataTemplate IMTemplate
        {
            get;
            set;
        }
        public DataTemplate PubTemplate
        {
            get;
            set;
        }
        public DataTemplate ClinicalTemplate
        {
            get;
            set;
        }
        public DataTemplate MarketingTemplate
        {
            get;
            set;
        }
        public DataTemplate CaseTemplate
        {
            get;
            set;
        }
        public DataTemplate OutboundAttemptTemplate
        {
            get;
            set;
        }

        protected override DataTemplate SelectTemplateCore(object item)
        {
            // The item must be a boxed ActivityType. A VMActivityDetails or any other object
            // passed here falls back to BlankTemplate.
            if (!(item is ViewModel.Account.Overview.ActivityType))
                return BlankTemplate;
            ViewModel.Account.Overview.ActivityType activityType = (ViewModel.Account.Overview.ActivityType)item;

            // Any value without a case below keeps BlankTemplate. A template property left unset
            // returns null for its type.
            DataTemplate template = BlankTemplate;
            switch (activityType)
            {
                case ViewModel.Account.Overview.ActivityType.Case:
                    template = CaseTemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.OutboundAttempt:
                    template = OutboundAttemptTemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.Call:
                    template = CallTemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.ApprovedEmail:
                    template = AETemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.MultiChannel:
                    template = MCTemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.MedicalInquiry:
                    template = MITemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.MedicalEvent:
                    template = METemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.Order:
                    template = OrderTemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.InventoryMonitoring:
                    template = IMTemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.Publication:
                    template = PubTemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.ClinicalTrial:
                    template = ClinicalTemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.Blank:
                    template = BlankTemplate;
                    break;
                case ViewModel.Account.Overview.ActivityType.Marketing:
                    template = MarketingTemplate;
                    break;
            }
            return template;
        }

        /// <summary>
        /// Delegates so that selection with a container gives the same result as selection without
        /// one.
        /// </summary>
        protected override DataTemplate SelectTemplateCore(object item, DependencyObject container)
        {
            return SelectTemplateCore(item);
        }
    }
}
