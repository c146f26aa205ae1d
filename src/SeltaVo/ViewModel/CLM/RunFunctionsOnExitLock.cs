/*
 * Reference-counted scope flag: each new instance increments a count and each Dispose decrements
 * it, so the flag turns true when the first scope opens and false only when the last open scope is
 * disposed, letting nested using blocks share one flag.
 */
using System;

namespace SeltaVo.ViewModel.CLM
{
    public abstract class ScopedStateBase : IDisposable
    {
        protected abstract int refCount { get; set; }
        protected abstract bool state { get; set; }

        public ScopedStateBase()
        {
            refCount += 1;
            if (refCount == 1)
            {
                state = true;
            }
        }

        public void Dispose()
        {
            refCount -= 1;
            if (refCount == 0)
            {
                state = false;
            }
        }
    }

    public class RunFunctionsOnExitLock : ScopedStateBase
    {
        /// <summary>
        /// Static, so all instances share one count and one flag.
        /// </summary>
        private static int _refCount;
        private static bool _isSet;
        protected override int refCount
        {
            get => _refCount;
            set => _refCount = value;
        }
        protected override bool state
        {
            get => _isSet;
            set => _isSet = value;
        }

        public static bool isSet()
        {
            return _isSet;
        }
    }
}
