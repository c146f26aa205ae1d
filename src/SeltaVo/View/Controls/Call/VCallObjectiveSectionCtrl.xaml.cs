/*
 * Renders the first vertical section of a page built from the view model found in DataContext. On
 * Loaded, the control clears its host panel and adds whatever buildPage returns. buildPage returns
 * null in three cases: the page has no sections, the first section's ToRender gives Collapsed, or
 * BuildSection yields no panel. Otherwise it registers that section's fields with the view model
 * by definition name, and wraps the panel in an ItemsControl inside a Grid.
 */
using Tortenex.CrmDesktop.Common.Core;
using Tortenex.CrmDesktop.ViewModels;
using Microsoft.UI.Xaml;

using Microsoft.UI.Xaml.Controls;

using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media.Animation;
using SeltaVo.ViewModel.Call;
using Tortenex.CrmDesktop.Common;
using Tortenex.CrmDesktop.Common.Result;
using SeltaVo.ViewModel;
using SeltaVo.View.Utility;
using SeltaVo.View.Dialog;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Media.Imaging;

using Microsoft.UI;
using Microsoft.UI.Text;
using ReactiveUI;
using System.Reactive.Disposables;
using SeltaVo.View.EM;
using SeltaVo.ViewModel.Shared;
using Microsoft.UI.Xaml.Documents;

using SeltaVo.ViewModel.EM;
using Metadata;
using Windows.Foundation;
using SeltaVo.Util;
using PInvoke;

// To learn more about WinUI, the WinUI project structure,
// and more about our project templates, see: http://aka.ms/winui-project-info.

namespace SeltaVo.View.Controls.Call
{
    public sealed partial class VCallObjectiveSectionCtrl : UserControl
    {
        internal VMCallObjectiveInCallReport ViewModel;

        public VCallObjectiveSectionCtrl()
        {
            InitializeComponent();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The as-cast yields null when DataContext is unset or of another type, and then the
            // panel is left as it is.
            ViewModel = this.DataContext as VMCallObjectiveInCallReport;

            if (ViewModel != null)
            {
                // Loaded can fire again when the control re-enters the visual tree, so clearing
                // first replaces the earlier page instead of stacking a second copy.
                currentSP.Children.Clear();
                FrameworkElement builtPage = buildPage(ViewModel);
                if (builtPage != null)
                {
                    currentSP.Children.Add(builtPage);
                }
            }
        }

        private FrameworkElement buildPage(VMBase viewModel)
        {
            Dictionary<string, VMField> vmFieldMap = new Dictionary<string, VMField>();


            TortenexPage page = TortenexPageBuilder.CreateTortenexPage(viewModel, null);
            page.PageWidth = ViewUtils.GetVerticalPageWidth();

            // The ItemsControl gets the view model as DataContext, so the section panel placed in
            // it inherits the same binding source.
            ItemsControl content = new ItemsControl();
            content.DataContext = viewModel;
            // Only VSections[0] is used; a null result tells the caller to add no child.
            if (page.VSections.Count == 0)
            {
                return null;
            }

            TortenexSection mobileSection = page.VSections[0];
            if (mobileSection.ToRender() == Visibility.Collapsed)
            {
                return null;
            }

            // Passes a Thickness of 10 on the left and bottom. A null panel is handled the same
            // way as a collapsed section.
            UIElement sectionPanel = mobileSection.BuildSection(new Thickness(10.0, 0.0, 0.0, 10.0), viewModel, false);
            if (sectionPanel == null)
            {
                return null;
            }

            // Fields are keyed by DefnField.Name. AddedVMFields are written after VMFields, so
            // when both hold the same name, the added field's entry wins.
            foreach (VMField vmField in mobileSection.VMFields)
            {
                vmFieldMap[vmField.DescribeControl.DefnField.Name] = vmField;
            }
            foreach (VMField vmField in mobileSection.AddedVMFields)
            {
                vmFieldMap[vmField.DescribeControl.DefnField.Name] = vmField;
            }
            content.Items.Add(sectionPanel);

            // This is reached only when a panel was actually built, because every earlier return
            // skips the registration.
            viewModel.SetVMFields(vmFieldMap, false);

            // Two rows are declared but only row 0 is filled. The 5-pixel left and top margin
            // offsets the whole section.
            Grid topNode = new Grid();
            topNode.RowDefinitions.Add(new RowDefinition());
            topNode.RowDefinitions.Add(new RowDefinition());
            topNode.Margin = new Thickness(5.0, 5.0, 0.0, 0.0);


            Grid.SetRow(content, 0);
            Grid.SetColumn(content, 0);
            topNode.Children.Add(content);

            return topNode;
        }
    }
}
