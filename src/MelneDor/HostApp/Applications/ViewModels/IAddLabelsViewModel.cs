/*
 * Model for the add-labels dialog. It holds localized label strings, the new label text with its
 * enabled flag and button text, and the user's label items. It also exposes a cancel command and a
 * hook to call whenever the new label text changes.
 */
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;

namespace MelneDor.HostApp.Applications.ViewModels {
    public interface IAddLabelsViewModel {
        string Label_Cancel { get; }
        string Label_AddLabels { get; }
        string Label_Save { get; }
        string Label_NewLabel { get; }
        string Label_MyLabels { get; }
        string Label_LabelName { get; }

        string NewLabelValue { get; set; }
        ObservableCollection<VMClmLabelItem> MyLabels { get; set; }
        bool IsNewLabelButtonEnabled { get; set; }
        string AddNewLabelButtonText { get; }
        RelayCommand CancelCmd { get; }
        void NewLabelValueUpdated();
    }
}
