using Microsoft.UI.Xaml;

namespace SeltaVo.View.HomePage.WidgetTypes
{
    public sealed partial class HPRecordCountWidget : global::Microsoft.UI.Xaml.Controls.UserControl
    {
        /// <summary>
        /// HPRecordCountWidget
        /// </summary>
        public HPRecordCountWidget()
        {
          this.InitializeComponent();
          this.SetNoRecordsContentVisibility();
        }

        public string WidgetTitle
        {
          get => (string)GetValue(WidgetTitleProperty);
          set => SetValue(WidgetTitleProperty, value);
        }

        private static void RecordCountChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
          HPRecordCountWidget view = d as HPRecordCountWidget;
          view.SetNoRecordsContentVisibility();
        }

        public int RecordCount1
        {
          get => (int)GetValue(RecordCount1Property);
          set => SetValue(RecordCount1Property, value);
        }

        public string RecordLabel1
        {
          get => (string)GetValue(RecordLabel1Property);
          set => SetValue(RecordLabel1Property, value);
        }

        public Microsoft.UI.Xaml.Media.SolidColorBrush RecordBrush1
        {
          get => (Microsoft.UI.Xaml.Media.SolidColorBrush)GetValue(RecordBrush1Property);
          set => SetValue(RecordBrush1Property, value);
        }

        public object RecordIcon1
        {
          get => GetValue(RecordIcon1Property);
          set => SetValue(RecordIcon1Property, value);
        }

        public int RecordCount2
        {
          get => (int)GetValue(RecordCount2Property);
          set => SetValue(RecordCount2Property, value);
        }

        public string RecordLabel2
        {
          get => (string)GetValue(RecordLabel2Property);
          set => SetValue(RecordLabel2Property, value);
        }

        public Microsoft.UI.Xaml.Media.SolidColorBrush RecordBrush2
        {
          get => (Microsoft.UI.Xaml.Media.SolidColorBrush)GetValue(RecordBrush2Property);
          set => SetValue(RecordBrush2Property, value);
        }

        public object RecordIcon2
        {
          get => GetValue(RecordIcon2Property);
          set => SetValue(RecordIcon2Property, value);
        }

        public int RecordCount3
        {
          get => (int)GetValue(RecordCount3Property);
          set => SetValue(RecordCount3Property, value);
        }

        public string RecordLabel3
        {
          get => (string)GetValue(RecordLabel3Property);
          set => SetValue(RecordLabel3Property, value);
        }

        public Microsoft.UI.Xaml.Media.SolidColorBrush RecordBrush3
        {
          get => (Microsoft.UI.Xaml.Media.SolidColorBrush)GetValue(RecordBrush3Property);
          set => SetValue(RecordBrush3Property, value);
        }

        public object RecordIcon3
        {
          get => GetValue(RecordIcon3Property);
          set => SetValue(RecordIcon3Property, value);
        }

        public string NoRecordLabel
        {
          get => (string)GetValue(NoRecordLabelProperty);
          set => SetValue(NoRecordLabelProperty, value);
        }

        private void SetNoRecordsContentVisibility()
        {
          if (HasRecords)
          {
            NoContentText.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            NavigationIcon.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
            RecordsContentGrid.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
            SetSeperator1Visibility();
            SetSeperator2Visibility();
          }
          else
          {
            NoContentText.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
            NavigationIcon.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
            RecordsContentGrid.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
          }
        }

        private void SetSeperator1Visibility()
        {
          if (RecordCount1 > -1 && RecordCount2 > -1 && HasRecords)
          {
            Seperator1.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
          }
          else
          {
            Seperator1.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
          }
        }

        private void SetSeperator2Visibility()
        {
          if ((RecordCount1 > -1 && RecordCount3 > -1) ||
            (RecordCount2 > -1 && RecordCount3 > -1))
          {
            if (HasRecords)
            {
              Seperator2.Visibility = Microsoft.UI.Xaml.Visibility.Visible;
              return;
            }
          }
          Seperator2.Visibility = Microsoft.UI.Xaml.Visibility.Collapsed;
        }

        public bool HasRecords
        {
          get
          {
            return RecordCount1 > 0 || RecordCount2 > 0 || RecordCount3 > 0;
          }
        }

        public static readonly global::Microsoft.UI.Xaml.DependencyProperty WidgetTitleProperty = global::Microsoft.UI.Xaml.DependencyProperty.Register(
                "WidgetTitle",
                typeof(string),
                typeof(global::SeltaVo.View.HomePage.WidgetTypes.HPRecordCountWidget),
                new global::Microsoft.UI.Xaml.PropertyMetadata(string.Empty));
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty RecordCount1Property = global::Microsoft.UI.Xaml.DependencyProperty.Register(
                "RecordCount1",
                typeof(int),
                typeof(global::SeltaVo.View.HomePage.WidgetTypes.HPRecordCountWidget),
                new global::Microsoft.UI.Xaml.PropertyMetadata(-1, RecordCountChanged));
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty RecordLabel1Property = global::Microsoft.UI.Xaml.DependencyProperty.Register(
                "RecordLabel1",
                typeof(string),
                typeof(global::SeltaVo.View.HomePage.WidgetTypes.HPRecordCountWidget),
                new global::Microsoft.UI.Xaml.PropertyMetadata(string.Empty));
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty RecordBrush1Property = global::Microsoft.UI.Xaml.DependencyProperty.Register(
                "RecordBrush1",
                typeof(global::Microsoft.UI.Xaml.Media.SolidColorBrush),
                typeof(global::SeltaVo.View.HomePage.WidgetTypes.HPRecordCountWidget),
                new global::Microsoft.UI.Xaml.PropertyMetadata(new Microsoft.UI.Xaml.Media.SolidColorBrush()));
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty RecordIcon1Property = global::Microsoft.UI.Xaml.DependencyProperty.Register(
                "RecordIcon1",
                typeof(object),
                typeof(global::SeltaVo.View.HomePage.WidgetTypes.HPRecordCountWidget),
                new global::Microsoft.UI.Xaml.PropertyMetadata(null));
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty RecordCount2Property = global::Microsoft.UI.Xaml.DependencyProperty.Register(
                "RecordCount2",
                typeof(int),
                typeof(global::SeltaVo.View.HomePage.WidgetTypes.HPRecordCountWidget),
                new global::Microsoft.UI.Xaml.PropertyMetadata(-1, RecordCountChanged));
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty RecordLabel2Property = global::Microsoft.UI.Xaml.DependencyProperty.Register(
                "RecordLabel2",
                typeof(string),
                typeof(global::SeltaVo.View.HomePage.WidgetTypes.HPRecordCountWidget),
                new global::Microsoft.UI.Xaml.PropertyMetadata(string.Empty));
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty RecordBrush2Property = global::Microsoft.UI.Xaml.DependencyProperty.Register(
                "RecordBrush2",
                typeof(global::Microsoft.UI.Xaml.Media.SolidColorBrush),
                typeof(global::SeltaVo.View.HomePage.WidgetTypes.HPRecordCountWidget),
                new global::Microsoft.UI.Xaml.PropertyMetadata(new Microsoft.UI.Xaml.Media.SolidColorBrush()));
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty RecordIcon2Property = global::Microsoft.UI.Xaml.DependencyProperty.Register(
                "RecordIcon2",
                typeof(object),
                typeof(global::SeltaVo.View.HomePage.WidgetTypes.HPRecordCountWidget),
                new global::Microsoft.UI.Xaml.PropertyMetadata(null));
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty RecordCount3Property = global::Microsoft.UI.Xaml.DependencyProperty.Register(
                "RecordCount3",
                typeof(int),
                typeof(global::SeltaVo.View.HomePage.WidgetTypes.HPRecordCountWidget),
                new global::Microsoft.UI.Xaml.PropertyMetadata(-1, RecordCountChanged));
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty RecordLabel3Property = global::Microsoft.UI.Xaml.DependencyProperty.Register(
                "RecordLabel3",
                typeof(string),
                typeof(global::SeltaVo.View.HomePage.WidgetTypes.HPRecordCountWidget),
                new global::Microsoft.UI.Xaml.PropertyMetadata(string.Empty));
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty RecordBrush3Property = global::Microsoft.UI.Xaml.DependencyProperty.Register(
                "RecordBrush3",
                typeof(global::Microsoft.UI.Xaml.Media.SolidColorBrush),
                typeof(global::SeltaVo.View.HomePage.WidgetTypes.HPRecordCountWidget),
                new global::Microsoft.UI.Xaml.PropertyMetadata(new Microsoft.UI.Xaml.Media.SolidColorBrush()));
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty RecordIcon3Property = global::Microsoft.UI.Xaml.DependencyProperty.Register(
                "RecordIcon3",
                typeof(object),
                typeof(global::SeltaVo.View.HomePage.WidgetTypes.HPRecordCountWidget),
                new global::Microsoft.UI.Xaml.PropertyMetadata(null));
        public static readonly global::Microsoft.UI.Xaml.DependencyProperty NoRecordLabelProperty = global::Microsoft.UI.Xaml.DependencyProperty.Register(
                "NoRecordLabel",
                typeof(string),
                typeof(global::SeltaVo.View.HomePage.WidgetTypes.HPRecordCountWidget),
                new global::Microsoft.UI.Xaml.PropertyMetadata(string.Empty));
    }
}
