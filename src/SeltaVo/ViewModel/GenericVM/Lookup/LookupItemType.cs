namespace SeltaVo.ViewModel.GenericVM.Lookup
{
    /// <summary>
    /// How one column of a lookup row is shown: a plain field, a hyperlink, an image, an image
    /// with a hyperlink, or a field read through an id reference to another object.
    /// </summary>
    public enum LookupItemType
    {
        Field,
        HyperLink,
        Image,
        ComboImageHyperLink,
        IdRefFieldLookUp
    }
}
