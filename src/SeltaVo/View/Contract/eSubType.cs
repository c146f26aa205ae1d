namespace SeltaVo.View.Contract
{
    /// <summary>
    /// Object names under which VContractPartnerPage hides the clone action (by ToString). The member names are the API names.
    /// </summary>
    public enum eSubType
    {
        call2__v,
        key_message__v
    }
}
