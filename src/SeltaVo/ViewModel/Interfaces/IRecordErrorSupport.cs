using System.Collections.ObjectModel;

namespace SeltaVo.ViewModel.Interfaces
{
    /// <summary>
    /// A view model that keeps record-level error messages (shown by ValidationErrorInfoBar).
    /// </summary>
    public interface IRecordErrorSupport
    {
        ObservableCollection<string> RecordErrors { get; set; }
        void ClearRecordErrorCollection();
    }
}
