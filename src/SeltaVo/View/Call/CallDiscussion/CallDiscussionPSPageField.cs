/*
 * Builds the product strategy field of a call discussion. When read-only, it shows ProductStrategy
 * through the base control. When editable, a combo box lists ProductStrategies, and each item's id
 * is bound to Discussion.product_strategy__v. A style selector disables group entries so they
 * cannot be picked. Selection changes notify the VMCallDiscussion, except the first one while the
 * field is still new.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Common;
using SeltaVo.Model;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Call;

namespace SeltaVo.View.Call.CallDiscussion
{
    class CallDiscussionPSPageField : TortenexPageField
    {
        public CallDiscussionPSPageField(DescribeFieldConfig descr) : base(descr)
        {
        }

        internal override FrameworkElement CreateControlInstance()
        {
            if (VMField.ReadOnly)
            {
                PageFieldBinding.Path = new PropertyPath("ProductStrategy");
                return base.CreateControlInstance();
            }

            PageFieldBinding.Path = new PropertyPath("Discussion.product_strategy__v");
            Binding productStrategyBinding = new Binding { Mode = BindingMode.OneWay, Path = new PropertyPath("ProductStrategies") };
            var box = new ComboBox();
            box.SetBinding(ComboBox.ItemsSourceProperty, productStrategyBinding);
            box.SetBinding(ComboBox.SelectedValueProperty, PageFieldBinding);
            box.SelectedValuePath = "id";
            box.Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];
            box.ItemTemplate = Application.Current.Resources["CallDiscussionPSTemplate"] as DataTemplate;
            box.ItemContainerStyleSelector = new TortenexCombBoxItemStyleSelector();
            box.SelectionChanged += productSTBox_SelectionChanged;
            return box;
        }

        void productSTBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first SelectionChanged while IsNew is true skips ProductStraUpdated. IsNew is
            // then cleared, so every later change notifies the view model.
            if (!base.IsNew)
            {
                DataContext.ProductStraUpdated();
            }
            base.IsNew = false;
        }

        internal VMCallDiscussion DataContext
        {
            get
            {
                // Requires the field's Parent to be a CallDiscussionSection whose DataContext is a
                // VMCallDiscussion. Otherwise the cast yields null, and calling ProductStraUpdated
                // through it throws.
                return ((this.Parent as CallDiscussionSection).DataContext as VMCallDiscussion);
            }
        }
    }

    //set IsEnable is true if product strategy is not group
    public class TortenexCombBoxItemStyleSelector : StyleSelector
    {
        protected override Style SelectStyleCore(object item, DependencyObject container)
        {
            // Gives every item the same SunriseStyleComboBoxItem style. As a side effect, it
            // disables the container of any MProductStrategy whose IsGroup is true. Other item
            // types keep their enabled state.
            var comboBoxItem = container as ComboBoxItem;
            var productStrategy = item as MProductStrategy;
            if (comboBoxItem != null && productStrategy != null)
            {
                comboBoxItem.IsEnabled = !productStrategy.IsGroup;
            }
            return (Style)Application.Current.Resources["SunriseStyleComboBoxItem"];
        }
    }
}
