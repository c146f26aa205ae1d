/*
 * Builds the filters view model with fakes and loads a single label, "Cardio", through the faked
 * label utilities. It then renames the label and checks that the save command raised
 * CanExecuteChanged and can now run.
 */
using MelneDor.Common.Applications.Utils;
using MelneDor.HostApp.Applications.ViewModels;
using Tortenex.CrmDesktop.Common.Interfaces.Services;
using Tortenex.CrmDesktop.Common.Utilities;
using Tortenex.CRMDesktop.Tests.SeltaVo;
using Xunit;

namespace Tortenex.CRMDesktop.Tests.HostApp
{
    /// <summary>
    /// The label editor's Save button (EditLabelControl, bound to SaveEditCommand): renaming a label tells the
    /// command that it can now run, so the button becomes enabled.
    /// </summary>
    public class EditLabelsSaveTests
    {
        [Fact]
        public void RenamingALabel_RaisesSaveEditCommandCanExecuteChanged()
        {
            DispatcherHelper.Initialize(true);
            var messages = Fake<IMessageService>.Create().Service;
            var labelUtils = Fake<ILabelUtils>.Create(
                ("GetAllPresentationLabels", _ => new[] { new ClmPresentationLabel("Cardio") })).Service;
            var vm = new MediaLibraryFiltersViewModel(messages, null, null, null, null, null, labelUtils, null, null, null);
            vm.SetPresentations(Array.Empty<IMediaLibraryClmPresentationViewModel>());
            // InitLabels takes the labels from GetAllPresentationLabels. Presentations are set to
            // an empty list first, so Labels holds only Cardio.
            vm.InitLabels();
            int raised = 0;
            vm.SaveEditCommand.CanExecuteChanged += (_, _) => raised++;
            // Before any edit the command cannot run, so the true result at the end comes from the
            // rename.
            Assert.False(vm.SaveEditCommand.CanExecute(null));

            vm.Labels.Single().EditName = "Cardiology";

            Assert.True(raised > 0);
            Assert.True(vm.SaveEditCommand.CanExecute(null));
        }
    }
}
