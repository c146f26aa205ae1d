/*
 * Caches the signed-in user's user__sys row from the main local database, along with that user's
 * language, and loads both on first access. One SemaphoreSlim serializes every read and every
 * reset of the cache. When a sync reports that it has finished, the cached user and language are
 * cleared, so the next access reads the table again. CleanUp removes the event subscription that
 * the constructor adds.
 */
using System;
using System.Linq;
using System.Threading;
using Metadata.SeltaVo.Metadata.VaultObject;
using Prism.Events;
using CommonServiceLocator;
using Tortenex.CrmDesktop.Common.Interfaces.Core;
using MelneDor.Common.Applications.Interfaces;
using MelneDor.Common.Wrappers;
using Tortenex.CrmDesktop.Common.Features;
using MelneDor.Common.Applications.Models;
using MelneDor.Common.Applications.Models.Events;

namespace MelneDor.Common.Applications.Services
{
    public class UserObjectService : IUserObjectService
    {
        private readonly SessionContextProvider _sessionContextProvider;
        private readonly IDataBaseService _dataBaseService;
        private readonly IEventAggregator _eventAggregator;
        private readonly ILogWrapper _logger;
        private IMetadataProvider _metadata;

        private readonly SemaphoreSlim _currentUserLock = new SemaphoreSlim(1, 1);
        private user__sys _currentUser = null;
        private string _currentUserLanguage = null;

        public UserObjectService()
        {
            _sessionContextProvider = ServiceLocator.Current.GetInstance<SessionContextProvider>();
            _dataBaseService = ServiceLocator.Current.GetInstance<IDataBaseService>();
            _eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            _logger = ServiceLocator.Current.GetInstance<ILogWrapper>();
            _metadata = ServiceLocator.Current.GetInstance<IMetadataProvider>();

            _eventAggregator.GetEvent<CommFuncIsSyncingChangedEvent>()?.Unsubscribe(OnSyncChanged);
            _eventAggregator.GetEvent<CommFuncIsSyncingChangedEvent>()?.Subscribe(OnSyncChanged);
        }

        public void CleanUp()
        {
            _eventAggregator?.GetEvent<CommFuncIsSyncingChangedEvent>()?.Unsubscribe(OnSyncChanged);
        }

        /// <summary>
        /// Runs the delegate while holding the lock, and the finally block releases it even if the
        /// delegate throws. The semaphore has a count of 1 and is not reentrant, so calling one of
        /// the public properties from inside the delegate would deadlock.
        /// </summary>
        private T WaitCurrentUserLock<T>(Func<T> action)
        {
            try
            {
                _currentUserLock.Wait();
                return action();
            }
            finally
            {
                _currentUserLock.Release();
            }
        }

        private void OnSyncChanged(bool hasStarted)
        {
            // Only the end of a sync (false) clears the cache; the start of a sync leaves it as it
            // is.
            if (!hasStarted)
            {
                WaitCurrentUserLock<object>(() =>
                {
                    _currentUser = null;
                    _currentUserLanguage = null;
                    return null;
                });
            }
        }

        // expects to be called within a lock
        private void EnsureCurrentUserLoaded()
        {
            try
            {
                // Queries only when nothing is cached and the table exists. If no row matches,
                // _currentUser stays null and the query runs again on the next access. Errors are
                // logged and also leave it null.
                if (_currentUser == null
                    && _dataBaseService.DoesTableExist(_dataBaseService.MainDbConn, nameof(user__sys)))
                {
                    // Doubles single quotes so the name fits inside the quoted SQL literal,
                    // turning O'Neil into O''Neil. COLLATE NOCASE makes the match ignore case.
                    var userName = _sessionContextProvider.AuthContext.RestApiParams.VaultUsername?.Replace("'", "''");
                    _currentUser = _dataBaseService
                        .Query<user__sys>(
                            _dataBaseService.MainDbConn,
                            $"SELECT * FROM {nameof(user__sys)} WHERE username__sys='{userName}' COLLATE NOCASE")
                        .FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
            }
        }

        public user__sys CurrentUser => WaitCurrentUserLock(() =>
        {
            EnsureCurrentUserLoaded();
            return _currentUser;
        });

        public string CurrentUserLanguage => WaitCurrentUserLock(() =>
        {
            string resultLanguage = _currentUserLanguage;
            if (resultLanguage == null)
            {
                // The empty string marks the language as already attempted, so a user who is not
                // found is not looked up again until a sync reset sets it back to null.
                resultLanguage = string.Empty; // only query cache once — even if the user wasn't found
                _currentUserLanguage = resultLanguage;
                EnsureCurrentUserLoaded();
                // If the lookup returns null, for example because the user's language code is
                // null, the cache goes back to null and the next call tries again.
                if (_currentUser != null) resultLanguage = _currentUserLanguage = GetLanguagePicklistValue(_currentUser.language_code__v); // ok if null returned (invalid language code?)
            }
            return resultLanguage;
        });

        public string CurrentUserLanguageCode => WaitCurrentUserLock(() =>
        {
            EnsureCurrentUserLoaded();
            return _currentUser?.language_code__v ?? string.Empty;
        });

        private string GetLanguagePicklistValue(string userLanguageCode) // expects to be called within a lock
        {
            var picklist = _metadata.GetPicklistEntries("message_template__v", "language__v");

            // Picks the first picklist name that starts with the code plus an underscore, ignoring
            // case, so "en" would match "en_US". If nothing matches, it returns the raw code.
            var languageCode = userLanguageCode + "_"; // language picklist always contains an underscore
            return picklist.FirstOrDefault(
                value => value.Name.StartsWith(languageCode, StringComparison.OrdinalIgnoreCase))?.Name ??
                   userLanguageCode;
        }
    }
}
