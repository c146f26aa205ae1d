namespace SeltaVo.ViewModel.GenericVM
{
    /// <summary>
    /// Marks the field wrappers of the generic object views (VMGenericFldBase and its kinds).
    /// </summary>
    public interface IGenericField
    {
    }
}
