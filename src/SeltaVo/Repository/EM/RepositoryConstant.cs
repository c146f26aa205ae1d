namespace SeltaVo.Repository.EM
{
    /// <summary>
    /// Names the event material service (EMEventMaterialService) hands to the repositories: the
    /// event material object and the name that its validation rules are looked up under.
    /// </summary>
    public static class RepositoryConstant
    {
        public const string eventMaterialObject = "em_event_material__v";
        public const string EM = "EM";
    }
}
