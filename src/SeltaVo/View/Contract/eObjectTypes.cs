namespace SeltaVo.View.Contract
{
    /// <summary>
    /// Object names VContractPartnerPage compares a record's object against (by ToString). The member names are the API names.
    /// </summary>
    public enum eObjectTypes
    {
        contract_line__v
    }
}
