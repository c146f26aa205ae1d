/*
 * Fixes ViewBase's type argument to ObjectModalVM for derived views.
 */
using Tortenex.CrmDesktop.Views.Controls;
using SeltaVo.ViewModel;

namespace SeltaVo.View {
#nullable disable
public class ObjectPageModalViewBase : ViewBase<ObjectModalVM> {
  }
}
