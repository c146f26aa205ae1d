/*
 * Declares an empty abstract ReactiveUI user control whose view model is a SlideListVM, fixing
 * that type for every view derived from it.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Imaging;
using Tortenex.CrmDesktop.ViewModels.MediaLibrary;
using ReactiveUI;
using Tortenex.CrmDesktop.Common;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.WindowsFunctions;

namespace Tortenex.CrmDesktop.Views.MediaLibrary
{
    /// <summary>
    /// Subclasses inherit a ViewModel property typed as SlideListVM without restating the generic
    /// argument.
    /// </summary>
    public abstract class SlideListViewBase : ReactiveUserControl<SlideListVM>
    {
    }
}
