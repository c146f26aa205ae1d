/*
 * Chooses one of three templates for a MyAccountsView item, whether the item is given directly or
 * wrapped in a SchedulerViewSelectorItem. The templates come from the three settable properties.
 * IsList is checked before IsTitle, so an item flagged as both gets the list template.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.ViewModel;


namespace SeltaVo.View.Controls.MyAccounts;

/// <summary>
/// Selects the data template depending on if MyAccountsView is of view or list type.
/// </summary>
public class AccountViewsDataTemplateSelector : DataTemplateSelector
{
    public DataTemplate AccountViewTemplate
    {
        get;
        set;
    }

    public DataTemplate AccountListTemplate
    {
        get;
        set;
    }

    public DataTemplate TitleTemplate
    {
        get;
        set;
    }

    protected override DataTemplate SelectTemplateCore(object obj, DependencyObject container)
    {
        // An item that is neither a list nor a title gets the ordinary view template.
        if (obj != null && obj is MyAccountsView)
        {
            MyAccountsView accountView = obj as MyAccountsView;
            if (accountView.IsList)
            {
                return AccountListTemplate;
            }
            else if (accountView.IsTitle)
            {
                return TitleTemplate;
            }
            else
            {
                return AccountViewTemplate;
            }
        }

        // The same IsList, then IsTitle, then view order applies to the view carried by a
        // scheduler selector item.
        if (obj is SchedulerViewSelectorItem schedulerViewSelector
            && schedulerViewSelector.AccountView != null)
        {
            MyAccountsView accountView = schedulerViewSelector.AccountView;
            if (accountView.IsList)
            {
                return AccountListTemplate;
            }
            else if (accountView.IsTitle)
            {
                return TitleTemplate;
            }
            else
            {
                return AccountViewTemplate;
            }
        }

        // Any other object, including a null item or a wrapper whose AccountView is null, gets no
        // template.
        return null;
    }

}
