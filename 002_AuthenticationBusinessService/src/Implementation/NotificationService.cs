/*
 * Sends templated e-mails through a remote notification service over a BasicHttpBinding SOAP
 * channel. A message body is loaded from a template file, and its placeholders in both body and
 * subject are replaced from the caller's dictionary. The result is then sent with the service
 * address, API key and message type held in this instance's properties, which every send reads.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Diagnostics.CodeAnalysis;

using Authentication.BusinessObjects.Implementation;
using Authentication.BusinessObjects.Interface;
using Authentication.BusinessService.Common;
using Authentication.BusinessService.Interface;

using Rensavio.Notification.ServiceContract.Standard.Interfaces;

namespace Authentication.BusinessService.Implementation
{
    [ExcludeFromCodeCoverage]
    public class NotificationService : INotificationService
    {
        public string NotificationServiceUrl { get; set; }
        public string NotificationServiceApiKey { get; set; }
        public string NotificationServiceMessageType { get; set; }

        public void SendNotification(string subject, string receiver, Dictionary<string, object> replacements, string template, string bccTo = null)
        {
            // Format is fixed to html, which later turns on HTML encoding in the send call.
            var emailTemplate = new EmailTemplate
            {
                Body = Utilities.GetContentFromFile(template),
                EmailArguments = new List<string>(),
                Subject = subject,
                Format = "html"
            };

            GenerateReplacements(emailTemplate, replacements);

            SendEmail(emailTemplate, receiver, bccTo);
        }

        private void GenerateReplacements(IEmailTemplate emailTemplate, IDictionary<string, object> replacements)
        {
            foreach (string argument in emailTemplate.EmailArguments)
            {
                replacements.ContainsKey(argument);
            }
            // Body and subject get the same replacements, so a key such as {[siteName]} may appear
            // in either.
            emailTemplate.Body = emailTemplate.Body.FindandReplace(replacements);
            emailTemplate.Subject = emailTemplate.Subject.FindandReplace(replacements);
        }

        private void SendEmail(IEmailTemplate emailTemplate, string notificationAddress, string bccTo = null)
        {
            string subject = emailTemplate.Subject;
            bool enableHtmlEncoding = "html".Equals(emailTemplate.Format, System.StringComparison.OrdinalIgnoreCase);

            // A new channel factory is built for each message and disposed after the call, so no
            // connection state is kept between sends.
            using (ChannelFactory<INotificationSenderService> channelFactory = new ChannelFactory<INotificationSenderService>(new BasicHttpBinding(), new EndpointAddress(this.NotificationServiceUrl)))
            {
                INotificationSenderService proxy = channelFactory.CreateChannel();
                proxy.SendNotification(this.NotificationServiceApiKey, notificationAddress, subject, emailTemplate.Body, enableHtmlEncoding, this.NotificationServiceMessageType, null, null, null, bccTo, "Local");
            }
        }
    }
}
