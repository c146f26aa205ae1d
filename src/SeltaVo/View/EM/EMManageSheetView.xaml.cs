/*
 * A sheet view for the EM view model that shows a create presenter for a new record when the add
 * button is clicked, choosing the presenter by the view model's ObjectName and keeping a saving
 * overlay bound to the same data context.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Localization;
using SeltaVo.ViewModel.EM;

namespace SeltaVo.View.EM;

public partial class EMManageSheetView : UserControl
{
    /// <summary>
    /// Registered as a dependency property so XAML can set or bind the filter element; it defaults
    /// to null.
    /// </summary>
    public static readonly DependencyProperty FilterContentProperty = DependencyProperty.Register(
        nameof(FilterContent),
        typeof(FrameworkElement),
        typeof(EMManageSheetView),
        new PropertyMetadata(default(FrameworkElement)));

    public FrameworkElement FilterContent
    {
        get => (FrameworkElement)GetValue(FilterContentProperty);
        set => SetValue(FilterContentProperty, value);
    }

    /// <summary>
    /// A DataContext of any other type makes this cast throw; a null DataContext yields null.
    /// </summary>
    public VMEMManageSheet ViewModel => (VMEMManageSheet)base.DataContext;

    /// <summary>
    /// Resolved once per view instance, during field initialization before the constructor runs.
    /// </summary>
    private readonly IEMManageSheetPresenterFactory _presenterFactory =
        CommonServiceLocator.ServiceLocator.Current.GetInstance<IEMManageSheetPresenterFactory>();

    private readonly EMSavingOverlay _savingOverlay = new();

    public EMManageSheetView()
    {
        InitializeComponent();
        // Keeps the overlay's DataContext in step with each change to the view's own.
        DataContextChanged += (_, args) => _savingOverlay.DataContext = args.NewValue;
    }

    private void AddButton_Click(object sender, RoutedEventArgs e)
    {
        var newRecord = ViewModel.BeginCreate();
        // A null result from BeginCreate means no presenter is shown.
        if (newRecord != null)
        {
            _presenterFactory.Create(ViewModel.ObjectName).ShowCreate(newRecord, sender);
        }
    }
}
