namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// The lists the email page's selector bar switches between.
    /// </summary>
    public enum EmailSelectorBarMode
    {
        Sent,
        Scheduled,
        Drafts
    }
}
