namespace SeltaVo.ViewModel.StakeholderNavigator {
    /// <summary>
    /// Record status that the stakeholder-navigator schemas turn into their API values
    /// (AccountOverviewLayoutSchema / TerritorySchema.FldStatusString).
    /// </summary>
    public enum Status {
        active,
        inactive
    }
}
