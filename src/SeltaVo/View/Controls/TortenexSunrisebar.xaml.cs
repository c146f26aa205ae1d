/*
 * Hosts a sunrise bar whose DataContext is a VMSunrisebar created in the constructor. The public
 * selection and error-badge methods check that the DataContext is still a VMSunrisebar and then
 * forward to it. AddSunrisebar places the control into a grid row and hands the view model a
 * ParentVM. The radio button event handlers then wire each item's Command to a property under that
 * ParentVM. A checked button loses its command, and an unchecked one gets it bound again.
 */
#nullable enable
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System.Linq;
using SeltaVo.Utils;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls {
    public partial class TortenexSunrisebar : UserControl {
        public bool IsBarItemsCentered {
            get { return (bool)GetValue(IsBarItemsCenteredProperty); }
            set { SetValue(IsBarItemsCenteredProperty, value); }
        }

        public static readonly DependencyProperty IsBarItemsCenteredProperty =
            DependencyProperty.Register(nameof(IsBarItemsCentered), typeof(bool), typeof(TortenexSunrisebar), new PropertyMetadata(false));

        public double BarHeight {
            get { return (double)GetValue(BarHeightProperty); }
            set { SetValue(BarHeightProperty, value); }
        }

        /// <summary>
        /// Defaults to double.NaN rather than to a numeric height.
        /// </summary>
        public static readonly DependencyProperty BarHeightProperty =
            DependencyProperty.Register(nameof(BarHeight), typeof(double), typeof(TortenexSunrisebar), new PropertyMetadata(double.NaN));

        public TortenexSunrisebar() {
            this.InitializeComponent();

            // Every method below depends on this being a VMSunrisebar; if the DataContext is
            // replaced with another type, they silently do nothing.
            DataContext = new VMSunrisebar();
        }
        /// <summary>
        /// Plain CLR property that reads and writes the inner sunriseBar.ShowBar, so it cannot be a
        /// binding target.
        /// </summary>
        public bool IsSunrisebarVisible {
            get {
                return this.sunriseBar.ShowBar;
            }
            set {
                this.sunriseBar.ShowBar = value;
            }
        }

        /// <summary>
        /// Only selects, never deselects, and skips headers that are already selected; with 3
        /// headers, index 3 or -1 does nothing.
        /// </summary>
        public void SelectHeaderByIndex(int index) {
            if (DataContext != null && DataContext is VMSunrisebar && index >= 0) {
                var vmSunrise =  DataContext as VMSunrisebar;
                if (vmSunrise != null && vmSunrise.SunrisebarHeaders != null && vmSunrise.SunrisebarHeaders.Count > index && !vmSunrise.SunrisebarHeaders[index].IsSelected) {
                    vmSunrise.SunrisebarHeaders[index].IsSelected = true;
                }
            }
        }

        public void SelectHeaderByName(string name) {
            if (DataContext != null && DataContext is VMSunrisebar && !string.IsNullOrEmpty(name)) {
                (DataContext as VMSunrisebar).SelectHeaderByName(name);
            }
        }

        public void SetHeaderErrorsCountByName(string name, bool showErrorBadge, int errorsCount) {
            if (DataContext != null && DataContext is VMSunrisebar && !string.IsNullOrEmpty(name)) {
                (DataContext as VMSunrisebar).SetHeaderErrorsCountByName(name, showErrorBadge, errorsCount);
            }
        }

        /// <summary>
        /// Null arguments or a negative row leave the control untouched.
        /// </summary>
        public void AddSunrisebar(TortenexObservableObject parentVM, Grid grid, int row = 0) {
            if (parentVM == null || grid == null || row < 0) {
                return;
            }

            // Removing first lets a repeat call with a different row re-add the control there.
            // ParentVM is set before the add, so bindings to DataContext.ParentVM can resolve.
            RemoveSunrisebar(grid);

            if ((DataContext != null) && (DataContext is VMSunrisebar)) {
                (DataContext as VMSunrisebar).ParentVM = parentVM;
            }

            if (!grid.Children.Contains(this)) {
                grid.Children.Add(this);
                Grid.SetRow(this, row);
            }
        }

        public void RemoveSunrisebar(Grid grid) {
            if (grid != null && grid.Children != null && grid.Children.Contains(this)) {
                grid.Children.Remove(this);
            }
        }

        /// <summary>
        /// Removes every TortenexSunrisebar in the grid, not just this one; ToList snapshots them
        /// so Children is not modified while it is being enumerated.
        /// </summary>
        public void ClearSunrisebars(Grid grid) {
            var sunrisebars = grid.Children.OfType<TortenexSunrisebar>().ToList();
            foreach (TortenexSunrisebar sunrisebar in sunrisebars) {
                grid.Children.Remove(sunrisebar);
            }
        }

        /// <summary>
        /// Returns false when the DataContext is not a VMSunrisebar or has no headers.
        /// </summary>
        public bool IsHeaderSelected() {
            return (this.DataContext as VMSunrisebar)?.SunrisebarHeaders?.Any(x => x.IsSelected) ?? false;
        }

        private void rdoBtn_Loaded(object sender, RoutedEventArgs e) {
            if (sender is not RadioButton btn) {
                return;
            }
            UpdateCommandBinding(btn);
        }
        private void UpdateCommandBinding(RadioButton btn) {
            if (btn!=null) { 

                // A checked button has its Command cleared through ThreadingUtil.ForceOnUILow
                // rather than inline, and gets no new binding.
                if (btn.IsChecked == true) {
                    ThreadingUtil.ForceOnUILow(() => {
                        btn.ClearValue(RadioButton.CommandProperty);
                    });

                    return;
                }
            }
            // An existing binding is kept, so repeated Loaded or Unchecked events do not stack
            // duplicates.
            if (btn.GetBindingExpression(RadioButton.CommandProperty) is not null) return;
            if (btn?.DataContext is VMSunrisebarItem viewModel && !string.IsNullOrEmpty(viewModel.CommandPath)) {
                // Resolves through the items control named by BarItemsControlName; for example,
                // CommandPath "OpenCmd" binds to DataContext.ParentVM.OpenCmd on that control.
                var binding = new Microsoft.UI.Xaml.Data.Binding {
                    ElementName = sunriseBar.BarItemsControlName,
                    Mode = BindingMode.OneWay,
                    Path = new PropertyPath($"DataContext.ParentVM.{viewModel.CommandPath}")
                };

                btn.SetBinding(RadioButton.CommandProperty, binding);
                // A null CommandParameter leaves any earlier parameter in place.
                if (viewModel.CommandParameter != null) {
                    btn.CommandParameter = viewModel.CommandParameter;
                }
            }
        }

        /// <summary>
        /// Checked and Unchecked both route into UpdateCommandBinding, which toggles between a
        /// cleared command and a bound one.
        /// </summary>
        private void rdoBtn_Checked(object sender, RoutedEventArgs e) {
           
            if (sender is not RadioButton btn) {
                return;
            }
            UpdateCommandBinding(btn);
        }

        private void rdoBtn_Unchecked(object sender, RoutedEventArgs e) {
            if (sender is not RadioButton btn) {
                return;
            }
            UpdateCommandBinding(btn);
        }
    }
}
