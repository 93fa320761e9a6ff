using Authentication.BusinessObjects.Interface;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Authentication.BusinessObjects.Implementation
{
    /// <summary>
    /// Service Objects
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class EmailTemplate : IEmailTemplate
    {        
        /// <summary>
        /// Gets or sets from email address.
        /// </summary>
        /// <value>
        /// From email address.
        /// </value>
        public string FromAddress { get; set; }
        /// <summary>
        /// Gets or sets the body.
        /// </summary>
        /// <value>
        /// The body.
        /// </value>
        public string Body { get; set; }
        /// <summary>
        /// Gets or sets the subject.
        /// </summary>
        /// <value>
        /// The subject.
        /// </value>
        public string Subject { get; set; }
        /// <summary>
        /// Gets or sets the format.
        /// </summary>
        /// <value>
        /// The format.
        /// </value>
        public string Format { get; set; }
        /// <summary>
        /// Gets or sets the email arguments.
        /// </summary>
        /// <value>
        /// The email arguments.
        /// </value>
        public IList<string> EmailArguments { get; set; }
    }
}
