/*
 * Holds the UI state for a call-channel picker: whether the flyout is open, the selected option,
 * and read-only, validity and submission flags, each raising change notifications through
 * SetProperty. Choosing an option through SelectOptionCommand closes the flyout, stores the option
 * and then raises CallChannelOptionSelected. The shown label follows the selection only while
 * CallChannelUtils.HasCallChannelFLS is true; otherwise DisplayChannel keeps its message-catalog
 * value. The option list is fetched again from CallChannelUtils on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using SeltaVo.Settings;
using SeltaVo.Utils;

namespace SeltaVo.ViewModel.Call;

public class CallChannelActionItem : ActionItem
{
    private bool _isCallChannelCtrlFlyoutOpen = false;
    public event EventHandler<object> CallChannelOptionSelected;
    public string DisplayChannel
    {
        get => _displayChannel;
        set => SetProperty(ref _displayChannel, value);
    }
    /// <summary>
    /// Starting label comes from the message catalog, with "Channel" passed as the default text.
    /// </summary>
    private string _displayChannel = MessageManager.getMessageCatalogWithDefault("Call_Channel", "CALL_PRIVATE", "Channel");
    public bool IsCallChannelCtrlFlyoutOpen
    {
        get => _isCallChannelCtrlFlyoutOpen;
        set => SetProperty(ref _isCallChannelCtrlFlyoutOpen, value);
    }
    public override string AutoName => "Call_Channel";

    private bool _readOnly;

    public bool ReadOnly
    {
        get => _readOnly;
        set => SetProperty(ref _readOnly, value);
    }

    private bool _isFormulaNotSubmitted;

    public bool IsFormulaNotSubmitted
    {
        get => _isFormulaNotSubmitted;
        set => SetProperty(ref _isFormulaNotSubmitted, value);
    }
    private CallChannelOption _selectedOption;
    public CallChannelOption SelectedOption
    {
        get { return _selectedOption; }
        set
        {
            // The backing field is stored and notified first, then the label is copied only for a
            // non-null option when the FLS flag is on, so setting null leaves the previous label
            // showing.
            SetProperty(ref _selectedOption, value);
            if (_selectedOption != null && CallChannelUtils.HasCallChannelFLS)
            {
                DisplayChannel = _selectedOption.Label;
            }
        }

    }
    private RelayCommand<CallChannelOption> _selectOptionCommand;
    public RelayCommand<CallChannelOption> SelectOptionCommand
    {
        // Created on first access and reused afterwards.
        get { return _selectOptionCommand ??= new RelayCommand<CallChannelOption>(SelectOption); }
    }

    public List<CallChannelOption> OptionItems
    {
        get
        {
            // Each read calls GetOptions again, so bindings and GetOption always see the current
            // list rather than a cached copy.
            return CallChannelUtils.GetOptions();
        }
    }

    public CallChannelActionItem() : base(null)
    {
    }

    private void SelectOption(CallChannelOption option)
    {
        // A null option is ignored and the flyout stays open.
        if (option is null)
        {
            return;
        }

        // The selection is set before the event fires, so handlers read the new SelectedOption and
        // the updated DisplayChannel.
        IsCallChannelCtrlFlyoutOpen = false;
        SelectedOption = option;
        CallChannelOptionSelected?.Invoke(this, null);
    }
    public CallChannelOption GetOption(string optionValue)
    {
        // Returns the first option whose Value equals optionValue, or null when none does.
        return OptionItems.FirstOrDefault(x => optionValue == x.Value);
    }
    /// <summary>
    /// Starts valid until a caller marks it otherwise.
    /// </summary>
    private bool _isValid = true;
    public bool IsValid
    {
        get { return _isValid; }
        set { SetProperty(ref _isValid, value); }
    }
}
