// Stand-in for the notification service's contract (Rensavio.Notification.ServiceContract.Standard.Interfaces):
// the one operation NotificationService calls, in the form it calls it.
using System.ServiceModel;

namespace Rensavio.Notification.ServiceContract.Standard.Interfaces
{
    /// <summary>
    /// The notification (e-mail) service, called over SOAP.
    /// </summary>
    [ServiceContract]
    public interface INotificationSenderService
    {
        /// <summary>
        /// Sends one message.
        /// </summary>
        [OperationContract]
        void SendNotification(string apiKey, string receiver, string subject, string body, bool isHtml, string messageType,
            string cc, string fromAddress, string attachment, string bcc, string environment);
    }
}
