using Tortenex.CrmDesktop.Common.Features;

namespace Tortenex.CrmDesktop.Common.CustomAppActions
{
    /// <summary>
    /// This class holds the information that translates between the transported string value we obtain from the arguments in Deep linking
    /// and the object that the app holds.
    /// </summary>
    public record EngageCustomAppAction(CustomAppActionTarget CustomAppActionTarget,
        CustomAppActionCommand CustomAppActionAction,
        string UserId)
        : CustomAppAction(CustomAppActionTarget, CustomAppActionAction, UserId);
}
