/*
 * Represents one tab. It owns the control shown while the tab is active and builds its own header:
 * a horizontal panel with the title and, for a deletable active tab, a delete button. The owning
 * tab control drives it through IsActiveTab, the BecomeActive, BecomeInActive and ItemDeleted
 * hooks, and RefreshRenderDisplayTab, which rebuilds the header after the active flag changes. The
 * brush and thickness properties are derived from the active flag and re-announced whenever it is
 * set. Subclasses can override the hooks, the header rendering and the delete button.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls.TabCtrl
{
    public class TortenexTabItem : TortenexObservableObject
    {
        /// <summary>
        /// Each instance gets a fresh GUID string, which the tab control uses for lookups,
        /// duplicate checks and deletion.
        /// </summary>
        private string _id = Guid.NewGuid().ToString();
        private StackPanel _stackPanelDisplayTab;
        /// <summary>
        /// Null when the parameterless constructor is used, in which case DeleteMe returns false.
        /// </summary>
        protected TortenexTabCtrl _parentControl;
        private bool _isActiveTab;
        private Button _delButton;
        private int _contentItemCount;

        public bool IsDeletable { get; set; }
        public string Title { get; set; }
        public ImageIconSource Icon { get; set; }
        public UserControl ItemCtrl { get; set; }

        public TortenexTabItem(TortenexTabCtrl parentControl)
        {
            _parentControl = parentControl;
            // The header panel is created once and reused. RefreshRenderDisplayTab empties and
            // refills it.
            _stackPanelDisplayTab = new StackPanel();
            _stackPanelDisplayTab.Orientation = Orientation.Horizontal;
            _stackPanelDisplayTab.Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
            _stackPanelDisplayTab.HorizontalAlignment = HorizontalAlignment.Stretch;
        }
        public TortenexTabItem() : this(null)
        {
        }

        public bool IsActiveTab
        {
            get { return _isActiveTab; }
            // Raises notifications even when the value is unchanged. It also announces the three
            // brush and thickness properties, because they are computed from _isActiveTab.
            set
            {
                _isActiveTab = value;
                this.RaisePropertyChanged("IsActiveTab");
                this.RaisePropertyChanged("TabBorderBrush");
                this.RaisePropertyChanged("TabBackBrush");
                this.RaisePropertyChanged("TabBorderThickness");
            }
        }

        public virtual Thickness TabBorderThickness
        {
            get { return new Thickness(1, 0, 0, 0); }
        }
        public virtual Brush TabBorderBrush
        {
            // Uses the TortenexDarkBlue resource when active, otherwise a new black brush.
            get { return (_isActiveTab ? App.Current.Resources["TortenexDarkBlue"] : new SolidColorBrush(Microsoft.UI.Colors.Black)) as Brush; }
        }
        public Brush TabBackBrush
        {
            get { return (_isActiveTab ? App.Current.Resources["TortenexDarkBlue"] : App.Current.Resources["TortenexBrandGrey"]) as Brush; }
        }

        public bool DeleteMe()
        {
            if (_parentControl == null) return false;
            return _parentControl.DeleteTabItem(this);
        }

        /// <summary>
        /// Pads the header bounds by 8 on each side. Example: Left 20 and Right 120 give left 12,
        /// right 128 and width 116. A Left of 8 or less, or a Right of 0 or less, leaves a side at
        /// 0 and returns the empty rect.
        /// </summary>
        public Windows.Foundation.Rect CalculateTabSize()
        {
            double left = 0;
            double right = 0;
            Windows.Foundation.Rect rect = ViewUtils.GetElementRect(this._stackPanelDisplayTab);

            if (rect.Left >= 8)
            {
                left = rect.Left - 8;
            }
            if (rect.Right > 0)
            {
                right = rect.Right + 8;
            }
            // in case we did not get left and right coordinates
            if (left == 0 || right == 0)
            {
                return new Windows.Foundation.Rect(0, 0, 0, 0);
            }
            return new Windows.Foundation.Rect(left, rect.Y, right - left, rect.Height);
        }

        public string Id
        {
            get { return _id; }
        }

        public virtual void UnloadTab()
        {
        }

        public virtual void BecomeInActive()
        {
        }

        public virtual void BecomeActive()
        {
        }

        public virtual void ItemDeleted()
        {
        }

        /// <summary>
        /// The close button appears only on a tab that is both deletable and active. The setter
        /// stores the button regardless of either flag.
        /// </summary>
        public virtual Button DeleteButton
        {
            get
            {
                if (IsDeletable && IsActiveTab)
                    return _delButton;
                else
                    return null;
            }
            set { _delButton = value; }
        }

        /// <summary>
        /// Must be called after IsActiveTab or IsDeletable changes, because whether the header
        /// shows a delete button is decided only while rendering. The notification makes bindings
        /// re-read the panel.
        /// </summary>
        public void RefreshRenderDisplayTab()
        {
            this._stackPanelDisplayTab.Children.Clear();
            this.RenderDisplayTab(this._stackPanelDisplayTab);
            this._stackPanelDisplayTab.UpdateLayout();

            this.RaisePropertyChanged("RenderDisplayTabItem");
        }

        /// <summary>
        /// Renders lazily on the first read while the panel is empty. Every read returns the same
        /// panel instance.
        /// </summary>
        public FrameworkElement RenderDisplayTabItem
        {
            get
            {
                if (this._stackPanelDisplayTab.Children.Count == 0)
                {
                    RenderDisplayTab(this._stackPanelDisplayTab);
                }

                return _stackPanelDisplayTab;
            }
        }

        public virtual void RenderDisplayTab(StackPanel stackPanelContainer)
        {
            DisplayTab(stackPanelContainer);
        }

        private void DisplayTab(StackPanel stackPanelContainer)
        {
            TextBlock titleTxt = new TextBlock();
            titleTxt.Text = UpTo40Chars(this.Title ?? string.Empty);
            titleTxt.MaxLines = 1;
            // The Sunrise14 resource must hold a double, or the unboxing cast throws.
            titleTxt.FontSize = (double)Application.Current.Resources["Sunrise14"];
            titleTxt.TextAlignment = TextAlignment.Left;
            titleTxt.FontFamily = new FontFamily("Segoe UI");
            titleTxt.TextTrimming = TextTrimming.CharacterEllipsis;
            titleTxt.VerticalAlignment = VerticalAlignment.Center;
            titleTxt.Margin = new Thickness(8, 0, 8, 0);
            stackPanelContainer.Children.Add(titleTxt);

            Button button = this.DeleteButton;
            if (button != null)
            {
                button.Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
                // Tagging the button with this tab lets TabGetDeleted find which item to delete.
                button.Tag = this;

                stackPanelContainer.Children.Add(button);
            }
        }

        /// <summary>
        /// Example: a 45-character title becomes its first 40 characters plus "...", 43 characters
        /// in all. Titles of 40 characters or fewer pass through unchanged.
        /// </summary>
        private string UpTo40Chars(string title)
        {
            if (title.Length > 40)
            {
                return title.Substring(0, 40) + "...";
            }
            return title;
        }

        public int ContentItemCount
        {
            get { return _contentItemCount; }
            set
            {
                // Notifies only when the count actually changes.
                if (_contentItemCount != value)
                {
                    _contentItemCount = value;
                    RaisePropertyChanged("ContentItemCount");
                }
            }
        }

        /// <summary>
        /// Read by TabItemTemplateSelector to pick CountTemplate for this tab.
        /// </summary>
        public bool IsCountTabItem { get; set; }

    }
}
