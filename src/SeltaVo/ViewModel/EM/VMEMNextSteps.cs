/*
 * Decides whether an EM event gets a next-steps help panel and tracks whether that panel is open.
 * The constructor asks the page layout engine for help HTML for the event. It keeps that HTML, and
 * opens the panel, only when the HTML passes IsSomething(true) and the metadata checks in
 * IsFeatureEnabled succeed. ToggleNextSteps then flips the open state.
 */
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using SeltaVo.Localization;
using SeltaVo.Model.EM;
using SeltaVo.ViewModel.EM.PLE;
using CommonServiceLocator;

namespace SeltaVo.ViewModel.EM
{
    public class VMEMNextSteps : TortenexObservableObject
    {
        private bool _isNextStepsOpen;
        public string? HelpTextHtml;
        private IMetadataProvider _metadata = ServiceLocator.Current.GetInstance<IMetadataProvider>();
        private IPageLayoutEngine _ple = ServiceLocator.Current.GetInstance<IPageLayoutEngine>();

        public bool IsNextStepsOpen
        {
            get { return _isNextStepsOpen; }
            set
            {
                _isNextStepsOpen = value;
                RaisePropertyChanged(nameof(IsNextStepsOpen));
            }
        }

        /// <summary>
        /// Enabled exactly when the constructor stored help text; otherwise HelpTextHtml stays
        /// null.
        /// </summary>
        public bool IsNextStepsEnabled
            => HelpTextHtml != null;

        public VMEMNextSteps(MEMEvent emEvent, bool isNew)
        {
            var nextSteps = _ple.GetHelpTextHtml(emEvent, isNew);

            // When either check fails, HelpTextHtml stays null and the panel starts closed.
            if (nextSteps.IsSomething(true) && IsFeatureEnabled())
            {
                HelpTextHtml = nextSteps;
                IsNextStepsOpen = true;
            }
        }

        public void ToggleNextSteps()
        {
            IsNextStepsOpen = !IsNextStepsOpen;
        }

        private bool IsFeatureEnabled()
        {
            // Both checks must pass: help_text__v must be readable on em_event_layout__v, and
            // message__v must have a describe result.
            return _metadata.Verify(FieldPermission.CanRead, new string[] { "help_text__v" }, "em_event_layout__v")
                && _metadata.GetDescribeObjectResult("message__v") != null;
        }
    }
}
