/*
 * Shows the profiling templates visible to the user, sorted by name, and lets them open a
 * template's sheet or edit its comment. Navigation to the page loads localized texts and fills
 * ProfilingTemplates; the info-dialog path saves an edited comment and then rebuilds that same
 * list. HasAnyTemplates is derived from the list, so every rebuild must announce it through
 * PropertyChanged for bindings to update.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Tortenex.CrmDesktop.Common.Models.Core;
using SeltaVo.Localization;
using SeltaVo.Model.AccountProfiling;
using SeltaVo.Repository;
using SeltaVo.Service;
using SeltaVo.Settings;
using SeltaVo.Sync;
using SeltaVo.ViewModel.AccountProfiling;
using MelneDor.Common.Applications.Interfaces;
using Tortenex.CrmDesktop.Common.Interfaces.Services;

#pragma warning disable 1591

namespace SeltaVo.View.AccountProfiling
{
    public sealed partial class ProfilingTemplatePage : Page, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Computed on each read and raises no notification itself; RefreshProfilingTemplatesList
        /// raises it after rebuilding the list.
        /// </summary>
        public bool HasAnyTemplates => ProfilingTemplates.Any();

        /// <summary>
        /// Cleared and refilled in place rather than replaced, so anything bound to this instance
        /// keeps receiving the collection change events.
        /// </summary>
        public ObservableCollection<VMProfilingTemplate> ProfilingTemplates = new ObservableCollection<VMProfilingTemplate>();

        public ProfilingTemplatePage()
        {
            this.InitializeComponent();
        }

        public string AccountProfilingMessage { get; private set; }

        public string NoTemplatesMessage { get; private set; }

        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); }

        protected override async void OnNavigatedTo(NavigationEventArgs e)
        {
            IMessageService messageService = CommonServiceLocator.ServiceLocator.Current.GetInstance<IMessageService>();
            AccountProfilingMessage = messageService.GetMessageText("account_profiling__v", MessageCatalogConstants.MSG_CAT_CORE2, "Account Profiling");
            NoTemplatesMessage = messageService.GetMessageText("no_templates__v", MessageCatalogConstants.MSG_CAT_CORE2, "No profiling templates");

            RefreshProfilingTemplatesList();

            base.OnNavigatedTo(e);
        }

        private void RefreshProfilingTemplatesList()
        {
            ProfilingTemplates.Clear();
            // Only templates with IsVisibleToUser set are kept, ordered by Name, and each is
            // wrapped in a new VMProfilingTemplate.
            foreach(MProfilingTemplate template in CommonServiceLocator.ServiceLocator.Current.GetInstance<RepoAccountProfiling>().GetAllProfilingTemplates().Where(pt => pt.IsVisibleToUser).OrderBy(pt => pt.Name))
            {
                ProfilingTemplates.Add(new VMProfilingTemplate(template));
            }

            // Needed because HasAnyTemplates has no setter to raise the change; without it an
            // empty-state view bound to it would not update after a refresh.
            OnPropertyChanged(nameof(HasAnyTemplates));
        }

        private void OnTemplateButtonClick(object sender, RoutedEventArgs e)
        {
            // The template comes from the DataContext of the control that originated the click; if
            // that is not a VMProfilingTemplate, null is passed as the navigation parameter.
            CommonServiceLocator.ServiceLocator.Current.GetInstance<INavigationService>()
                .Navigate(typeof(ProfilingSheetPage), (e.OriginalSource as Control)?.DataContext as VMProfilingTemplate);
        }

        private async void OnInfoButtonClick(object sender, RoutedEventArgs e)
        {
            // Reads the sender's DataContext and stops without a dialog when it is not a template.
            VMProfilingTemplate template = (sender as FrameworkElement)?.DataContext as VMProfilingTemplate;
            if (template == null) { return; }

            // The existing or newly created sheet supplies the comment the pane starts with, and
            // the same sheet object receives the edit.
            MProfilingSheet profilingSheet = template.GetOrCreateProfilingSheet();
            ProfilingInfoPane infoPane = new ProfilingInfoPane { Template = template, Comment = profilingSheet.comment__v };

            UserPromptInfo dialogInfo = new UserPromptInfo(string.Empty, string.Empty, CommonMessageManager.CancelMessage, CommonMessageManager.SaveMessage) { CustomContent = infoPane };
            ContentDialogResult result = await CommonServiceLocator.ServiceLocator.Current.GetInstance<IDialogService>().ShowDialogAsync(dialogInfo, XamlRoot);
            // Only the primary result saves, and only when the comment text differs, so an
            // unchanged comment causes no save and no auto send.
            if (result == ContentDialogResult.Primary)
            {
                if (profilingSheet.comment__v != infoPane.Comment)
                {
                    profilingSheet.comment__v = infoPane.Comment;
                    CommonServiceLocator.ServiceLocator.Current.GetInstance<RepoAccountProfiling>().SaveProfilingSheet(profilingSheet, 0);
                    RealTimeSyncUtils.TriggerAutoSend();
                }
            }

            // Runs whatever the dialog result was, rebuilding every view model from the
            // repository.
            RefreshProfilingTemplatesList();
        }
    }
}
