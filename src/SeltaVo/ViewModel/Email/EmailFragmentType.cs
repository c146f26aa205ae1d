namespace SeltaVo.ViewModel.Email
{
    /// <summary>
    /// The kind of content an email fragment holds.
    /// </summary>
    public enum EmailFragmentType
    {
        ApprovedDocument,
        ClmPresentation
    }
}
