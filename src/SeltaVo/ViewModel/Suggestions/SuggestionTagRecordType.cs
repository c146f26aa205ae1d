namespace SeltaVo.ViewModel.Suggestions {
    /// <summary>
    /// The object type a suggestion tag points to (object_type__v of the tag); any other object
    /// type is Custom.
    /// </summary>
    public enum SuggestionTagRecordType {
        Product,
        Driver,
        EmailFragement,
        Custom
    }
}
