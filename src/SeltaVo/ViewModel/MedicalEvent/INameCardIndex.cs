namespace SeltaVo.ViewModel.MedicalEvent
{
    /// <summary>
    /// An item of an alphabetic name list: IndexLetter is the letter it is filed under, and
    /// IsIndexCard marks the card that heads that letter's group.
    /// </summary>
    public interface INameCardIndex
    {
        bool IsIndexCard { get; set; }

        string IndexLetter { get; set; }
    }
}
