/*
 * View model for the suggestions page shown as an X-page. The constructor selects the Suggestions
 * JavaScript entry point on the base page, and Title supplies the localized suggestions heading.
 * GobackCommand returns to the previous page through the navigation service. The sunrise bar view
 * model is created on first access and reused after that.
 */
using Metadata.SeltaVo.Metadata.VaultObject;
using SeltaVo.Localization;
using SeltaVo.Model;
using SeltaVo.Repository;
using SeltaVo.Utils;
using SeltaVo.ViewModel.MyInsights;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Service;
using CommonServiceLocator;


namespace SeltaVo.ViewModel.Suggestions
{
    public class VMCustomXPageSuggestionsPage : VMXPageBasicPage
    {
        public VMCustomXPageSuggestionsPage()
        {
            XPageEntryPoint = Utils.JavaScriptHandler.EntryPoints.Suggestions;
        }
        public override string Title => CommonMessageManager.SuggestionsMessage;

        private VMSuggestionsSunrisebar _suggestionsSunrisebar;
        public VMSuggestionsSunrisebar SuggestionsSunrisebar => _suggestionsSunrisebar ?? (_suggestionsSunrisebar = new VMSuggestionsSunrisebar());

        #region Command & Event

        private RelayCommand _gobackCommand;
        public RelayCommand GobackCommand => _gobackCommand ?? (_gobackCommand = new RelayCommand(OnGobackCommand));

        private void OnGobackCommand()
        {
            var navigationService = ServiceLocator.Current.GetInstance<INavigationService>();
            navigationService.GoBack();
        }
        #endregion
    }
}
