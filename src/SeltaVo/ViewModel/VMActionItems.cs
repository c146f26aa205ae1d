/*
 * Pairs a parent view model with an observable list of action items, which starts as a copy of the
 * items in the given list.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace SeltaVo.ViewModel;

public class VMActionItems: TortenexObservableObject
{
    public object ActionObject { get; set; }

    #region PrivateMembers

    private object _parentVM = null;
    private ObservableCollection<ActionItem> _actionItems = new ObservableCollection<ActionItem>();

    #endregion PrivateMembers

    #region Constructor

    private VMActionItems() { }

    public VMActionItems(object parentVM, List<ActionItem> actions)
    {
        _parentVM = parentVM;

        // A null or empty list leaves ActionItems empty rather than failing.
        if(null != actions && actions.Count > 0)
        {
            foreach(var actionItem in actions)
            {
                _actionItems.Add(actionItem);
            }
        }
    }

    #endregion Constructor

    #region PublicProperties
    public object ParentVM {
        get => _parentVM;
        set => SetProperty(ref _parentVM, value);
    }

    /// <summary>
    /// Later changes to the constructor's list are not reflected here; items must be added to this
    /// collection directly.
    /// </summary>
    public ObservableCollection<ActionItem> ActionItems => _actionItems;

    #endregion PublicProperties
}
