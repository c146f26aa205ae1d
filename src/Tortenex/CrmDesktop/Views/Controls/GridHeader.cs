namespace Tortenex.CrmDesktop.Views.Controls
{
    using System;
    using System.Runtime.CompilerServices;
    using System.CodeDom.Compiler;
    using System.Reactive.Disposables;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using ReactiveUI;
    using WinRT;
    /// <summary>
    /// GridHeader
    /// </summary>
    [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
    public partial class GridHeader: 
        global::Tortenex.CrmDesktop.Views.Controls.GridHeaderBase
    {
        /// <summary>
        /// GridHeader
        /// </summary>
        public GridHeader()
        {

            this.InitializeComponent();

            Loaded += 
                (object x, 
                 global::Microsoft.UI.Xaml.RoutedEventArgs y) =>
                 {
                     ViewModel = (global::Tortenex.CrmDesktop.ViewModels.Controls.GridHeaderVM)DataContext;
                 };

            this.WhenActivated(disposable =>
                {
                    this.BindCommand(ViewModel, vm => vm.Command, v => v.Command).DisposeWith(disposable);
                    this.OneWayBind(ViewModel, vm => vm.HeaderText, v => v.HeaderText.Text).DisposeWith(disposable);
                    this.OneWayBind(ViewModel, vm => vm.SortParameter, v => v.Command.CommandParameter).DisposeWith(disposable);
                    this.OneWayBind(ViewModel, vm => vm.SortDirection, v => v.SortUpImage.Visibility, x => (x == Common.Features.Direction.Up) ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed).DisposeWith(disposable);
                    this.OneWayBind(ViewModel, vm => vm.SortDirection, v => v.SortDownImage.Visibility, x => (x == Common.Features.Direction.Down) ? global::Microsoft.UI.Xaml.Visibility.Visible : global::Microsoft.UI.Xaml.Visibility.Collapsed).DisposeWith(disposable);
                });
        }
    }
}

namespace Tortenex.CrmDesktop.Views.Controls
{
    using System;
    using Microsoft.UI;
    using Microsoft.UI.Input;
    using Microsoft.UI.Xaml;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Input;
    using CommunityToolkit.WinUI.Controls;

    public class GridSplitterWithHover : GridSplitter
    {

        InputCursor _normalCursor;
        InputCursor _hoverHorizontalCursor;
        InputCursor _hoverVerticalCursor;

        public GridSplitterWithHover() : base()
        {
            _normalCursor = this.ProtectedCursor;
            _hoverHorizontalCursor = InputSystemCursor.Create(InputSystemCursorShape.SizeNorthSouth);
            _hoverVerticalCursor = InputSystemCursor.Create(InputSystemCursorShape.SizeWestEast);
        }

        protected override void OnPointerMoved(PointerRoutedEventArgs e)
        {
            base.OnPointerMoved(e);
        }

        protected override void OnPointerEntered(PointerRoutedEventArgs e)
        {
            base.OnPointerEntered(e);

            switch (ResizeDirection)
            {
                case GridSplitter.GridResizeDirection.Columns:
                    this.ProtectedCursor = _hoverVerticalCursor;
                    break;
                case GridSplitter.GridResizeDirection.Rows:
                    this.ProtectedCursor = _hoverHorizontalCursor;
                    break;
                case GridSplitter.GridResizeDirection.Auto:
                    if (ActualHeight > ActualWidth)
                    {
                        this.ProtectedCursor = _hoverVerticalCursor;
                    }
                    else
                    {
                        this.ProtectedCursor = _hoverHorizontalCursor;
                    }
                    break;
                default:
                    break;
            };
        }

        protected override void OnPointerPressed(PointerRoutedEventArgs e)
        {
            base.OnPointerPressed(e);
            _ = CapturePointer(e.Pointer);
        }

        protected override void OnPointerReleased(PointerRoutedEventArgs e)
        {
            base.OnPointerReleased(e);
            ReleasePointerCaptures();
        }

        protected override void OnPointerExited(PointerRoutedEventArgs e)
        {
            base.OnPointerExited(e);
            if (PointerCaptures == null || PointerCaptures.Count == 0)
            {
                this.ProtectedCursor = _normalCursor;
            }
        }

        protected override void OnPointerCaptureLost(PointerRoutedEventArgs e)
        {
            base.OnPointerCaptureLost(e);
            this.ProtectedCursor = _normalCursor;
        }
    }
}
