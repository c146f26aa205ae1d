namespace SeltaVo.View.Contract
{
    /// <summary>
    /// Layout button names VContractPartnerPage compares layout actions against (by ToString). The member names are the API names.
    /// </summary>
    public enum eButton
    {
        sign__v,
        edit__v,
        activate__v
    }
}
