/*
 * Keeps a reference count and a flag in static fields, shared by every instance, and hands them to
 * ScopedStateBase through overridden properties; isSet reads the flag.
 */
using MelneDor.Common.Applications.Infrastructure;

namespace ClmPlayer.ViewModel
{
    public class SkipLastSlideUpdateLock : ScopedStateBase
    {
        private static int _refCount;
        private static bool _isSet;
        protected override int refCount { get => _refCount; set => _refCount = value; }
        protected override bool state { get => _isSet; set => _isSet = value; }
        public static bool isSet() => _isSet;
    }
}
