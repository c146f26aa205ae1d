/*
 * Backs the native suggestions page with a localized title, a page-load error title, a bindable
 * ErrorMessage and a back command. GobackCommand is created once on first read; when run, it
 * resolves the navigation service from the service locator and goes back one page.
 */
using SeltaVo.Localization;
using SeltaVo.ViewModel.MyInsights;
using System.Diagnostics.CodeAnalysis;
using CommonServiceLocator;
using SeltaVo.Service;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Repository;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.ViewModel.Contents;
using SeltaVo.Utils;
using SeltaVo.ViewModel.Interfaces;
using SeltaVo.Settings;
using SeltaVo.ViewModel.Cards;

namespace SeltaVo.ViewModel.Suggestions
{
    public class VMNativeXPageSuggestionsPage : TortenexObservableObject
    {
        public string Title => CommonMessageManager.SuggestionsMessage;

        public string ErrorTitle => XPagesMessageManager.PageLoadErrorTitleMessage;
        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                SetProperty(ref _errorMessage, value, "ErrorMessage");
            }
        }

        #region Command & Event

        private RelayCommand _gobackCommand;
        /// <summary>
        /// Cached after its first creation, so bindings always see the same command.
        /// </summary>
        public RelayCommand GobackCommand => _gobackCommand ?? (_gobackCommand = new RelayCommand(OnGobackCommand));

        private void OnGobackCommand()
        {
            var navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            navigationService.GoBack();
        }
        #endregion
    }
}
