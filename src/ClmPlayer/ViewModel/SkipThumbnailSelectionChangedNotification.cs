/*
 * Keeps a reference count and a flag in static fields, hands them to the base class through the
 * overridden properties, and lets callers read the flag without an instance.
 */
using Tortenex.VMobile.ValroNor.ViewModels;

namespace ClmPlayer.ViewModel
{
    public class SkipThumbnailSelectionChangedNotification : MelneDor.Common.Applications.Infrastructure.ScopedStateBase
    {
        /// <summary>
        /// Static, so every instance of this class shares one count and one flag.
        /// </summary>
        private static int _refCount = 0;
        private static bool _isSet = false;

        protected override int refCount
        {
            get
            {
                return _refCount;
            }

            set
            {
                _refCount = value;
            }
        }

        protected override bool state
        {
            get
            {
                return _isSet;
            }

            set
            {
                _isSet = value;
            }
        }

        /// <summary>
        /// Returns whatever was last written through the state setter.
        /// </summary>
        public static bool isSet()
        {
            return _isSet;
        }
    }
}
