namespace SeltaVo.ViewModel
{
    /// <summary>
    /// Keys of the parameters that open a contract (VMContract.InitInstance reads ContractId and
    /// LoadExistingContract) and the contract status field.
    /// </summary>
    public static class ContractConstants
    {
        public const string CONTRACT_ID_NAME = "ContractId";
        public const string LOAD_EXISTING_CONTRACT_PARAM = "LoadExistingContract";
        public const string CONTRACT_STATUS_FIELD = "contract_status__v";
    }
}
