/*
 * Builds per-language ISI/PI footer pairs for a short link, using the message queries behind
 * IIsiPiDataBaseService. Init must be called first: it sets whether footers are enabled and
 * whether the boxed-warning PI footer is used. Until then, IsiPiMessages and
 * TryGetIsiPiMessagesByUserLanguageCode return null. Each read of IsiPiMessages queries the data
 * again and builds a new dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using MelneDor.Common.Applications.Models;

namespace MelneDor.Common.Applications.Services
{
    public class IsiPiFooter
    {
         public message__v ISI { get; set; }
         public message__v PI { get; set; }   
    }
    public class IsiPiDataService : IIsiPiDataService
    {

        private bool _isEnabled;
        private bool _isPiBoxedWarning;

        private IIsiPiDataBaseService _databaseService;

        public Dictionary<string, IsiPiFooter> IsiPiMessages
        {
            get
            {
                if (!_isEnabled)
                    return null;

                List<message__v> isiFooterTortenexMessage = DatabaseService.IsiFooterTortenexMessage;
                List<message__v> piFooterTortenexMessage = _isPiBoxedWarning
                    ? DatabaseService.PiBoxedWarningFooterTortenexMessage
                    : DatabaseService.PiFooterTortenexMessage;

                var retVal = new Dictionary<string, IsiPiFooter>();
                // Keys are the message_language__v values present in both lists, with nulls
                // skipped; for example, ISI {en, fr} and PI {en, de} yield only en. Intersect
                // yields distinct values, so Add never hits a duplicate key.
                foreach (string lang in isiFooterTortenexMessage.Select(x => x.message_language__v)
                    .Intersect(piFooterTortenexMessage.Select(x => x.message_language__v))
                    .Where(lang => lang != null))
                {
                    // Each key came from both lists, so neither FirstOrDefault here returns null.
                    retVal.Add(lang, new IsiPiFooter()
                    {
                        ISI = isiFooterTortenexMessage.FirstOrDefault(x => x.message_language__v == lang),
                        PI = piFooterTortenexMessage.FirstOrDefault(x => x.message_language__v == lang),
                    });
                }

                return retVal;
            }
        }

        public bool IsIsiPiFooterEnabled => _isEnabled;

        public IsiPiDataService()
        {
        }

        /// <summary>
        /// Resolved from the service locator on first use, because the constructor takes no
        /// dependencies.
        /// </summary>
        private IIsiPiDataBaseService DatabaseService
        {
            get
            {
                if (_databaseService == null)
                {
                        _databaseService = ServiceLocator.Current.GetInstance<IIsiPiDataBaseService>();
                }
                return _databaseService;
            }
        }

        public void Init(ShortLinkResult shortLink)
        {
            // A null short link leaves the flags from any earlier Init unchanged.
            if(shortLink == null) return;

            _isEnabled = shortLink.ISI != null && shortLink.PI != null;
            // The boxed-warning footer is used only when PI has an IsBoxedWarning value that is
            // true; a null value counts as false.
            _isPiBoxedWarning = shortLink.PI is {IsBoxedWarning: not null} pi && pi.IsBoxedWarning.Value;
        }

        public IsiPiFooter TryGetIsiPiMessagesByUserLanguageCode(string userLanguageCode)
        {
            // Returns null when footers are disabled or no pair has both messages matching the
            // user language code.
            return IsiPiMessages?.Values.FirstOrDefault(footer => footer.ISI.user_language_code__v == userLanguageCode &&
                                                                 footer.PI.user_language_code__v == userLanguageCode);
        }
    }
}
