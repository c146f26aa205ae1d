namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// Objects and attachment fields whose files the email preview reads and writes.
    /// </summary>
    public static class AttachmentFields
    {
        public const string approved_document__v = "approved_document__v";
        public const string email_template_fragment_html_file__v = "email_template_fragment_html_file__v";
        public const string email_config_values_file__v = "email_config_values_file__v";
    }
}
