/*
 * Implements the public presentation service by forwarding every call to whatever
 * ICustomPresentationServiceInner the service locator resolves at call time. ClearCache is the
 * only method that adds a step of its own: after clearing the inner flags, it publishes
 * CustomPresentationCacheClearedEvent through the event aggregator.
 */
using System.Collections.Generic;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;
using CommonServiceLocator;

namespace MelneDor.Common.Applications.Services
{
    public class CustomPresentationServiceImpl : ICustomPresentationService, ICustomPresentationServiceInner
    {
        /// <summary>
        /// Resolved anew on each access rather than stored, so every call uses the current
        /// registration.
        /// </summary>
        private static ICustomPresentationServiceInner RealCPS => ServiceLocator.Current.GetInstance<ICustomPresentationServiceInner>();

        public void ClearCache()
        {
            RealCPS.ClearCache();

            // Published after the inner clear, so subscribers that re-read the flags get freshly
            // computed values.
            ServiceLocator.Current.GetInstance<Prism.Events.IEventAggregator>().GetEvent<CustomPresentationCacheClearedEvent>().Publish();
        }

        public bool IsAssemblePresentationsEnabled => RealCPS.IsAssemblePresentationsEnabled;

        public bool DeleteCustomPresentation(string id)
        {
            return RealCPS.DeleteCustomPresentation(id);
        }

        public bool DoesPresentationExist(string id)
        {
            return RealCPS.DoesPresentationExist(id);
        }

        public bool GetIsPresentationEditable(LogicalPresentation pres)
        {
            return RealCPS.GetIsPresentationEditable(pres);
        }

        public bool GetIsPresentationViewable(LogicalPresentation pres)
        {
            return RealCPS.GetIsPresentationViewable(pres);
        }

        public bool GetIsPresentationViewableInMyPresentations(LogicalPresentation pres)
        {
            return RealCPS.GetIsPresentationViewableInMyPresentations(pres);
        }

        public bool GetIsPresentationDeletable(LogicalPresentation pres)
        {
            return RealCPS.GetIsPresentationDeletable(pres);
        }

        public List<LogicalKeyMessage> GetKeyMessages(List<string> keyMessageIds)
        {
            return RealCPS.GetKeyMessages(keyMessageIds);
        }

        public LogicalPresentation GetPresentation(string id)
        {
            return RealCPS.GetPresentation(id);
        }

        public List<LogicalPresentation> GetPresentations()
        {
            return RealCPS.GetPresentations();
        }

        public int GetRecordCount()
        {
            return RealCPS.GetRecordCount();
        }

        public List<LogicalKeyMessage> GetSharedSourceKeyMessages()
        {
            return RealCPS.GetSharedSourceKeyMessages();
        }

        public bool IsCustomPresentationNameUnique(string presName)
        {
            return RealCPS.IsCustomPresentationNameUnique(presName);
        }

        /// <summary>
        /// The isNew argument is passed through unchanged.
        /// </summary>
        public bool SaveCustomPresentation(LogicalPresentation pres, bool onlyPresentation, bool isNew)
        {
            return RealCPS.SaveCustomPresentation(pres, onlyPresentation, isNew);
        }
    }
}
