/*
 * Window view model that wraps one remote CLM player view model: window activation resumes slide
 * viewing, deactivation pauses it, the icon loads lazily, and CleanUp releases the player.
 */
#region

using System.Runtime.Versioning;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.Input;

#endregion

namespace ClmPlayer.ViewModel;

public class VMRemoteClmPlayerMainWindow(VMRemoteClmPlayer vmClmPlayer) : VMBase
{
  #region Public

  #region Properties

  public VMRemoteClmPlayer VMClmPlayer {
    get { return _vMClmPlayer; }
  }

  public ImageSource Icon {
    get {
      if (_icon == null) {
        // Built on the first read and cached; after CleanUp clears it, the next read loads it
        // again.
        _icon = new ImageSourceConverter()
                  .ConvertFromString(
                    "ms-appx:///CRMDesktopResources/ClmPlayer/Assets/Application.ico") as
          ImageSource;
      }
      return _icon;
    }
  }

  #endregion Properties

  #region Constructor

  #endregion Constructor

  #region Commands

  public ICommand ActivatedCommand {
    // Each read of the property returns a new RelayCommand.
    get { return new RelayCommand(OnActivated); }
  }

  public ICommand DeactivatedCommand {
    get { return new RelayCommand(OnDeactivated); }
  }

  #endregion Commands

  #region CleanUp

  #endregion CleanUp

  #region Events

  #endregion Events

  #endregion Public

  #region Internal

  private VMRemoteClmPlayer _vMClmPlayer = vmClmPlayer;
  private ImageSource? _icon;

  #endregion Internal

  #region Private

  private void OnActivated() {
    if (_vMClmPlayer == null) {
      return;
    }

    _vMClmPlayer.ResumeViewingSlide();
  }

  private void OnDeactivated() {
    if (_vMClmPlayer == null) {
      return;
    }

    _vMClmPlayer.PauseViewingSlide();
  }

  public void CleanUp() {
    if (_vMClmPlayer != null) {
      _vMClmPlayer.CleanUp();
      // Once the player is null, the activation handlers do nothing, VMClmPlayer returns null, and
      // a second CleanUp skips the player.
      _vMClmPlayer = null;
    }
    _icon = null;
  }

  #endregion Private
}
