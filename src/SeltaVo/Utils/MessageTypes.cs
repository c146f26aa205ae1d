namespace SeltaVo.Utils
{
    /// <summary>
    /// Message types for messages published using the message bus
    /// </summary>
    public enum MessageTypes : uint
    {
        /// <summary>
        /// Request to change a currency field is coming from the MCurrency class
        /// </summary>
        ChangeCurrency = 0,
        /// <summary>
        /// Message sent from Account Overview room when a section title is clicked. 
        /// This will impact room layout somehow.
        /// </summary>
        AccountOverviewSectionTitleClicked,

        /// <summary>
        /// Request to launch a suggestion
        /// </summary>
        LaunchSuggestion,
        /// <summary>
        /// Request to refresh suggestions
        /// </summary>
        RefreshSuggestions,
        /// <summary>
        /// Message sent to suggestion UI to reset left panel view after refresh suggestions.
        /// </summary>
        ResetSuggestionLeftPanel,
        /// <summary>
        /// Message sent to suggestion UI to set its IsBusy property
        /// </summary>
        SuggestionDetailSetBusy,
        /// <summary>
        /// Gets sent when the call is saved to set target status if necessary.
        /// </summary>
        MCCPStatusToTargets,
        /// <summary>
        /// Sent after a new SOI bookmark BT data has been inserted.
        /// </summary>
        NewSOIBookmarkCreated,
        /// <summary>
        /// Sent after a mini-sync has occurred while adding a territory
        /// </summary>
        TerritoryAddMiniSyncCompleted,
        /// <summary>
        /// Sent by a DetailViewModelBase when it prepares
        /// its SObject to be viewed as SampleOpt-In.
        /// </summary>
        SetSampleOptInDataContext,
        /// <summary>
        /// Sent from CallSummaryViewModel when the user updates their location in a call
        /// </summary>
        CallLocationChanged,
        /// <summary>
        /// Happens on Account Call Room when changing call objective
        /// and when clicking on ACR card from call selection.
        /// Caught by ContentControlWithOverlay and brings the card into intended view
        /// </summary>
        ACRRepCommentScrollIntoView,
        /// <summary>
        /// Notify the Account Call Room that Call Objective selection has been changed
        /// </summary>
        CallObjectiveInCallSelectionChanged,
        /// <summary>
        /// Show Order IM information for the order
        /// </summary>
        ShowOrderImWarning,
        /// <summary>
        /// This is a special message for resolving the "auto saving" drawbacks for the
        /// ExtCtrNumber field.  -  As part of that, the sample LineItem needs to be added
        /// to results, and then the "Account Call" needs to be saved as well as closed.  -
        /// To simulate the "auto save" of the Sample LineItem/s.
        /// </summary>
        ExtCtrNumberAddAndClose,
        /// <summary>
        /// Sent to Account Call Room for a call channel validation to check
        /// to see if the call was created on the "mobile" channel.
        /// </summary>
        CallChannelValidate,
        /// <summary>
        /// Event management notification  constant
        /// </summary>
        EMEventNotification,
    }
}
