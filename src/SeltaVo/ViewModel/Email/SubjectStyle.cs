namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// How the subject line of an email template is edited.
    /// </summary>
    public enum SubjectStyle
    {
        Default,
        ReadOnlyText,
        EditableText,
        PickList,
        TokenInput,
        InPlacePlaceholders
    }
}
