/*
 * Contract for sending a templated message with placeholder values and an optional blind-copy
 * address.
 */
using System.Collections.Generic;

namespace Authentication.BusinessService.Interface
{
    public interface INotificationService
    {
        void SendNotification(string subject, string receiver, Dictionary<string, object> replacements, string template, string bccTo = null);
    }
}
