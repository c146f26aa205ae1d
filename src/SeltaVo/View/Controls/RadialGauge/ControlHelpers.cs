using Microsoft.UI.Composition;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Hosting;

namespace SeltaVo.View.Controls.RadialGauge
{
	/// <summary>
	/// The helpers attach a composition layer to an element.
	/// </summary>
	internal static class ControlHelpers
	{
		public static ContainerVisual GetVisual(this UIElement element)
		{
			// Get the visual of the element that hosts the composition scene
			var hostVisual = ElementCompositionPreview.GetElementVisual(element);

			// Create a visual subtree under a container visual
			var hostVisualContainer = hostVisual.Compositor.CreateContainerVisual();

			// Each call puts a new container in the element's child visual slot, replacing the one
			// set before.
			ElementCompositionPreview.SetElementChildVisual(element, hostVisualContainer);
			return hostVisualContainer;
		}
	}
}
