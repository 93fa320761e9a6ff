using System;

namespace Authentication.BusinessObjects.Interface
{
    /// <summary>
    /// Identity
    /// </summary>
    interface IIdentity
    {
        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        int Id { get; set; }
        /// <summary>
        /// Gets or sets the activity by.
        /// </summary>
        /// <value>
        /// The activity by.
        /// </value>
        string ActivityBy { get; set; }
        /// <summary>
        /// Gets or sets the activity on.
        /// </summary>
        /// <value>
        /// The activity on.
        /// </value>
        DateTime ActivityOn { get; set; }
        /// <summary>
        /// Gets or sets the activity from.
        /// </summary>
        /// <value>
        /// The activity from.
        /// </value>
        string ActivityFrom { get; set; }
    }
}
