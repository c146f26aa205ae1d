/*
 * A Grid that implements ISemanticZoomInformation so it can serve as a view inside a SemanticZoom.
 * Every view-change method is empty, and the three properties are plain auto-properties that hold
 * whatever the owner assigns.
 */
using Microsoft.UI.Xaml.Controls;

namespace SeltaVo.View.Controls
{
    public class ZoomGrid : Grid, ISemanticZoomInformation
    {
        public void CompleteViewChange()
        {
        }

        public void CompleteViewChangeFrom(SemanticZoomLocation source, SemanticZoomLocation destination)
        {
        }

        public void CompleteViewChangeTo(SemanticZoomLocation source, SemanticZoomLocation destination)
        {
        }

        public void InitializeViewChange()
        {
        }

        public bool IsActiveView { get; set; }

        public bool IsZoomedInView { get; set; }

        /// <summary>
        /// The location is ignored, so no item is brought into view.
        /// </summary>
        public void MakeVisible(SemanticZoomLocation item)
        {
        }

        public SemanticZoom SemanticZoomOwner { get; set; }

        public void StartViewChangeFrom(SemanticZoomLocation source, SemanticZoomLocation destination)
        {
        }

        public void StartViewChangeTo(SemanticZoomLocation source, SemanticZoomLocation destination)
        {
        }
    }
}
