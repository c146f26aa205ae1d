using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SeltaVo.Model;
using SeltaVo.Utils;
using SeltaVo.ViewModel;

namespace SeltaVo.View.Controls.ProductRatings
{
    /// <summary>
    /// Colour-coded picklist metric. Each item's Tag holds a brush from a palette chosen by the
    /// number of items, and the combo box's own Tag mirrors the brush of the selected item.
    /// </summary>
    class TortenexMetricComboBox : ComboBox
    {
        List<string[]> _brushes = null;

        public string MetricName { get; set; }

        public TortenexMetricComboBox()
        {
            // Row n-1 holds the brushes for n items, spread from RatingsBrush1 to RatingsBrush10.
            // For example, 3 items get 1, 5 and 10, and a single item gets 10. Rows exist for up
            // to 10 items only.
            _brushes = new List<string[]>();
            string[] s = { "RatingsBrush10"};
            _brushes.Add(s);
            s = new string[] { "RatingsBrush1", "RatingsBrush10" };
            _brushes.Add(s);
            s = new string[] { "RatingsBrush1", "RatingsBrush5", "RatingsBrush10" };
            _brushes.Add(s);
            s = new string[] { "RatingsBrush1", "RatingsBrush3", "RatingsBrush5", "RatingsBrush10" };
            _brushes.Add(s);
            s = new string[] { "RatingsBrush1", "RatingsBrush3", "RatingsBrush5", "RatingsBrush8", "RatingsBrush10" };
            _brushes.Add(s);
            s = new string[] { "RatingsBrush1", "RatingsBrush2", "RatingsBrush3", "RatingsBrush5", "RatingsBrush8", "RatingsBrush10" };
            _brushes.Add(s);
            s = new string[] { "RatingsBrush1", "RatingsBrush2", "RatingsBrush3", "RatingsBrush5", "RatingsBrush7", "RatingsBrush8", "RatingsBrush10" };
            _brushes.Add(s);
            s = new string[] { "RatingsBrush1", "RatingsBrush2", "RatingsBrush3", "RatingsBrush4", "RatingsBrush5", "RatingsBrush7", "RatingsBrush8", "RatingsBrush10" };
            _brushes.Add(s);
            s = new string[] { "RatingsBrush1", "RatingsBrush2", "RatingsBrush3", "RatingsBrush4", "RatingsBrush5", "RatingsBrush6", "RatingsBrush7", "RatingsBrush8", "RatingsBrush10" };
            _brushes.Add(s);
            s = new string[] { "RatingsBrush1", "RatingsBrush2", "RatingsBrush3", "RatingsBrush4", "RatingsBrush5", "RatingsBrush6", "RatingsBrush7", "RatingsBrush8", "RatingsBrush9", "RatingsBrush10" };
            _brushes.Add(s);
        }

        protected override async void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            Metrics metrics = (DataContext as Metrics);
            //Optimized platform displayed picklist values with an opacity change applied
            //So several sequential calls to get the *same* containers from the selectors generator and update brush
            //As far as I can tell only the list of Applied and Targeted seems to be affected
            //Also noticed the issue only affects the selected item the first time and
            //doesn't happen on subsequent changes to the list of items
            int count = Items.Count;
            int index = IndexFromContainer(element);
            var lvi = element as ComboBoxItem;
            // Lists with more than 10 items have no palette row, so their items get no brush.
            if (count > 10) return;

            //Setting tag will set the width of the border of this item so when calling clear() 
            //the border is still visible but the result is good enough for the end user
            lvi.Tag = Application.Current.Resources[_brushes[count - 1][index]] as SolidColorBrush;

            // Reapplies the palette, sized by the picklist count, to every container already
            // generated. Containers not yet generated come back null and are skipped. Without
            // Metrics, the list holds only this item's string, so row 0 is used.
            ObservableCollection<string> availableValues = new ObservableCollection<string>();
            if (metrics != null)
            {
                availableValues = metrics.AvailablePicklistValues[MetricName];
            }
            else
            {
                availableValues.Add((element as FrameworkElement).DataContext as string);
            }

            for (int i = 0; i < availableValues.Count; i++)
            {
                var tvi = ContainerFromIndex(i) as ComboBoxItem;
                if (tvi != null)
                    tvi.Tag = Application.Current.Resources[_brushes[availableValues.Count - 1][i]] as SolidColorBrush;
            }
            // Deferred to a low-priority UI pass, and SelectedIndex is compared when it runs, not
            // when the container is prepared.
            ThreadingUtil.ForceOnUILow(() => { if (SelectedIndex == index) Tag = lvi.Tag; });
        }

        protected override void OnDropDownClosed(object e)
        {
            base.OnDropDownClosed(e);

            if (SelectedIndex != -1)
            {
                Metrics metrics = ((e as RoutedEventArgs).OriginalSource as TortenexMetricComboBox).DataContext as Metrics;

                ComboBoxItem container = ItemContainerGenerator.ContainerFromIndex(SelectedIndex) as ComboBoxItem;

                if (metrics != null)
                {
                    // SelectedIndex maps straight into the picklist values, so the item order must
                    // match AvailablePicklistValues.
                    string newValue = metrics.AvailablePicklistValues[MetricName][SelectedIndex];

                    object oldValue = metrics.Metric.GetValue(MetricName);
                
                    //This is necessary as setting the Metric field here means
                    //that the combobox generator will not refrsh the brush override
                    metrics.Metric.AddModifiedField(MetricName, oldValue, newValue);
                }
                // Assigning an equal value to a dependency property raises no change, so clearing
                // first forces the brush to be applied again even when it is the same brush.
                Tag = null;
                Tag = container.Tag;//we explicitly update the top level brush here
            }
        }
    }
}
