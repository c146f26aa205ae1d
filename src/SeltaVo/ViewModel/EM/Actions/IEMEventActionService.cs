using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SeltaVo.Model.EM;
using SeltaVo.Repository.Core;
using SeltaVo.Repository.EM;
using SeltaVo.Service;
using SeltaVo.Utils;
using SeltaVo.ViewModel.EM.Requests;

namespace SeltaVo.ViewModel.EM.Actions;

/// <summary>
/// The reason an event action failed.
/// </summary>
public enum EMEventActionErrorType
{
    NoInternet,
    NoMatch,
    SyncError,
    NetworkError
}

/// <summary>
/// Finds, checks and applies event actions, both on the server and on the local copy.
/// </summary>
public interface IEMEventActionService
{
    /// <summary>
    /// Fetches the MEMEventAction that matches a button name
    /// </summary>
    /// <param name="buttonName"></param>
    /// <param name="emEvent"></param>
    /// <returns>Returns the matching MEMEventAction</returns>
    MEMEventAction FetchMatchingEventAction(String buttonName, MEMEvent emEvent);

    /// <summary>
    /// Fetches the role field value of the current user team member
    /// </summary>
    /// <param name="emEvent">MEMEvent record</param>
    /// <returns>current user team member role</returns>
    string FetchCurrentUserTeamMemberRole(MEMEvent emEvent);

    /// <summary>
    /// Fetches all budget records linked to an EM event
    /// </summary>
    /// <param name="emEvent"></param>
    /// <returns>Returns budgets data list</returns>
    IReadOnlyList<MEMBudget> FetchBudgetsForEvent(MEMEvent emEvent);

    /// <summary>
    /// Sends a request to get data of the current event action
    /// </summary>
    /// <param name="eventId">id of an eM event</param>
    /// <param name="actionName">name of an event action</param>
    /// <param name="cancellationToken">cancellation token used to cancel running network calls</param>
    /// <returns>Returns object of Event Action Get Data Response</returns>
    Task<EMEventActionGetDataResponse> SendEventActionGetDataRequest(string eventId, string actionName, CancellationToken cancellationToken);

    /// <summary>
    /// Validates reschedule of an event (event name, dates, account or location)
    /// </summary>
    /// <param name="eventId">id of an Event object record</param>
    /// <param name="startTime">proposed date string for an event to be rescheduled to</param>
    /// <param name="endTime">proposed end date string for an event to be rescheduled to</param>
    /// <returns>Returns object of Event Validation Response</returns>
    Task<EMEventRescheduleValidationResponse> SendRescheduleValidationRequest(string eventId, DateTime startTime, DateTime endTime, CancellationToken cancellationToken);

    /// <summary>
    /// Sends the event action record to the server for datat update.
    /// </summary>
    /// <param name="body"></param>
    /// <returns>Returns the gateway response of the apply request.</returns>
    Task<GatewayResponse> SendEventActionApplyRequest(string eventId, string actionId, EMEventActionApplyBody body, CancellationToken cancellationToken);
    
    /// <summary>
    /// Brings the local event up to date after an action has been applied. New times are given only
    /// when the action reschedules the event; null leaves that time as it is.
    /// </summary>
    void PostApplyLocalUpdates(MEMEvent emEvent, MEMEventAction action, DateTime? newStartTime =null , DateTime? newEndTime = null);
}
