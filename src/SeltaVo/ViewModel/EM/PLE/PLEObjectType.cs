namespace SeltaVo.ViewModel.EM.PLE
{
    /// <summary>
    /// The event objects whose layouts the page layout engine picks; PLEObjectTypeExtensions maps
    /// each to its object name.
    /// </summary>
    public enum PLEObjectType
    {
        EmEvent,
        EmAttendee,
        EmEventBudget,
        EmEventMaterial,
        EmEventSessionAttendee,
        EmEventSession,
        EmEventSpeaker,
        EmEventTeamMember,
        EmExpenseEstimate,
        ExpenseHeader,
        ExpenseLine
    }
}
