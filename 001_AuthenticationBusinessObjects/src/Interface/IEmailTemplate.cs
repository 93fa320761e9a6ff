using System.Collections.Generic;

namespace Authentication.BusinessObjects.Interface
{
    /// <summary>
    /// Service Objects
    /// </summary>
    public interface IEmailTemplate
    {
        /// <summary>
        /// Gets or sets from email address.
        /// </summary>
        /// <value>
        /// From email address.
        /// </value>
        string FromAddress { get; set; }
        /// <summary>
        /// Gets or sets the body.
        /// </summary>
        /// <value>
        /// The body.
        /// </value>
        string Body { get; set; }
        /// <summary>
        /// Gets or sets the subject.
        /// </summary>
        /// <value>
        /// The subject.
        /// </value>
        string Subject { get; set; }
        /// <summary>
        /// Gets or sets the format.
        /// </summary>
        /// <value>
        /// The format.
        /// </value>
        string Format { get; set; }
        /// <summary>
        /// Gets or sets the email arguments.
        /// </summary>
        /// <value>
        /// The email arguments.
        /// </value>
        IList<string> EmailArguments { get; set; }
    }
}
