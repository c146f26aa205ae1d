using System.Reactive.Disposables;

namespace SeltaVo.View.Controls.ConsentCapture;

/// <summary>
/// The double opt-in details modal: the sent email and its follow-ups; Done closes it.
/// </summary>
public sealed partial class ViewDoubleOptinDetailsView : ViewDoubleOptinDetailsViewBase
{
    public ViewDoubleOptinDetailsView()
    {
        InitializeComponent();
    }

    protected override void Activated(CompositeDisposable disposable)
    {
        base.Activated(disposable);

        TitleText.Text = ViewModel!.Title;
        DetailsList.ItemsSource = ViewModel.Details;
        DoneButton.Content = ViewModel.DoneLabel;
        DoneButton.Command = ViewModel.PositiveCmd;
    }
}
