/*
 * Sets up a record type selector view and ties its popup to the app's XAML root when the view is
 * built.
 */
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Tortenex.CrmDesktop.ViewModels.Features;
using SeltaVo.ViewModel;
using SeltaVo.ViewModel.MyInsights;

namespace SeltaVo.View.MyInsights
{
    public sealed partial class MyInsightsRecordTypeSelector
    {
        public MyInsightsRecordTypeSelector()
        {
            InitializeComponent();
            // WinUI popups need a XamlRoot to be placed. It is set after InitializeComponent so
            // that the named popup already exists.
            popup.XamlRoot = App.XamlRoot;
        }
    }
}
