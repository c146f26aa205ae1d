/*
 * Exposes seven string dependency properties for page information, so they can be set or bound
 * from markup: a title, plus label and text pairs for an ID, a record type and a mobile ID. Each
 * property defaults to an empty string. Each CLR property reads and writes only its registered
 * dependency property.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using Microsoft.VisualBasic;
using SeltaVo.Settings;
using SeltaVo.ViewModel;
using Windows.Storage;
using Windows.UI.Popups;
namespace SeltaVo.View.Controls
{
    public sealed partial class PageInfoCtrl : UserControl
    {
        public PageInfoCtrl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// nameof keeps the registered name equal to the CLR property name. The empty-string
        /// default means a getter returns "" rather than null when nothing has been set.
        /// </summary>
        public static readonly DependencyProperty PageInfoTitleProperty =
        DependencyProperty.Register(nameof(PageInfoTitle), typeof(string), typeof(PageInfoCtrl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IDLabelProperty =
        DependencyProperty.Register(nameof(IDLabel), typeof(string), typeof(PageInfoCtrl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty IDTextProperty =
        DependencyProperty.Register(nameof(IDText), typeof(string), typeof(PageInfoCtrl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty RecordTypeLabelProperty =
        DependencyProperty.Register(nameof(RecordTypeLabel), typeof(string), typeof(PageInfoCtrl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty RecordTypeTextProperty =
        DependencyProperty.Register(nameof(RecordTypeText), typeof(string), typeof(PageInfoCtrl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty MobileIdLabelProperty =
        DependencyProperty.Register(nameof(MobileIdLabel), typeof(string), typeof(PageInfoCtrl), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Registered under the name MobileIdText and used by the MobileIdText wrapper below.
        /// </summary>
        public static readonly DependencyProperty MobielIdTextProperty =
        DependencyProperty.Register(nameof(MobileIdText), typeof(string), typeof(PageInfoCtrl), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The wrappers do nothing beyond GetValue and SetValue, because bindings and styles set
        /// values through the dependency property system without calling these setters, so any
        /// extra logic here would be skipped.
        /// </summary>
        public string PageInfoTitle
        {
            get => (string)GetValue(PageInfoTitleProperty);
            set => SetValue(PageInfoTitleProperty, value);
        }

        public string IDLabel
        {
            get => (string)GetValue(IDLabelProperty);
            set => SetValue(IDLabelProperty, value);
        }

        public string IDText
        {
            get => (string)GetValue(IDTextProperty);
            set => SetValue(IDTextProperty, value);
        }

        public string RecordTypeLabel
        {
            get => (string)GetValue(RecordTypeLabelProperty);
            set => SetValue(RecordTypeLabelProperty, value);
        }

        public string RecordTypeText
        {
            get => (string)GetValue(RecordTypeTextProperty);
            set => SetValue(RecordTypeTextProperty, value);
        }
        public string MobileIdLabel
        {
            get => (string)GetValue(MobileIdLabelProperty);
            set => SetValue(MobileIdLabelProperty, value);
        }

        public string MobileIdText
        {
            get => (string)GetValue(MobielIdTextProperty);
            set => SetValue(MobielIdTextProperty, value);
        }
    }
}
