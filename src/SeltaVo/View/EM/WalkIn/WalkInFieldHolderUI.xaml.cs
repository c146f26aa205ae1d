/*
 * Hosts one walk-in input control in a labelled row. UpdateUI places the control, sets the label
 * text and shows the required marker. On Loaded the control is sized and styled, and its change
 * events are wired to the afterInputAction callback. Each control's Unloaded handler detaches
 * those handlers again. UpdateUI has to run before Loaded, because styling uses the control it
 * stored.
 */
using System;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using SeltaVo.ViewModel.EM.WalkIn;
using Metadata.SeltaVo.Metadata.VaultObject;
using Microsoft.UI.Xaml;

namespace SeltaVo.View.EM.WalkIn
{
    public sealed partial class WalkInFieldHolderUI : UserControl
    {
        private FrameworkElement _ui;
        private readonly Action<object> _afterInputAction;
        private readonly double _fontSize = 14;

        /// <summary>
        /// The callback is always invoked with null and only signals that some input changed.
        /// </summary>
        public WalkInFieldHolderUI(Action<object> afterInputAction)
        {
            _afterInputAction = afterInputAction;
            InitializeComponent();
        }

        /// <summary>
        /// Sizing uses RegItemContent0.ActualWidth, which is only set after layout, so styling
        /// waits for Loaded.
        /// </summary>
        private void WalkInRegItem_Loaded(object sender, RoutedEventArgs e)
        {
            AdjustStyle(_ui);
        }
        
        public void UpdateUI(FrameworkElement ui, WalkInFieldItem item)
        {
            var regItem = RegItemContent0;
            var inputLine = ReqBorder;
            var uiLabel = TBRegItemLabel0;

            _ui = ui;

            // A missing item or control collapses the whole row, and nothing is added to the
            // panel.
            if (item == null || ui == null)
            {
                regItem.Visibility = Visibility.Collapsed;
                _ui = null;
                return;
            }

            regItem.Visibility = Visibility.Visible;
            inputLine.Visibility = item.IsReq ? Visibility.Visible : Visibility.Collapsed;
            uiLabel.Text = item.Fld.Label;

            // Each call adds another child to CtrlHoldSP, but only the control from the last call
            // is kept in _ui and gets styled.
            CtrlHoldSP.Children.Add(ui);
        }

        private void AdjustStyle(FrameworkElement ui)
        {
            if (ui == null)
                return;

            // TextBox, ComboBox and CheckBox each get their own sizing and events; any other
            // element is left as created.
            if (ui is TextBox textBox)
            {
                AdjustTextBoxAttributes(textBox);
            }

            if (ui is ComboBox comboBox)
            {
                AdjustComboBoxAttributes(comboBox);
            }

            if (ui is CheckBox checkBox)
            {
                AdjustCheckBoxAttributes(checkBox);
            }
        }

        private void AdjustCheckBoxAttributes(CheckBox ui)
        {
            ui.Height = 32;
            ui.Width = 32;
            ui.Margin = new Thickness(0.0);
            ui.VerticalAlignment = VerticalAlignment.Center;
            ui.HorizontalAlignment = HorizontalAlignment.Left;
            ui.Click += CheckBox_Click;
            ui.Unloaded += CheckBox_Unloaded;
        }

        private void AdjustComboBoxAttributes(ComboBox ui)
        {
            var margin = RegItemContent0.Margin; 
            // Width is the row's width minus its left margin minus 10. Example: ActualWidth 400
            // and left margin 20 give 370.
            var w = RegItemContent0.ActualWidth - margin.Left - 10;

            ui.Width = w;
            ui.Height = 32;
            ui.FontSize = _fontSize;
            ui.SelectionChanged += ComboBox_SelectionChanged;
            ui.Unloaded += ComboBox_Unloaded;
        }
        
        private void AdjustTextBoxAttributes(TextBox ui)
        {
            var margin = RegItemContent0.Margin; 
            var w = RegItemContent0.ActualWidth - margin.Left - 10;
            
            ui.Width = w;
            ui.Height = 32;
            ui.FontSize = _fontSize;
            ui.TextChanged += TextBox_TextChanged;
            ui.Unloaded += TextBox_Unloaded;
        }

        /// <summary>
        /// The Unloaded handlers remove both their own subscriptions, so a removed control no
        /// longer fires the callback.
        /// </summary>
        private void CheckBox_Unloaded(object sender, RoutedEventArgs e)
        {
            if (sender is CheckBox cb)
            {
                cb.Click -= CheckBox_Click;
                cb.Unloaded -= CheckBox_Unloaded;
            }
        }

        private void ComboBox_Unloaded(object sender, RoutedEventArgs e)
        {
            if (sender is ComboBox cb)
            {
                cb.SelectionChanged -= ComboBox_SelectionChanged;
                cb.Unloaded -= ComboBox_Unloaded;
            }
        }

        private void TextBox_Unloaded(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox tb)
            {
                tb.TextChanged -= TextBox_TextChanged;
                tb.Unloaded -= TextBox_Unloaded;
            }
        }

        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            _afterInputAction?.Invoke(null);
        }
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            _afterInputAction?.Invoke(null);
        }
        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _afterInputAction?.Invoke(null);
        }
    }
}
