/*
 * Combo box offering localized Yes and No choices, optionally starting on a None entry, and
 * converting between the shown labels and yes, no, true, false or none strings. With the None
 * option the list starts as None/No with None selected; on focus OnGotFocus swaps in Yes/No,
 * selects Yes and raises a flag that the SelectionChanged handler consumes to focus the box and
 * open the drop-down. The getters read the choice back, and SetSelectedIndex selects by text
 * through FindIndex.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using SeltaVo.Settings;

namespace SeltaVo.View.EM;

public class YesNoComboBox : ComboBox 
{
    private readonly string _labelYes;
    private readonly string _labelNo;
    private readonly string _labelNone;
    /// <summary>
    /// Set by OnGotFocus just before it swaps the list, so the SelectionChanged that follows opens
    /// the drop-down; cleared once consumed.
    /// </summary>
    private bool _fromChangeSource;
    private readonly List<string> _optionsNoneNo;
    private readonly List<string> _optionsYesNo;
    private readonly bool _HasNoneOption;
    private readonly bool _customYesNoLabel;  //MealOptIn is customized
    
    // using "Yes", "No" and "None" for label always.
    // user can choice if has None option initially
    public YesNoComboBox(bool withNoneOption = false)
    {        
        Style = Application.Current.Resources["SunriseStyleComboBox"] as Style;

        _labelYes = MessageManager.getMessageCatalogWithDefault("YES", MessageCatalogConstants.MSG_CAT_COMMON, "Yes");
        _labelNo = MessageManager.getMessageCatalogWithDefault("NO", MessageCatalogConstants.MSG_CAT_COMMON, "No");
        _labelNone = MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NONE, MessageCatalogConstants.MSG_CAT_TABLET, "None");
            
        _optionsNoneNo = [_labelNone, _labelNo];
        _optionsYesNo = [_labelYes, _labelNo];
        
        if (withNoneOption)
        {
            _HasNoneOption = true;
            SelectionChanged += YesNoComboBox_SelectionChanged;
            ItemsSource = _optionsNoneNo;
            // Starts on None; the SelectionChanged handler is subscribed only in this branch.
            SelectedIndex = 0;
        }
        else
        {
            _HasNoneOption = false;
            ItemsSource = _optionsYesNo;
            SelectedIndex = -1;  // no default value
        }
    }
    
    // using customized "Yes", "No" and "None" for label.
    // no "None" option available, since no initial value;
    public YesNoComboBox(string customYesLabel, string customNoLable, string customNoneLabel, bool withNoneOption = false) : this (withNoneOption)
    {
        // Runs after the chained constructor, replacing its default labels and lists, and makes
        // FindIndex match input against these labels.
        _customYesNoLabel = true;
        _labelYes = customYesLabel;
        _labelNo = customNoLable;
        _labelNone = string.IsNullOrEmpty(customNoneLabel) ? MessageManager.getMessageCatalogWithDefault(MessageCatalogConstants.MSG_TABLET_NONE, MessageCatalogConstants.MSG_CAT_TABLET, "None") : customNoneLabel;
        _optionsNoneNo = [_labelNone, _labelNo];
        _optionsYesNo = [_labelYes, _labelNo];
            
        ItemsSource = _optionsYesNo;
    }

    
    // Reason to use this YesNoComboBox_SelectionChanged, instead of ComboBox_OnDropDownOpened:
    //   Event ComboBox_OnDropDownOpened delayed a bit after clicking the combobox
    private void YesNoComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // click select item or tab to select value
        if (!_fromChangeSource)
        {
            // Ignores selections that did not come from the list swap in OnGotFocus.
            return;
        }
        
        _fromChangeSource = false;
        // open drop down list
        if (FocusState == FocusState.Unfocused)
        {
            // An unfocused box takes focus first; in pointer or keyboard focus states the
            // drop-down is left closed.
            Focus(FocusState.Programmatic);
            IsDropDownOpen = true;
        }
        else if (FocusState == FocusState.Programmatic)
        {
            IsDropDownOpen = true;
        }
    }
    
    protected override void OnGotFocus(RoutedEventArgs e)
    {
        base.OnGotFocus(e);
        
        _fromChangeSource = false;
        
        // remove "None" option when focus
        if (ItemsSource is List<string> list && list.Contains(_labelNone))
        {
            // The flag must be set before the list and selection change, since those changes raise
            // SelectionChanged.
            _fromChangeSource = true;
            ItemsSource = _optionsYesNo;
            SelectedIndex = 0;
        }
    }
    
    /// <summary>
    /// Null when nothing or None is selected; true for the Yes label, false for No.
    /// </summary>
    public bool? GetSelectedYesNoOrNull => 
        SelectedIndex < 0 ? null :
        SelectedItem as string == _labelYes ? true :
        SelectedItem as string == _labelNo ? false : null;
    
    public string GetSelectedYesNoOrNullInString(bool stringEmptyWhenNone = true)
    {
        if (SelectedIndex < 0)
        {
            return string.Empty;
        }
        
        // == binds tighter than &, so the result is empty only when None is selected and
        // stringEmptyWhenNone is true; otherwise the selected label, e.g. Yes, is returned.
        return (SelectedItem as string ?? string.Empty) == _labelNone &
               stringEmptyWhenNone ? string.Empty : SelectedItem as string ?? string.Empty;
    }
    
    public bool SetSelectedIndex(string yesNoNone)
    {
        var findIndex = FindIndex(yesNoNone);
        if (findIndex >= 0)
        {
            SelectedIndex = findIndex;
        }

        // Text that matches nothing leaves the current selection unchanged and returns false.
        return findIndex >= 0;
    }

    private int FindIndex(string yesNoNone)
    {
        if (string.IsNullOrEmpty(yesNoNone) || Items == null)
        {
            return -1;
        }
        
        var data = yesNoNone.ToLower();
        // With custom labels the input must equal one of them, ignoring case, and is mapped to
        // yes, no or none, so true and false are not accepted here.
        if (_customYesNoLabel)
        {
            if (data == _labelYes.ToLower())  // for mealOptln
            {
                data = "yes";
            }
            else if (data == _labelNo.ToLower())  // for mealOptln
            {
                data = "no";
            }
            else if (data == _labelNone.ToLower())  // for mealOptln
            {
                data = "none";
            }
            else
            {
                return -1;
            }
        }
        
        // Example with default labels: True lowers to true, maps to the Yes label, and that
        // label's position in Items is returned.
        if (data is "yes" or "true")
        {
            data = _labelYes;
        }
        else if (data is "no" or "false")
        {
            data = _labelNo;
        }
        else if (data == "none")
        {
            data = _labelNone;
        }
        else
        {
            return -1;
        }
        var find = Items.FirstOrDefault(x => x as string == data);
        // Returns -1 when the label is not in the current list, such as None after OnGotFocus
        // swapped it out.
        return find != null ? Items.IndexOf(find) : -1;
    }
}
