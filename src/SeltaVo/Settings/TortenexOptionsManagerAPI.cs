/*
 * Exposes the static TortenexOptions reads and writes as instance methods, each passing its
 * arguments through unchanged. The static Instance is resolved once, lazily: an instance given to
 * SetInstance before the first Instance access is used, otherwise the service locator supplies
 * one.
 */
using System;
using SQLite;
using SeltaVo.Service;
using CommonServiceLocator;
using SeltaVo.Settings;

namespace SeltaVo.Settings
{
    /// <summary>
    /// Interface wrapper over TortenexOptions so callers can depend on ITortenexOptionsManagerAPI
    /// instead of the static class.
    /// </summary>
    public class TortenexOptionsManagerAPI : ITortenexOptionsManagerAPI
    {
        private static ITortenexOptionsManagerAPI _externalTortenexOptionsManager;
        /// <summary>
        /// Lazy runs the factory only on the first read of Instance and keeps that result, so a
        /// SetInstance call after that point no longer changes what Instance returns.
        /// </summary>
        private static readonly Lazy<ITortenexOptionsManagerAPI> lazy =
            new Lazy<ITortenexOptionsManagerAPI>(() => _externalTortenexOptionsManager 
                                                       ?? ServiceLocator.Current.GetInstance<ITortenexOptionsManagerAPI>());

        public static ITortenexOptionsManagerAPI Instance => lazy.Value;

        /// <summary>
        /// Takes effect only if called before Instance is first read.
        /// </summary>
        public static void SetInstance(ITortenexOptionsManagerAPI tortenexOptionsManager)
        {
            _externalTortenexOptionsManager = tortenexOptionsManager;
        }

        public string GetVodOption(string optionKey)
        {
            return TortenexOptions.getVodOption(optionKey);
        }

        public string  GetVodOption(string optionKey, SQLiteConnection conn)
        {
            return TortenexOptions.getVodOption(optionKey, conn);
        }

        public void UpdateVodOption(string optionKey, string optionValue)
        {
            TortenexOptions.updateVodOption(optionKey, optionValue);
        }

        public void UpdateVodOption(string optionKey, string optionValue, SQLiteConnection conn)
        {
            TortenexOptions.updateVodOption(optionKey, optionValue, conn);
        }
    }
}
