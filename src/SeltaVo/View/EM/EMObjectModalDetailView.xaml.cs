/*
 * Hosts caller-supplied content in a modal detail view, either inside a scroll view or in a fill
 * presenter, plus a sticky header slot. Which host is visible depends on IsScrollEnabled.
 * BuildDetailsSection reads the view model from DataContext and builds a page from its detail
 * fields and object. It then puts the first section's toggle view into a given Border, which stays
 * collapsed when nothing is built.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Collections.Generic;
using System.Linq;
using Tortenex.CrmDesktop.Common.Features;
using SeltaVo.Localization;
using SeltaVo.View.Metadata.EM;
using SeltaVo.ViewModel.EM;

namespace SeltaVo.View.EM
{
    public sealed partial class EMObjectModalDetailView : UserControl
    {
        public static readonly DependencyProperty ScrollableContentProperty =
            DependencyProperty.Register("ScrollableContent", typeof(FrameworkElement), typeof(EMObjectModalDetailView), new PropertyMetadata(null));

        public static readonly DependencyProperty FillContentProperty =
            DependencyProperty.Register("FillContent", typeof(FrameworkElement), typeof(EMObjectModalDetailView), new PropertyMetadata(null));

        public static readonly DependencyProperty StickyHeaderContentProperty =
            DependencyProperty.Register("StickyHeaderContent", typeof(FrameworkElement), typeof(EMObjectModalDetailView), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to true. The callback runs only when the value changes, so the constructor
        /// applies the initial state itself.
        /// </summary>
        public static readonly DependencyProperty IsScrollEnabledProperty =
            DependencyProperty.Register("IsScrollEnabled", typeof(bool), typeof(EMObjectModalDetailView), new PropertyMetadata(true, (d, _) =>
            {
                ((EMObjectModalDetailView)d).UpdateScrollMode();
            }));

        public FrameworkElement ScrollableContent
        {
            get => (FrameworkElement)GetValue(ScrollableContentProperty);
            set => SetValue(ScrollableContentProperty, value);
        }

        public FrameworkElement FillContent
        {
            get => (FrameworkElement)GetValue(FillContentProperty);
            set => SetValue(FillContentProperty, value);
        }

        public FrameworkElement StickyHeaderContent
        {
            get => (FrameworkElement)GetValue(StickyHeaderContentProperty);
            set => SetValue(StickyHeaderContentProperty, value);
        }

        public bool IsScrollEnabled
        {
            get => (bool)GetValue(IsScrollEnabledProperty);
            set => SetValue(IsScrollEnabledProperty, value);
        }

        private void UpdateScrollMode()
        {
            // Exactly one host shows: true shows ContentScrollView and collapses
            // FillContentPresenter, false does the reverse.
            ContentScrollView.Visibility = IsScrollEnabled ? Visibility.Visible : Visibility.Collapsed;
            FillContentPresenter.Visibility = IsScrollEnabled ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// A direct cast, so DataContext must be a VMEMObjectModalDetail whenever this is read.
        /// </summary>
        public VMEMObjectModalDetail ViewModel => (VMEMObjectModalDetail)DataContext;

        public EMObjectModalDetailView()
        {
            this.InitializeComponent();
            // Runs after InitializeComponent so the named elements exist, applying the default
            // true that the change callback never reports.
            UpdateScrollMode();
        }

        internal void BuildDetailsSection(Border detailsContainer)
        {
            // Clearing and collapsing first means every early return leaves the container empty
            // and hidden instead of showing an earlier build.
            detailsContainer.Child = null;
            detailsContainer.Visibility = Visibility.Collapsed;

            List<string> detailFields = ViewModel.DetailFields;

            if (!detailFields.Any() || ViewModel.ObjectVM == null)
            {
                return;
            }

            TortenexPage page = new DescribeEMObjectModalPageConfig(
                ViewModel.ObjectVM.SObjectName,
                ViewModel.ObjectVM.RecordTypeId,
                detailFields)
                .CreateTortenexPage(ViewModel.ObjectVM);

            page.SetDataContext(ViewModel.ObjectVM);
            // Related lists are left out, and only the first of the page's sections is used below.
            page.InitControls(withoutRelatedLists: true);

            TortenexSection section = page.VSections.FirstOrDefault();
            if (section != null)
            {
                // Uses a margin of 16 on the left and right and none at the top and bottom.
                FrameworkElement built = section.BuildToggleSection(
                    new Microsoft.UI.Xaml.Thickness(16, 0, 16, 0),
                    ViewModel.ObjectVM,
                    headerTypographyKey: TypographyThemeResourceKey.BodyMedium);

                if (built != null)
                {
                    detailsContainer.Child = built;
                    detailsContainer.Visibility = Visibility.Visible;
                }
            }
        }
    }
}
