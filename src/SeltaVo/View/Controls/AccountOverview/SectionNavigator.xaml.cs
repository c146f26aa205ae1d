/*
 * A user control that lists sections in the `indicator` list and offers previous and next buttons
 * labelled with the neighbouring sections' display names. Setting Sections only rebinds the list,
 * while every way of moving (list selection, an item button, previous or next) ends by assigning
 * CurrentIndicator. That property's change callback syncs the list selection, recomputes both
 * neighbours by Key in collection order, shows or collapses the buttons, and raises
 * CurrentIndicatorChanged. Nothing is updated or raised unless the current item belongs to both
 * Sections and the list's ItemsSource.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace SeltaVo.View.Controls.AccountOverview
{
    public sealed partial class SectionNavigator : UserControl
    {
        public SectionNavigator()
        {
            this.InitializeComponent();
        }

        public event EventHandler<SectionNavigatorIndicator> CurrentIndicatorChanged;

        /// <summary>
        /// The callback runs only when a different collection instance is assigned; items added to
        /// the same ObservableCollection reach the list through ItemsSource without running it.
        /// </summary>
        public static readonly DependencyProperty SectionsProperty =
            DependencyProperty.Register(
                nameof(Sections),
                typeof(ObservableCollection<SectionNavigatorIndicator>),
                typeof(SectionNavigator),
                new PropertyMetadata(default, (d, a) => { (d as SectionNavigator).UpdateOnSections(); }));

        public ObservableCollection<SectionNavigatorIndicator> Sections
        {
            get => (ObservableCollection<SectionNavigatorIndicator>)GetValue(SectionsProperty);
            set => SetValue(SectionsProperty, value);
        }

        private void UpdateOnSections()
        {
            // Replacing the collection does not re-run the current-indicator logic, so the
            // previous and next buttons keep their state until CurrentIndicator changes.
            indicator.ItemsSource = Sections;
        }

        public static readonly DependencyProperty CurrentIndicatorProperty =
            DependencyProperty.Register(
                nameof(CurrentIndicator),
                typeof(SectionNavigatorIndicator),
                typeof(SectionNavigator),
                new PropertyMetadata(default, (d, a) => { (d as SectionNavigator).UpdateOnCurrectIndicator(); }));

        public SectionNavigatorIndicator CurrentIndicator
        {
            get => (SectionNavigatorIndicator)GetValue(CurrentIndicatorProperty);
            set => SetValue(CurrentIndicatorProperty, value);
        }

        private void UpdateOnCurrectIndicator()
        {
            // All checks must pass; if the current item is missing from either collection, the
            // selection, labels and buttons are left as they were and no event is raised.
            if (Sections != null && CurrentIndicator != null && Sections.Contains(CurrentIndicator) &&
                indicator.ItemsSource != null &&
                indicator.ItemsSource is ObservableCollection<SectionNavigatorIndicator> &&
                (indicator.ItemsSource as ObservableCollection<SectionNavigatorIndicator>).Contains(CurrentIndicator))
            {
                // Setting SelectedItem raises SelectionChanged, which assigns the same value back
                // to CurrentIndicator; because the value is unchanged, the callback does not run
                // again.
                indicator.SelectedItem = CurrentIndicator;

                var preSection = GetPreviousSection();
                // With sections A, B, C and current B, SkipWhile drops A, Skip(1) drops B and C is
                // returned; with current C the result is null and the next button is collapsed.
                var nextSection = Sections.SkipWhile(x => x.Key != CurrentIndicator.Key).Skip(1).FirstOrDefault();

                if (preSection == null)
                {
                    txtPrev.Text = string.Empty;
                    btnPre.Visibility = Visibility.Collapsed;
                }
                else
                {
                    txtPrev.Text = preSection.DisplayName;
                    btnPre.Visibility = Visibility.Visible;
                }

                if (nextSection == null)
                {
                    txtNext.Text = string.Empty;
                    btnNext.Visibility = Visibility.Collapsed;
                }
                else
                {
                    txtNext.Text = nextSection.DisplayName;
                    btnNext.Visibility = Visibility.Visible;
                }

                // Subscribers are told only after the selection and both buttons already reflect
                // the new section.
                if (CurrentIndicatorChanged != null)
                {
                    CurrentIndicatorChanged(this, CurrentIndicator);
                }
            }
        }


        /// <summary>
        /// Defaults to null, and while it stays null, clicking an item button neither runs a
        /// command nor changes the current section.
        /// </summary>
        public static readonly DependencyProperty IndicatorCommandProperty =
            DependencyProperty.Register(nameof(IndicatorCommand), typeof(RelayCommand<SectionNavigatorIndicator>), typeof(SectionNavigator), new PropertyMetadata(null));

        public RelayCommand<SectionNavigatorIndicator> IndicatorCommand
        {
            get => (RelayCommand<SectionNavigatorIndicator>)GetValue(IndicatorCommandProperty);
            set => SetValue(IndicatorCommandProperty, value);
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button))
            {
                return;
            }

            var button = sender as Button;
            if (!(button.DataContext is SectionNavigatorIndicator))
            {
                return;
            }

            var indicator = button.DataContext as SectionNavigatorIndicator;
            // The command receives the clicked section before CurrentIndicator is moved to it.
            if (IndicatorCommand != null)
            {
                IndicatorCommand.Execute(indicator);
                CurrentIndicator = indicator;
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            // At the last section there is no next item, so the click changes nothing.
            if (Sections != null && CurrentIndicator != null && Sections.Contains(CurrentIndicator))
            {
                var nextSection = Sections.SkipWhile(x => x.Key != CurrentIndicator.Key).Skip(1).FirstOrDefault();
                if (nextSection != null)
                {
                    CurrentIndicator = nextSection;
                }
            }
        }

        private void btnPre_Click(object sender, RoutedEventArgs e)
        {
            if (Sections != null && CurrentIndicator != null && Sections.Contains(CurrentIndicator))
            {
                var preSection = GetPreviousSection();
                if (preSection != null)
                {
                    CurrentIndicator = preSection;
                }
            }
        }

        private void indicator_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection is ignored, so clearing the list's selection keeps the current
            // section.
            if (indicator.SelectedItem != null)
            {
                CurrentIndicator = indicator.SelectedItem as SectionNavigatorIndicator;
            }
        }

        /// <summary>
        /// Walks Sections in order, remembering the last item whose Key differs, and stops at the
        /// first Key match: for A, B, C with current B it returns A, and for current A it returns
        /// null.
        /// </summary>
        private SectionNavigatorIndicator GetPreviousSection()
        {
            SectionNavigatorIndicator ret = null;
            if (Sections != null && CurrentIndicator != null && Sections.Contains(CurrentIndicator))
            {
                foreach (var i in Sections)
                {
                    if (i.Key != CurrentIndicator.Key)
                    {
                        ret = i;
                    }
                    else
                    {
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Under the same guards, returns the last element whose Key equals the current one's, or
        /// null when the guards fail.
        /// </summary>
        private SectionNavigatorIndicator GetNextSection()
        {
            SectionNavigatorIndicator ret = null;
            if (Sections != null && CurrentIndicator != null && Sections.Contains(CurrentIndicator))
            {
                foreach (var i in Sections)
                {
                    if (i.Key == CurrentIndicator.Key)
                    {
                        ret = i;
                    }
                }
            }

            return ret;
        }
    }

    /// <summary>
    /// Key identifies a section's position when neighbours are looked up, and DisplayName supplies
    /// the previous and next labels.
    /// </summary>
    public class SectionNavigatorIndicator : ViewModel.TortenexObservableObject
    {
        public string Key { get; set; }

        private string _displayName;
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                SetProperty(ref _displayName, value);
            }
        }

        public int Sequence { get; set; }
    }
}
