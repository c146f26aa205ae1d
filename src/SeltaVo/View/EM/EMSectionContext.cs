/*
 * Registers an attached property that holds an EMDeferredSectionModel on any DependencyObject,
 * defaulting to null. The related-sections behavior sets it on each section's content host;
 * GetEMSectionModel returns null when nothing is set.
 */
using Microsoft.UI.Xaml;
using SeltaVo.ViewModel.EM;

namespace SeltaVo.View.EM
{
    internal static class EMSectionContext
    {
        public static readonly DependencyProperty SectionModelProperty =
            DependencyProperty.RegisterAttached(
                "EMSectionModel",
                typeof(EMDeferredSectionModel),
                typeof(EMSectionContext),
                new PropertyMetadata(null));

        public static void SetEMSectionModel(DependencyObject obj, EMDeferredSectionModel value)
            => obj.SetValue(SectionModelProperty, value);

        public static EMDeferredSectionModel GetEMSectionModel(DependencyObject obj)
            => obj.GetValue(SectionModelProperty) as EMDeferredSectionModel;
    }
}
