/*
 * Confirmation dialog view model where callers pass a title, a message and optional commands. The
 * constructors decide which of the yes, no and unlock buttons are visible from which commands were
 * given. ShowWarning builds the VWarning view around this instance and opens the popup. YesCommand
 * and NoCommand close the popup first and then run the caller's command. UnlockCommand passes the
 * view to the caller's unlock command and leaves the popup open. ShowWarning has to run before an
 * unlock so the view exists to be passed.
 */
using SeltaVo.View;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel
{
    public class ScrollableDialogBox : VMWarning
    {
        private RelayCommand _yesCommand = null;
        private RelayCommand _noCommand = null;
        private RelayCommand<object> _unlockCommand = null;

        private SeltaVo.View.VWarning _vWarning = null;

        public SeltaVo.View.VWarning VWarning
        {
            get { return _vWarning; }
            set
            {
                _vWarning = value;
            }
        }

        public ScrollableDialogBox(string title, string warningMessage)
            : this(title, warningMessage, null, null, string.Empty, string.Empty)
        {
            // The chained constructor hides the yes button because no command was given. This
            // turns it back on with a localized OK label, so the button only closes the popup; the
            // no button stays hidden.
            this.YesContent = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK");
            this.IsYesButtonVisible = true;            
        }


        public ScrollableDialogBox(string title, string warningMessage, RelayCommand yesCommand, RelayCommand noCommand)
            : this(title, warningMessage, yesCommand, noCommand, string.Empty, string.Empty)
        {
            // Replaces the empty labels from the chained constructor with localized OK and NO
            // texts. Visibility still follows whether each command is null.
            this.YesContent = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_OK, MessageCatalogConstants.MSG_CAT_COMMON, "OK");
            this.NoContent = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_COMMON_NO, MessageCatalogConstants.MSG_CAT_COMMON, "NO");            
        }

        public ScrollableDialogBox(string title, string warningMessage, RelayCommand yesCommand, RelayCommand noCommand, string yesButtonContent, string noButtonContent)
        {
            _yesCommand = yesCommand;
            _noCommand = noCommand;
                       
            this.WarningTitle = title;
            this.WarningMessage = warningMessage;
            this.YesContent = yesButtonContent;
            this.NoContent = noButtonContent;

            // A button is shown only when a command stands behind it. For example, with yesCommand
            // set and noCommand null, only the yes button shows.
            this.IsYesButtonVisible = _yesCommand != null;
            this.IsNoButtonVisible = _noCommand != null;
        }

        public ScrollableDialogBox(string title, string warningMessage, RelayCommand<object> unlockCommand, RelayCommand noCommand, string yesButtonContent, string noButtonContent, bool isPasswordRequired)
        {
            _unlockCommand = unlockCommand;
            _noCommand = noCommand;

            this.WarningTitle = title;
            this.WarningMessage = warningMessage;
            this.YesContent = yesButtonContent;
            this.NoContent = noButtonContent;
          
            this.IsYesButtonVisible = _yesCommand != null;
            this.IsNoButtonVisible = _noCommand != null;
            this.IsUnlockButtonVisible = _unlockCommand != null;
            this.IsPasswordRequired = isPasswordRequired;
            // The failed-password text is prepared when the dialog is built, because an unlock
            // does not close the popup.
            this.ErrorMessage = MessageManager.getMessageCatalogWithDefault("RETRY_PASSWORD_MESSAGE", MessageCatalogConstants.MSG_CAT_TABLET, "Please type your password again. Be sure to use the correct uppercase and lowercase letters.");
        }


        public void ShowWarning()
        {
            _vWarning = new SeltaVo.View.VWarning(this);

            this.IsPopupOpen = true;
        }

        public override RelayCommand NoCommand
        {
            get
            {
                // Each read builds a new command over NoAction, so the caller's command stays
                // wrapped and is never exposed directly.
                return new RelayCommand(NoAction);
            }
        }

        public override RelayCommand YesCommand
        {
            get
            {
                return new RelayCommand(YesAction);
            }
        }

        public RelayCommand<object> UnlockCommand
        {
            get
            {
                return new RelayCommand<object>(UnlockAction);
            }
        }


        /// YesCommand handler
        private void YesAction()
        {
            // The popup closes before the callback runs, so a callback that calls ShowWarning
            // again on this instance keeps its new popup open.
            this.IsPopupOpen = false;

            if (_yesCommand != null)
                _yesCommand.Execute(null);
        }

        /// NoCommand handler
        private void NoAction()
        {
            this.IsPopupOpen = false;

            if (_noCommand != null)
                _noCommand.Execute(null);
        }

        private void UnlockAction(object args)
        {
            // Passes the view created in ShowWarning, not the command argument, so the unlock
            // handler can reach the view. Before ShowWarning has run, the view is null.
            if (_unlockCommand != null)
                _unlockCommand.Execute(_vWarning);
        }

    }
}
