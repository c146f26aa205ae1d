/*
 * Flyout content for renaming one day's cycle. The constructor binds a DayViewData and wires the
 * buttons, Loaded fills the weekday label and text box, and the caller reads NewCycleTitle once
 * Save fires.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using SeltaVo.ViewModel.MySchedule;
using SeltaVo.Localization;
using SeltaVo.Settings;

namespace SeltaVo.View.Controls.Scheduler
{
    public sealed partial class PopupCycleTitleEdit : UserControl
    {
        private DayViewData data;
        private Flyout parentFlyout;

        public DayViewData Data
        {
            get { return data; }
        }

        public string NewCycleTitle
        {
            get { return tbCycleTitle.Text; }
        }

        public string LABEL_DAY_TITLE
        {
            get{
                // Each label falls back to its English default when the message catalog has no
                // entry.
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NAME, MessageCatalogConstants.MSG_CAT_COMMON, "Name");
                
            }
        }
        public string LABEL_SAVE
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save");
            }
        }
        public string LABEL_CANCEL
        {
            get
            {
                return MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
            }
        }

        public PopupCycleTitleEdit(DayViewData data, Flyout parentFlyout, RoutedEventHandler action)
        {
            this.data = data;
            this.parentFlyout = parentFlyout;
            // DataContext is assigned before InitializeComponent, so markup bindings resolve
            // against the day data from the start.
            this.DataContext = this.data;
            this.InitializeComponent();
            // Save hides the flyout before running the handler, passing this control as sender so
            // the handler can read NewCycleTitle and Data; Cancel only hides.
            this.btnSave.Tapped += (s,e) => { parentFlyout.Hide(); action(this, e); };
            this.btnCancel.Tapped += (s, e) => { parentFlyout.Hide(); };
        }

        private void UserControl_Loaded(object sender, Microsoft.UI.Xaml.RoutedEventArgs e)
        {
            // The dddd pattern renders the full weekday name.
            labelTitle.Text = LocalizationUtils.DateToString(data.Date, "dddd");
            tbCycleTitle.Text = data.CycleHeader;
            // Programmatic focus lets the user type immediately.
            tbCycleTitle.Focus(Microsoft.UI.Xaml.FocusState.Programmatic);
        }
    }
}
