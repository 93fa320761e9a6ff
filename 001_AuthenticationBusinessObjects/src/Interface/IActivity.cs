using System;

namespace Authentication.BusinessObjects.Interface
{
    /// <summary>
    /// Activity
    /// </summary>
    public interface IActivity
    {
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
