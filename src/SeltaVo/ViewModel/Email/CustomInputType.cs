namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// The kinds of custom input an email template asks for.
    /// </summary>
    public enum CustomInputType
    {
        CustomText,
        CustomRichText,
        CustomPicklist
    }
}
