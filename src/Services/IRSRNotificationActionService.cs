/*
 * Adds to the string-triggered action service an event that carries a typed
 * RapidServiceRequestAction.
 */
using System;
using RapidServiceRequest.Models;

namespace RapidServiceRequest.Services
{ 
    public interface IRSRNotificationActionService : INotificationActionService
    {
        event EventHandler<RapidServiceRequestAction> OnNotificationAction;
    }
}
