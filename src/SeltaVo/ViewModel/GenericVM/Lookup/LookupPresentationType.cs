namespace SeltaVo.ViewModel.GenericVM.Lookup
{
    /// <summary>
    /// How a lookup column shows its value (LookupTypeTemplateSelector picks the template by it).
    /// </summary>
    public enum LookupPresentationType
    {
        Text,
        Hyperlink,
        Image,
        CheckBox,
        YesNoCheckBox
    }
}
