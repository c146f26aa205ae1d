/*
 * Header control that shows a label and a count for each of three call-objective states: on
 * schedule, at risk and overdue. The six values are dependency properties, so the control's XAML
 * and its users can bind to them. Labels default to an empty string and counts to 0 until a value
 * is set or bound.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls.AccountOverview
{
    public sealed partial class CallObjectivesHeaderSection : UserControl
    {
        /// <summary>
        /// The registered names must match the wrapper properties below, because XAML bindings
        /// resolve the property by that name and not through the CLR wrapper.
        /// PropertyMetadata(string.Empty) makes an unset label read as empty rather than null.
        /// </summary>
        public static readonly DependencyProperty OnScheduleTextProperty = DependencyProperty.Register(
                                                                "OnScheduleText", typeof(string), typeof(CallObjectivesHeaderSection),
                                                                new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty AtRiskTextProperty = DependencyProperty.Register(
                                                                "AtRiskText", typeof(string), typeof(CallObjectivesHeaderSection),
                                                                new PropertyMetadata(string.Empty));
        public static readonly DependencyProperty OverdueTextProperty = DependencyProperty.Register(
                                                                "OverdueText", typeof(string), typeof(CallObjectivesHeaderSection),
                                                                new PropertyMetadata(string.Empty));
        /// <summary>
        /// The count defaults are int literals to match typeof(int). This keeps the (int) casts in
        /// the getters valid when a count is never set.
        /// </summary>
        public static readonly DependencyProperty OnScheduleCountProperty = DependencyProperty.Register(
                                                                "OnScheduleCount", typeof(int), typeof(CallObjectivesHeaderSection),
                                                                new PropertyMetadata(0));
        public static readonly DependencyProperty AtRiskCountProperty = DependencyProperty.Register(
                                                                "AtRiskCount", typeof(int), typeof(CallObjectivesHeaderSection),
                                                                new PropertyMetadata(0));
        public static readonly DependencyProperty OverdueCountProperty = DependencyProperty.Register(
                                                                "OverdueCount", typeof(int), typeof(CallObjectivesHeaderSection),
                                                                new PropertyMetadata(0));

        public CallObjectivesHeaderSection()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The getters and setters only forward to GetValue and SetValue. Bindings and styles write
        /// the dependency property directly, so logic added here would not run on those paths.
        /// </summary>
        public string OnScheduleText
        {
            get { return (string)GetValue(OnScheduleTextProperty); }
            set { SetValue(OnScheduleTextProperty, value); }
        }
        public string AtRiskText
        {
            get { return (string)GetValue(AtRiskTextProperty); }
            set { SetValue(AtRiskTextProperty, value); }
        }
        public string OverdueText
        {
            get { return (string)GetValue(OverdueTextProperty); }
            set { SetValue(OverdueTextProperty, value); }
        }

        /// <summary>
        /// Counts are plain ints with no range check. Any formatting or hiding of zero counts is
        /// left to the control's XAML.
        /// </summary>
        public int OnScheduleCount
        {
            get { return (int)GetValue(OnScheduleCountProperty); }
            set { SetValue(OnScheduleCountProperty, value); }
        }
        public int AtRiskCount
        {
            get { return (int)GetValue(AtRiskCountProperty); }
            set { SetValue(AtRiskCountProperty, value); }
        }
        public int OverdueCount
        {
            get { return (int)GetValue(OverdueCountProperty); }
            set { SetValue(OverdueCountProperty, value); }
        }
    }
}
