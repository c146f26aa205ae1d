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
    public sealed class TerritoryGeographies : UserControl, IComponentConnector
    {
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Microsoft.UI.Xaml.Controls.Grid grid;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Microsoft.UI.Xaml.Controls.ListView listFilters;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Microsoft.UI.Xaml.Controls.Grid listGrid;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Microsoft.UI.Xaml.Controls.Border sectionHeader;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Microsoft.UI.Xaml.Controls.Grid gridHeader;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Microsoft.UI.Xaml.Controls.ColumnDefinition colAddDropHeader;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Microsoft.UI.Xaml.Controls.ColumnDefinition colChallengeHeader;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Microsoft.UI.Xaml.Controls.ColumnDefinition colGeographyHeader;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Microsoft.UI.Xaml.Controls.ColumnDefinition colTypeHeader;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Microsoft.UI.Xaml.Controls.Button btnGeograpyTxt;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Microsoft.UI.Xaml.Controls.Button btnTypeTxt;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Microsoft.UI.Xaml.Controls.TextBlock txtTypeTxt;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private Microsoft.UI.Xaml.Controls.TextBlock txtGeograpyTxt;
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private bool _contentLoaded;

        public TerritoryGeographies()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(DataContext != null && DataContext is VMTerritoryDetail)
            {
                ((VMTerritoryDetail)this.DataContext).CurrentGeographySortButton = btnGeograpyTxt;
                this.btnGeograpyTxt.Tag = new TerritoryFeedbackConnectedListSortCmdParam(true, "geography__aln", txtGeograpyTxt);
                this.btnTypeTxt.Tag = new TerritoryFeedbackConnectedListSortCmdParam(true, "geography_type__aln", txtTypeTxt);
            }
        }

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }

            _contentLoaded = true;
            global::System.Uri resourceLocator = new global::System.Uri("ms-appx:///VelreVo/View/Controls/Align/TerritoryGeographies.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Nested);
        }

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [DebuggerNonUserCode]
        public void Connect(int connectionId, object target)
        {
            switch(connectionId)
            {
            case 1:
                ((UserControl)target).Loaded += UserControl_Loaded;
                break;
            case 2:
                this.grid = (Microsoft.UI.Xaml.Controls.Grid)((global::System.Object)target);
                break;
            case 3:
                this.listFilters = (Microsoft.UI.Xaml.Controls.ListView)((global::System.Object)target);
                break;
            case 4:
                this.listGrid = (Microsoft.UI.Xaml.Controls.Grid)((global::System.Object)target);
                break;
            case 5:
                this.sectionHeader = (Microsoft.UI.Xaml.Controls.Border)((global::System.Object)target);
                break;
            case 7:
                this.gridHeader = (Microsoft.UI.Xaml.Controls.Grid)((global::System.Object)target);
                break;
            case 8:
                this.colAddDropHeader = (Microsoft.UI.Xaml.Controls.ColumnDefinition)((global::System.Object)target);
                break;
            case 9:
                this.colChallengeHeader = (Microsoft.UI.Xaml.Controls.ColumnDefinition)((global::System.Object)target);
                break;
            case 10:
                this.colGeographyHeader = (Microsoft.UI.Xaml.Controls.ColumnDefinition)((global::System.Object)target);
                break;
            case 11:
                this.colTypeHeader = (Microsoft.UI.Xaml.Controls.ColumnDefinition)((global::System.Object)target);
                break;
            case 12:
                this.btnGeograpyTxt = (Microsoft.UI.Xaml.Controls.Button)((global::System.Object)target);
                break;
            case 13:
                this.btnTypeTxt = (Microsoft.UI.Xaml.Controls.Button)((global::System.Object)target);
                break;
            case 14:
                this.txtTypeTxt = (Microsoft.UI.Xaml.Controls.TextBlock)((global::System.Object)target);
                break;
            case 15:
                this.txtGeograpyTxt = (Microsoft.UI.Xaml.Controls.TextBlock)((global::System.Object)target);
                break;
            default:
                break;
            }
            this._contentLoaded = true;
        }

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [DebuggerNonUserCode]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        {
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            return returnValue;
        }
    }
}
