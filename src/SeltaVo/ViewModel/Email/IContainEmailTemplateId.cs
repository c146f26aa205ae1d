namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// An email tab that shows one approved email template; the page and the mediator find the
    /// tab of a template by this id.
    /// </summary>
    public interface IContainEmailTemplateId
    {
        string EmailTemplateId { get; }
    }
}
