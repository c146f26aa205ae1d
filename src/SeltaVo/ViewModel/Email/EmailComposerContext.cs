namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// Why the email composer is open: a new email, a saved one being edited, or a saved one being viewed.
    /// </summary>
    public enum EmailComposerContext
    {
        CreateNew,
        EditSaved,
        ViewSaved
    }
}
