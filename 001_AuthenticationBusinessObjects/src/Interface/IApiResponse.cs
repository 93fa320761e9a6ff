using Newtonsoft.Json.Linq;

namespace Authentication.BusinessObjects.Interface
{
    /// <summary>
    /// Api response
    /// </summary>
    public interface IApiResponse
    {
        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>
        /// The code.
        /// </value>
        int Code { get; set; }
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        string Message { get; set; }
        /// <summary>
        /// Gets or sets the response.
        /// </summary>
        /// <value>
        /// The response.
        /// </value>
        JObject Response { get; set; }
    }
}
