/*
 * Builds the product field of a call discussion. When read-only, it shows Product through the base
 * control. When editable, a combo box lists Products, writes the chosen ProductKey back two-way to
 * Model.ProductKey, and is enabled only while EditableProduct allows it. Selection changes tell
 * the VMCallDiscussion to update its product and product read-only state, and Cleanup detaches the
 * handler.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using SeltaVo.Common;
using SeltaVo.View.Metadata;
using SeltaVo.ViewModel.Call;


namespace SeltaVo.View.Call.CallDiscussion
{
    class CallDiscussionProdPageField : TortenexPageField
    {
        /// <summary>
        /// Kept so Cleanup can unsubscribe. It stays null when the read-only path was taken.
        /// </summary>
        ComboBox _productsBox;

        public CallDiscussionProdPageField(DescribeFieldConfig descr) : base(descr)
        {
        }

        internal override FrameworkElement CreateControlInstance()
        {
            if (VMField.ReadOnly)
            {
                PageFieldBinding.Path = new PropertyPath("Product");
                return base.CreateControlInstance();
            }
            PageFieldBinding.Path = new PropertyPath("Model.ProductKey");
            // TwoWay is set explicitly so a user's pick is written back to the model's ProductKey.
            PageFieldBinding.Mode = BindingMode.TwoWay;

            Binding productsBinding = new Binding { Mode = BindingMode.OneWay, Path = new PropertyPath("Products") };
            Binding editableBinding = new Binding { Mode = BindingMode.OneWay, Path = new PropertyPath("EditableProduct") };
            _productsBox = new ComboBox();
            _productsBox.SetBinding(ComboBox.ItemsSourceProperty, productsBinding);
            _productsBox.SetBinding(ComboBox.SelectedValueProperty, PageFieldBinding);
            _productsBox.SetBinding(ComboBox.IsEnabledProperty, editableBinding);

            _productsBox.SelectedValuePath = "ProductKey";
            _productsBox.ItemTemplate = Application.Current.Resources["CallDiscussionProductTemplate"] as DataTemplate;
            _productsBox.Style = (Style)Application.Current.Resources[StaticConstants.PageFieldComboBoxStyle];
            _productsBox.SelectionChanged += productsBox_SelectionChanged;

            return _productsBox;
        }

        void productsBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ProductUpdated is skipped for the first change while IsNew is set.
            // UpdateCallDiscProdReadOnly runs on every change, including that first one.
            if (!base.IsNew)
            {
                DataContext.ProductUpdated();
            }
            DataContext.UpdateCallDiscProdReadOnly();
            base.IsNew = false;
        }

        public VMCallDiscussion DataContext
        {
            get
            {
                // Requires the Parent to be a CallDiscussionSection; otherwise this access throws.
                return ((this.Parent as CallDiscussionSection).DataContext as VMCallDiscussion);
            }
        }

        public override void Cleanup()
        {
            base.Cleanup();
            // The null check covers fields built read-only, where no combo box exists.
            if (_productsBox != null)
            {
                _productsBox.SelectionChanged -= productsBox_SelectionChanged;
            }
        }
    }
}
