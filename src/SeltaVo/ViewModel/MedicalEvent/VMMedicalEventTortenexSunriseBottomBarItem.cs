/*
 * Bottom bar item for medical events whose constructors all set NavigationParameter to the item
 * itself, so whatever consumes that parameter receives this object along with its MedEvtListVM.
 */
using Microsoft.UI.Xaml.Media.Imaging;

namespace SeltaVo.ViewModel.MedicalEvent
{
    public class VMMedicalEventTortenexSunriseBottomBarItem : SeltaVo.ViewModel.VmTortenexSunriseBottomBarItem
    {        
        #region Constructors
        public VMMedicalEventTortenexSunriseBottomBarItem()
        {
            NavigationParameter = this;
        }

        public VMMedicalEventTortenexSunriseBottomBarItem(string title, string icon, System.Type destinationPage)
            : base(title, icon, destinationPage)
        {
            NavigationParameter = this;
        }

        public VMMedicalEventTortenexSunriseBottomBarItem(string title, BitmapImage image, System.Type destinationPage)
            : base(title, image, destinationPage)
        {
            NavigationParameter = this;
        }

        public VMMedicalEventTortenexSunriseBottomBarItem(string title, Microsoft.UI.Xaml.Media.Imaging.SvgImageSource svgImageOn, Microsoft.UI.Xaml.Media.Imaging.SvgImageSource svgImageOff, System.Type destinationPage)
            : base(title, svgImageOn, svgImageOff, destinationPage)
        {
            NavigationParameter = this;
        }
        #endregion

        /// <summary>
        /// This is an untyped slot with no logic here; it stays null until a caller assigns it.
        /// </summary>
        public object MedEvtListVM
        {
            get;
            set;
        }
    }
}
