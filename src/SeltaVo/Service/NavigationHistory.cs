/*
 * Keeps a stack of page states for back navigation, and on each Push decides whether the new state
 * replaces the top entry, goes on top of it, or is dropped. Detail and CLM slide detail entries
 * stay in the stack beneath later pages, while any other top entry is replaced by the next state
 * that gets stored. Pages in Exclude, CLM pages in single-window layout and duplicates of the top
 * entry are never stored, but Push still records them as the current state. Pop also unwinds the
 * attached XAML Frame, so frame must be assigned before it is used; the Raw variants skip every
 * rule. GetNavigationHistory and the GetCurrent methods read the stack for page names and the top
 * page's type and id.
 */
using System;
using System.Collections.Generic;
using Tortenex.CrmDesktop.Universal.Interfaces;
using SeltaVo.Metadata;
using SeltaVo.View;
using SeltaVo.View.AccountDetail;
using SeltaVo.View.AccountPlan;
using SeltaVo.View.Align;
using SeltaVo.View.AOC;
using SeltaVo.View.Call;
using SeltaVo.View.CoachReporting;
using SeltaVo.View.ConsentCapture;
using SeltaVo.View.EM;
using SeltaVo.View.Email;
using SeltaVo.View.HomePage;
using SeltaVo.View.Suggestions;
using SeltaVo.View.MCCP;
using SeltaVo.View.MedicalEvent;
using SeltaVo.View.MedicalInqFF;
using SeltaVo.View.MedicalInquiry;
using SeltaVo.View.MedicalInsights;
using SeltaVo.View.MyInsights;
using SeltaVo.View.MySample;
using SeltaVo.View.MySchedule;
using SeltaVo.View.OrderManagement;
using SeltaVo.View.SettingsPane;
using SeltaVo.View.Surveys;
using SeltaVo.ViewModel.Account;
using SeltaVo.ViewModel.Account.KOLProfile;
using SeltaVo.ViewModel.Account.Overview;
using SeltaVo.ViewModel.ConsentCapture;
using SeltaVo.ViewModel.EM;
using SeltaVo.ViewModel.HomePage;
using SeltaVo.ViewModel.MCCP;
using SeltaVo.ViewModel.OrderManagement;
using SeltaVo.ViewModel.RelatedAccounts;
using Tortenex.CrmDesktop.Views.Interfaces;

namespace SeltaVo.Service;

public class NavigationHistory
{
    /// <summary>
    /// Limits only how many older entries GetNavigationHistory reports; this class does not trim
    /// the stack itself.
    /// </summary>
    private const int NavigationHistoryLength = 10;

    /// <summary>
    /// The most recent stored state is on top; excluded and duplicate states never get here through
    /// Push.
    /// </summary>
    protected Stack<TortenexNavigationState> _history;
    /// <summary>
    /// Must be set before Pop is called, because Pop walks this frame's back stack.
    /// </summary>
    internal Microsoft.UI.Xaml.Controls.Frame frame;

    /// <summary>
    /// Page types that ShouldExclude keeps out of the stack, although Push still makes them the
    /// current state.
    /// </summary>
    internal static List<Type> Exclude = new List<Type>
    {
        typeof(PageLogin),
        typeof(SignaturePage),
        typeof(MISignaturePage),
        typeof(VConsentCapture),
        typeof(SurveyTargetExecutionPage),
        typeof(OrderSignaturePage),
        typeof(MedicalEventSignInPage),
        typeof(MainPage),
        typeof(DeliverySplitPage),
        typeof(AOCSignaturePage),
        typeof(EmailOptinSignaturePage),
        typeof(Errors),
        typeof(OptionsPage)
    };

    /// <summary>
    /// The last state given to Push or PushRaw, even when it was not stored. Clear does not reset
    /// it, only FlushCurrentState does, and Push's early return for call pages leaves it unchanged.
    /// </summary>
    private TortenexNavigationState _currentState;

    public NavigationHistory()
    {
        _history = new Stack<TortenexNavigationState>();
    }

    public int Count
    { 
        get { return _history.Count; }
    }

    public TortenexNavigationState Peek()
    {
        // Returns null instead of throwing when the stack is empty.
        return _history.Count > 0 ? _history.Peek() : null;
    }

    /// <summary>
    /// Calls GoBack until the frame reports it cannot go back, which empties the frame's own back
    /// stack. It then removes the top state and empties its CLM detail list. Stack.Pop throws on an
    /// empty stack, so callers need to check Count first.
    /// </summary>
    public virtual TortenexNavigationState Pop()
    {
        while (this.frame.CanGoBack)
        {
            this.frame.GoBack();
        }

        TortenexNavigationState state = _history.Pop();
        if (state.CLMDetailInfo != null)
        {
            state.CLMDetailInfo.Clear();
        }
        return state;
    }

    /// <summary>
    /// Removes the top state without touching the frame or CLMDetailInfo.
    /// </summary>
    public TortenexNavigationState PopRaw()
    {
        return _history.Pop();
    }

    public TortenexNavigationState Current()
    {
        return _currentState;
    }

    public void FlushCurrentState()
    {
        _currentState = null;
    }

    public void Push(TortenexNavigationState navState)
    {
        if (_history.Count > 0)
        {
            TortenexNavigationState previousState = _history.Peek();
            // While a call page is on top, only a Detail state with a ModelId can be added.
            // Anything else is ignored entirely, and the current state is not updated either.
            if ((previousState.State == eObjectState.Call2 || previousState.State == eObjectState.CallKeyMessage ||
                 previousState.State == eObjectState.MatrixCall2) && (navState.State != eObjectState.Detail || navState.ModelId == null)) return;
            // A top entry that is neither Detail nor CLMSlideDetail is replaced by the incoming
            // state. Example: with [Detail A, list page B], pushing list page C pops B and leaves
            // [A, C].
            if (!previousState.State.Equals(eObjectState.Detail) && !previousState.State.Equals(eObjectState.CLMSlideDetail) && !shouldExclude(navState))
            {
                _history.Pop();
            }
        }

        // This runs again after the possible pop, so the duplicate test now compares against the
        // entry that was beneath the replaced one.
        if (!shouldExclude(navState))
        {
            _history.Push(navState);
        }
        // This is set even for excluded states, so Current can name a page that is not in the
        // stack.
        _currentState = navState;

    }

    /// <summary>
    /// Skips the replacement, exclusion and duplicate rules.
    /// </summary>
    public void PushRaw(TortenexNavigationState navState)
    {
        _history.Push(navState);
        _currentState = navState;
    }

    public void Clear()
    {
        // Leaves _currentState as it was.
        _history.Clear();
    }

    public TortenexNavigationState[] ToArray()
    {
        // Top entry first, because Stack.ToArray returns items in pop order.
        return _history.ToArray();
    }

    /// <summary>
    /// A state is excluded either for its page type or because it duplicates the current top entry.
    /// </summary>
    protected virtual bool shouldExclude(TortenexNavigationState state)
    {
        var exclude = ShouldExclude(state.PageType);

        if (_history.Count > 0)
        {
            var previousState = _history.Peek();
            exclude = exclude || isDuplicateState(previousState, state);
        }
        return exclude;
    }

    public static bool ShouldExclude(Type pageType)
    {
        return Exclude.Contains(pageType) || ShouldExcludeClmPage(pageType);
    }

    public static bool ShouldExcludeClmPage(Type pageType)
    {
        // CLM player and media library pages are excluded only while the single-window layout is
        // active.
        return IClmWindowingLayout.IsSingleWindow && IsClmPageType(pageType);
    }

    public static bool IsClmPageType(Type pageType)
    {
        // A null type is treated as not a CLM page.
        return pageType != null && (
            typeof(IMediaLibraryPlaceholderPage).IsAssignableFrom(pageType) ||
            typeof(IClmPlayerContainerPage).IsAssignableFrom(pageType)
        );
    }
    
    protected virtual bool isDuplicateState(TortenexNavigationState one, TortenexNavigationState two)
    {
        // When neither state has an id, MyInsightsCustomReports entries match only on equal state
        // and equal OrderReport titles; any other pair matches on page type alone.
        if (one.ModelId == null && two.ModelId == null)
        {
            if (one.PageType == typeof(MyInsightsCustomReports) && two.PageType == typeof(MyInsightsCustomReports))
            {
                return one.State.Equals(two.State) && one.OtherVM is OrderReport && two.OtherVM is OrderReport &&
                       (one.OtherVM as OrderReport).Title.Equals((two.OtherVM as OrderReport).Title);
            }

            return one.PageType.Equals(two.PageType);
        }
        else if (one.PageType == typeof(AccountCustomReports) && two.PageType == typeof(AccountCustomReports))
        {
            // Account custom reports match only with the same non-null account id, the same state,
            // and both report titles present and equal. A missing or differing id gives false.
            if (one.ModelId != null && two.ModelId != null && one.ModelId.Equals(two.ModelId))
            {
                if (one.State.Equals(two.State) && one.OtherVM is VMAccountXPage && two.OtherVM is VMAccountXPage
                    && (one.OtherVM as VMAccountXPage).Report != null && (two.OtherVM as VMAccountXPage).Report != null)
                {
                    return (one.OtherVM as VMAccountXPage).Report.Title.Equals((two.OtherVM as VMAccountXPage).Report.Title);
                }
            }
            return false;
        }
        else
        {
            // All other pages need equal non-null ids, equal state and equal page type to match;
            // an id on only one side gives false.
            if (one.ModelId != null && two.ModelId != null && one.ModelId.Equals(two.ModelId))
            {
                if (one.State.Equals(two.State))
                {
                    return one.PageType.Equals(two.PageType);
                }
            }
            return false;
        }
    }

    internal List<string> GetNavigationHistory()
    {
        List<string> historyToReturn = new List<string>();
        var historyArray = _history.ToArray();
        // Index 0 is the top entry, which is normally the current page and is skipped. When the
        // current page is an excluded type it was never pushed, so the top entry is already an
        // earlier page and is included.
        int startIndex = 1;
        if (_currentState != null && _currentState.PageType != null && ShouldExclude(_currentState.PageType))
            startIndex = 0;
        // The bound is inclusive, so at most ten entries are read starting from index 1, or eleven
        // starting from index 0.
        for (int i = startIndex; i < historyArray.Length && i <= NavigationHistoryLength; i++)
        {
            var navState = historyArray[i];
            // Entries with empty names are dropped, but a name such as UNKNOWN PAGE is kept.
            if (!string.IsNullOrEmpty(navState.GetPageName(true)))
                historyToReturn.Add(navState.GetPageName(true));
        }
        return historyToReturn;
    }

    internal string GetCurrentPageName()
    {
        if (_history.Count == 0)
        {
            return null;
        }
        // Reads the stack top rather than _currentState, so an excluded current page reports the
        // previous stored page.
        return _history.Peek().GetPageName(true);
    }

    internal string GetCurrentPageModelId()
    {
        if (_history.Count == 0)
        {
            return null;
        }
        // Follows the same top-of-stack rule as GetCurrentPageName.
        return _history.Peek().ModelId;
    }

    internal Type GetCurrentPageType()
    {
        if (_history.Count == 0)
        {
            return null;
        }
        var state = _history.Peek();
        return state.PageType;
    }
}
