/*
 * Base for parameter sets that tracks their parsing status. Overlay is the shared entry point: it
 * refuses a null source or one whose status is not Success (logging the reason), lets the subclass
 * copy values in OverlayInner, then marks itself Success and calls the subclass's PublishEvent.
 * CreateEmpty and CreateInvalid give fresh instances in the Pending and Fail states.
 */
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Features;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using Tortenex.CrmDesktop.Common.Models;
using MelneDor.Common.Wrappers;


namespace MelneDor.Common.Parameters
{
    public abstract class ParametersBase : NotifyBase, IParameters
    {
        public ParametersBase()
        {
            // An instance stays Pending until a factory sets its status or an overlay succeeds.
            ParsingStatus = HostAppExecutionParamsParsingStatus.Pending;
        }

        protected abstract void PublishEvent();

        public HostAppExecutionParamsParsingStatus ParsingStatus { get; protected set; }

        public void Overlay(IParameters newParams, bool deepOverlay = false)
        {
            if (newParams == null)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error("newParams is NULL", true);
                return;
            }

            // Pending sources (from CreateEmpty) and Fail sources are refused, so an empty context
            // can't wipe a filled one through Overlay.
            if (newParams.ParsingStatus != HostAppExecutionParamsParsingStatus.Success)
            {
                ServiceLocator.Current.GetInstance<ILogWrapper>().Error($"newParams.ParsingStatus is {newParams.ParsingStatus}", true);
                return;
            }

            OverlayInner(newParams, deepOverlay);

            // Set after OverlayInner returns, even when the subclass skipped copying because of a
            // type mismatch.
            ParsingStatus = HostAppExecutionParamsParsingStatus.Success;
            PublishEvent();
        }

        protected abstract void OverlayInner(IParameters newParams, bool deepOverlay);

        /// <summary>
        /// ParsingStatus has a protected setter, so these factories are how code outside the
        /// hierarchy gets a Pending or Fail instance.
        /// </summary>
        public static T CreateEmpty<T>() where T : ParametersBase, new()
        {
            return new T
            {
                ParsingStatus = HostAppExecutionParamsParsingStatus.Pending
            };
        }

        public static T CreateInvalid<T>() where T : ParametersBase, new()
        {
            return new T
            {
                ParsingStatus = HostAppExecutionParamsParsingStatus.Fail
            };
        }
    }
}
