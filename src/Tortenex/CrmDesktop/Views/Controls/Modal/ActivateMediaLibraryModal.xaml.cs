/*
 * Code-behind for the media library activation modal, bound to ActivateMediaLibraryModalVM through
 * an empty non-generic base class that the XAML partial class derives from.
 */
using Tortenex.CrmDesktop.ViewModels.Models.MediaLibrary;
using Tortenex.CrmDesktop.Views.Controls;

namespace Tortenex.CrmDesktop.Views.Controls.Modal;

public class ActivateMediaLibraryModalViewBase : ViewBase<ActivateMediaLibraryModalVM>
{
}

public sealed partial class ActivateMediaLibraryModal : ActivateMediaLibraryModalViewBase
{
  public ActivateMediaLibraryModal()
  {
    this.InitializeComponent();
  }
}
