using CommunityToolkit.Mvvm.Input;
using CommonServiceLocator;
using System.Windows.Input;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.ViewModels.Core;
using SeltaVo.Settings;

namespace SeltaVo.ViewModel
{
    /// <summary>
    /// This class wraps provided ViewModel into ModalVM to be shown in a modal dialog.
    /// </summary>
    public class ObjectModalVM : ModalVM
    {
        /// <summary>
        /// Only a view model whose IsSaveEnabled is true gets a primary command; otherwise
        /// PrimaryCmd stays null and the dialog shows no working save button.
        /// </summary>
        public ObjectModalVM(VMBase objectVm, string pageType = null)
        {
            ObjectVM = objectVm;

            PageType = pageType;
            
            // accept commands from ObjectVm
            if (objectVm.IsSaveEnabled)
            {
                var saveCmd = new RelayCommand(Save, CanSave);
                PrimaryCmd = saveCmd;
                ICommand innerSaveCmd = objectVm.SaveCmdVM?.Command;
                if (innerSaveCmd != null)
                    innerSaveCmd.CanExecuteChanged += (s, e) => saveCmd.NotifyCanExecuteChanged();
            }
            // Cancel is taken straight from the wrapped view model, so cancelling runs that
            // model's own cancel logic.
            SecondaryCmd = ObjectVM.Commandcancel__v;

            IMessageService messageService = ServiceLocator.Current.GetInstance<IMessageService>();
            PrimaryButtonText = messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_SAVE, MessageCatalogConstants.MSG_CAT_COMMON, "Save");
            SecondaryButtonText = messageService.GetMessageText(MessageCatalogConstants.MSG_COMMON_CANCEL, MessageCatalogConstants.MSG_CAT_COMMON, "Cancel");
        }

        /// <summary>
        /// We need this to be able to get complete ViewModel.
        /// </summary>
        public VMBase ObjectVM { get; }

        /// <summary>
        /// This type will be used to customize UI for specific sections.
        /// </summary>
        public string PageType { get; }

        #region Bindings

        /// <summary>
        /// These hide the base members with new, so a binding to ObjectModalVM sees these values
        /// while code typed as ModalVM still sees the base ones.
        /// </summary>
        public new ICommand PrimaryCmd { get; set; }
        public new ICommand SecondaryCmd { get; set; }

        public string PrimaryButtonText { get; set; }

        public string SecondaryButtonText { get; set; }

        #endregion

        #region Commands
        /// <summary>
        /// A missing save command model or command counts as not savable, so the button stays
        /// disabled.
        /// </summary>
        private bool CanSave()
        {
            return (ObjectVM.SaveCmdVM?.Command as ICommand)?.CanExecute(null) ?? false;
        }

        private void Save()
        {
            (ObjectVM.SaveCmdVM?.Command as ICommand)?.Execute(null);
        }

        #endregion
    }
}
