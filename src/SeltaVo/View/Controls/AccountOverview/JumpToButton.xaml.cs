/*
 * A user control whose flyout lists sections that the user can jump to. The JumpToLabel and
 * Sections dependency properties copy their values into the title text and the list source
 * whenever they change. Each button in the list carries its section in Tag. Tapping one hides the
 * flyout and sets SelectedSection.
 */
using System.Collections.ObjectModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media.Animation;

namespace SeltaVo.View.Controls.AccountOverview {
	public sealed partial class JumpToButton : UserControl {
        /// <summary>
        /// The change callback writes the new label into txtTitle. It fires only on change, so the
        /// default empty string is never copied.
        /// </summary>
        public static readonly DependencyProperty JumpToLabelProperty =
        DependencyProperty.Register("JumpToLabel", typeof(string), typeof(JumpToButton), new PropertyMetadata(string.Empty, (d, a) => {
            ((JumpToButton)d).UpdateOnJumpToLabel();
        }));
        

        /// <summary>
        /// Replacing the collection rebinds sectionListView, while items added to the same
        /// collection reach the list through ObservableCollection notifications.
        /// </summary>
        public static readonly DependencyProperty SectionsProperty =
        DependencyProperty.Register("Sections", typeof(ObservableCollection<SectionNavigatorIndicator>), typeof(JumpToButton), new PropertyMetadata(null, (d, a) => {
            ((JumpToButton)d).UpdateOnSections();
        }));
        
        /// <summary>
        /// Has no change callback: the control writes the value and the host reads it.
        /// </summary>
        public static readonly DependencyProperty SelectedSectionProperty = DependencyProperty.Register("SelectedSection", typeof(SectionNavigatorIndicator), typeof(JumpToButton), new PropertyMetadata(null));

        public JumpToButton() {
            this.InitializeComponent();
        }



        public string JumpToLabel {
            get { return (string)GetValue(JumpToLabelProperty); }
            set { SetValue(JumpToLabelProperty, value); }
        }

        private void UpdateOnJumpToLabel() {
            this.txtTitle.Text = JumpToLabel;
        }

        public ObservableCollection<SectionNavigatorIndicator> Sections {
            get { return (ObservableCollection<SectionNavigatorIndicator>)GetValue(SectionsProperty); }
            set { SetValue(SectionsProperty, value); }
        }
        
        private void UpdateOnSections() {
            this.sectionListView.ItemsSource = this.Sections;
        }

        public SectionNavigatorIndicator SelectedSection {
            get { return (SectionNavigatorIndicator)GetValue(SelectedSectionProperty); }
            set { SetValue(SelectedSectionProperty, value); }
        }

        private void Button_Tapped(object sender, TappedRoutedEventArgs e) {
            this.flyout.Hide();
            Button btn = sender as Button;
            if (btn != null && btn.Tag != null) {
                // Clearing first makes a repeat tap on the same section still raise a change,
                // since setting an equal value does not. A Tag that is not a
                // SectionNavigatorIndicator leaves it null.
                this.SelectedSection = null;
                this.SelectedSection = btn.Tag as SectionNavigatorIndicator;
            }
        }
    }
}
