namespace SeltaVo.ViewModel.Network
{
    /// <summary>
    /// The kinds of account a network search looks for: organisations (HCO) or professionals (HCP).
    /// </summary>
    public enum NetworkAccountType
    {
        HCO,
        HCP
    }
}
