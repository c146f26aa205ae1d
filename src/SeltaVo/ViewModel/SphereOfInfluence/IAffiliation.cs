using Microsoft.UI.Xaml.Media.Imaging;

namespace SeltaVo.ViewModel.SphereOfInfluence
{
    /// <summary>
    /// A node of the sphere-of-influence map (the main account or one of its affiliations): its name,
    /// its icon, and whether it lies outside the user's territory.
    /// </summary>
    public interface IAffiliation
    {
        string Name { get; }

        SvgImageSource Icon { get; }

        bool IsOutofTerritory { get; set; }
    }
}
