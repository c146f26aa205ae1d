/*
 * When the control loads with a VMTerritoryDetail as DataContext, it hands the view model its
 * geography sort button and attaches sort parameters to two sort buttons. Any other DataContext
 * leaves both buttons untouched.
 */
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Windows.ApplicationModel.Contacts;
using Windows.ApplicationModel.Email;
using Windows.Security.Cryptography;
using Windows.Storage;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using SeltaVo.View.Align;
using SeltaVo.ViewModel.Align;
using WinRT;

namespace SeltaVo.View.Controls.Align
{
    public sealed partial class TerritoryGeographies : UserControl
    {
        public TerritoryGeographies()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(DataContext != null && DataContext is VMTerritoryDetail)
            {
                ((VMTerritoryDetail)this.DataContext).CurrentGeographySortButton = btnGeograpyTxt;
                // Each Tag pairs a sort key with a text element of this control; Loaded can fire
                // again when the control re-enters the tree, and the Tags are then rebuilt.
                this.btnGeograpyTxt.Tag = new TerritoryFeedbackConnectedListSortCmdParam(true, "geography__aln", txtGeograpyTxt);
                this.btnTypeTxt.Tag = new TerritoryFeedbackConnectedListSortCmdParam(true, "geography_type__aln", txtTypeTxt);
            }
        }
    }
}
