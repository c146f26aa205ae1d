/*
 * A button that spins its icon while a sync of its own SyncCommand type runs. On load it gives the
 * first FontIcon inside it a plane projection and a rotation helper, subscribes to auto-sync
 * status changes and applies the current state at once; on unload it unsubscribes. Each status
 * change starts or stops rotation from the global syncing flag and the sync window's current sync
 * type.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Tortenex.CrmDesktop.Views.Features;
using SeltaVo.Sync;
using SeltaVo.View.Utility;
using SeltaVo.ViewModel;


namespace SeltaVo.View.SettingsPane;

public sealed partial class SyncButtonControl : Button
{
	/// <summary>
	/// Defaults to Incremental, so a button with no command set reacts only to incremental syncs.
	/// </summary>
	public static readonly DependencyProperty SyncCommandProperty = DependencyProperty.Register("SyncCommand", typeof(SyncCommand), typeof(SyncButtonControl), new PropertyMetadata(SyncCommand.Incremental));

	private RotateAnimationHelper _rotateAnimationHelper;

	public SyncCommand SyncCommand
	{
		get
		{
			return (SyncCommand)GetValue(SyncCommandProperty);
		}
		set
		{
			SetValue(SyncCommandProperty, value);
		}
	}

	public SyncButtonControl()
	{
		InitializeComponent();
	}

	private void AutoSyncStatusManager_Instance_StatusChanged(object sender, AutoSyncStatusChangedEventArgs e)
	{
		// With no FontIcon there is no helper, and status changes are ignored.
		if (_rotateAnimationHelper != null)
		{
			if (CommFunc.IsSyncing && VMSyncWindow.Instance.SyncType == SyncCommand)
			{
				_rotateAnimationHelper.BeginRotate();
			}
			else
			{
				_rotateAnimationHelper.StopRotate();
			}
		}
	}

	private void Button_Loaded(object sender, RoutedEventArgs e)
	{
		FontIcon firstDescendantOfType = this.GetFirstDescendantOfType<FontIcon>();
		if (firstDescendantOfType != null)
		{
			PlaneProjection planeProjection = new PlaneProjection();
			firstDescendantOfType.Projection = planeProjection;
			_rotateAnimationHelper = new RotateAnimationHelper(firstDescendantOfType);
		}
		AutoSyncStatusManager.Instance.StatusChanged += AutoSyncStatusManager_Instance_StatusChanged;
		// The handler does not read the event args, so calling it with null shows a sync already
		// running when the button loads.
		AutoSyncStatusManager_Instance_StatusChanged(this, null);
	}

	private void Button_Unloaded(object sender, RoutedEventArgs e)
	{
		AutoSyncStatusManager.Instance.StatusChanged -= AutoSyncStatusManager_Instance_StatusChanged;
	}
}
