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
    [global::WinRT.WinRTExposedType(typeof(global::WinRT.Tortenex_CrmDesktop_ViewsVtableClasses.Tortenex_CrmDesktop_Views_Controls_BoldedTextBlockWinRTTypeDetails))]
    public class GridHeader: 
        global::Tortenex.CrmDesktop.Views.Controls.GridHeaderBase, 
        global::Microsoft.UI.Xaml.Markup.IComponentConnector
    {
        /// <summary>
        /// Command
        /// </summary>
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private global::Microsoft.UI.Xaml.Controls.Button Command; 

        /// <summary>
        /// HeaderText
        /// </summary>
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private global::Microsoft.UI.Xaml.Controls.TextBlock HeaderText; 

        /// <summary>
        /// SortUpImage
        /// </summary>
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private global::Microsoft.UI.Xaml.Controls.Image SortUpImage; 

        /// <summary>
        /// SortDownImage
        /// </summary>
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private global::Microsoft.UI.Xaml.Controls.Image SortDownImage; 

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        private bool _contentLoaded;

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

        /// <summary>
        /// InitializeComponent()
        /// </summary>
        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060", Justification = "generated code.")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;

            var resourceLocator = new global::System.Uri("ms-appx:///Tortenex.CrmDesktop.Views/Controls/GridHeader.xaml");
            global::Microsoft.UI.Xaml.Application.LoadComponent(this, resourceLocator, global::Microsoft.UI.Xaml.Controls.Primitives.ComponentResourceLocation.Nested);
        }

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060", Justification = "generated code.")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006", Justification = "generated code.")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public void Connect(int connectionId, object target)
        {
            switch(connectionId)
            {
            case 2:
                this.Command = target.As<global::Microsoft.UI.Xaml.Controls.Button>();
                break;
            case 3:
                this.HeaderText = target.As<global::Microsoft.UI.Xaml.Controls.TextBlock>();
                break;
            case 4:
                this.SortUpImage = target.As<global::Microsoft.UI.Xaml.Controls.Image>();
                break;
            case 5:
                this.SortDownImage = target.As<global::Microsoft.UI.Xaml.Controls.Image>();
                break;
            }
            _contentLoaded = true; 
        }

        [GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler", " 3.0.0.2609")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0060", Justification = "generated code.")]
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE1006", Justification = "generated code.")]
        [global::System.Diagnostics.DebuggerNonUserCode]
        public global::Microsoft.UI.Xaml.Markup.IComponentConnector GetBindingConnector(int connectionId, object target)
        { 
            global::Microsoft.UI.Xaml.Markup.IComponentConnector returnValue = null;
            return returnValue; 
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
            _normalCursor = (InputCursor)this.ProtectedCursor;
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
