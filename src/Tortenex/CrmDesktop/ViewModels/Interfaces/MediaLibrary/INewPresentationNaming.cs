/*
 * Turns a starting name into a unique one and exposes the maximum name length.
 */
namespace Tortenex.CrmDesktop.ViewModels.Interfaces.MediaLibrary
{
    public interface INewPresentationNaming
    {
        string GetUniqueName(string startingName);

        int NameMaxLength { get; }
    }
}
