#pragma warning disable CS0108
#pragma warning disable CS0169
#pragma warning disable CS0649
#pragma warning disable CS1591

namespace SeltaVo.View.Controls.SphereOfInfluence
{
    /// <summary>
    /// TerritoryToggleControl.
    /// </summary>
    [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IUIElementOverrides")]
    public sealed partial class TerritoryToggleControl :
        global::Microsoft.UI.Xaml.Controls.UserControl
    {
        /// <summary>
        /// InsideTerritoryCheckChanged.
        /// </summary>
        public event global::System.EventHandler InsideTerritoryCheckChanged;

        /// <summary>
        /// OutsideTerritoryCheckChanged.
        /// </summary>
        public event global::System.EventHandler OutsideTerritoryCheckChanged;

        /// <summary>
        /// TerritoryToggleControl.
        /// </summary>
        public TerritoryToggleControl()
        {
            this.InitializeComponent();

            txtInTerritoryCaption.Text = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_SOI_TERRITORY_VIEW_INSIDE_TERRITORY, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_SPHEREOFINFLUENCE, "Inside Territory");
            txtOutTerritoryCaption.Text = SeltaVo.Settings.MessageManager.getMessageCatalogWithDefault(SeltaVo.Settings.MessageCatalogConstants.MSG_SOI_TERRITORY_VIEW_OUTSIDE_TERRITORY, SeltaVo.Settings.MessageCatalogConstants.MSG_CAT_SPHEREOFINFLUENCE, "Outside Territory");
        }

        /// <summary>
        /// Initialize.
        /// </summary>
        public void Initialize(bool insideTerritoryChecked, bool outsideTerritoryChecked)
        {
            this.IsInsideTerritoryChecked = insideTerritoryChecked;
            this.IsOutsideTerritoryChecked = outsideTerritoryChecked;
        }

        private bool _isInsideTerritoryChecked = true;
        /// <summary>
        /// IsInsideTerritoryChecked.
        /// </summary>
        public bool IsInsideTerritoryChecked
        {
            get
            {
                return _isInsideTerritoryChecked;
            }

            set
            {
                if (_isInsideTerritoryChecked != value)
                {
                    _isInsideTerritoryChecked = value;
                    imageTerritoryInOn.Visibility = this.IsInsideTerritoryChecked ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
                    imageTerritoryInOff.Visibility = this.IsInsideTerritoryChecked ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
                }
            }
        }

        private bool _isOutsideTerritoryChecked = true;
        /// <summary>
        /// IsOutsideTerritoryChecked.
        /// </summary>
        public bool IsOutsideTerritoryChecked
        {
            get
            {
                return _isOutsideTerritoryChecked;
            }

            set
            {
                if (_isOutsideTerritoryChecked != value)
                {
                    _isOutsideTerritoryChecked = value;
                    imageTerritoryOutOn.Visibility = this.IsOutsideTerritoryChecked ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
                    imageTerritoryOutOff.Visibility = this.IsOutsideTerritoryChecked ? Microsoft.UI.Xaml.Visibility.Collapsed : Microsoft.UI.Xaml.Visibility.Visible;
                }
            }
        }

        private void btnInside_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            IsInsideTerritoryChecked = !IsInsideTerritoryChecked;

            if (sender is Microsoft.UI.Xaml.Controls.Button button)
            {
                if (button.DataContext is SeltaVo.ViewModel.VMSOI vMSOI)
                {
                    vMSOI.IsInTerritoryToggleChecked = IsInsideTerritoryChecked;
                    vMSOI.IsTerritoryToggleChanged = true;
                }
            }

            this.InsideTerritoryCheckChanged?.Invoke(this, new System.EventArgs());
        }

        private void btnOutside_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
        {
            IsOutsideTerritoryChecked = !IsOutsideTerritoryChecked;

            if (sender is Microsoft.UI.Xaml.Controls.Button button)
            {
                if (button.DataContext is SeltaVo.ViewModel.VMSOI vMSOI)
                {
                    vMSOI.IsOutOfTerritoryToggleChecked = IsOutsideTerritoryChecked;
                    vMSOI.IsTerritoryToggleChanged = true;
                }
            }

            this.OutsideTerritoryCheckChanged?.Invoke(this, new System.EventArgs());
        }
    }
}


#pragma warning restore CS0108
#pragma warning restore CS0169
#pragma warning restore CS0649
#pragma warning restore CS1591
