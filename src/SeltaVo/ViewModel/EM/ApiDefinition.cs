namespace SeltaVo.ViewModel.EM
{
    /// <summary>
    /// Vault object API names that the event management view models read and write.
    /// </summary>
    public static class ApiDefinition
    {
        public const string emEventObjectType = "em_event__v";
        public const string emEventMaterialObjectType = "em_event_material__v";
        public const string emCatalogObjectType = "em_catalog__v";
        public const string eventAttendeeObjectType = "event_attendee__v";
    }
}
