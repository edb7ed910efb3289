/*
 * Turns notification click identifiers into RapidServiceRequestAction values and raises
 * OnNotificationAction with the result for each subscriber. TriggerAction looks the string up in a
 * fixed table, calls each handler in turn, and reports handler failures only after all handlers
 * have run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RapidServiceRequest.Models;

namespace RapidServiceRequest.Services
{
    public class RSRNotificationActionService : IRSRNotificationActionService, INotificationActionService
    {
        private readonly Dictionary<string, RapidServiceRequestAction> _actionMappings = 
            new Dictionary<string, RapidServiceRequestAction>
            {
                {"RSR_JOB_STATUS_NOTIFICATION_CLICK", RapidServiceRequestAction.StatusChangeNotificationClickAction},
                {"RSR_JOBSITE_VERIFICATION_NOTIFICATION_CLICK", RapidServiceRequestAction.JobsiteVerificationClickAction},
                { "RSR_JOB_CONFIRMATION_NOTIFICATION_CLICK", RapidServiceRequestAction.JobConfirmationClickAction}
            };
        
        public event EventHandler<RapidServiceRequestAction> OnNotificationAction = delegate {  };

        public void TriggerAction(string action)
        {
            // Identifiers other than the three known keys are ignored, and the event is not
            // raised.
            if(!_actionMappings.TryGetValue(action, out var mappedAction))
                return;
            
            var exceptions = new List<Exception>();
            // Handlers are called one at a time instead of through the multicast delegate, so a
            // handler that throws does not stop the handlers after it.
            foreach(Delegate handler in OnNotificationAction?.GetInvocationList())
            {
                try
                {
                    handler.DynamicInvoke(this, mappedAction);
                }
                catch(Exception ex)
                {
                    exceptions.Add(ex);
                }
            }
                
            // Every collected failure comes back together in one AggregateException.
            if(exceptions.Any())
                throw new AggregateException(exceptions);
        }
    }
}
