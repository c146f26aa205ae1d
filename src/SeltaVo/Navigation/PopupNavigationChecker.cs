/*
 * Reports true when any given popup hosts an OptInSignature or WalkInWelcome control as its child.
 * A null list returns false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using Microsoft.UI.Xaml.Controls.Primitives;
using SeltaVo.View;
using SeltaVo.View.Controls.Email;
using SeltaVo.View.EM.WalkIn;

namespace SeltaVo.Navigation
{
    public class PopupNavigationChecker : IPopupNavigationChecker
    {
        public bool IsSignaturePopupOpen(IReadOnlyList<Popup> popups)
        {
            if (popups != null && popups.Any(x => x.Child is OptInSignature || x.Child is WalkInWelcome))
            {
                return true;
            }
            return false;
        }
    }
}
